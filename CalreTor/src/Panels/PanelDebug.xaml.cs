/*
 * A WPF debug panel that drives one CAN node through a shared BaseProtocol instance and logs what
 * comes back. The three buttons parse text boxes, write SDO values and then request a read of
 * object 0x2C03 sub 5. Received frames enter through AddtoQueue and are drained at once under the
 * protocol's lock, each being shown as a hex line in a rich text box whose lines alternate in
 * colour. EnterPanel and ExitPanel show or collapse the panel and start or stop a one-second
 * timer.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using CalreTor.Interface;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Peak.Can.Basic;
using System.Timers;

namespace CalreTor.Panels
{
    public partial class PanelDebug : UserControl, IPanel
    {
        private readonly object sync = new object();

        public event System.EventHandler<System.UInt16> StatusUpdated;

        /// <summary>
        /// SetNodeId replaces this default, which matches the text put into txtNodeId.
        /// </summary>
        private UInt32 NodeId = 0x20;
        BaseProtocol msg = new BaseProtocol();
        private System.Timers.Timer timerRefreshData = new System.Timers.Timer();
        private bool isActive;
        String[] MsgDriverError = new string[58];
        string[] MsgSystemError = new string[8];
        /// <summary>
        /// Counts lines logged since the last clear; its parity picks the line colour, and once it
        /// exceeds 100 the log is wiped.
        /// </summary>
        private UInt32 nRollOverMemDebug = 0;

        public PanelDebug()
        {
            InitializeComponent();
            // The timer ticks every 1000 ms but stays off until EnterPanel.
            timerRefreshData.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            timerRefreshData.Interval = 1000;
            timerRefreshData.Enabled = false;

          

            txtNodeId.Text = "0x20";
            txtRecIndex.Text = "0";
            txtTargetPos.Text = "0";
            txtRecIndex.Text = "0";
            txtCPos.Text = "0";

        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            ReadParameters();
        }
        private void ReadParameters()
        {
            
        }

        /// <summary>
        /// All parsing runs before any write, so text that Parse rejects (or a byte above 255)
        /// throws and sends nothing. The value goes to 0x607A sub 0 and the position to 0x2C03 subs
        /// 2 and 4, and only then is sub 5 read back.
        /// </summary>
        private void txtWrite_Click(object sender, RoutedEventArgs e)
        {
            UInt16 IX = 0x2C03;
            Byte SUBIX = 2;
            int val = Int32.Parse(txtValueWrite.Text);
            Byte PosVal= Byte.Parse (txtTargetPos.Text);//нужная позиция ротатора

            msg.WriteSdoInt32(NodeId, 0x607A, 0, val);
            msg.WriteSdoByte(NodeId, IX, SUBIX, PosVal);
            msg.WriteSdoByte(NodeId, 0x2C03, 0x04, PosVal);//в эту область мы пишем позицию ротатора

            msg.ReadSdo(NodeId, 0x2C03, 0x05);

        }

        /// <summary>
        /// Sub 4 is written before sub 5 is read, so the read follows the index just sent.
        /// </summary>
        private void txtRead_Click(object sender, RoutedEventArgs e)
        {
            Byte Value = Byte.Parse(txtRecIndex.Text);
            msg.WriteSdoByte(NodeId, 0x2C03, 0x04, Value);
            msg.ReadSdo(NodeId, 0x2C03, 0x05);
        }

        private void txtCPosRead_Click(object sender, RoutedEventArgs e)
        {
            UInt16 IX = 0x2C03;
            Byte SUBIX = 1;
            Byte PosVal = Byte.Parse(txtCPos.Text);

            msg.WriteSdoByte(NodeId, IX, SUBIX, PosVal);
            msg.WriteSdoByte(NodeId, 0x2C03, 0x04, PosVal);

            msg.ReadSdo(NodeId, 0x2C03, 0x05);
        }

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
        /// Bytes 1–2 hold the index, byte 3 the subindex and bytes 4–7 the 32-bit value, so DATA
        /// needs at least 8 bytes or ToInt32 throws.
        /// </summary>
        private void CheckFrameUsb(TPCANMsg frame)
        {
            byte bTemp;
            uint nID;

            nID = frame.ID & 0x7f;

            bTemp = frame.DATA[0];
            bTemp &= 0b01000011;

            UInt16 IX = BitConverter.ToUInt16(frame.DATA, 1);
            byte SubIX = frame.DATA[3];
            int iData = BitConverter.ToInt32(frame.DATA, 4);

            // The wipe happens when the counter reaches 101, so at most 101 lines build up before
            // it.
            if (nRollOverMemDebug > 100)
            {
                txtDebugArea.SelectAll();
                txtDebugArea.Selection.Text = "";
                nRollOverMemDebug = 0;
            }

            string res;
            // Example: ID 0x5A0 masked with 0x7F gives "20"; bytes print without padding, so 0x03
            // shows as "3".
            res = (frame.ID & 0x7f).ToString("X");
            res = res + " " + frame.LEN.ToString();
            for (int i = 0; i < frame.DATA.Length; i++) res = res + " " + frame.DATA[i].ToString("X");

            txtValueRead.Text = iData.ToString();

            // Odd counts are gray and even counts white, so neighbouring lines differ.
            if ((nRollOverMemDebug & 1) == 1)
            {
                AppendTextMultiline(txtDebugArea, res + "\r", "Gray");
            }
            else
            {
                AppendTextMultiline(txtDebugArea, res + "\r", "White");
            }
            txtDebugArea.ScrollToEnd();
            nRollOverMemDebug++;
        }
        /// <summary>
        /// The empty range at ContentEnd makes setting Text append. A colour name that raises
        /// FormatException leaves the text in the default foreground.
        /// </summary>
        private void AppendTextMultiline(RichTextBox box, String text, String color)
        {
            // Получаем BrushConverter
            BrushConverter bc = new BrushConverter();

            TextRange tr = new TextRange(box.Document.ContentEnd, box.Document.ContentEnd);
            tr.Text = text;
            try
            {
                // Конвертируем переданный цвет
                tr.ApplyPropertyValue(TextElement.ForegroundProperty, bc.ConvertFromString(color));
            }
            catch (FormatException) { }
        }

        /// <summary>
        /// It holds msg.lockObj so the queue cannot change while it is drained. It also writes to
        /// WPF controls, so it must run on the UI thread.
        /// </summary>
        private void UpdateUIScreenData()
        {
            lock (msg.lockObj)
            {
                // The count is taken once, so every frame queued at the start is logged.
                for (int i = msg.queueRcvReq.nCount(); i > 0; i--)
                {
                    CheckFrameUsb(msg.queueRcvReq.DeToQueue()); //чтвтаем по одному пакету
                }
            }
        }

        public void SetNodeId(UInt32 Node)
        {
            NodeId = Node;
        }

        /// <summary>
        /// The frame is queued and then the queue is drained, so the log catches up on every call.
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

        public void EnterPanel()
        {
            Visibility = Visibility.Visible;
            EnableTimer();
            isActive = true;
        }

        /// <summary>
        /// With no subscribers the null-conditional makes this do nothing.
        /// </summary>
        public void FunctionRaisesEvent(UInt16 nCode)
        {
            StatusUpdated?.Invoke(this, nCode);
        }

        /// <summary>
        /// isActive is cleared before the panel hides and the timer stops.
        /// </summary>
        public void ExitPanel()
        {
            isActive = false;
            Visibility = Visibility.Collapsed;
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
