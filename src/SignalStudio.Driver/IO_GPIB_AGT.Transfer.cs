/*
 * Moves bytes over the open VISA session in m_vi. Receive gathers a reply chunk by chunk until the
 * driver stops reporting a full buffer, and SendByteArray writes one array in a single call. The
 * timeout pair sets or reads the session timeout in milliseconds.
 */
using System;
using System.Text;

namespace SignalStudio.IO.Driver
{

    internal partial class IO_GPIB_AGT
    {

        internal override unsafe string Receive()
        {
            // An unopened session returns an empty string without calling VISA.
            if (!this.m_GPIBopend) { return ""; }

            if (this.m_debug)
            {
                Console.WriteLine("GPIB:Receive()");
            }

            StringBuilder received = new StringBuilder();
            byte[] readBuffer = new byte[readBufferSize];
            uint retCount = 0;
            int err;

            // VI_SUCCESS_MAX_CNT means the buffer filled before the reply ended, so another read
            // follows; any other status, errors included, ends the loop after appending its bytes.
            do
            {
                fixed (byte* preadBuffer = &readBuffer[0])
                {
                    err = viRead(this.m_vi, preadBuffer, readBufferSize, &retCount);
                }
                this.PerformErrors(err);
                received.Append(Encoding.ASCII.GetString(readBuffer, 0, (int)retCount));
            }
            while (err == VI_SUCCESS_MAX_CNT);

            if (this.m_debug)
            {
                Console.WriteLine("GPIB:Receive() \"{0}\" done", received);
            }
            return received.ToString();
        }



        private unsafe bool SendByteArray(byte[] writeBuffer)
        {
            uint retCount = 0;
            int err;

            // The array must hold at least one byte, since taking the address of an empty array's
            // first element throws.
            fixed (byte* pwriteBuffer = &writeBuffer[0])
            {
                err = viWrite(this.m_vi, pwriteBuffer, (uint)writeBuffer.Length, &retCount);
            }

            if (this.m_debug)
            {
                Console.WriteLine("GPIB:SendByteArray() {0} of {1} bytes", retCount, writeBuffer.Length);
            }
            // Only the status decides the result; retCount is logged, not compared with the array
            // length.
            return !(this.PerformErrors(err));
        }



        private unsafe void SetTimeoutInMilisecond(uint timeoutInMilisecond)
        {
            int err = viSetAttribute(this.m_vi, VI_ATTR_TMO_VALUE, &timeoutInMilisecond);
            this.PerformErrors(err);

            if (this.m_debug)
            {
                Console.WriteLine("GPIB:Set timeout to {0}", timeoutInMilisecond);
            }
        }

        private unsafe uint GetTimeoutInMilisecond()
        {
            uint timeout = 0;
            int err = viGetAttribute(this.m_vi, VI_ATTR_TMO_VALUE, &timeout);
            this.PerformErrors(err);

            if (this.m_debug)
            {
                Console.WriteLine("GPIB:timeout is {0} ms", timeout);
            }
            return timeout;
        }



    }


}
