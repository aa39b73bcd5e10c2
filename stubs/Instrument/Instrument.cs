// Stand-in for a SCPI instrument such as the E4438C signal generator, not the device itself.
// It listens on 127.0.0.1:5025 (the raw SCPI socket port that IO_LAN connects to), stores
// "HEADER arguments" settings in one table shared by all connections, and answers "HEADER?"
// with the stored arguments and "*IDN?" with its identity line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SignalStudio.IO.Stubs
{
    /// <summary>
    /// SCPI instrument stand-in on TCP 127.0.0.1:5025.
    /// </summary>
    public class Instrument
    {
        /// <summary>
        /// Identity line answered to "*IDN?".
        /// </summary>
        public const string Identity = "SignalStudio.IO,Instrument stand-in,0,1.0";

        private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 5025);
        private readonly Dictionary<string, byte[]> m_settings = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Starts the stand-in until the process is ended.
        /// </summary>
        public static void Main()
        {
            new Instrument().Start();
            Console.WriteLine("Instrument stand-in listening on 127.0.0.1:5025; Ctrl+C ends it.");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening; each connection is served on its own thread.
        /// </summary>
        public void Start()
        {
            m_listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            m_listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    BufferedStream input = new BufferedStream(stream);
                    byte[] message;
                    while ((message = ReadMessage(input)) != null)
                    {
                        byte[] reply = Answer(message);
                        if (reply != null)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        // Reads one message up to its LF (a CR before it is dropped); the bytes of an
        // IEEE 488.2 definite-length block in the arguments are read by count.
        private static byte[] ReadMessage(Stream input)
        {
            List<byte> message = new List<byte>();
            bool inArguments = false;
            int b = input.ReadByte();
            while (b >= 0 && b != '\n')
            {
                message.Add((byte)b);
                inArguments |= b == ' ';
                b = input.ReadByte();
                if (inArguments && message[message.Count - 1] == '#' && b >= '1' && b <= '9')
                {
                    byte[] digits = ReadCount(input, b - '0');
                    message.Add((byte)b);
                    message.AddRange(digits);
                    message.AddRange(ReadCount(input, int.Parse(Encoding.ASCII.GetString(digits))));
                    b = input.ReadByte();
                }
            }
            if (b < 0)
                return null;
            if (message.Count > 0 && message[message.Count - 1] == '\r')
                message.RemoveAt(message.Count - 1);
            return message.ToArray();
        }

        private static byte[] ReadCount(Stream input, int count)
        {
            byte[] bytes = new byte[count];
            input.ReadExactly(bytes, 0, count);
            return bytes;
        }

        // Stores a setting and answers nothing, or answers a query; null when there is no reply.
        private byte[] Answer(byte[] message)
        {
            int space = Array.IndexOf(message, (byte)' ');
            string header = Encoding.ASCII.GetString(message, 0, space < 0 ? message.Length : space).TrimStart(':');
            if (header.Equals("*IDN?", StringComparison.OrdinalIgnoreCase))
                return Encoding.ASCII.GetBytes(Identity + "\n");

            lock (m_settings)
            {
                if (!header.EndsWith("?"))
                {
                    m_settings[header] = space < 0 ? new byte[0] : message[(space + 1)..];
                    return null;
                }
                byte[] arguments;
                if (!m_settings.TryGetValue(header.TrimEnd('?'), out arguments))
                    return null;
                byte[] reply = new byte[arguments.Length + 1];
                arguments.CopyTo(reply, 0);
                reply[arguments.Length] = (byte)'\n';
                return reply;
            }
        }
    }
}
