namespace SignalStudio.IO
{
    /// <summary>
    /// Direct IO connection handling class.
    /// </summary>
    public class DirectIO
    {
        #region Public

        /// <summary>
        /// Possible insturment connection types
        /// </summary>
        public enum ConnectionType { LAN, GPIB };

        /// <summary>
        /// Constructor of the DirectIO class.
        /// </summary>
        public DirectIO()
        {
            // Same defaults as the field initializers: LAN to host "E4438C", or GPIB board 0,
            // address 19.
            m_connType = ConnectionType.LAN;
            m_gpibBoardNo = 0;
            m_gpibAddress = 19;
            m_lanNameOrIp = "E4438C";
        }

        /// <summary>
        /// Connection type.
        /// </summary>
        public ConnectionType Connection
        {
            get { return m_connType; }
            set { m_connType = value; }
        }

        /// <summary>
        /// Camptured instrument name
        /// </summary>
        public string InstrumentName
        {
            get
            {
                // Builds the VISA-style resource string that OpenConnection uses. For example,
                // board 0 and address 19 give "GPIB0::19::INSTR".
                switch (m_connType)
                {
                    case ConnectionType.GPIB:
                        return "GPIB" + m_gpibBoardNo.ToString() + "::" + m_gpibAddress.ToString() + "::INSTR";
                    case ConnectionType.LAN:
                        return m_lanNameOrIp;
                    // Reached only for a value cast outside the two enum members.
                    default:
                        return "None";
                }
            }
        }

        /// <summary>
        /// GPIB Board Number.
        /// </summary>
        public int GpibBoardNumber
        {
            get { return m_gpibBoardNo; }
            set
            {
                if (m_gpibBoardNo != value)
                {
                    m_gpibBoardNo = value;
                }
            }
        }

        /// <summary>
        /// Gpib Device Address.
        /// </summary>
        public int GpibAddress
        {
            get { return m_gpibAddress; }
            set
            {
                if (m_gpibAddress != value)
                {
                    m_gpibAddress = value;
                }
            }
        }

        /// <summary>
        /// LAN Name or IP.
        /// </summary>
        public string NameOrIp
        {
            get { return m_lanNameOrIp; }
            set
            {
                if (m_lanNameOrIp != value)
                {
                    m_lanNameOrIp = value;
                }
            }
        }

        /// <summary>
        /// Starts instrument communication.
        /// </summary>
        public bool OpenConnection()
        {
            #region force close of already open sockets

            // Any earlier driver is closed before it is replaced, so its link is not left open.
            // The old object is then dropped.
            if (m_io != null)
                CloseConnection();

            #endregion //force close of already open sockets

            string instr;

            bool isOpen;

            switch (m_connType)
            {

            case ConnectionType.GPIB:
                try
                {
                    // Same format as InstrumentName.
                    instr = "GPIB" + m_gpibBoardNo.ToString() + "::" + m_gpibAddress.ToString() + "::INSTR";
                    
                    //try AGT driver
                    m_io = new Driver.IO_GPIB_AGT();
                    // The timeout is set before Open so the driver has it from the first transfer.
                    m_io.IoTimeout = 5000;
                    // If the first driver cannot open the address, the second driver is tried. An
                    // exception from either one ends the attempt with no further fallback.
                    if (!m_io.Open(instr))
                    {
                        m_io = new Driver.IO_GPIB_NI();
                        m_io.IoTimeout = 5000;
                        isOpen = m_io.Open(instr);
                    }
                    else
                        isOpen = true;
                }
                catch
                {
                    // After an exception no driver is kept, so Write returns false and Read
                    // returns an empty string.
                    m_io = null;
                    return false;
                }
                // A driver whose Open returned false is still kept in m_io.
                return isOpen;


            case ConnectionType.LAN:
                try
                {
                    m_io = new Driver.IO_LAN();
                    instr = m_lanNameOrIp;
                    // IO_LAN stores this value while unconnected and applies it to the socket once
                    // Open connects.
                    m_io.IoTimeout = 5000;
                    isOpen = m_io.Open(instr);
                }
                catch
                {
                    m_io = null;
                    return false;
                }
                return isOpen;

            default:
                // No driver is created here, so later Write returns false and Read returns an
                // empty string.
                m_io = null;
                return true;
            }
        }

        /// <summary>
        /// Stops instrument communication.
        /// </summary>
        public void Close()
        {
            CloseConnection();
        }

        /// <summary>
        /// Reserved; performs no action.
        /// </summary>
        public void Clear()
        {
        }




        /// <summary>
        /// Stops instrument communication.
        /// </summary>
        public void CloseConnection()
        {
            // m_io is not cleared, so later calls still reach the closed driver. IO_LAN then
            // refuses them because its connected flag is off.
            if (m_io != null)
                m_io.Close();
        }

        /// <summary>
        /// Sends a command line to the instrument.
        /// </summary>
        /// <param name="cmd">Command to send.</param>
        /// <returns>TRUE if the command was sent.</returns>
        public bool Write(string cmd)
        {
            if (m_io == null)
                return false;
            else
                return m_io.SendCommand(cmd);
        }

        /// <summary>
        /// Sends a query and reads the instrument's response.
        /// </summary>
        /// <param name="cmd">Query command to send.</param>
        /// <returns>Instrument response.</returns>
        public string SendAndGetQuery(string cmd)
        {
            // An empty string is returned for no driver, a failed send and an empty reply alike.
            if (m_io == null)
                return "";
            else
                if (m_io.SendCommand(cmd))
                    return m_io.Receive();
                else
                    return "";
        }

        /// <summary>
        /// Read instrument.
        /// </summary>
        /// <returns>Instrument response.</returns>
        public string Read()
        {
            if (m_io == null)
                return "";
            else
                return m_io.Receive();
        }

        /// <summary>
        /// Sends large binary data to the instrument.
        /// </summary>
        /// <param name="cmd">Prepare command.</param>
        /// <param name="data">Data preparation.</param>
        /// <returns>TRUE if data transfere is succesfull.</returns>
        public bool SendIEEEblock(string cmd, byte[] data)
        {
            if (m_io == null)
                return false;
            else
            {
                // The current timeout is saved and restored afterwards, so only the block transfer
                // gets the longer limit: 10 s on GPIB, 60 s on LAN.
                uint initTimeout = m_io.IoTimeout;
                if (m_connType == ConnectionType.GPIB)
                {
                    m_io.IoTimeout = 10000; // 10 sec
                }
                else
                {
                    m_io.IoTimeout = 60000; //60 sek
                }
                bool retSuccess = m_io.SendIEEEBlockData(cmd, data);
                m_io.IoTimeout = initTimeout;
                return retSuccess;
            }
        }

        #endregion //Public

        #region Private

        private ConnectionType m_connType = ConnectionType.LAN;

        private int m_gpibBoardNo = 0;
        private int m_gpibAddress = 19;
        private string m_lanNameOrIp = "E4438C";

        private Driver.IO_Interface m_io = null;
        
        #endregion //Private

    }
}
