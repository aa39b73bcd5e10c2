/*
 * Drives DirectIO over GPIB at address 19 on three boards. Boards 0 and 1 must open and round-trip
 * settings and a 3000-byte block, while board 2 must not open. Membership in the "Instrument"
 * collection keeps these tests from running in parallel with the LAN tests.
 */
using System.Text;
using SignalStudio.IO.Stubs;
using Xunit;

namespace SignalStudio.IO.Tests
{
    [Collection("Instrument")]
    public class GpibTests
    {
        private static DirectIO Gpib(int board)
        {
            DirectIO io = new DirectIO();
            io.Connection = DirectIO.ConnectionType.GPIB;
            io.GpibBoardNumber = board;
            io.GpibAddress = 19;
            return io;
        }

        [Fact]
        public void KeysightVisaSessionWritesQueriesReadsSendsBlockAndCloses()
        {
            DirectIO io = Gpib(0);
            // Board 0 and address 19 form the resource string GPIB0::19::INSTR.
            Assert.Equal("GPIB0::19::INSTR", io.InstrumentName);
            Assert.True(io.OpenConnection());

            Assert.True(io.Write(":FREQ 2GHZ"));
            Assert.Equal("2GHZ\n", io.SendAndGetQuery(":FREQ?"));
            Assert.True(io.Write("*IDN?"));
            Assert.Equal(Instrument.Identity + "\n", io.Read());

            byte[] data = InstrumentFixture.BlockData();
            Assert.True(io.SendIEEEblock(":WAVE ", data));
            // The block comes back with its IEEE 488.2 header: '#', then 4 for the number of
            // length digits, then 3000 for the byte count, followed by the data and LF.
            Assert.Equal("#43000" + Encoding.ASCII.GetString(data) + "\n", io.SendAndGetQuery(":WAVE?"));

            io.Close();
            // Once closed, the session refuses further writes.
            Assert.False(io.Write(":FREQ 3GHZ"));
        }

        [Fact]
        public void BoardThatKeysightVisaRefusesFallsBackToNiVisa()
        {
            DirectIO io = Gpib(1);
            Assert.True(io.OpenConnection());

            byte[] data = InstrumentFixture.BlockData();
            Assert.True(io.SendIEEEblock(":DATA ", data));
            Assert.Equal("#43000" + Encoding.ASCII.GetString(data) + "\n", io.SendAndGetQuery(":DATA?"));
            io.Close();
        }

        [Fact]
        public void BoardThatNoVisaServesDoesNotOpenAndEmptyCommandIsNotSent()
        {
            DirectIO unserved = Gpib(2);
            Assert.False(unserved.OpenConnection());
            Assert.False(unserved.Write(":FREQ 1GHZ"));

            DirectIO io = Gpib(0);
            Assert.True(io.OpenConnection());
            // Even on an open session, an empty command is not sent.
            Assert.False(io.Write(""));
            io.Close();
        }
    }
}
