using System;
using System.Linq;
using SignalStudio.IO.Stubs;
using Xunit;

namespace SignalStudio.IO.Tests
{
    /// <summary>
    /// Runs the instrument stand-in in-process for the tests of the "Instrument" collection,
    /// which run one at a time against its shared settings.
    /// </summary>
    public class InstrumentFixture : IDisposable
    {
        private readonly Instrument m_instrument = new Instrument();

        public InstrumentFixture()
        {
            // Started once for the whole collection and stopped only in Dispose, so every test
            // shares one running instance.
            m_instrument.Start();
        }

        public void Dispose()
        {
            m_instrument.Stop();
        }

        /// <summary>
        /// The stand-in that the collection's tests talk to.
        /// </summary>
        public Instrument Instrument
        {
            get { return m_instrument; }
        }

        /// <summary>
        /// 3000 ASCII bytes with no LF: past IO_LAN's 1200-byte chunks and the GPIB drivers' 256-byte reads.
        /// </summary>
        public static byte[] BlockData()
        {
            // Letters cycle A to Z, so the bytes stay ASCII and never contain LF; the last byte is
            // 'A' + 2999 % 26 = 'A' + 9 = 'J'.
            return Enumerable.Range(0, 3000).Select(i => (byte)('A' + i % 26)).ToArray();
        }
    }

    [CollectionDefinition("Instrument")]
    public class InstrumentCollection : ICollectionFixture<InstrumentFixture>
    {
    }
}
