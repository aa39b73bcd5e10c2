/*
 * Sends SCPI text commands and binary blocks to an instrument over a TCP socket and reads its
 * replies. Open resolves the host, connects on the fixed port, applies the stored timeout to the
 * client and takes its network stream. SendCommand, Receive and SendIEEEBlockData all write to or
 * read from that one stream, and each returns false or an empty string while m_lanConnected is
 * unset. A timeout set before Open is kept in m_timeout and applied when the connection is made,
 * so Open must succeed before any traffic.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace SignalStudio.IO.Driver
{
    /// <summary>
    /// Socket open class for LAN connection with SCPI instruments.
    /// </summary>
    internal class IO_LAN : IO_Interface
    {
        /// <summary>
        /// Every Open connects to this one TCP port; only the host name or IP varies.
        /// </summary>
        private const int tcpPort = 5025;

        private bool m_debug = false;
        private bool m_lanConnected = false;

        /// <summary>
        /// Timeout in milliseconds; the default of zero leaves TcpClient reads and writes with no
        /// time limit.
        /// </summary>
        private uint m_timeout = 0;

        TcpClient tcpc = null;
        System.IO.Stream s = null;


        internal IO_LAN()
        {
            m_lanConnected = false;
        }

        #region IO_Interface IO properties

        internal override bool Debug
        {
            get
            {
                if (m_debug)
                    Console.WriteLine("LAN:Debug={0}", m_debug);
                return m_debug;
            }
            set
            {
                if (value)
                    Console.WriteLine("LAN:Debug={0}", value);
                m_debug = value;
            }
        }

        internal override uint IoTimeout
        {
            get
            {
                // While connected, the value is read back from the socket's receive timeout rather
                // than from the cached field.
                if (m_lanConnected)
                    // this will update the internal timeout variable
                    m_timeout = GetTimeoutInMilisecond();
                return m_timeout;
            }
            set
            {
                // The value is always cached, but it reaches the socket only when connected;
                // otherwise Open applies it later.
                m_timeout = value;
                if (m_lanConnected)
                    SetTimeoutInMilisecond(m_timeout);
            }
        }

        #endregion //IO properties

        #region IO_Interface methods

        internal override bool Open(string nameOrIP)
        {
            if (m_debug)
                Console.WriteLine("LAN:Open({0})", nameOrIP);

            // Reopening on a live connection first releases the old stream and client so they are
            // not left open.
            if (m_lanConnected)
                Close(); // just in case

            //Initiate the connection
            tcpc = new TcpClient();

            //Try to resolv hostname or IP
            try
            {
                // A failed lookup usually throws rather than returning null, so the catch below
                // handles most unknown hosts.
                if (System.Net.Dns.GetHostByName(nameOrIP) == null)
                {
                    Console.WriteLine("LAN:Can not find {0}.", nameOrIP);
                    m_lanConnected = false;
                    return false;
                }
                tcpc.Connect(nameOrIP, tcpPort);
            }
            catch (Exception xe) 
            {
                Console.WriteLine("LAN:Can not find {0}.", nameOrIP, xe.Message);
                m_lanConnected = false;
                return false;
            }

            // Set the socket I/O options ...
            SetTimeoutInMilisecond(m_timeout);

            //Check connection
            try
            {
                // GetStream throws InvalidOperationException if the client is not connected.
                s = tcpc.GetStream();
            }
            catch (System.InvalidOperationException)
            {
                Console.WriteLine("GPIBCan not connect {0}.", nameOrIP);
                m_lanConnected = false;
                return false;
            }
            
            //Set success flag
            m_lanConnected = true;

            return true;
        }

        internal override void Close()
        {
            if (m_debug)
                Console.WriteLine("LAN:Close()");

            if (m_lanConnected)
            {
                // Stream and client are released only when flagged connected, so Close after a
                // failed Open does nothing.
                s.Close(); 
                tcpc.Close();
                m_lanConnected = false;
            }
        }

        internal override bool SendCommand(string cmd)
        {
            if (!m_lanConnected)
                return false;

            //add <LF> no <CR> , <CR><LF> is also work
            cmd = cmd + "\n";

            // Encoding.ASCII turns any non-ASCII character into '?', so commands must be plain
            // ASCII.
            byte[] cmdBytes = System.Text.Encoding.ASCII.GetBytes(cmd.ToCharArray());

            try
            {
                if (m_debug)
                    Console.Write("LAN:SendCommand() {0}", cmd);

                s.Write(cmdBytes, 0, cmdBytes.Length);	

                if (m_debug)
                    Console.WriteLine("LAN:SendCommand() Done.");

            }
            catch (Exception xe)
            {
                Console.WriteLine("LAN:SendCommand() Exception({0})", xe.Message);
                return false;
            }

            return true;
        }

        internal override string Receive()
        {
            if (!m_lanConnected)
                return "";

            string returnData = "";

            if (m_debug)
                Console.WriteLine("LAN:Receive()");

            try
            {
                int bytesRead = 0;
                byte[] readBytes = new byte[512];

                // read all chars until the specified final char is the last one
                do
                {
                    // The loop ends when a read returns zero bytes or a chunk ends in LF. A
                    // 700-byte reply arriving as 512 then 188 bytes ends after the second read. A
                    // timeout or socket error is swallowed by the catches, and whatever text was
                    // gathered so far is returned.
                    bytesRead = s.Read(readBytes, 0, readBytes.Length);
                    returnData += System.Text.Encoding.ASCII.GetString(readBytes, 0, bytesRead);
                }
                while((bytesRead > 0) && (readBytes[bytesRead - 1] != '\n'));
            
                if (m_debug)
                    Console.WriteLine("LAN:Receive() read {0} , \"{1}\" done.", bytesRead, returnData);
            
                if (m_debug)
                    Console.WriteLine("LAN:Receive() done");
            }
            catch (SocketException) { }
            catch (Exception) { }

            return returnData;
        }

        internal override bool SendIEEEBlockData(string cmd, byte[] data)
        {
            if (!m_lanConnected)
                return false;
            
            // IEEE block construction
            string dataLen = data.Length.ToString();
            // Builds a definite-length block header from the digit count and then the byte count:
            // 12345 bytes give "12345", digit count "5", so the header is cmd + "#512345".
            string ieeeLen = dataLen.Length.ToString();
            string ieeeCmd = cmd + "#" + ieeeLen + dataLen;

            //add <LF> after data block
            byte[] linefeed = new byte[] {(byte)'\n'};

            byte[] ieeecmd = System.Text.Encoding.ASCII.GetBytes(ieeeCmd.ToCharArray());

            try
            {
                if (m_debug)
                    Console.WriteLine("LAN:SendIEEEBlockData(): {0}", ieeeCmd);

                // send block
                s.Write(ieeecmd, 0, ieeecmd.Length);

                // Large arrays are written in 1200-byte pieces; 2500 bytes go out as 1200, 1200
                // and then the remaining 100.
                if (data.Length > 1200)
                {
                    int From = 0;
                    int Length = data.Length;
                    while (Length > 1200)
                    {
                        s.Write(data, From, 1200);
                        From += 1200;
                        Length -= 1200;
                    }
                    if (Length > 0)
                        s.Write(data, From, Length);
                }
                else
                    s.Write(data, 0, data.Length);

                // write LF
                s.Write(linefeed, 0, 1);

                if (m_debug)
                    Console.WriteLine("LAN:SendIEEEBlockData(): done");
            }
            catch (Exception xe)
            {
                Console.WriteLine("LAN:SendIEEEBlockData() Exception({0})", xe.Message);
                return false;
            }

            return true;
        }

        #endregion //IO methods


        private void SetTimeoutInMilisecond(uint timeoutInMilisecond)
        {
            // The same value is applied to both receive and send, which lets
            // GetTimeoutInMilisecond report just the receive side.
            int timeout = (int) timeoutInMilisecond;
            tcpc.ReceiveTimeout = timeout;
            tcpc.SendTimeout = timeout;
            
            if (m_debug)
                Console.WriteLine("LAN:Set timeout to {0}", timeout.ToString());
        }

        private uint GetTimeoutInMilisecond()
        {
            // Only the receive timeout is read back; it matches the send timeout as long as
            // SetTimeoutInMilisecond set both.
            uint timeout = (uint)tcpc.ReceiveTimeout;
      
            if (m_debug)
                Console.WriteLine("LAN:timeout is  {0} ms", timeout.ToString());

            return timeout;
        }

    }
}
