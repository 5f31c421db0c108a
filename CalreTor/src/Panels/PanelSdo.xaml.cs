/*
 * WPF panel that turns the typed node, index, subindex, length and value fields into SDO write or
 * read frames, queued on its own BaseProtocol, and displays frames handed back to it. Queued
 * frames wait until outside code pulls them through DeQueueData. Received frames arrive through
 * AddtoQueue, which drains the receive queue at once and shows each frame's value and a hex dump.
 * EnterPanel and ExitPanel toggle visibility together with a 250 ms timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Documents;
using System.Timers;
using CalreTor.Interface;
using Peak.Can.Basic;

namespace CalreTor.Panels
{
    public partial class PanelSdo : UserControl, CalreTor.Interface.IPanel
    {
        public event EventHandler<ushort> StatusUpdated;

        private readonly object sync = new object();
        private bool isActive;

        private UInt32 NodeId = 32;
        private ushort nPassword = 0;
        private BaseProtocol msg = new BaseProtocol();

        private System.Timers.Timer timerRefreshData = new System.Timers.Timer(250);

        private string[] MsgDriverError = new string[58];
        private string[] MsgSystemError = new string[8];
        /// <summary>
        /// Frames shown since the debug box was last cleared; its low bit picks the line color, and
        /// past 100 the box is wiped.
        /// </summary>
        private uint nRollOverMemDebug = 0;

        /// <summary>
        /// Defaults are hex except the length, so node "20" is 32 and index "6060" is 0x6060, while
        /// length "4" is decimal.
        /// </summary>
        public PanelSdo()
        {
            InitializeComponent();

            txtNodeId.Text = "20";
            txtIndex.Text = "6060";
            txtSubIndex.Text = "0";
            txtLength.Text = "4";
        }
        private void txtWrite_Click(object sender, RoutedEventArgs e)
        {
            // All three address fields are read as hex without a 0x prefix. For example, "20"
            // gives node 32 and "6060" gives index 0x6060. Text that does not parse is reported
            // in a message box, before anything is queued.
            UInt32 nNodeId;
            UInt16 wIdx;
            byte bSub;
            int nLength;
            try
            {
                nNodeId = UInt32.Parse(txtNodeId.Text, NumberStyles.HexNumber);
                wIdx = UInt16.Parse(txtIndex.Text, NumberStyles.HexNumber);
                bSub = byte.Parse(txtSubIndex.Text, NumberStyles.HexNumber);
                // Length is decimal; Convert.ToUInt16 throws FormatException or OverflowException
                // (for example on "-1"), which the catch below handles.
                nLength = Convert.ToUInt16(txtLength.Text);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            bool converedOk;
            uint uVal = 0;
            int iVal = 0;
            // The checkbox picks unsigned or signed decimal parsing of the value.
            if (chkSU.IsChecked == true)
                converedOk = UInt32.TryParse(txtValueWrite.Text, out uVal);
            else
                converedOk = int.TryParse(txtValueWrite.Text, out iVal);

            if (converedOk == true)
            {
                if (chkSU.IsChecked == true)
                {
                    // Only lengths 1, 2 and 4 queue a frame; any other length queues nothing yet
                    // still turns the box grey.
                    if (nLength == 1)
                        msg.WriteSdoByte(nNodeId, wIdx, bSub, (byte)uVal);
                    else if (nLength == 2)
                        msg.WriteSdoWord(nNodeId, wIdx, bSub, (UInt16)uVal);
                    else if (nLength == 4)
                        msg.WriteSdoDWord(nNodeId, wIdx, bSub, (UInt32)uVal);

                    txtValueWrite.Background = new SolidColorBrush(Colors.LightGray);
                }
                else
                {
                    // Signed values go through the unsigned writers by an unchecked cast, so the
                    // bits pass through: -1 with length 2 becomes 0xFFFF, and 300 with length 1
                    // becomes 44 (0x2C).
                    if (nLength == 1)
                        msg.WriteSdoByte(nNodeId, wIdx, bSub, (byte)iVal);
                    else if (nLength == 2)
                        msg.WriteSdoWord(nNodeId, wIdx, bSub, (UInt16)iVal);
                    else if (nLength == 4)
                        msg.WriteSdoDWord(nNodeId, wIdx, bSub, (UInt32)iVal);

                    txtValueWrite.Background = new SolidColorBrush(Colors.LightGray);
                }
            }
            else
            {
                // On a bad value the box turns red and Undo rolls back the user's last edit.
                txtValueWrite.Background = new SolidColorBrush(Colors.Red);
                txtValueWrite.Undo();
            }


        }

        /// <summary>
        /// Uses the same hex parsing as txtWrite_Click, then queues a read request.
        /// </summary>
        private void txtRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UInt32 nNodeId = UInt32.Parse(txtNodeId.Text, NumberStyles.HexNumber);
                UInt16 wIdx = UInt16.Parse(txtIndex.Text, NumberStyles.HexNumber);
                byte bSub = byte.Parse(txtSubIndex.Text, NumberStyles.HexNumber);
                msg.ReadSdo(nNodeId, wIdx, bSub);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends the text at the end of the document; if converting the color name throws
        /// FormatException, the text keeps its inherited color.
        /// </summary>
        private void AppendTextMultiline(System.Windows.Controls.RichTextBox box, string text, string color)
        {
            BrushConverter brushConverter = new BrushConverter();
            System.Windows.Documents.TextRange tr = new System.Windows.Documents.TextRange(box.Document.ContentEnd, box.Document.ContentEnd);

            tr.Text = text;
            try
            {
                tr.ApplyPropertyValue(TextElement.ForegroundProperty, brushConverter.ConvertFromString(color));
            }
            catch (FormatException) { }
        }
        #region TimerUpdateUI
        private void EnableTimer()
        {
            timerRefreshData.Enabled = true;
            timerRefreshData.Start();
        }
        private void DisableTimer()
        {
            timerRefreshData.Enabled = false;
            timerRefreshData.Stop();
        }
        /// <summary>
        /// DATA needs at least 8 bytes because the value is read from DATA[4..7]. BitConverter uses
        /// host byte order, so on a little-endian host bytes 78 56 34 12 show as 305419896.
        /// </summary>
        private void CheckFrameUsb(TPCANMsg frame)
        {
            byte n;
            uint nNodeId;
            UInt16 wIdx;
            byte bSub;

            nNodeId = frame.ID&0x7f;
            n = frame.DATA[0];
            n &= 0x43;
            wIdx = BitConverter.ToUInt16(frame.DATA, 1);
            bSub = frame.DATA[3];
            Int32 iVal = BitConverter.ToInt32(frame.DATA, 4);

            // The counter is checked before it is incremented, so the box is wiped on the 102nd
            // frame and holds at most 101 lines.
            if (nRollOverMemDebug > 100)
            {
                txtDebugArea.SelectAll();
                txtDebugArea.Selection.Text = "";
                nRollOverMemDebug = 0;
            }

            // Dump line: the node as the low 7 bits of ID in hex, LEN in decimal, then each data
            // byte in unpadded hex; ID 0x5A0 with LEN 8 starts "20 8 43 60 60 0".
            string nString = (frame.ID & 0x7f).ToString("X");
            nString = nString + " " + frame.LEN.ToString();

            for (int i = 0; i < frame.DATA.Length; i++)
                nString = nString + " " + frame.DATA[i].ToString("X");

            txtValueRead.Text = iVal.ToString();

            // Odd counts print red and even ones blue, alternating line by line.
            if ((nRollOverMemDebug & 0x01) == 0x01)
            {
                AppendTextMultiline(txtDebugArea, nString + "\r", "Red");
            }

            else
            {
                AppendTextMultiline(txtDebugArea, nString + "\r", "Blue");
            }

            txtDebugArea.ScrollToEnd();
            nRollOverMemDebug++;
        }
        /// <summary>
        /// Takes the count once and dequeues exactly that many under msg.lockObj, so every
        /// DeToQueue call sees a non-empty queue. Because CheckFrameUsb touches WPF controls, this
        /// must run on the panel's UI thread.
        /// </summary>
        void UpdateUIScreenData()
        {
            lock (msg.lockObj)
            {
                for (int j = msg.queueRcvReq.nCount(); j > 0; j--)
                {
                    CheckFrameUsb(msg.queueRcvReq.DeToQueue());
                }
            }
        }
        #endregion


        public void SetNodeId(uint Node)
        {
            NodeId = Node;
        }
        /// <summary>
        /// Runs synchronously: the frame is queued, then the receive queue is drained and displayed
        /// before returning.
        /// </summary>
        public void AddtoQueue(TPCANMsg fr)
        {
            msg.AddtoQueue(fr);
            UpdateUIScreenData();
        }
        public void ClearQueue()
        {
            msg.ClearAllQueue();
        }
        /// <summary>
        /// Passes through to BaseProtocol, so an empty send queue yields a frame whose DATA is
        /// null.
        /// </summary>
        public TPCANMsg DeQueueData()
        {
            return msg.DeQueueData();
        }
        public int GetNumberSendFrame()
        {
            return msg.GetNumberSendFrame();
        }
        public void ClearAllData()
        {

        }
        /// <summary>
        /// Shows the panel and starts the refresh timer; ExitPanel undoes both.
        /// </summary>
        public void EnterPanel()
        {
            this.Visibility = Visibility.Visible;
            EnableTimer();
            isActive = true;
        }
        public void FunctionRaisesEvent(ushort nCode)     //Raises event
        {
            if (StatusUpdated != null)
            {
                StatusUpdated(this, nCode);
            }
        }
        public void ExitPanel()
        {
            isActive = false;
            this.Visibility = Visibility.Hidden;
            DisableTimer();
        }
        public bool isPanelActive()
        {
            return isActive;
        }
        public void ShowCmdPanel()
        {

        }
        public void StopCommandAndHidePanel()
        {

        }
    }
}
