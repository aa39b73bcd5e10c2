/*
 * Does the same transfers as IO_GPIB_AGT over the VISA session in m_vi, but with unsafe blocks
 * inside ordinary methods. Receive reads chunks until the reply no longer fills the buffer, and
 * SendByteArray writes an array in one call. The timeout pair sets or reads the session timeout in
 * milliseconds.
 */
using System;
using System.Text;

namespace SignalStudio.IO.Driver
{
    partial class IO_GPIB_NI
    {
        /// <summary>
        ///  receive response
        /// </summary>
        /// <returns></returns>
        internal override string Receive()
        {
            if (m_GPIBopend == false)
                return "";

            if (m_debug)
            {
                Console.WriteLine("GPIB:Receive()");
            }

            StringBuilder received = new StringBuilder();
            byte[] buffer = new byte[readBufferSize];
            uint retCount = 0;
            int errno;

            // With a 256-byte buffer, a 3007-byte reply takes eleven full reads flagged
            // VI_SUCCESS_MAX_CNT, then a twelfth of 191 bytes that ends the loop.
            do
            {
                unsafe
                {
                    // Pinning keeps the collector from moving the array while viRead writes into
                    // it.
                    fixed (byte* pbuffer = &buffer[0])
                    {
                        errno = viRead(m_vi, pbuffer, readBufferSize, &retCount);
                    }
                }
                // PerformErrors' answer is ignored here, so a failed read still appends whatever
                // retCount reports and returns the text gathered so far.
                PerformErrors(errno);
                received.Append(Encoding.ASCII.GetString(buffer, 0, (int)retCount));
            }
            while (errno == VI_SUCCESS_MAX_CNT);

            if (m_debug)
            {
                Console.WriteLine("GPIB:Receive() \"{0}\" done", received);
            }
            return received.ToString();
        }

        private bool SendByteArray(byte[] buffer)
        {
            uint retCount = 0;
            int errno;

            unsafe
            {
                fixed (byte* pbuffer = &buffer[0])
                {
                    errno = viWrite(m_vi, pbuffer, (uint)buffer.Length, &retCount);
                }
            }

            if (m_debug)
            {
                Console.WriteLine("GPIB:SendByteArray() {0} of {1} bytes", retCount, buffer.Length);
            }
            // The result is the negation of PerformErrors' answer; the written count in retCount
            // is only logged.
            return !PerformErrors(errno);
        }

        private void SetTimeoutInMilisecond(uint timeoutInMilisecond)
        {
            int errno;

            unsafe
            {
                errno = viSetAttribute(m_vi, VI_ATTR_TMO_VALUE, &timeoutInMilisecond);
            }
            // The setter returns nothing, and its status goes only to PerformErrors.
            PerformErrors(errno);

            if (m_debug)
            {
                Console.WriteLine("GPIB:Set timeout to {0}", timeoutInMilisecond);
            }
        }

        private uint GetTimeoutInMilisecond()
        {
            uint timeout = 0;
            int errno;

            unsafe
            {
                errno = viGetAttribute(m_vi, VI_ATTR_TMO_VALUE, &timeout);
            }
            PerformErrors(errno);

            if (m_debug)
            {
                Console.WriteLine("GPIB:timeout is {0} ms", timeout);
            }
            return timeout;
        }
    }
}
