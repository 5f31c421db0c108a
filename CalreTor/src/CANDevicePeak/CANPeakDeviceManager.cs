/*
 * Opens a PEAK CAN channel through the PCAN-Basic library and runs CANopen SDO reads and writes
 * over it, one request at a time. Initialize picks the first PEAK USB channel that opens at 1
 * Mbit/s, and every later call works on the handle it stores. SendSdo uses the command byte of the
 * caller's message to choose SdoRead or SdoWrite. Both build a request for COB-ID 0x600 plus the
 * node and pass it to CanOpenMasterWrite, a polling state machine that writes a frame, sleeps,
 * reads the matching reply and carries on with segmented transfers. Finished upload replies go
 * into a queue that ReadMessages empties under the same lock. A timestamped text file records SDO
 * aborts and read failures until Uninitialize closes it.
 */
using System;

using System.Linq;
using System.Text;
using Peak.Can.Basic;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using CalreTor.Interface;



namespace CANDevicePeak
{
    public class CANPeakDeviceManager
    {
        /// <summary>
        /// Lock shared by SendSdo and ReadMessages, so an SDO exchange and a dequeue never overlap.
        /// Calling SdoRead or SdoWrite directly skips this lock.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Holds upload replies queued by CanOpenMasterWrite until ReadMessages takes them out, in
        /// the order they were queued.
        /// </summary>
        private FrameUsbQueue queueCanMsg = new FrameUsbQueue();
        /// <summary>
        /// Set only when Initialize opens a channel and cleared by Uninitialize and Realese.
        /// IsRunning reports it.
        /// </summary>
        private bool bIsRunning = false;
        
        #region General Functions and Members'
        /// <summary>
        /// PCAN-Basic channel handle used by every read, write, status and reset call. It stays 0
        /// until Initialize succeeds or SetPNPDevice parses one.
        /// </summary>
        private byte m_PcanHandle;
        private TPCANBaudrate m_Baudrate;
        private TPCANType m_HwType;
        private ArrayList m_LastMsgsList;
        private byte[] m_HandlesArray;
        /// <summary>
        /// Debug log for SDO aborts and read errors. It is null after Uninitialize, and every write
        /// checks for null before using it.
        /// </summary>
        private StreamWriter FileLogDebug = null;
        /// <summary>
        /// Configures the data members that are used through
        /// all the sample.
        /// </summary>
        private void InitializeBasicComponents()
        {
            // Creates the list of messages
            //
            m_LastMsgsList = new ArrayList();
            // Creates the handles array
            //
            m_HandlesArray =
                    new byte[] { PCANBasic.PCAN_ISABUS1, PCANBasic.PCAN_ISABUS2, PCANBasic.PCAN_ISABUS3, PCANBasic.PCAN_ISABUS4,
                             PCANBasic.PCAN_ISABUS5, PCANBasic.PCAN_ISABUS6, PCANBasic.PCAN_ISABUS7, PCANBasic.PCAN_ISABUS8,
                             PCANBasic.PCAN_DNGBUS1, PCANBasic.PCAN_PCIBUS1, PCANBasic.PCAN_PCIBUS2,
                             PCANBasic.PCAN_PCIBUS3, PCANBasic.PCAN_PCIBUS4, PCANBasic.PCAN_PCIBUS5, PCANBasic.PCAN_PCIBUS6, PCANBasic.PCAN_PCIBUS7,
                             PCANBasic.PCAN_PCIBUS8, PCANBasic.PCAN_USBBUS1, PCANBasic.PCAN_USBBUS2, PCANBasic.PCAN_USBBUS3, PCANBasic.PCAN_USBBUS4,
                             PCANBasic.PCAN_USBBUS5, PCANBasic.PCAN_USBBUS6, PCANBasic.PCAN_USBBUS7, PCANBasic.PCAN_USBBUS8,
                             PCANBasic.PCAN_PCCBUS1, PCANBasic.PCAN_PCCBUS2};
        }
        
      

        /// <summary>
        /// Sets the PCAN-Basic logging mask on PCAN_NONEBUS, which addresses the library itself
        /// rather than an opened channel, so the mask covers the library's own log. The returned
        /// status is ignored.
        /// </summary>
        private void ConfigureLogFile()
        {
            uint iBuffer;

            // Sets the mask to catch all events
            //
            iBuffer = PCANBasic.LOG_FUNCTION_ALL;
            PCANBasic.SetValue(PCANBasic.PCAN_NONEBUS, TPCANParameter.PCAN_LOG_CONFIGURE, ref iBuffer, sizeof(uint));
        }

      

        /// <summary>
        /// Gets the formatted text for an error
        /// </summary>
        /// <param name="error">The error code</param>
        /// <returns>The error text</returns>
        private string GetFormatedError(TPCANStatus error)
        {
            // GetErrorText fills this 256-character buffer. The language argument 0 leaves the
            // choice of language to the library. If the lookup itself fails, the fallback text
            // prints the status code in hex.
            var strTemp = new StringBuilder(256);

            // Gets the text using the GetErrorText API function
            // If the function success, the translated error is returned. If it fails,
            // a text describing the current error is returned.
            //
            if (PCANBasic.GetErrorText(error, 0, strTemp) != TPCANStatus.PCAN_ERROR_OK)
                return string.Format("An error occurred. Error-code's text ({0:X}) couldn't be retrieved", error);
            else
                return strTemp.ToString();
        }

        /// <summary>
        /// Gets the current status of the message filter
        /// </summary>
        /// <param name="status">Buffer to retrieve the filter's status</param>
        /// <returns>True if the status is on, false otherwise</returns>
        private bool GetFilterStatus(out uint status)
        {
            // Gets the message filter's status
            //
            TPCANStatus stsRes = PCANBasic.GetValue(m_PcanHandle, TPCANParameter.PCAN_MESSAGE_FILTER, out status, sizeof(uint));
            // When the query fails the user sees the error text and the method returns false, and
            // status holds whatever GetValue wrote. Only a true result means status is the filter
            // state.
            if (stsRes != TPCANStatus.PCAN_ERROR_OK)
            {
                MessageBox.Show(GetFormatedError(stsRes));
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Function for formate channel name by channel index for PeakCAN channels
        /// </summary>
        private string FormatChannelName(byte handle)
        {
            TPCANDevice devDevice;
            byte byChannel;

            // Gets the owner device and channel for a
            // PCAN-Basic handle
            //
            devDevice = (TPCANDevice)(handle >> 4);
            // The high nibble of a handle is the device type and the low nibble is the channel.
            // For example, handle 0x51 gives device value 5 and channel 1, and the result ends
            // with "(51h)". SetPNPDevice parses that bracketed part back into a handle.
            byChannel = (byte)(handle & 0xF);

            // Constructs the PCAN-Basic Channel name and return it
            //
            return string.Format("{0} {1} ({2:X2}h)", devDevice, byChannel, handle);
        }
        #endregion

       #region Sample Shows

        /// <summary>
        /// Keeps the latest frame seen for one list row, together with its receive count and the
        /// previous timestamp, so the row can show either the absolute time or the time since the
        /// last frame.
        /// </summary>
        private class MessageStatus
        {
            #region Members

            private TPCANMsg m_Msg;
            private TPCANTimestamp m_TimeStamp;
            private TPCANTimestamp m_oldTimeStamp;
            private int m_iIndex;
            private int m_Count;
            private bool m_bShowPeriod;
            private bool m_bWasChanged;
    
            #endregion

            /// <summary>
            /// The old timestamp starts equal to the new one, so the period shown for the first
            /// frame is 0.0. The count starts at 1 because this frame is the first.
            /// </summary>
            public MessageStatus(TPCANMsg canMsg, TPCANTimestamp canTimestamp, int listIndex)
            {
                m_Msg = canMsg;
                m_TimeStamp = canTimestamp;
                m_oldTimeStamp = canTimestamp;
                m_iIndex = listIndex;
                m_Count = 1;
                m_bShowPeriod = true;
                m_bWasChanged = false;
            }

            /// <summary>
            /// Shifts the current timestamp into m_oldTimeStamp before storing the new one, so
            /// GetTimeString can show the gap between the last two frames. It also marks the row as
            /// changed.
            /// </summary>
            public void Update(TPCANMsg canMsg, TPCANTimestamp canTimestamp)
            {
                m_Msg = canMsg;
                m_oldTimeStamp = m_TimeStamp;
                m_TimeStamp = canTimestamp;
                m_bWasChanged = true;
                m_Count += 1;
            }

            #region Properties

            public TPCANMsg CANMsg { get { return m_Msg; } }
            public TPCANTimestamp Timestamp { get { return m_TimeStamp; } }
            public int Position { get { return m_iIndex; } }
            public string TypeString { get { return GetMsgTypeString(); } }
            public string IdString { get { return GetIdString(); } }
            public string DataString { get { return GetDataString(); } }
            public int Count { get { return m_Count; } }
            public bool ShowingPeriod {
                get { return m_bShowPeriod; }
                set
                {
                    // The XOR is true only when value differs from the current setting, so setting
                    // the same value again does not mark the row as updated.
                    if (m_bShowPeriod ^ value)
                    {
                        m_bShowPeriod = value;
                        m_bWasChanged = true;
                    }
                }
            }
            public bool MarkedAsUpdated
            {
                get { return m_bWasChanged; }
                set { m_bWasChanged = value; }
            }
            public string TimeString { get { return GetTimeString(); } }
            #endregion

            #region Private Methods
            private string GetTimeString()
            {
                double fTime;

                // Converts the timestamp to fractional milliseconds. For example, an old time of
                // 1000 ms 250 µs and a new time of 1010 ms 750 µs give 1010.75 − 1000.25 = 10.5,
                // shown as "10.5" in period mode, or "1010.8" (rounded) in absolute mode.
                fTime = m_TimeStamp.millis + (m_TimeStamp.micros / 1000.0);
                if (m_bShowPeriod)
                    fTime -= (m_oldTimeStamp.millis + (m_oldTimeStamp.micros / 1000.0));

                return fTime.ToString("F1");
            }

            private string GetDataString()
            {
                string strTemp;

                strTemp = "";

                // A remote request carries no data, so only the label is returned. Otherwise each
                // of the first LEN bytes is printed as two hex digits plus a space; data {0x01,
                // 0xAB} with LEN 2 gives "01 AB ".
                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_RTR) == TPCANMessageType.PCAN_MESSAGE_RTR)
                    return "Remote Request";
                else
                    for (int i = 0; i < m_Msg.LEN; i++)
                        strTemp += string.Format("{0:X2} ", m_Msg.DATA[i]);

                return strTemp;
            }

            /// <summary>
            /// Extended IDs print as eight hex digits and standard IDs as three. For example, 0x123
            /// gives "123h".
            /// </summary>
            private string GetIdString()
            {
                // We format the ID of the message and show it
                //
                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_EXTENDED) == TPCANMessageType.PCAN_MESSAGE_EXTENDED)
                    return string.Format("{0:X8}h", m_Msg.ID);
                else
                    return string.Format("{0:X3}h", m_Msg.ID);
            }


            /// <summary>
            /// Combines the frame format with an optional "/RTR" suffix, for example "EXTENDED/RTR"
            /// or "STANDARD".
            /// </summary>
            private string GetMsgTypeString()
            {
                string strTemp;

                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_EXTENDED) == TPCANMessageType.PCAN_MESSAGE_EXTENDED)
                    strTemp = "EXTENDED";
                else
                    strTemp = "STANDARD";

                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_RTR) == TPCANMessageType.PCAN_MESSAGE_RTR)
                    strTemp += "/RTR";

                return strTemp;
            }
            #endregion
        }
        #endregion

        #region CANOPEN

        public enum GETNODEMODE : byte
        {
            INITIALISING = 0x00,
            DISCONNECTED = 0x01,
            CONNECTING = 0x02,
            PREPARING = 0x03,
            STOPPED = 0x04,
            OPERATIONAL = 0x05,
            PREOPERATIONAL = 0x7f

        }

        /// <summary>
        /// These byte values match the CANopen NMT command specifiers: start, stop, enter
        /// pre-operational, reset node and reset communication.
        /// </summary>
        public enum SETNODEMODE : byte
        {
            OPMODE = 0x01,
            STOP = 0x02,
            PREOP = 0x80,
            RESETNODE = 0x81,
            RESETCOMM = 0x82

        }



        #endregion




        /// <summary>
        /// Builds the handle table and opens the debug log at construction, so the log exists
        /// before Initialize. Initialize only creates a new log if this one has been closed and set
        /// to null.
        /// </summary>
        public CANPeakDeviceManager()
        {
            InitializeBasicComponents();
            DateTime dtTimeEnd = System.DateTime.Now;
            // Hour, minute and second are not zero-padded, so 9:05:03 gives
            // "LogDebugFile_9h5m3s.txt". The relative path puts the file in the process's current
            // directory.
            string filename = "LogDebugFile_" + dtTimeEnd.Hour + "h" + dtTimeEnd.Minute + "m" + dtTimeEnd.Second + "s" + ".txt";
            FileLogDebug = new StreamWriter(filename);
            uint iBitrateFD = 1;
            
            // m_PcanHandle is still 0 here, because no channel has been chosen yet. Initialize
            // enables bus-off auto reset again on the channel it opens.
            var result = PCANBasic.SetValue(m_PcanHandle, TPCANParameter.PCAN_BUSOFF_AUTORESET, ref iBitrateFD, sizeof(uint));
          

        }


        /// <summary>
        /// Releases the channel and closes the log. FileLogDebug is set to null so a later
        /// Initialize opens a fresh log file instead of writing to a closed one.
        /// </summary>
        public void Uninitialize()
        {
            // Releases a current connected PCAN-USB Channel
            //
            bIsRunning = false;
            TPCANStatus stsResult = PCANBasic.Uninitialize(m_PcanHandle);
            if (FileLogDebug != null && FileLogDebug.BaseStream != null)
            {
                FileLogDebug.Close();
                FileLogDebug = null;
            }
           
        }

        /// <summary>
        /// Disposes the given Vector CAN object
        /// </summary>
        /// <param name="Obj">The object to be disposed</param>
        private void DisposeVciObject(object Obj)
        {
            // Disposes Obj only when it implements IDisposable. Setting the parameter to null
            // affects only the local copy, not the caller's reference.
            if (Obj != null)
            {
                var objDisposable = Obj as IDisposable;
                if (objDisposable != null)
                {
                    objDisposable.Dispose();
                    Obj = null;
                }
            }

            // A closed StreamWriter reports a null BaseStream, so this check closes the log only
            // if it is still open. Unlike Uninitialize, this method leaves FileLogDebug pointing
            // at the closed writer.
            if (FileLogDebug.BaseStream != null)
                FileLogDebug.Close();

        }

        public void SetPNPDevice(String PNP)
        {

            String Str = PNP;
            // Takes the two characters after the first '(' and parses them as hex. For example,
            // "PCAN_USB 1 (51h)" yields "51", giving handle 0x51. A string without '(' is read
            // from its first two characters, and a string too short for two characters throws.
            Str = Str.Substring(Str.IndexOf('(') + 1, 2);
            m_PcanHandle = Convert.ToByte(Str, 16);
            bool bDebug = (m_PcanHandle <= PCANBasic.PCAN_DNGBUS1);
        }

        public void SetBaudRate(int SelectBaudRate)
        {
            // Maps list index 0-13 to bit rates, fastest first: 0 is 1 Mbit/s and 13 is 5 kbit/s.
            // Any other index leaves m_Baudrate unchanged.
            switch (SelectBaudRate)
            {
                case 0:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_1M;
                    break;

                case 1:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_800K;
                    break;

                case 2:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_500K;
                    break;

                case 3:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_250K;
                    break;

                case 4:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_125K;
                    break;

                case 5:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_100K;
                    break;

                case 6:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_95K;
                    break;

                case 7:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_83K;
                    break;

                case 8:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_50K;
                    break;

                case 9:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_47K;
                    break;

                case 10:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_33K;
                    break;

                case 11:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_20K;
                    break;

                case 12:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_10K;
                    break;

                case 13:
                    m_Baudrate = TPCANBaudrate.PCAN_BAUD_5K;
                    break;

                default:
                    break;
            }
        }

        public void SelectHWType(int HwType)
        {
            // Maps index 0-6 to the ISA and dongle hardware types. Any other index leaves m_HwType
            // unchanged.
            switch (HwType)
            {
                case 0:
                    m_HwType = TPCANType.PCAN_TYPE_ISA;
                    break;

                case 1:
                    m_HwType = TPCANType.PCAN_TYPE_ISA_SJA;
                    break;

                case 2:
                    m_HwType = TPCANType.PCAN_TYPE_ISA_PHYTEC;
                    break;

                case 3:
                    m_HwType = TPCANType.PCAN_TYPE_DNG;
                    break;

                case 4:
                    m_HwType = TPCANType.PCAN_TYPE_DNG_EPP;
                    break;

                case 5:
                    m_HwType = TPCANType.PCAN_TYPE_DNG_SJA;
                    break;

                case 6:
                    m_HwType = TPCANType.PCAN_TYPE_DNG_SJA_EPP;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// initialise peak can
        /// </summary>
        public TPCANStatus Initialize()
        {
            TPCANStatus stsResult = TPCANStatus.PCAN_ERROR_UNKNOWN;
            // These assignments overwrite any earlier SetBaudRate or SelectHWType choice, and each
            // channel below is opened with PCAN_BAUD_1M directly.
            m_Baudrate = TPCANBaudrate.PCAN_BAUD_1M;
            m_HwType = 0;
            DateTime dtTimeEnd = System.DateTime.Now;
            string filename= "LogDebugFile_" + dtTimeEnd.Hour + "h" + dtTimeEnd.Minute + "m" + dtTimeEnd.Second + "s" + ".txt";
            // A new log is created only when none exists, which is after Uninitialize has closed
            // and cleared the previous one.
            if (FileLogDebug == null)
                FileLogDebug = new StreamWriter(filename);


            try
            {
                // Tries the USB handles from USBBUS1 to USBBUS8 in order, and the first one that
                // opens becomes m_PcanHandle. An adapter already opened by another application
                // fails here, and the loop moves on to the next handle.
                for (int i = PCANBasic.PCAN_USBBUS1; i <= PCANBasic.PCAN_USBBUS8; i++)
                {
                    stsResult = PCANBasic.Initialize((byte)i, TPCANBaudrate.PCAN_BAUD_1M, 0, 0, 0);

                    if (stsResult == TPCANStatus.PCAN_ERROR_OK)
                    {
                        m_PcanHandle = (byte)i;
                        uint iAutoReset = 1;
                        // Turns on automatic recovery from bus-off on the opened channel.
                        PCANBasic.SetValue(m_PcanHandle, TPCANParameter.PCAN_BUSOFF_AUTORESET, ref iAutoReset, sizeof(uint));
                        bIsRunning = true;
                        return stsResult;
                    }
                    else if ((i == PCANBasic.PCAN_USBBUS8) && (stsResult != TPCANStatus.PCAN_ERROR_OK))
                    {
                        // When even USBBUS8 fails, the user is told and Environment.Exit(0) ends
                        // the whole process, so the return below it is not reached in practice.
                        MessageBox.Show("Not Found USB PCAN Device");
                        System.Environment.Exit(0);
                        return stsResult;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while opening, such as the PCAN-Basic library failing to load, also
                // shows the details and terminates the process.
                MessageBox.Show(ex.ToString());
                System.Environment.Exit(0);
                return stsResult;
            }

            return stsResult;
        }

        /// <summary>
        /// returns true if machine is running
        /// </summary>
        public bool IsRunning()
        {
            return this.bIsRunning;
        }


        /// <summary>
        /// uninitialise the machine
        /// </summary>
        private void Realese()
        {
            // Same release as Uninitialize, but the debug log stays open.
            PCANBasic.Uninitialize(m_PcanHandle);
            this.bIsRunning = false;
        }

        

        /// <summary>
        /// returns the driver version and the software version as a string
        /// </summary>
        public string GetVersion()
        {
            // Reads the API version and then the channel version into the same buffer. Either
            // failure returns the formatted error text. On success a single space is returned, and
            // the version text is not part of the result.
            TPCANStatus stsResult;
            StringBuilder strTemp = new StringBuilder(256);

            // Gets the info using the PEAKCAN driver API
            //
            stsResult = PCANBasic.GetValue(PCANBasic.PCAN_NONEBUS, TPCANParameter.PCAN_API_VERSION, strTemp, 256);
            if (stsResult == TPCANStatus.PCAN_ERROR_OK)
            {
                // Gets the info using the channel handle
                //
                stsResult =
                    PCANBasic.GetValue(m_PcanHandle, TPCANParameter.PCAN_CHANNEL_VERSION, strTemp, 256);
                if (stsResult == TPCANStatus.PCAN_ERROR_OK)
                {
                    // Split the text by the "new line" value and get all the text lines
                    //
                    string[] strArrayTemp = strTemp.ToString().Split('\n');
                    for (int i = 0; i < strArrayTemp.Length; i++)
                    {
                        // Skip this line if is empty
                        //
                        if (strArrayTemp[i] == "")
                            continue;
                    }
                }
            }

            // If an error ocurred, the error is returned
            //
            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
                return GetFormatedError(stsResult);
            else
                return " ";
        }

        public TPCANStatus GetCardStatus(byte Channel)
        {

            // Queries the channel passed in, not m_PcanHandle, so the caller can check any handle.
            return PCANBasic.GetStatus(Channel);
        }

        /// <summary>
        /// Runs one complete SDO exchange over m_PcanHandle. It sends the initiate frame, then
        /// loops through numbered states until state 1000: writing, sleeping, reading the reply
        /// from COBID − 0x80, and for segmented transfers sending one segment and waiting for one
        /// reply per step. Completed uploads are queued for ReadMessages. Values supplies the data
        /// for a segmented download. The return value is the status of the last Read or Write call,
        /// cast to UInt32.
        /// </summary>
        private UInt32 CanOpenMasterWrite(UInt32 COBID, byte LENGTH,
          Boolean RTR, byte[] data,UInt16 wIndex, Byte u8SubIndex, UInt16 nPage,
          byte[] Values)
        {
            TPCANMsg msdRead, msgToSend;
            TPCANStatus stsResult = TPCANStatus.PCAN_ERROR_OK;
            TPCANTimestamp Timestamp;

            // Serves as the upload reassembly buffer and as the source for download segments.
            // Values must hold at least LENGTH bytes, and LENGTH must not exceed the 100 bytes of
            // this buffer.
            byte[] ReadValues = new byte[100];

            UInt16 nTotalIndex = 0;

            msgToSend = new TPCANMsg();
            msgToSend.DATA = new byte[8];
            msgToSend.ID = COBID;
            msgToSend.LEN = 8;
            msgToSend.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;
            if (Values != null)
            {
                for (int i = 0; i < LENGTH; i++)
                    ReadValues[i] = Values[i];
            }

            // An RTR frame sends no payload. Otherwise all 8 bytes of data are copied, so data
            // must have at least 8 entries.
            if (RTR)
            {
                msgToSend.MSGTYPE |= TPCANMessageType.PCAN_MESSAGE_RTR;
            }
            else
            {
                for (int i = 0; i < msgToSend.LEN; i++)
                {
                    msgToSend.DATA[i] = data[i];
                }
            }


            // Empties the receive queue until Read returns a non-OK status, such as an empty
            // queue. This discards stale frames so the next read returns a reply to this request
            // rather than older traffic.
            do
            {
                stsResult = PCANBasic.Read(m_PcanHandle, out msdRead, out Timestamp);

            } while (stsResult == TPCANStatus.PCAN_ERROR_OK);

            // Delay between writing a frame and reading its reply: 8 ms after the initiate frame,
            // and 10 ms once segments start (states 3 and 6 set it).
            int iSleepTime = 8;
            bool Toggle = false;

            short iState = 0;
            UInt32 nTemp = 0, nPending = 0;
            bool bEnd = false;

            nTotalIndex = 0;
            // There is no timeout counter: the loop ends only when a state sets 1000, which
            // happens on completion, an abort, a failed Write in states 3 or 6, or a Read that
            // finds no matching frame.
            do
            {
                switch (iState)
                {
                    // The status from this Write is overwritten by the Read in state 2 without
                    // being checked.
                    case 0:
                        {
                            //Send data
                            stsResult = PCANBasic.Write(m_PcanHandle, ref msgToSend);
                            iState = 1;
                        }
                        break;
                    case 1:
                        {
                            Thread.Sleep(iSleepTime);
                            iState = 2;
                        }
                        break;
                    case 2:
                        {
                            //Read buffer message
                            // Frames that are not this node's SDO reply (COB-ID 0x580 + node), such as
                            // another node's heartbeat or a PDO, are skipped. States 5 and 8 do the same.
                            do
                            {
                                stsResult = PCANBasic.Read(m_PcanHandle, out msdRead, out Timestamp);
                            } while (stsResult == TPCANStatus.PCAN_ERROR_OK && msdRead.ID != COBID - 0x80);
                            // A non-OK status here means no frame from the node's reply ID was
                            // queued after the sleep, and the else branch logs it and stops.
                            if (stsResult == TPCANStatus.PCAN_ERROR_OK)
                            {
                                // 0x80 in byte 0 is the SDO abort command. It goes to the else
                                // branch, which logs the node ID (ID & 127) and the eight data
                                // bytes.
                                if (msdRead.DATA[0] != 0x80)
                                {
                                    bool bDownloadResponse = ((msdRead.DATA[0] & 0x60) == 0x60);
                                    // sdo read request
                                    if ((msdRead.DATA[0] & 0x40) == 0x40)
                                    {
                                        // Bit 0 (s) marks an indicated size, bit 1 (e) an
                                        // expedited transfer.
                                        bool sizeIndicated = System.Convert.ToBoolean((msdRead.DATA[0] & 0x01));
                                        bool expeditedTransfer = ((msdRead.DATA[0] & 0x02) == 0x02);

                                        // An expedited upload reply holds the value in bytes 4-7
                                        // of this frame. The whole frame is queued with the
                                        // request's index, subindex and page, marked as a read,
                                        // and the exchange ends.
                                        if (sizeIndicated & expeditedTransfer)
                                        {
                                            // (DATA[0] & 0x0C) >> 2 is the count of unused bytes
                                            // among 4-7. For reply 0x4B it is 2, so the value
                                            // occupies bytes 4-5.
                                            nTemp = System.Convert.ToUInt16((msdRead.DATA[0] & (3 << 2)) >> 2);
                                            msdRead.wIndex = wIndex;
                                            msdRead.u8SubIndex = u8SubIndex;
                                            msdRead.nPageActive = nPage;
                                            msdRead.u8IsReadMsg = 1;
                                            queueCanMsg.AddToQueue(msdRead);

                                            iState = 1000;
                                        }
                                        // A segmented upload reply (0x41) gives the object size in
                                        // bytes 4-7, read with BitConverter in host byte order. A
                                        // 20-byte object gives nPending = 20 / 7 + 1 = 3. State 3
                                        // then requests segments.
                                        if (sizeIndicated & !expeditedTransfer)
                                        {
                                            // read data till transfer end.
                                            nTemp = System.BitConverter.ToUInt32(msdRead.DATA, 4);
                                            nPending = nTemp / 7;
                                            nPending++;
                                            iState = 3;
                                        }
                                    }
                                    // Download response with LENGTH >= 8: the node accepted a
                                    // segmented download initiate (0x21), so data segments follow,
                                    // starting in state 6 with toggle clear. This block runs after
                                    // the 0x40 check above; since 0x60 also matches 0x40, both
                                    // branches can set iState on the same reply. For an expedited
                                    // download (LENGTH 1-4) the response confirms the write and
                                    // ends the transfer.
                                    if (bDownloadResponse && LENGTH >= 8)
                                    {
                                        nTemp = LENGTH;
                                        Toggle = false;
                                        bEnd = false;
                                        iState = 6;
                                    }
                                    else if (bDownloadResponse)
                                        iState = 1000;
                                }
                                else
                                {
                                    // Timestamp with millisecond resolution, used in the log line
                                    // for this abort.
                                    DateTime dtTimeEnd = System.DateTime.Now;
                                    string saveEndTimeStr = dtTimeEnd.Hour + "h" + dtTimeEnd.Minute + "m" + dtTimeEnd.Second + "s" + dtTimeEnd.Millisecond + "ms";
                                    if (FileLogDebug != null)
                                    {
                                        FileLogDebug.WriteLine("{0:X2} :: {1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}:{6:X2}:{7:X2}:{8:X2} -> {9} ",
                                                      msdRead.ID & 127, msdRead.DATA[0], msdRead.DATA[1], msdRead.DATA[2], msdRead.DATA[3], msdRead.DATA[4],
                                                      msdRead.DATA[5], msdRead.DATA[6], msdRead.DATA[7], saveEndTimeStr);
                                        FileLogDebug.Flush();
                                    }
                                    iState = 1000;
                                }
                            }
                            else
                            {
                                // The read error is logged with the status name and a timestamp,
                                // and the exchange stops.
                                DateTime dtTimeEnd = System.DateTime.Now;
                                string saveEndTimeStr = dtTimeEnd.Hour + "h" + dtTimeEnd.Minute + "m" + dtTimeEnd.Second + "s" + dtTimeEnd.Millisecond + "ms";
                                if (FileLogDebug != null)
                                    FileLogDebug.WriteLine("Error Send Read Message -> " + stsResult.ToString() + "\t" + saveEndTimeStr);

                                iState = 1000;
                            }
                        }
                        break;
                    case 3:
                        {
                            msgToSend.ID = COBID;
                            // Segment requests use LENGTH as the frame length. SdoRead passes 8.
                            msgToSend.LEN = LENGTH;
                            msgToSend.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;
                            UInt16 uTemp = System.Convert.ToUInt16(Toggle);
                            uTemp = (UInt16)(uTemp + 6);
                            // Builds the upload segment request: (toggle + 6) << 4 is 0x60 with
                            // toggle clear and 0x70 with toggle set. Bytes 1-7 are zero.
                            msgToSend.DATA[0] = System.Convert.ToByte(uTemp << 4);
                            for (int i = 1; i < 8; i++)
                                msgToSend.DATA[i] = 0;

                            iSleepTime = 10;
                            stsResult = PCANBasic.Write(m_PcanHandle, ref msgToSend);
                            if (stsResult == TPCANStatus.PCAN_ERROR_OK)
                            {
                                iState = 4;
                            }
                            else
                            {
                                iState = 1000;
                            }
                        }
                        break;
                    case 4:
                        {
                            Thread.Sleep(iSleepTime);
                            iState = 5;
                        }
                        break;
                    case 5:
                        {
                            // Toggle is flipped before the reply is examined, so the next request
                            // in state 3 carries the opposite toggle bit. The reply's own toggle
                            // bit is not compared.
                            Toggle = !Toggle;
                            do
                            {
                                stsResult = PCANBasic.Read(m_PcanHandle, out msdRead, out Timestamp);
                            } while (stsResult == TPCANStatus.PCAN_ERROR_OK && msdRead.ID != COBID - 0x80);
                            if (stsResult == TPCANStatus.PCAN_ERROR_OK)
                            {
                                if (msdRead.DATA[0] != 0x80)
                                {
                                    // (DATA[0] & 0x0E) >> 1 counts the unused bytes at the end of
                                    // the segment, and bit 0 marks the last segment. Non-final
                                    // segments always carry 7 bytes.
                                    int nNoData = System.Convert.ToInt32(msdRead.DATA[0] & 14);
                                    nNoData >>= 1;
                                    bool lastSegment = ((msdRead.DATA[0] & 0x01) == 0x01);
                                    int nSegmentBytes = lastSegment ? (7 - nNoData) : 7;

                                    // Stops before any byte is written past the 100-byte
                                    // ReadValues buffer. The log records how many bytes had been
                                    // collected.
                                    if (nTotalIndex + nSegmentBytes > ReadValues.Length)
                                    {
                                        DateTime dtTimeEnd = System.DateTime.Now;
                                        string saveEndTimeStr = dtTimeEnd.Hour + "h" + dtTimeEnd.Minute + "m" + dtTimeEnd.Second + "s" + dtTimeEnd.Millisecond + "ms";
                                        if (FileLogDebug != null)
                                        {
                                            FileLogDebug.WriteLine("Error Read Segment Exceeds Buffer -> " + nTotalIndex.ToString() + "\t" + saveEndTimeStr);
                                            FileLogDebug.Flush();
                                        }
                                        iState = 1000;
                                    }
                                    else if (!lastSegment)
                                    {
                                        for (int i = 1; i < 8; i++)
                                        {
                                            ReadValues[nTotalIndex] = msdRead.DATA[i];
                                            nTotalIndex++;
                                        }
                                        iState = 3;
                                    }
                                    else
                                    {
                                        // Example: a 10-byte object arrives as 7 bytes and then a
                                        // last segment 0x19 (toggle 1, n = 4, last), whose 7 − 4 =
                                        // 3 bytes bring nTotalIndex to 10.
                                        for (int i = 1; i <= (7 - nNoData); i++)
                                        {
                                            ReadValues[nTotalIndex] = msdRead.DATA[i];
                                            nTotalIndex++;
                                        }

                                        // Copies as many collected bytes as msdRead.arrValue can
                                        // hold. Any extra bytes stay only in ReadValues.
                                        for (int k = 0; k < nTotalIndex && k < msdRead.arrValue.Length; k++)
                                            msdRead.arrValue[k] = ReadValues[k];

                                        msdRead.wIndex = wIndex;
                                        msdRead.u8SubIndex = u8SubIndex;
                                        msdRead.nPageActive = nPage;
                                        msdRead.u8IsReadMsg = 1;
                                        // Stores one less than the byte count, so the 10-byte
                                        // example above records 9. A reply with zero bytes would
                                        // make this conversion throw.
                                        msdRead.nNumBytesRead = System.Convert.ToUInt16(nTotalIndex - 1);
                                        queueCanMsg.AddToQueue(msdRead);
                                        iState = 1000;
                                    }
                                }
                                else
                                {
                                    DateTime dtTimeEnd = System.DateTime.Now;
                                    string saveEndTimeStr = dtTimeEnd.Hour + "h" + dtTimeEnd.Minute + "m" + dtTimeEnd.Second + "s" + dtTimeEnd.Millisecond + "ms";
                                    if (FileLogDebug != null)
                                    {
                                        FileLogDebug.WriteLine("{0:X2} :: {1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}:{6:X2}:{7:X2}:{8:X2} -> {9} ",
                                                      msdRead.ID & 127, msdRead.DATA[0], msdRead.DATA[1], msdRead.DATA[2], msdRead.DATA[3], msdRead.DATA[4],
                                                      msdRead.DATA[5], msdRead.DATA[6], msdRead.DATA[7], saveEndTimeStr);
                                        FileLogDebug.Flush();
                                    }
                                    iState = 1000;
                                }
                            }
                            else
                            {

                                DateTime dtTimeEnd = System.DateTime.Now;
                                string saveEndTimeStr = dtTimeEnd.Hour + "h" + dtTimeEnd.Minute + "m" + dtTimeEnd.Second + "s" + dtTimeEnd.Millisecond + "ms";
                                if (FileLogDebug != null)
                                    FileLogDebug.WriteLine("Error Send Read Message -> " + stsResult.ToString() + "\t" + saveEndTimeStr);

                                iState = 1000;
                            }
                        }
                        break;
                    case 6:
                        {
                            msgToSend.ID = COBID;
                            msgToSend.LEN = 8;
                            msgToSend.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;

                            UInt16 uTemp = System.Convert.ToUInt16(Toggle);

                            // Download segment command byte: the toggle in bit 4, giving 0x00 or
                            // 0x10. The last-segment branch below replaces it.
                            msgToSend.DATA[0] = System.Convert.ToByte(uTemp << 4);

                            // With 7 or fewer bytes left, this is the final segment. Unused
                            // positions are zeroed and bEnd makes state 8 finish after the reply.
                            if (nTemp <= 7)
                            {
                                //move data from queue to array
                                for (UInt32 i = 1; i <= nTemp; i++)
                                    msgToSend.DATA[(int)i] = ReadValues[nTemp - i];

                                for (UInt32 i = nTemp + 1; i <= 7; i++)
                                    msgToSend.DATA[(int)i] = 0;

                                // The final command byte is bit 0 (last) ORed with the unused
                                // count shifted left by 1 and the toggle. With 3 bytes left and
                                // toggle set: 1 | (4 << 1) | 0x10 = 0x19.
                                UInt32 NoDataBytes = ((UInt32)((1 | ((7 - nTemp) << 1)) | System.Convert.ToByte(uTemp << 4)));
                                msgToSend.DATA[0] = System.Convert.ToByte(NoDataBytes);
                                bEnd = true;
                            }
                            else
                            {
                                // Bytes are taken from the end of ReadValues backwards. With
                                // LENGTH 10, the first segment sends ReadValues[9] down to
                                // ReadValues[3], and the final one sends ReadValues[2] down to
                                // ReadValues[0].
                                for (UInt32 i = 1; i <= 7; i++)
                                    msgToSend.DATA[(int)i] = ReadValues[nTemp - i];
                            }
                            // After the final segment this unsigned subtraction wraps, but bEnd
                            // stops the loop before nTemp is read again.
                            nTemp = nTemp - 7;

                            iSleepTime = 10;
                            stsResult = PCANBasic.Write(m_PcanHandle, ref msgToSend);

                            if (stsResult == TPCANStatus.PCAN_ERROR_OK)
                            {
                                iState = 7;
                            }
                            else
                            {
                                iState = 1000;
                            }

                        }
                        break;
                    case 7:
                        {
                            Thread.Sleep(iSleepTime);
                            iState = 8;
                        }
                        break;
                    case 8:
                        {
                            // Flipped after each acknowledged segment, so consecutive segments
                            // built in state 6 alternate between toggle 0 and toggle 1.
                            Toggle = !Toggle;

                            do
                            {
                                stsResult = PCANBasic.Read(m_PcanHandle, out msdRead, out Timestamp);
                            } while (stsResult == TPCANStatus.PCAN_ERROR_OK && msdRead.ID != COBID - 0x80);
                            if (stsResult == TPCANStatus.PCAN_ERROR_OK)
                            {
                                if (msdRead.DATA[0] != 0x80)
                                {
                                    // Any reply from the node other than an abort counts as the
                                    // segment acknowledgement.
                                    if (bEnd == true)
                                        iState = 1000;
                                    else
                                        iState = 6;
                                }
                                else
                                {
                                    DateTime dtTimeEnd = System.DateTime.Now;
                                    string saveEndTimeStr = dtTimeEnd.Hour + "h" + dtTimeEnd.Minute + "m" + dtTimeEnd.Second + "s" + dtTimeEnd.Millisecond + "ms";
                                    if (FileLogDebug != null)
                                        FileLogDebug.WriteLine("{0:X2} :: {1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}:{6:X2}:{7:X2}:{8:X2} -> {9} ",
                                                    msdRead.ID & 127, msdRead.DATA[0], msdRead.DATA[1], msdRead.DATA[2], msdRead.DATA[3], msdRead.DATA[4],
                                                    msdRead.DATA[5], msdRead.DATA[6], msdRead.DATA[7], saveEndTimeStr);

                                    iState = 1000;
                                }
                            }
                            else
                            {
                                DateTime dtTimeEnd = System.DateTime.Now;
                                string saveEndTimeStr = dtTimeEnd.Hour + "h" + dtTimeEnd.Minute + "m" + dtTimeEnd.Second + "s" + dtTimeEnd.Millisecond + "ms";
                                if (FileLogDebug != null)
                                {
                                    FileLogDebug.WriteLine("Error Send Read Message -> " + stsResult.ToString() + "\t" + saveEndTimeStr);
                                    FileLogDebug.Flush();
                                }
                                iState = 1000;
                            }
                        }
                        break;
                    case 1000:
                        break;
                }

            } while (iState != 1000);
            // On normal completion this is the OK status of the last Read, so a non-zero value
            // means the exchange stopped on a failed Read or Write.
            return (UInt32)stsResult;
        }


        /// <summary>
        /// Each wrapper passes one SETNODEMODE value, cast to a byte, to setMode for the given
        /// node.
        /// </summary>
        public UInt32 setOPmode(byte nNode)
        {
            return setMode(nNode, (byte)SETNODEMODE.OPMODE);
        }

        public UInt32 setSTOPmode(byte nNode)
        {
            return setMode(nNode, (byte)SETNODEMODE.STOP);
        }
        public UInt32 setPREOPmode(byte nNode)
        {
            return setMode(nNode, (byte)SETNODEMODE.PREOP);
        }

        public UInt32 setRESETNODEmode(byte nNode)
        {
            return setMode(nNode, (byte)SETNODEMODE.RESETNODE);
        }

        public UInt32 setMode(byte nNode, byte Mode)
        {
            UInt32 StatusRead = 0;
            byte[] downloadValues = new byte[2];
            downloadValues[0] = Mode;
            downloadValues[1] = nNode;

            return StatusRead;
        }


        public UInt32 getOPmode(byte nNode)
        {
            UInt32 StatusRead = 0;
           
            byte[] Values = new byte[8];
            UInt32 COBID = 0x700u + nNode;

            byte GetMode = 0;

            return StatusRead;
        }


        /// <summary>
        /// Routes on bit 0x40 of the caller's byte 0 first, so a byte with both 0x40 and 0x20 set
        /// (such as 0x60) goes to SdoRead. A byte with neither bit set returns 0xffff and sends
        /// nothing. The whole exchange runs inside the lock.
        /// </summary>
        public UInt32 SendSdo(TPCANMsg msg)
        {
            UInt32 uRes = 0xffff;
            lock (sync)
            {

                if ((msg.DATA[0] & 0x40) == 0x40)
                {
                    return (SdoRead(msg));
                }
                else if ((msg.DATA[0] & 0x20) == 0x20)
                {
                    return (SdoWrite(msg));
                }
            }
            return uRes;
        }

         public UInt32 SdoRead(TPCANMsg msg)
         {
             UInt32 ret = 0;
             byte[] downloadValues = new byte[8];

             // msg.ID holds the node number, not a COB-ID. For example, node 5 gives request
             // COB-ID 0x605, and CanOpenMasterWrite reads replies from 0x585.
             UInt32 cob_id = 0x600u + msg.ID;

             // 0x40 is the upload initiate command. Bytes 1-3 carry the index (low byte, then high
             // byte) and the subindex from the caller's message, and bytes 4-7 must be zero.
             downloadValues[0] = 0x40;
             downloadValues[1] = msg.DATA[1];
             downloadValues[2] = msg.DATA[2];
             downloadValues[3] = msg.DATA[3];
             downloadValues[4] = 0;
             downloadValues[5] = 0;
             downloadValues[6] = 0;
             downloadValues[7] = 0;

              // LENGTH 8 becomes the frame length of any segment requests, and no Values buffer is
              // needed because upload data is gathered in CanOpenMasterWrite.
              ret = CanOpenMasterWrite(cob_id, 8, false, downloadValues, msg.wIndex, msg.u8SubIndex, msg.nPageActive, null);

            return ret;
        }

         public UInt32 SdoWrite(TPCANMsg msg)
         {
             UInt32 StatusRead = 0;
             byte[] downloadValues = new byte[8];

             // Same addressing as SdoRead. Bytes 1-3 are copied as the index and subindex, and
             // msg.LEN chooses the frame layout below.
             UInt32 cob_id = 0x600u + msg.ID;

             downloadValues[1] = msg.DATA[1];
             downloadValues[2] = msg.DATA[2];
             downloadValues[3] = msg.DATA[3];

             if (msg.LEN == 1)
             {
                 // Expedited download commands carry the unused byte count in bits 2-3: 0x2F
                 // leaves 3 bytes unused (1 data byte), 0x2B leaves 2, 0x27 leaves 1 and 0x23
                 // leaves none (4 data bytes). The value comes from msg.DATA[4] onward.
                 downloadValues[0] = 0x2F;
                 downloadValues[4] = msg.DATA[4];

                 downloadValues[5] = 0;
                 downloadValues[6] = 0;
                 downloadValues[7] = 0;

                 StatusRead = CanOpenMasterWrite(cob_id, msg.LEN, false, downloadValues, msg.wIndex, msg.u8SubIndex, msg.nPageActive, null);

                 return StatusRead;
             }
             else if (msg.LEN == 2)
             {
                 downloadValues[0] = 0x2B;
                 downloadValues[4] = msg.DATA[4];
                 downloadValues[5] = msg.DATA[5];

                 downloadValues[6] = 0;
                 downloadValues[7] = 0;

                 StatusRead = CanOpenMasterWrite(cob_id, msg.LEN, false, downloadValues, msg.wIndex, msg.u8SubIndex, msg.nPageActive, null);

                 return StatusRead;
             }
             else if (msg.LEN == 3)
             {
                 downloadValues[0] = 0x27;
                 downloadValues[4] = msg.DATA[4];
                 downloadValues[5] = msg.DATA[5];
                 downloadValues[6] = msg.DATA[6];

                 downloadValues[7] = 0;

                 StatusRead = CanOpenMasterWrite(cob_id, msg.LEN, false, downloadValues, msg.wIndex, msg.u8SubIndex, msg.nPageActive, null);

                 return StatusRead;
             }
             else if (msg.LEN == 4)
             {
                 downloadValues[0] = 0x23;
                 downloadValues[4] = msg.DATA[4];
                 downloadValues[5] = msg.DATA[5];
                 downloadValues[6] = msg.DATA[6];
                 downloadValues[7] = msg.DATA[7];

                 StatusRead = CanOpenMasterWrite(cob_id, msg.LEN, false, downloadValues, msg.wIndex, msg.u8SubIndex, msg.nPageActive, null);

                 return StatusRead;
             }
             else if (msg.LEN >= 8)
             {
                 // 0x21 announces the total size in bytes 4-7, here msg.LEN.
                 downloadValues[0] = 0x21;
                 downloadValues[4] = msg.LEN;
                 downloadValues[5] = 0;
                 downloadValues[6] = 0;
                 downloadValues[7] = 0;

                 StatusRead = CanOpenMasterWrite(cob_id, msg.LEN, false, downloadValues, msg.wIndex, msg.u8SubIndex, msg.nPageActive, msg.arrValue);

                 return StatusRead;
             }

             // A length of 0 or 5-7 matches no branch, so nothing is sent and 0xfff is returned.
             return 0xfff;
         }
        /// <summary>
        /// resets the receive and transmit queues of the PCAN-USB handle
        /// </summary>
        public string ResetTxRXQueue()
        {
            // PCANBasic.Reset clears the channel's receive and transmit queues. Frames still
            // waiting there, including unread SDO replies, are lost.
            TPCANStatus stsResult;

            // Resets the receive and transmit queues of the PCAN-USB hardware
            //
            stsResult = PCANBasic.Reset(m_PcanHandle);

            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
                return GetFormatedError(stsResult);
            else
                return "Receive and transmit queues successfully reset";
        }

        public void ResetCard()
        {
            // Same reset as ResetTxRXQueue, but the status is ignored.
            PCANBasic.Reset(m_PcanHandle);
        }


        /// <summary>
        /// retrieve the Device Status
        /// </summary>
        public string DeviceStatus()
        {
            // Names the five statuses checked below. Any other value, including combined error
            // flags, shows "See Documentation" followed by the raw code in hex.
            TPCANStatus stsResult;
            string strTemp;

            // Gets the current status of the PCAN-USB/LAN hardware
            //
            stsResult = PCANBasic.GetStatus(m_PcanHandle);

            // Switch On Error Name
            //
            switch (stsResult)
            {
                case TPCANStatus.PCAN_ERROR_INITIALIZE:
                    strTemp = "PCAN_ERROR_INITIALIZE";
                    break;

                case TPCANStatus.PCAN_ERROR_BUSLIGHT:
                    strTemp = "PCAN_ERROR_BUSLIGHT";
                    break;

                case TPCANStatus.PCAN_ERROR_BUSHEAVY:
                    strTemp = "PCAN_ERROR_BUSHEAVY";
                    break;

                case TPCANStatus.PCAN_ERROR_BUSOFF:
                    strTemp = "PCAN_ERROR_BUSOFF";
                    break;

                case TPCANStatus.PCAN_ERROR_OK:
                    strTemp = "PCAN_ERROR_OK";
                    break;

                default:
                    strTemp = "See Documentation";
                    break;

            }
            return string.Format("Status: {0} ({1:X}h)", strTemp, stsResult);
        }

        public   TPCANStatus DeviceStatusCard()
        {
            // Returns the raw status from GetStatus, so callers compare it with TPCANStatus values
            // themselves.
            TPCANStatus stsResult;
            string strTemp;

            // Gets the current status of the PCAN-USB/LAN hardware
            //
            stsResult = PCANBasic.GetStatus(m_PcanHandle);

            // Switch On Error Name
            //
            switch (stsResult)
            {
                case TPCANStatus.PCAN_ERROR_INITIALIZE:
                    strTemp = "PCAN_ERROR_INITIALIZE";
                    break;

                case TPCANStatus.PCAN_ERROR_BUSLIGHT:
                    strTemp = "PCAN_ERROR_BUSLIGHT";
                    break;

                case TPCANStatus.PCAN_ERROR_BUSHEAVY:
                    strTemp = "PCAN_ERROR_BUSHEAVY";
                    break;

                case TPCANStatus.PCAN_ERROR_BUSOFF:
                    strTemp = "PCAN_ERROR_BUSOFF";
                    break;

                case TPCANStatus.PCAN_ERROR_OK:
                    strTemp = "PCAN_ERROR_OK";
                    break;

                default:
                    strTemp = "See Documentation";
                    break;

            }
            return stsResult;

           
        }
      

        /// <summary>
        /// read messages from the machine
        /// </summary>
        public TPCANMsg ReadMessages()
        {
            // Takes one queued upload reply under the same lock SendSdo holds during an exchange,
            // so a dequeue never runs during an exchange.
            lock (sync)
            {
                if (queueCanMsg.nCount() > 0)
                {
                    return queueCanMsg.DeToQueue();
                }
            }

            // With an empty queue the caller gets a new TPCANMsg instead of an exception, so
            // emptiness has to be judged from its fields.
            return new TPCANMsg();
        }


    }
}
