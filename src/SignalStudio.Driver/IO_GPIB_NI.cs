/*
 * Talks to an instrument over GPIB through the native VISA library (visa32.dll). It opens a
 * resource-manager session and then an instrument session, and sends ASCII commands and IEEE-488.2
 * definite-length binary blocks. Open must succeed first, because it sets m_GPIBopend, and the
 * send methods and the live timeout path check that flag. The timeout lives in m_timeout until a
 * session exists; after that, Open and the IoTimeout property push it to the device. Every native
 * status code goes through PerformErrors, which turns it into a pass/fail bool and, when Debug is
 * on, prints its symbolic name to the console.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace SignalStudio.IO.Driver
{
    partial class IO_GPIB_NI : IO_Interface
    {
        // Completion and Error Codes
        const int VI_SUCCESS = 0;   // defined in visa.h
        /// <summary>
        /// Success codes are positive, so PerformErrors treats them as non-errors even though they
        /// differ from VI_SUCCESS; only their names are printed.
        /// </summary>
        const int VI_SUCCESS_EVENT_EN       = 1073676290;
        const int VI_SUCCESS_EVENT_DIS      = 1073676291;
        const int VI_SUCCESS_QUEUE_EMPTY    = 1073676292;
        const int VI_SUCCESS_TERM_CHAR      = 1073676293;
        const int VI_SUCCESS_MAX_CNT        = 1073676294;
        const int VI_SUCCESS_DEV_NPRESENT   = 1073676413;
        const int VI_SUCCESS_TRIG_MAPPED    = 1073676414;
        const int VI_SUCCESS_QUEUE_NEMPTY   = 1073676416;
        const int VI_SUCCESS_NCHAIN         = 1073676440;
        const int VI_SUCCESS_NESTED_SHARED  = 1073676441;
        const int VI_SUCCESS_NESTED_EXCLUSIVE = 1073676442;
        const int VI_SUCCESS_SYNC           = 1073676443;

        /// <summary>
        /// Warning codes are also positive, so PerformErrors reports them as success (false) and
        /// only logs their names when debugging.
        /// </summary>
        const int VI_WARN_CONFIG_NLOADED    = 1073676407;
        const int VI_WARN_NULL_OBJECT       = 1073676418;
        const int VI_WARN_NSUP_ATTR_STATE   = 1073676420;
        const int VI_WARN_UNKNOWN_STATUS    = 1073676421;
        const int VI_WARN_NSUP_BUF          = 1073676424;

        /// <summary>
        /// Every error code here is negative; PerformErrors decides failure from the sign alone, so
        /// these names serve only the debug message.
        /// </summary>
        const int VI_ERROR_SYSTEM_ERROR     = -1073807360;
        const int VI_ERROR_INV_OBJECT       = -1073807346;
        const int VI_ERROR_RSRC_LOCKED      = -1073807345;
        const int VI_ERROR_INV_EXPR         = -1073807344;
        const int VI_ERROR_RSRC_NFOUND      = -1073807343;
        const int VI_ERROR_INV_RSRC_NAME    = -1073807342;
        const int VI_ERROR_INV_ACC_MODE     = -1073807341;
        const int VI_ERROR_TMO              = -1073807339;
        const int VI_ERROR_CLOSING_FAILED   = -1073807338;
        const int VI_ERROR_INV_DEGREE       = -1073807333;
        const int VI_ERROR_INV_JOB_ID       = -1073807332;
        const int VI_ERROR_NSUP_ATTR        = -1073807331;
        const int VI_ERROR_NSUP_ATTR_STATE  = -1073807330;
        const int VI_ERROR_ATTR_READONLY    = -1073807329;
        const int VI_ERROR_INV_LOCK_TYPE    = -1073807328;
        const int VI_ERROR_INV_ACCESS_KEY   = -1073807327;
        const int VI_ERROR_INV_EVENT        = -1073807322;
        const int VI_ERROR_INV_MECH         = -1073807321;
        const int VI_ERROR_HNDLR_NINSTALLED = -1073807320;
        const int VI_ERROR_INV_HNDLR_REF    = -1073807319;
        const int VI_ERROR_INV_CONTEXT      = -1073807318;
        const int VI_ERROR_NENABLED         = -1073807313;
        const int VI_ERROR_ABORT            = -1073807312;
        const int VI_ERROR_RAW_WR_PROT_VIOL = -1073807308;
        const int VI_ERROR_RAW_RD_PROT_VIOL = -1073807307;
        const int VI_ERROR_OUTP_PROT_VIOL   = -1073807306;
        const int VI_ERROR_INP_PROT_VIOL    = -1073807305;
        const int VI_ERROR_BERR             = -1073807304;
        const int VI_ERROR_INV_SETUP        = -1073807302;
        const int VI_ERROR_QUEUE_ERROR      = -1073807301;	
        const int VI_ERROR_ALLOC            = -1073807300;
        const int VI_ERROR_INV_MASK         = -1073807299;
        const int VI_ERROR_IO               = -1073807298;
        const int VI_ERROR_INV_FMT          = -1073807297;
        const int VI_ERROR_NSUP_FMT         = -1073807295;
        const int VI_ERROR_LINE_IN_USE      = -1073807294;
        const int VI_ERROR_NSUP_MODE        = -1073807290;
        const int VI_ERROR_SRQ_NOCCURRED    = -1073807286;
        const int VI_ERROR_INV_SPACE        = -1073807282;
        const int VI_ERROR_INV_OFFSET       = -1073807279;
        const int VI_ERROR_INV_WIDTH        = -1073807278;
        const int VI_ERROR_NSUP_OFFSET      = -1073807276;
        const int VI_ERROR_NSUP_VAR_WIDTH   = -1073807275;
        const int VI_ERROR_WINDOW_NMAPPED   = -1073807273;
        const int VI_ERROR_RESP_PENDING     = -1073807271;
        const int VI_ERROR_NLISTENERS       = -1073807265;
        const int VI_ERROR_NCIC             = -1073807264;
        const int VI_ERROR_NSYS_CNTLR       = -1073807263;
        const int VI_ERROR_NSUP_OPER        = -1073807257;
        const int VI_ERROR_INTR_PENDING     = -1073807256;
        const int VI_ERROR_ASRL_PARITY      = -1073807254;
        const int VI_ERROR_ASRL_FRAMING     = -1073807253;
        const int VI_ERROR_ASRL_OVERRUN     = -1073807252;
        const int VI_ERROR_TRIG_NMAPPED     = -1073807250;
        const int VI_ERROR_NSUP_ALIGN_OFFSET   = -1073807248;
        const int VI_ERROR_USER_BUF         = -1073807247;
        const int VI_ERROR_RSRC_BUSY        = -1073807246;
        const int VI_ERROR_NSUP_WIDTH       = -1073807242;
        const int VI_ERROR_INV_PARAMETER    = -1073807240;
        const int VI_ERROR_INV_PROT         = -1073807239;
        const int VI_ERROR_INV_SIZE         = -1073807237;
        const int VI_ERROR_WINDOW_MAPPED    = -1073807232;
        const int VI_ERROR_NIMPL_OPER       = -1073807231;
        const int VI_ERROR_INV_LENGTH       = -1073807229;
        const int VI_ERROR_INV_MODE         = -1073807215;

        const int VI_ERROR_SESN_NLOCKED     = -1073807204;
        const int VI_ERROR_MEM_NSHARED      = -1073807203;
        const int VI_ERROR_LIBRARY_NFOUND   = -1073807202;
        const int VI_ERROR_NSUP_INTR        = -1073807201;
        const int VI_ERROR_INV_LINE         = -1073807200;
        const int VI_ERROR_FILE_ACCESS      = -1073807199;
        const int VI_ERROR_FILE_IO          = -1073807198;
        const int VI_ERROR_NSUP_LINE        = -1073807197;
        const int VI_ERROR_NSUP_MECH        = -1073807196;
        const int VI_ERROR_INTF_NUM_NCONFIG = -1073807195;
        const int VI_ERROR_CONN_LOST        = -1073807194;

        /// <summary>
        /// Timeout values accepted by IoTimeout; VI_TMO_DEFAULT seeds m_timeout, so a session
        /// opened without setting IoTimeout gets it.
        /// </summary>
        public const uint VI_TMO_IMMEDIATE = 0x00000000;
        public const uint VI_TMO_INFINITE  = 0xFFFFFFFF;
        public const uint VI_TMO_DEFAULT   = 2000;
        /// <summary>
        /// Longer timeout swapped in only while SendIEEEBlockData transmits a block, then replaced
        /// by the value read back before the transfer.
        /// </summary>
        public const uint VI_TMO_FILETRANSFER = 10000;

        const uint VI_ATTR_TMO_VALUE    = 0x3FFF001A;

        const uint readBufferSize = 256;


        /// <summary>
        /// Native VISA entry points; handles and counts come back through the pointer arguments, so
        /// callers must pin the target fields or locals with fixed before passing their addresses.
        /// </summary>
        [DllImport("visa32.dll", CharSet = CharSet.Auto)]
        static extern unsafe int viOpenDefaultRM(uint* viSession);
        // viSession defaultRM,
        //c++ ptr out  session that Resource Manager Handle.

        [DllImport("visa32.dll", CharSet = CharSet.Auto)]
        static extern unsafe int viOpen(uint viDefaultSession, byte* addr, uint mode, uint timeOut, uint* viSession);
        // out instrSession

        [DllImport("visa32.dll", CharSet = CharSet.Auto)]
        static extern unsafe int viWrite(uint viSession, byte* buf, uint count, uint* retCount);

        /// <summary>
        /// Read counterpart of viWrite: count is the buffer capacity and retCount receives the
        /// number of bytes actually stored.
        /// </summary>
        [DllImport("visa32.dll", CharSet = CharSet.Auto)]
        static extern unsafe int viRead(uint viSession, byte* buf, uint count, uint* retCount);

        [DllImport("visa32.dll", CharSet = CharSet.Auto)]
        static extern int viClose(uint viSession);

        /// <summary>
        /// Reads the device status byte into the ushort that STB points to.
        /// </summary>
        [DllImport("visa32.dll", CharSet = CharSet.Auto)]
        static extern unsafe int viReadSTB(uint viSession, ushort* STB);

        /// <summary>
        /// Attribute setter and getter, both taking the attribute id and a pointer to a uint value.
        /// </summary>
        [DllImport("visa32.dll", CharSet = CharSet.Auto)]
        static extern unsafe int viSetAttribute(uint viSession, uint attrName, uint* AttrValue);

        [DllImport("visa32.dll", CharSet = CharSet.Auto)]
        static extern unsafe int viGetAttribute(uint viSession, uint attrName, uint* AttrValue);

        /// <summary>
        /// Gates every Console.WriteLine in this class, including the status-name dump in
        /// PerformErrors.
        /// </summary>
        bool m_debug = false;

        /// <summary>
        /// Resource-manager session handle written by viOpenDefaultRM; it is passed to viOpen and
        /// closed last in Close.
        /// </summary>
        UInt32 m_defaultRM = 0;
        /// <summary>
        /// Instrument session handle that viOpen writes through a pinned pointer; Close passes it
        /// to viClose.
        /// </summary>
        UInt32 m_vi = 0;

        /// <summary>
        /// Set only from Open's final result and cleared by Close; SendCommand, SendIEEEBlockData
        /// and the IoTimeout accessors test it before touching the device.
        /// </summary>
        bool m_GPIBopend = false;

        /// <summary>
        /// Cached timeout; while no session is open it is the only copy, and Open applies it once
        /// viOpen succeeds.
        /// </summary>
        uint m_timeout = VI_TMO_DEFAULT;


        /// <summary>
        /// The flag already defaults to false; no native call happens until Open.
        /// </summary>
        internal IO_GPIB_NI()
        {
            m_GPIBopend = false;
        }

        /// <summary>
        /// debug
        /// </summary>
        internal override bool Debug
        {
            get { return m_debug; }
            set { m_debug = value; }
        }

        /// <summary>
        /// timeout
        /// </summary>
        internal override uint IoTimeout
        {
            // When open, the getter queries the device and overwrites the cache, so a timeout
            // changed elsewhere (for example left by a block transfer) shows up here; when closed
            // it returns the last stored value.
            get
            {
                if (m_GPIBopend)
                {
                    m_timeout = GetTimeoutInMilisecond();
                }
                return m_timeout;
            }
            set
            {
                // The value is stored first so that, if the port is closed, it is still applied
                // later by Open.
                m_timeout = value;
                if (m_GPIBopend)
                {
                    SetTimeoutInMilisecond(m_timeout);
                }
            }
        }

        /// <summary>
        ///  open device
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        internal override bool Open(string deviceName)
        {
            // Built before the try block, so an exception from ConvertToCStr (such as a character
            // above 255) leaves Open without being caught here; an empty name gives a one-byte
            // array, so CStrAddr[0] still exists.
            byte[] CStrAddr = ConvertToCStr(deviceName);
            int errno = 0;
            bool ret = false;
            try
            {
                if (m_debug)
                {
                    Console.WriteLine("GPIB: open");
                }

                unsafe
                {
                    // m_defaultRM is a field of a heap object, so it must be pinned before its
                    // address goes to native code that writes the session handle into it.
                    fixed (UInt32* defaultRM = &m_defaultRM)
                    {
                        errno = viOpenDefaultRM(defaultRM);
                    }
                }
                // PerformErrors returns true on a negative status, so ret is true for VI_SUCCESS
                // and for positive success or warning codes alike.
                ret = !PerformErrors(errno);

                if (ret)
                {
                    // Starting value for the instrument handle; viOpen overwrites it on success,
                    // and the debug line below prints whatever it holds.
                    m_vi = 0x00010000;

                    unsafe
                    {
                        fixed (UInt32* pvi = &m_vi)
                        {
                            // Pins the null-terminated resource name so the native side can read
                            // it as a C string while viOpen runs.
                            fixed (byte* CAddr = &(CStrAddr[0]))
                            {
                                // Opens the instrument with mode 0 and open-timeout 0 through the
                                // resource manager just obtained; the new session handle lands
                                // directly in m_vi.
                                errno = viOpen(m_defaultRM, CAddr, 0, 0, pvi);
                                ret = !PerformErrors(errno);
                                if (ret)
                                {
                                    // Applies the cached timeout right away so the first command
                                    // already runs with the value set through IoTimeout before
                                    // Open.
                                    SetTimeoutInMilisecond(m_timeout);
                                }
                            }
                        }
                    }

                    if (m_debug)
                    {
                        Console.WriteLine("GPIB:Open:DefaultRM = {0} viSession =  {1}", m_defaultRM, m_vi);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as a missing visa32.dll, are logged and not rethrown; ret keeps
                // whatever it held when the exception was raised.
                Console.WriteLine("GPIB:Open: error {0}", e.Message);
            }

            // The open flag mirrors the result, so a failed Open leaves every send method
            // returning false.
            m_GPIBopend = ret;
            return ret;
        }

        /// <summary>
        ///  close device
        /// </summary>
        internal override void Close()
        {
            //------------------------------ RELEASES RESOURCES -----------------------
            if (m_GPIBopend)
            {
                // The instrument session is closed before the resource manager that created it;
                // status codes from viClose are not checked.
                viClose(m_vi);
                viClose(m_defaultRM);
            }

            if (m_debug)
            {
                Console.WriteLine("GPIB:close");
            }

            // Cleared even when the port was not open, so repeated Close calls make no native
            // calls.
            m_GPIBopend = false;
        }
        
        /// <summary>
        ///  send command
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        internal override bool SendCommand(string str)
        {
            //command
            if (m_GPIBopend == false)
                return false;

            // Empty commands are rejected before the terminator is appended, so a bare "\n" is
            // never sent; a null str throws at this check.
            if (str.Length == 0)
                return false;

            if (m_debug)
            {
                Console.WriteLine("GPIB:SendCommand() {0}", str);
            }
            //______ADD__TERM_CHAR__(TERM = '\n')____
            str = str + "\n";

            bool ret;
            //______WRITE_COMMAND_______
            byte[] buffer = Encoding.ASCII.GetBytes(str.ToCharArray());

            // The command text goes out as ASCII bytes ending in '\n'; Encoding.ASCII replaces any
            // non-ASCII character with '?'.
            ret = SendByteArray(buffer);

            if (m_debug)
            {
                Console.WriteLine("GPIB:SendCommand() Done", str);
            }
            return ret;

        }

        /// <summary>
        /// Send IEEE data to instrument
        /// </summary>
        /// <param name="cmd">data address command</param>
        /// <param name="data">waveform data</param>
        /// <returns></returns>
        internal override bool SendIEEEBlockData(string cmd, byte[] data)
        {
            // Unlike SendCommand, an empty data array is not rejected; it still produces a valid
            // header with zero payload bytes.
            if (m_GPIBopend == false)
                return false;

            bool ret = false;

            // Builds the IEEE-488.2 definite-length header: '#', one digit giving the digit count
            // of the length, then the length. For 1000 bytes, textLen is "1000", its length is 4,
            // and the header is "#41000"; a null data array throws here.
            string textLen = data.Length.ToString();
            string sendText = cmd + "#" + textLen.Length.ToString() + textLen;
            byte[] ieeeText = Encoding.ASCII.GetBytes(sendText.ToCharArray());

            // One extra byte is reserved for the trailing line feed, so the layout is [cmd +
            // header][data][LF]. For cmd of 5 chars and 1000 data bytes, the header adds 6 chars:
            // 11 + 1000 + 1 = 1012 bytes.
            byte[] buffer = new byte[ieeeText.Length + data.Length + 1];
            ieeeText.CopyTo(buffer, 0);
            data.CopyTo(buffer, ieeeText.Length);
            // The terminator goes after the binary payload, so LF bytes inside data cannot be
            // taken as the end of the message as long as the instrument honours the declared
            // length.
            buffer[ieeeText.Length + data.Length] = GPIB_CODE_LF;



            // Saves the device's current timeout, read from the device rather than from m_timeout,
            // and then extends it, since a large block can take longer to write than a command.
            uint saveTimeout = GetTimeoutInMilisecond();
            SetTimeoutInMilisecond(VI_TMO_FILETRANSFER);

            if (m_debug)
            {
                Console.WriteLine("GPIB:SendIEEEBlockData() \"{0}\"", sendText);
            }

            // One write carries the header, the payload and the terminator together.
            ret = SendByteArray(buffer);

            // Restored whether or not the send succeeded, because SendByteArray reports failure
            // through its return value.
            SetTimeoutInMilisecond(saveTimeout);

            if (m_debug)
            {
                Console.WriteLine("GPIB:SendIEEEBlockData() done", sendText);
            }

            return ret;

        }



        /// <summary>
        /// Produces the zero-terminated byte string that viOpen expects for the resource name, one
        /// byte per character.
        /// </summary>
        private byte[] ConvertToCStr(string str)
        {
            //convert to cstring
            int len = str.Length + 1;
            byte[] nullTerminatedCStr = new byte[len];
            int i;
            // Convert.ToByte on a char throws OverflowException for code points above 255;
            // characters 128-255 pass through as single bytes with no encoding step.
            for (i = 0; i < str.Length; i++)
                nullTerminatedCStr[i] = System.Convert.ToByte(str[i]);

            // After the loop i equals str.Length, the last slot, which holds the C string
            // terminator.
            nullTerminatedCStr[i] = 0;

            return nullTerminatedCStr;
        }


        /// <summary>
        /// Returns true when the VISA status is an error (negative) and false otherwise; the switch
        /// only finds a printable name for debug output and does not affect the result.
        /// </summary>
        private bool PerformErrors(int errno)
        {
            string retStatus = "";

            // Each named constant maps to its own name; any value not listed falls to the default
            // label.
            switch (errno)							// select based on error code number
            {
                case VI_ERROR_SYSTEM_ERROR:
                    retStatus = "VI_ERROR_SYSTEM_ERROR";
                    break;
                case VI_ERROR_INV_OBJECT:
                    retStatus = "VI_ERROR_INV_OBJECT";
                    break;
                case VI_ERROR_RSRC_LOCKED:
                    retStatus = "VI_ERROR_RSRC_LOCKED";
                    break;
                case VI_ERROR_INV_EXPR:
                    retStatus = "VI_ERROR_INV_EXPR";
                    break;
                case VI_ERROR_RSRC_NFOUND:
                    retStatus = "VI_ERROR_RSRC_NFOUND";
                    break;
                case VI_ERROR_INV_RSRC_NAME:
                    retStatus = "VI_ERROR_INV_RSRC_NAME";
                    break;
                case VI_ERROR_INV_ACC_MODE:
                    retStatus = "VI_ERROR_INV_ACC_MODE";
                    break;
                case VI_ERROR_TMO:
                    retStatus = "VI_ERROR_TMO";
                    break;
                case VI_ERROR_CLOSING_FAILED:
                    retStatus = "VI_ERROR_CLOSING_FAILED";
                    break;
                case VI_ERROR_INV_DEGREE:
                    retStatus = "VI_ERROR_INV_DEGREE";
                    break;
                case VI_ERROR_INV_JOB_ID:
                    retStatus = "VI_ERROR_INV_JOB_ID";
                    break;
                case VI_ERROR_NSUP_ATTR:
                    retStatus = "VI_ERROR_NSUP_ATTR";
                    break;
                case VI_ERROR_NSUP_ATTR_STATE:
                    retStatus = "VI_ERROR_NSUP_ATTR_STATE";
                    break;
                case VI_ERROR_ATTR_READONLY:
                    retStatus = "VI_ERROR_ATTR_READONLY";
                    break;
                case VI_ERROR_INV_LOCK_TYPE:
                    retStatus = "VI_ERROR_INV_LOCK_TYPE";
                    break;
                case VI_ERROR_INV_ACCESS_KEY:
                    retStatus = "VI_ERROR_INV_ACCESS_KEY";
                    break;
                case VI_ERROR_INV_EVENT:
                    retStatus = "VI_ERROR_INV_EVENT";
                    break;
                case VI_ERROR_INV_MECH:
                    retStatus = "VI_ERROR_INV_MECH";
                    break;
                case VI_ERROR_HNDLR_NINSTALLED:
                    retStatus = "VI_ERROR_HNDLR_NINSTALLED";
                    break;
                case VI_ERROR_INV_HNDLR_REF:
                    retStatus = "VI_ERROR_INV_HNDLR_REF";
                    break;
                case VI_ERROR_INV_CONTEXT:
                    retStatus = "VI_ERROR_INV_CONTEXT";
                    break;
                case VI_ERROR_NENABLED:
                    retStatus = "VI_ERROR_NENABLED";
                    break;
                case VI_ERROR_ABORT:
                    retStatus = "VI_ERROR_ABORT";
                    break;
                case VI_ERROR_RAW_WR_PROT_VIOL:
                    retStatus = "VI_ERROR_RAW_WR_PROT_VIOL";
                    break;
                case VI_ERROR_RAW_RD_PROT_VIOL:
                    retStatus = "VI_ERROR_RAW_RD_PROT_VIOL";
                    break;
                case VI_ERROR_OUTP_PROT_VIOL:
                    retStatus = "VI_ERROR_OUTP_PROT_VIOL";
                    break;
                case VI_ERROR_INP_PROT_VIOL:
                    retStatus = "VI_ERROR_INP_PROT_VIOL";
                    break;
                case VI_ERROR_BERR:
                    retStatus = "VI_ERROR_BERR";
                    break;
                case VI_ERROR_INV_SETUP:
                    retStatus = "VI_ERROR_INV_SETUP";
                    break;
                case VI_ERROR_QUEUE_ERROR:
                    retStatus = "VI_ERROR_QUEUE_ERROR";
                    break;
                case VI_ERROR_ALLOC:
                    retStatus = "VI_ERROR_ALLOC";
                    break;
                case VI_ERROR_INV_MASK:
                    retStatus = "VI_ERROR_INV_MASK";
                    break;
                case VI_ERROR_IO:
                    retStatus = "VI_ERROR_IO";
                    break;
                case VI_ERROR_INV_FMT:
                    retStatus = "VI_ERROR_INV_FMT";
                    break;
                case VI_ERROR_NSUP_FMT:
                    retStatus = "VI_ERROR_NSUP_FMT";
                    break;
                case VI_ERROR_LINE_IN_USE:
                    retStatus = "VI_ERROR_LINE_IN_USE";
                    break;
                case VI_ERROR_NSUP_MODE:
                    retStatus = "VI_ERROR_NSUP_MODE";
                    break;
                case VI_ERROR_SRQ_NOCCURRED:
                    retStatus = "VI_ERROR_SRQ_NOCCURRED";
                    break;
                case VI_ERROR_INV_SPACE:
                    retStatus = "VI_ERROR_INV_SPACE";
                    break;
                case VI_ERROR_INV_OFFSET:
                    retStatus = "VI_ERROR_INV_OFFSET";
                    break;
                case VI_ERROR_INV_WIDTH:
                    retStatus = "VI_ERROR_INV_WIDTH";
                    break;
                case VI_ERROR_NSUP_OFFSET:
                    retStatus = "VI_ERROR_NSUP_OFFSET";
                    break;
                case VI_ERROR_NSUP_VAR_WIDTH:
                    retStatus = "VI_ERROR_NSUP_VAR_WIDTH";
                    break;
                case VI_ERROR_WINDOW_NMAPPED:
                    retStatus = "VI_ERROR_WINDOW_NMAPPED";
                    break;
                case VI_ERROR_RESP_PENDING:
                    retStatus = "VI_ERROR_RESP_PENDING";
                    break;
                case VI_ERROR_NLISTENERS:
                    retStatus = "VI_ERROR_NLISTENERS";
                    break;
                case VI_ERROR_NCIC:
                    retStatus = "VI_ERROR_NCIC";
                    break;
                case VI_ERROR_NSYS_CNTLR:
                    retStatus = "VI_ERROR_NSYS_CNTLR";
                    break;
                case VI_ERROR_NSUP_OPER:
                    retStatus = "VI_ERROR_NSUP_OPER";
                    break;
                case VI_ERROR_INTR_PENDING:
                    retStatus = "VI_ERROR_INTR_PENDING";
                    break;
                case VI_ERROR_ASRL_PARITY:
                    retStatus = "VI_ERROR_ASRL_PARITY";
                    break;
                case VI_ERROR_ASRL_FRAMING:
                    retStatus = "VI_ERROR_ASRL_FRAMING";
                    break;
                case VI_ERROR_ASRL_OVERRUN:
                    retStatus = "VI_ERROR_ASRL_OVERRUN";
                    break;
                case VI_ERROR_TRIG_NMAPPED:
                    retStatus = "VI_ERROR_TRIG_NMAPPED";
                    break;
                case VI_ERROR_NSUP_ALIGN_OFFSET:
                    retStatus = "VI_ERROR_NSUP_ALIGN_OFFSET";
                    break;
                case VI_ERROR_USER_BUF:
                    retStatus = "VI_ERROR_USER_BUF";
                    break;
                case VI_ERROR_RSRC_BUSY:
                    retStatus = "VI_ERROR_RSRC_BUSY";
                    break;
                case VI_ERROR_NSUP_WIDTH:
                    retStatus = "VI_ERROR_NSUP_WIDTH";
                    break;
                case VI_ERROR_INV_PARAMETER:
                    retStatus = "VI_ERROR_INV_PARAMETER";
                    break;
                case VI_ERROR_INV_PROT:
                    retStatus = "VI_ERROR_INV_PROT";
                    break;
                case VI_ERROR_INV_SIZE:
                    retStatus = "VI_ERROR_INV_SIZE";
                    break;
                case VI_ERROR_WINDOW_MAPPED:
                    retStatus = "VI_ERROR_WINDOW_MAPPED";
                    break;
                case VI_ERROR_NIMPL_OPER:
                    retStatus = "VI_ERROR_NIMPL_OPER";
                    break;
                case VI_ERROR_INV_LENGTH:
                    retStatus = "VI_ERROR_INV_LENGTH";
                    break;
                case VI_ERROR_INV_MODE:
                    retStatus = "VI_ERROR_INV_MODE";
                    break;
                case VI_ERROR_SESN_NLOCKED:
                    retStatus = "VI_ERROR_SESN_NLOCKED";
                    break;
                case VI_ERROR_MEM_NSHARED:
                    retStatus = "VI_ERROR_MEM_NSHARED";
                    break;
                case VI_ERROR_LIBRARY_NFOUND:
                    retStatus = "VI_ERROR_LIBRARY_NFOUND";
                    break;
                case VI_ERROR_NSUP_INTR:
                    retStatus = "VI_ERROR_NSUP_INTR";
                    break;
                case VI_ERROR_INV_LINE:
                    retStatus = "VI_ERROR_INV_LINE";
                    break;
                case VI_ERROR_FILE_ACCESS:
                    retStatus = "VI_ERROR_FILE_ACCESS";
                    break;
                case VI_ERROR_FILE_IO:
                    retStatus = "VI_ERROR_FILE_IO";
                    break;
                case VI_ERROR_NSUP_LINE:
                    retStatus = "VI_ERROR_NSUP_LINE";
                    break;
                case VI_ERROR_NSUP_MECH:
                    retStatus = "VI_ERROR_NSUP_MECH";
                    break;
                case VI_ERROR_INTF_NUM_NCONFIG:
                    retStatus = "VI_ERROR_INTF_NUM_NCONFIG";
                    break;
                case VI_ERROR_CONN_LOST:
                    retStatus = "VI_ERROR_CONN_LOST";
                    break;

                //-----------------
                case  VI_SUCCESS:
                    retStatus = "VI_SUCCESS";
                    break;
                case VI_SUCCESS_EVENT_EN:
                    retStatus = "VI_SUCCESS_EVENT_EN";
                    break;
                case VI_SUCCESS_EVENT_DIS:
                    retStatus = "VI_SUCCESS_EVENT_DIS";
                    break;
                case VI_SUCCESS_QUEUE_EMPTY:
                    retStatus = "VI_SUCCESS_QUEUE_EMPTY";
                    break;
                case VI_SUCCESS_TERM_CHAR:
                    retStatus = "VI_SUCCESS_TERM_CHAR";
                    break;
                case VI_SUCCESS_MAX_CNT:
                    retStatus = "VI_SUCCESS_MAX_CNT";
                    break;
                case VI_SUCCESS_DEV_NPRESENT:
                    retStatus = "VI_SUCCESS_DEV_NPRESENT";
                    break;
                case VI_SUCCESS_TRIG_MAPPED:
                    retStatus = "VI_SUCCESS_TRIG_MAPPED";
                    break;
                case VI_SUCCESS_QUEUE_NEMPTY:
                    retStatus = "VI_SUCCESS_QUEUE_NEMPTY";
                    break;
                case VI_SUCCESS_NCHAIN:
                    retStatus = "VI_SUCCESS_NCHAIN";
                    break;
                case VI_SUCCESS_NESTED_SHARED:
                    retStatus = "VI_SUCCESS_NESTED_SHARED";
                    break;
                case VI_SUCCESS_NESTED_EXCLUSIVE:
                    retStatus = "VI_SUCCESS_NESTED_EXCLUSIVE";
                    break;
                case VI_SUCCESS_SYNC:
                    retStatus = "VI_SUCCESS_SYNC";
                    break;

                case VI_WARN_CONFIG_NLOADED:
                    retStatus = "VI_WARN_CONFIG_NLOADED";
                    break;
                case VI_WARN_NULL_OBJECT:
                    retStatus = "VI_WARN_NULL_OBJECT";
                    break;
                case VI_WARN_NSUP_ATTR_STATE:
                    retStatus = "VI_WARN_NSUP_ATTR_STATE";
                    break;
                case VI_WARN_UNKNOWN_STATUS:
                    retStatus = "VI_WARN_UNKNOWN_STATUS";
                    break;
                case VI_WARN_NSUP_BUF:
                    retStatus = "VI_WARN_NSUP_BUF";
                    break;

                // An unlisted code is only labelled here; a negative one still counts as an error
                // and a positive one as success.
                default:
                    retStatus = "Unknown error";
                    break;
            }

            if (m_debug)
            {
                Console.WriteLine("GPIB:IO:Status = {0}", retStatus);            
            }

            // The sign test is what callers rely on. For example, VI_ERROR_TMO (-1073807339) gives
            // true, so Open fails; VI_SUCCESS_TERM_CHAR (positive) gives false, so it counts as
            // success.
            return (errno < 0);
        }
    }
}
