using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SignalStudio.IO.Stubs;
using Xunit;

namespace SignalStudio.IO.Tests
{
    [Collection("Instrument")]
    public class LanTests
    {
        private readonly InstrumentFixture m_fixture;

        public LanTests(InstrumentFixture fixture)
        {
            m_fixture = fixture;
        }

        private static DirectIO Lan(string nameOrIp)
        {
            DirectIO io = new DirectIO();
            io.Connection = DirectIO.ConnectionType.LAN;
            io.NameOrIp = nameOrIp;
            return io;
        }

        [Fact]
        public void SessionWritesQueriesReadsAndCloses()
        {
            DirectIO io = Lan("127.0.0.1");
            Assert.True(io.OpenConnection());

            Assert.True(io.Write(":FREQ 1GHZ"));
            Assert.Equal("1GHZ\n", io.SendAndGetQuery(":FREQ?"));
            Assert.True(io.Write("*IDN?"));
            Assert.Equal(Instrument.Identity + "\n", io.Read());

            io.Close();
            Assert.False(io.Write(":FREQ 2GHZ"));
        }

        [Fact]
        public void IeeeBlockPastOneChunkArrivesWhole()
        {
            DirectIO io = Lan("127.0.0.1");
            Assert.True(io.OpenConnection());
            byte[] data = InstrumentFixture.BlockData();

            Assert.True(io.SendIEEEblock(":WAVE ", data));
            // The stored block comes back as '#', 4 length digits, 3000, the data and LF, so no
            // chunk is lost.
            Assert.Equal("#43000" + Encoding.ASCII.GetString(data) + "\n", io.SendAndGetQuery(":WAVE?"));
            io.Close();
        }

        [Fact]
        public async Task ReplyArrivingInPiecesIsReadWhole()
        {
            m_fixture.Instrument.Stop();
            TcpListener instrument = new TcpListener(IPAddress.Loopback, 5025);
            instrument.Start();
            try
            {
                DirectIO io = Lan("127.0.0.1");
                Assert.True(io.OpenConnection());
                // OpenConnection has already connected, so the pending connection waits in the
                // listener's queue and is accepted here.
                using (TcpClient client = instrument.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // Only "1GH" is sent now and "Z\n" follows 200 ms later, so Read must wait
                    // past the first piece.
                    stream.Write(Encoding.ASCII.GetBytes("1GH"));
                    Task rest = Task.Run(() =>
                    {
                        Thread.Sleep(200);
                        stream.Write(Encoding.ASCII.GetBytes("Z\n"));
                    });

                    Assert.Equal("1GHZ\n", io.Read());
                    // Awaiting the writer lets it finish before the client is disposed.
                    await rest;
                }
                io.Close();
            }
            finally
            {
                instrument.Stop();
                m_fixture.Instrument.Start();
            }
        }

        [Fact]
        public void NameThatDoesNotResolveDoesNotOpen()
        {
            // A name under .invalid cannot resolve, so opening fails.
            Assert.False(Lan("no-such-instrument.invalid").OpenConnection());
        }

        [Fact]
        public void NeverOpenedSendsAndReadsNothing()
        {
            // Without OpenConnection, every call reports failure or an empty reply.
            DirectIO io = Lan("127.0.0.1");

            Assert.False(io.Write(":FREQ 1GHZ"));
            Assert.Equal("", io.SendAndGetQuery(":FREQ?"));
            Assert.Equal("", io.Read());
            Assert.False(io.SendIEEEblock(":WAVE ", InstrumentFixture.BlockData()));
        }
    }
}
