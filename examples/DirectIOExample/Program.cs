using System;
using SignalStudio.IO;

namespace SignalStudio.IO.Examples
{
    /// <summary>
    /// Opens an instrument through DirectIO, sends each command in turn and prints each query's reply:
    ///   dotnet run --project examples/DirectIOExample -- LAN &lt;nameOrIp&gt; &lt;command&gt;...
    ///   dotnet run --project examples/DirectIOExample -- GPIB &lt;board&gt; &lt;address&gt; &lt;command&gt;...
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example; exits 1 when the instrument cannot be opened.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: LAN <nameOrIp> <command>... | GPIB <board> <address> <command>...");
                return 1;
            }

            DirectIO io = new DirectIO();
            io.Connection = Enum.Parse<DirectIO.ConnectionType>(args[0], true);
            int first = 2;
            if (io.Connection == DirectIO.ConnectionType.GPIB)
            {
                io.GpibBoardNumber = int.Parse(args[1]);
                io.GpibAddress = int.Parse(args[2]);
                first = 3;
            }
            else
                io.NameOrIp = args[1];

            if (!io.OpenConnection())
            {
                Console.WriteLine("Cannot open {0}", io.InstrumentName);
                return 1;
            }
            Console.WriteLine("Opened {0}", io.InstrumentName);

            for (int i = first; i < args.Length; i++)
            {
                if (args[i].Contains('?'))
                    Console.WriteLine("{0} -> {1}", args[i], io.SendAndGetQuery(args[i]).TrimEnd('\n'));
                else
                    io.Write(args[i]);
            }

            io.Close();
            return 0;
        }
    }
}
