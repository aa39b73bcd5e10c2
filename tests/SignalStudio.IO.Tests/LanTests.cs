using System.Text;
using SignalStudio.IO.Stubs;
using Xunit;

namespace SignalStudio.IO.Tests
{
    [Collection("Instrument")]
    public class LanTests
    {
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
            Assert.Equal("#43000" + Encoding.ASCII.GetString(data) + "\n", io.SendAndGetQuery(":WAVE?"));
            io.Close();
        }

        [Fact]
        public void NameThatDoesNotResolveDoesNotOpen()
        {
            Assert.False(Lan("no-such-instrument.invalid").OpenConnection());
        }

        [Fact]
        public void NeverOpenedSendsAndReadsNothing()
        {
            DirectIO io = Lan("127.0.0.1");

            Assert.False(io.Write(":FREQ 1GHZ"));
            Assert.Equal("", io.SendAndGetQuery(":FREQ?"));
            Assert.Equal("", io.Read());
            Assert.False(io.SendIEEEblock(":WAVE ", InstrumentFixture.BlockData()));
        }
    }
}
