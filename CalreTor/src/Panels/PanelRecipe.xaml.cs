/*
 * Shows eight recipes of 13 node parameters plus five shared ones as rows in a grid, and moves
 * them between the grid, the CAN node at NodeId, a colon-separated text file and a caller-supplied
 * Recipe array. Reading is driven by a 50 ms timer. On each tick ReadParameters passes one SDO
 * request per row to msg and then waits. Replies arrive through AddtoQueue, which drains the
 * receive queue into CheckFrameUsb; that method scales the raw value and raises the received
 * count. Storing sends every row in one loop on the UI thread and then starts a full read, so the
 * grid shows what the node holds. The host window must pull outgoing frames with DeQueueData and
 * feed incoming ones to AddtoQueue, or no transfer finishes.
 */
namespace CalreTor.Panels
{
    using Peak.Can.Basic;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using CalreTor.Interface;
    using CalreTor.HelperFunction;
    using CalreTor.DataSection;
    using System.Collections.Generic;
    using System.Windows.Shapes;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Threading;
    using System.Windows.Input;
    using System.Timers;

    using Timer = System.Timers.Timer;
    using System.Linq.Expressions;

    public partial class PanelRecipe : UserControl, IPanel
    {
        /// <summary>
        /// Rows per recipe in the list and in the Recipe mapping. The node indexes for one recipe
        /// span 16, because the constructor skips three after each block of 13.
        /// </summary>
        private const int NUMPARAMRECIPE = 13;

        private bool isActive;
        /// <summary>
        /// CANopen node addressed by every SDO request; SetNodeId replaces this default.
        /// </summary>
        private uint NodeId = 0x20;
        /// <summary>
        /// Caller's array, set through SetRecipes. CopyDbaseInterfaceToRecipes fills its first
        /// eight entries, so it must hold at least eight before that runs.
        /// </summary>
        private Recipe[] rcps;
        /// <summary>
        /// Node index of the row last requested. CheckFrameUsb writes each reply into the first row
        /// whose nIdx equals it, so a reply is tied to whatever was requested last, not to anything
        /// inside the frame.
        /// </summary>
        private ushort nGlobalIndex = 0;
        /// <summary>
        /// Rows requested so far, which is also the list position of the next row to request. It is
        /// pushed to Count + 1 when a read completes.
        /// </summary>
        private ushort nGlobalCntSndParam = 0;
        /// <summary>
        /// Replies matched so far, raised only by CheckFrameUsb. A new request goes out only when
        /// this equals the sent count.
        /// </summary>
        private ushort nGlobalCntRcvParam = 0;
        /// <summary>
        /// Ticks spent waiting for a reply after the send queue emptied. Twenty ticks (1 s) without
        /// the reply count as a lost reply, and the same row is requested again.
        /// </summary>
        private ushort nWaitTicks = 0;
        readonly Object sync = new object();

        /// <summary>
        /// Protocol object whose queues carry the SDO frames built by this panel and the replies
        /// fed in through AddtoQueue.
        /// </summary>
        BaseProtocol msg = new BaseProtocol();
        /// <summary>
        /// The 250 ms given here is replaced by the 50 ms set in the constructor. Elapsed runs on a
        /// thread-pool thread, so ReadParameters reaches the UI only through Dispatcher.Invoke.
        /// </summary>
        private Timer timerRefreshData = new Timer(250);


        /// <summary>
        /// Grid rows in fixed order: positions 0–103 are eight recipes of 13 rows, and 104–108 are
        /// the shared values. CopyToDbaseRAMRecipe, CopyDbaseInterfaceToRecipes and TextBox_KeyDown
        /// all rely on these positions.
        /// </summary>
        private List<Parameter> recipes = new List<Parameter>();
        /// <summary>
        /// Cleared when a transfer starts and set again when EnableGuiRW runs at the end of a full
        /// read.
        /// </summary>
        private bool isUpdated = false;

        /// <summary>
        /// Millimetres per raw count: a raw 3200 reads as 1.00 mm, and 10.00 mm is stored as 32000.
        /// Velocity and acceleration rows use the same factor.
        /// </summary>
        private const double KScalingPos = 0.0003125;
        /// <summary>
        /// Used only by the Grip Force rows, whose percentage travels unscaled.
        /// </summary>
        private const double KScalingTorque = 1.0;
        /// <summary>
        /// 0 idle, 1 read, 2 store; it picks the progress and completion texts.
        /// </summary>
        private byte bButtonRW = 0;

        /// <summary>
        /// Starting limits used by InRange until setRangeLimit overwrites them by ValueType.
        /// </summary>
        private string MaxPosRange = "10000000.0";
        private string MaxAccRange = "10000000.0";
        private string MaxVelRange = "10000000.0";
        private string MaxTorqueRange = "10000000.0";
        private LimitValues rangeLimit = new LimitValues();

        /// <summary>
        /// Raised by FunctionRaisesEvent, carrying the given status code.
        /// </summary>
        public event EventHandler<ushort> StatusUpdated;
        /// <summary>
        /// Raised once when a full read completes.
        /// </summary>
        public event EventHandler UpdateRecipes;

        public PanelRecipe()
        {
            InitializeComponent();

            // Node index for each row. Recipe 0 takes 20–32, then three indexes are skipped, so
            // recipe ii starts at 20 + 16*ii. Recipe 7 ends at 144, which leaves nLoc at 148.
            byte nLoc = 20;
            ushort nLocParam = 0;


            for (ushort ii = 0; ii < 8; ii++)
            {

                nLocParam = (ushort)(ii * PanelRecipe.NUMPARAMRECIPE);
                //                                                                      Start F2
                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Base Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });


                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Offset Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Teach1 Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Teach2 Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Limit Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                // Tolerance rows use ValueType 10, which setRangeLimit does not handle, so they
                // keep the limits set here; they are also unsigned.
                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Tollerance in Position", Unit = "[mm]", ValueType = 10, NScaling = KScalingPos, NumBytes = 4, Signed = false, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Virtual Switch 1 Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Virtual Switch 2 Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Virtual Switch 3 Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Virtual Switch 4 Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Tollerance Virtual Switch 1/2/3/4 Position", ValueType = 10, NScaling = KScalingPos, Unit = "[mm]", NumBytes = 4, Signed = false, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Drive Velocity", Unit = "[mm/s]", ValueType = 1, NScaling = KScalingPos, NumBytes = 4, Signed = false, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxVelRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

                recipes.Add(new Parameter { nRecipe = ii, nIdx = nLoc++, Name = "Grip Force", Unit = "[%]", ValueType = 4, NScaling = KScalingTorque, NumBytes = 4, Signed = false, Value = "0", Visu = System.Windows.Visibility.Visible, Max = MaxTorqueRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });
                // Skips three indexes after each block of 13, giving the step of 16 between
                // recipes.
                nLoc += 3;
                //                                                                         End F2
           }

            // The five shared rows carry nRecipe 255, are hidden through Visu, and take indexes
            // 148–152, right after the last recipe.
            recipes.Add(new Parameter { nRecipe = 255, nIdx = 148, Name = "Home Position", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Hidden, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

            recipes.Add(new Parameter { nRecipe = 255, nIdx = 149, Name = "Limit H ", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Hidden, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

            recipes.Add(new Parameter { nRecipe = 255, nIdx = 150, Name = "Limit L", Unit = "[mm]", ValueType = 0, NScaling = KScalingPos, NumBytes = 4, Signed = true, Value = "0", Visu = System.Windows.Visibility.Hidden, Max = MaxPosRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

            recipes.Add(new Parameter { nRecipe = 255, nIdx = 151, Name = "Acceleration", Unit = "[mm/sec^2]", ValueType = 2, NScaling = KScalingPos, NumBytes = 4, Signed = false, Value = "0", Visu = System.Windows.Visibility.Hidden, Max = MaxAccRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

            recipes.Add(new Parameter { nRecipe = 255, nIdx = 152, Name = "Deceleration", Unit = "[mm/sec^2]", ValueType = 3, NScaling = KScalingPos, NumBytes = 4, Signed = false, Value = "0", Visu = System.Windows.Visibility.Hidden, Max = MaxAccRange, Min = "0", backColor = Brushes.LightGray, foreColor = Brushes.Black });

            // The grid binds to the list itself. With sorting and reordering off, a row's grid
            // position equals its list position, which TextBox_KeyDown depends on.
            DBaseRecipe.ItemsSource = recipes;
            DBaseRecipe.CanUserAddRows = false;
            DBaseRecipe.CanUserDeleteRows = false;
            DBaseRecipe.CanUserReorderColumns = false;
            DBaseRecipe.CanUserResizeRows = false;
            DBaseRecipe.CanUserResizeColumns = false;
            DBaseRecipe.CanUserSortColumns = false;

            // 109 rows (8 × 13 + 5); the bar advances once per request sent.
            pgrBarData.Maximum = recipes.Count;
            bButtonRW = 0;
            pgrBarData.Value = 0;
            lbResultRW.Content = "";
            timerRefreshData.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            // One tick every 50 ms; the timer stays off until a read starts.
            timerRefreshData.Interval = 50;
            timerRefreshData.Enabled = false;
        }


        /// <summary>
        /// Elapsed handler; it runs off the UI thread.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            ReadParameters();
        }

        /// <summary>
        /// This runs on each timer tick. It is a stop-and-wait handshake: a new request goes out
        /// only once the reply to the previous one has raised nGlobalCntRcvParam to match the sent
        /// count. A slow drive therefore just causes skipped ticks, never overlapping requests; a
        /// reply still missing 1 s after the request went out is asked for again.
        /// </summary>
        private void ReadParameters()
        {
            // solo se ho letto tutti i parametri invio nuova richiesta
            if (nGlobalCntRcvParam == nGlobalCntSndParam && nGlobalCntSndParam < recipes.Count)
            {
                // A fresh request restarts the wait count used by the repeat branch below.
                nWaitTicks = 0;

                // Passes the index write and the read for this row to msg; nGlobalIndex then tells
                // CheckFrameUsb which row the reply belongs to.
                ReadParameter(recipes[nGlobalCntSndParam].nIdx);
                nGlobalIndex = recipes[nGlobalCntSndParam].nIdx;
                // After the first request, sent is 1 and received is 0, so later ticks skip this
                // branch until the reply raises received to 1.
                nGlobalCntSndParam++;

                // mosta progressbar bottom
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Shows requests sent, not replies received.
                    pgrBarData.Value = nGlobalCntSndParam;
                    if (bButtonRW == 1) lbResultRW.Content = "Read Parameters in Progress";
                    else if (bButtonRW == 2) lbResultRW.Content = "Write Parameters in Progress";

                }));


            }
            else if (msg.GetNumberSendFrame() == 0 && nGlobalCntRcvParam < nGlobalCntSndParam && ++nWaitTicks > 20)
            {
                // The request went out but its reply never came: ask for the same row again.
                nWaitTicks = 0;
                // nGlobalIndex still holds this row's index, so the repeated reply is written to
                // the same row.
                ReadParameter(recipes[nGlobalCntSndParam - 1].nIdx);
            }

            // This block runs once every row has been requested and its reply received.
            if (nGlobalCntSndParam == recipes.Count && nGlobalCntRcvParam == nGlobalCntSndParam)
            {
                // Invoke blocks the timer thread until this UI work has finished.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    DisableTimer();
                    EnableGuiRW();
                    // Pushing the sent count past Count keeps the request and completion branches
                    // false on any tick already queued before the timer stopped (a repeat needs 20
                    // ticks). This stops a second completion event and an out-of-range list access.
                    nGlobalCntSndParam = (ushort)(recipes.Count + 1);

                    if (bButtonRW == 1) lbResultRW.Content = "Read Parameters Completed";
                    else if (bButtonRW == 2) lbResultRW.Content = "Write Parameters Completed";


                    // The sender is the current time as text and the args are null, so handlers
                    // cannot get the panel from either.
                    if (UpdateRecipes != null)
                        UpdateRecipes(DateTime.Now.ToString(), null);
                }));
            }
        }


        private void btReadAllParameters_Click(object sender, RoutedEventArgs e)
        {
            bButtonRW = 1;
            ReadParametersFromDrive();
        }

        private void ResetDisableGuiRW()
        {
            // Zeroing both counters lets the first timer tick request row 0.
            nGlobalIndex = 0;
            nGlobalCntSndParam = 0;
            nGlobalCntRcvParam = 0;

            // The buttons stay disabled until EnableGuiRW runs at the end of a full read, or until
            // EnterPanel.
            btReadAllParameters.IsEnabled = false;
            btLoadFromFile.IsEnabled = false;
            btStoreAllParameters.IsEnabled = false;
            btSaveToFile.IsEnabled = false;
            isUpdated = false;
            pgrBarData.Value = 0;
            lbResultRW.Content = "";
        }

        private void EnableGuiRW()
        {
            btReadAllParameters.IsEnabled = true;
            btLoadFromFile.IsEnabled = true;
            btStoreAllParameters.IsEnabled = true;
            btSaveToFile.IsEnabled = true;
            isUpdated = true;

        }

        private void ReadParametersFromDrive()
        {
            // Counters are reset before the timer starts, so the first tick sees zero counts.
            ResetDisableGuiRW();
            EnableTimer();
        }

        private void btStoreAllParameters_Click(object sender, RoutedEventArgs e)
        {
            uint TempValue = 0;

            bButtonRW = 2;
            // Clears the counters and disables the buttons before writing, so the read started at
            // the end begins from row 0.
            ResetDisableGuiRW();

            for (int ii = 0; ii < recipes.Count; ii++)
            {
                try
                {

                    // Only Grip Force has the torque factor; every other row goes through the
                    // position factor.
                    if (recipes[ii].NScaling == KScalingPos)
                    {
                        // Rounded: 10.00 / 0.0003125 = 32000.
                        TempValue = (uint)Math.Round(Convert.ToDouble(recipes[ii].Value) / KScalingPos);
                    }
                    else
                    {
                        // Truncated, not rounded: 50.7 becomes 50.
                        TempValue = (uint)(Convert.ToDouble(recipes[ii].Value) / KScalingTorque);
                    }
                    // Each row sends its value first and then its node index; see WriteParameter.
                    WriteParameter(recipes[ii].nIdx, TempValue);
                    // A 5 ms pause between rows on the UI thread, about half a second for all 109
                    // rows.
                    Thread.Sleep(5);
                }
                catch (Exception exSnd)
                {
                    // A row whose Value does not parse is reported and not sent, and the loop
                    // moves on to the next row.
                    MessageBox.Show(exSnd.ToString() + " Recipe Param  : " + ii + " Value : " + recipes[ii].Value);
                }
            }
            // Reads back every row so the grid shows the node's values after the store.
            ReadParametersFromDrive();
        }

        private void btSaveToFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();

            lbResultRW.Content = "";
            saveFileDialog1.Title = "Save Recipe File";
            saveFileDialog1.DefaultExt = "csv";
            saveFileDialog1.Filter = "CSV files format (*.csv)|*.csv|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // File layout: a title line, an empty line, then one line per row as
                    // "nRecipe:nIdx:Name:Value", for example "0:20:Base Position:10.00". The
                    // loader depends on exactly this layout.
                    // using closes the file on a write error too.
                    using (System.IO.TextWriter tw = new System.IO.StreamWriter(saveFileDialog1.FileName))
                    {
                        // The loader skips exactly these two lines.
                        tw.WriteLine("Cyleren Recipes");
                        tw.WriteLine("");

                        for (int ii = 0; ii < recipes.Count; ii++)
                        {
                            // No built-in row name contains ':', which keeps each line at four
                            // fields. A name with a colon would make the loader reject the file.
                            tw.WriteLine("{0}:{1}:{2}:{3}", recipes[ii].nRecipe, recipes[ii].nIdx, recipes[ii].Name, recipes[ii].Value);
                        }
                        tw.Flush();
                    }
                }
                catch (System.IO.IOException excp)
                {
                    // Only IO errors are caught here; other exceptions leave the handler.
                    MessageBox.Show(excp.ToString());
                }
            }
        }

        private void btLoadFromFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();

            lbResultRW.Content = "";
            openFileDialog1.Title = "Load Recipe File";
            openFileDialog1.DefaultExt = "csv";
            openFileDialog1.Filter = "CSV files format (*.csv)|*.csv|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.IO.TextReader tr = null;
                try
                {
                    tr = System.IO.File.OpenText(openFileDialog1.FileName);
                    string Line;                                                             // leggo titolo e CRLF
                    // Discards the title line and the empty line.
                    Line = tr.ReadLine();
                    Line = tr.ReadLine();

                    // Rows are matched by line order, not by nIdx. A file shorter than the list
                    // leaves the later rows unchanged, and lines beyond Count are ignored.
                    for (int ii = 0; ii < recipes.Count; ii++)
                    {
                        Line = tr.ReadLine();
                        if (Line != null)
                        {
                            string[] Lines = Line.Split(':');

                            // Any line that is not four colon-separated fields stops the load;
                            // rows read before it keep the values from the file.
                            if (Lines.Length == 4)
                            {
                                recipes[ii].nRecipe = Convert.ToUInt16(Lines[0]);
                                // nIdx is taken from the file and replaces the drive index for
                                // this row, so an edited file changes which drive index a later
                                // store or read uses. A value above 255 or a non-numeric field
                                // ends the load with a message; rows already read stay overwritten.
                                recipes[ii].nIdx = Convert.ToByte(Lines[1]);
                                // Value is neither parsed nor range-checked here; a bad number
                                // shows up only when the row is stored.
                                recipes[ii].Name = Lines[2];
                                recipes[ii].Value = Lines[3];
                                // White, unlike the light gray that reads from the node set.
                                recipes[ii].backColor = Brushes.White;
                            }
                            else
                            {
                                MessageBox.Show("Error File Format");
                                // Closed and set to null so the finally block does not close it
                                // again.
                                tr.Close();
                                tr = null;
                                return;
                            }
                        }
                    }
                    tr.Close();
                    tr = null;
                }
                catch (Exception excp) when (excp is System.IO.IOException || excp is FormatException || excp is OverflowException)
                {
                    MessageBox.Show(excp.ToString());
                }
                finally
                {
                    // Closes the reader when an exception skipped the Close calls above.
                    if (tr != null) tr.Close();
                }
            }
        }

        private bool InRange(Parameter ObjectData, string Value)
        {
            double MinVal = Convert.ToDouble(ObjectData.Min);
            double MaxVal = Convert.ToDouble(ObjectData.Max);
            double InputVal = Convert.ToDouble(Value);

            if ((InputVal >= MinVal) && (InputVal <= MaxVal)) return (true);
            else return (false);
        }

        //                                     F2 Evento Validazione Dato cambiato
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            DataGridCellInfo cellInfo = DBaseRecipe.CurrentCell;

            int nCol = cellInfo.Column.DisplayIndex;
            // List position of the edited row, valid because the grid and the list share their
            // order.
            int nRow = DBaseRecipe.Items.IndexOf(cellInfo.Item);

            // Only Return commits the text; any other key just flags the row.
            if (e.Key == Key.Return)
            {
                double a;
                TextBox tb = (TextBox)sender;
                bool isDouble = Double.TryParse(tb.Text, out a);
                if (isDouble)
                {

                    if (InRange(recipes[nRow], tb.Text))
                    {
                        // Keeps two decimals, so 12.3456 becomes "12.35" in both the cell and the
                        // row.
                        tb.Text = String.Format("{0:0.00}", Convert.ToDouble(tb.Text));
                        recipes[nRow].Value = tb.Text;
                        recipes[nRow].backColor = Brushes.White;

                    } else
                    { 
                        // Out of range: restores the last accepted value and marks the row red.
                        tb.Text = String.Format("{0:0.00}", Convert.ToDouble(recipes[nRow].Value));
                        recipes[nRow].backColor = Brushes.Red;
                    }
                }
                else
                {
                    tb.Text = String.Format("{0:0.00}", Convert.ToDouble(recipes[nRow].Value));
                    recipes[nRow].backColor = Brushes.Red;
                }
            }
            else
            {
                // Yellow means edited but not yet committed with Return.
                recipes[nRow].backColor = Brushes.Yellow;
            }
        }

        public void setRangeLimit(LimitValues range)
        {
            //                       aggiornamento dinamico ranges
            rangeLimit = range;
            for (int ii = 0; ii < recipes.Count; ii++)
            {
                // ValueType picks the limit pair. Tolerance rows (10) match no branch and keep
                // their own limits.
                if (recipes[ii].ValueType == 0)
                {
                    recipes[ii].Max = rangeLimit.PosMax.ToString();
                    recipes[ii].Min = rangeLimit.PosMin.ToString();
                }
                else if (recipes[ii].ValueType == 1)
                {
                    recipes[ii].Max = rangeLimit.VelMax.ToString();
                    recipes[ii].Min = rangeLimit.VelMin.ToString();
                }
                else if (recipes[ii].ValueType == 2)
                {
                    recipes[ii].Max = rangeLimit.AccMax.ToString();
                    recipes[ii].Min = rangeLimit.AccMin.ToString();
                }
                else if (recipes[ii].ValueType == 3)
                {
                    recipes[ii].Max = rangeLimit.DecMax.ToString();
                    recipes[ii].Min = rangeLimit.DecMin.ToString();

                } else if(recipes[ii].ValueType == 4)
                {
                    recipes[ii].Max = rangeLimit.TorqueMax.ToString();
                    recipes[ii].Min = rangeLimit.TorqueMin.ToString();
                }
            }

        }

        /// <summary>
        /// Keeps the caller's array, not a copy, so later writes to it are seen by the caller.
        /// </summary>
        public void SetRecipes(ref Recipe[] rcp)
        {
            rcps = rcp;
        }

        public void UpdateDbaseFromDrive()
        {
            ReadParametersFromDrive();
        }

        /// <summary>
        /// Fills recipe ii's 13 rows from rp starting at ii*13 (ii = 2 gives rows 26–38), then rows
        /// 104–108 from Recipe's static values. ii must be between 0 and 7.
        /// </summary>
        public void CopyToDbaseRAMRecipe(int ii, Recipe rp)
        {
            int nCnt = ii * NUMPARAMRECIPE;

            // The field order here must match the row order built in the constructor.
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.BasePosition);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.OffsetPosition);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.Teach1Position);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.Teach2Position);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.LimitPosition);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.TollInPos);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.VSw1Position);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.VSw2Position);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.VSw3Position);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.VSw4Position);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.TollVSw1234);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.DriveVelocity);
            recipes[nCnt].backColor = Brushes.White; recipes[nCnt++].Value = Convert.ToString(rp.GripForce);

            //                                                                  globals
            recipes[104 /*148*/].backColor = Brushes.White; recipes[104 /*148*/].Value = Convert.ToString(Recipe.HomePosition);
            recipes[105 /*149*/].backColor = Brushes.White; recipes[105 /*149*/].Value = Convert.ToString(Recipe.LimiteH);
            recipes[106 /*150*/].backColor = Brushes.White; recipes[106 /*150*/].Value = Convert.ToString(Recipe.LimiteL);
            recipes[107 /*151*/].backColor = Brushes.White; recipes[107 /*151*/].Value = Convert.ToString(Recipe.Acceleration);
            recipes[108 /*152*/].backColor = Brushes.White; recipes[108 /*152*/].Value = Convert.ToString(Recipe.Deceleration);

        }

        /// <summary>
        /// Reverse of CopyToDbaseRAMRecipe: parses each row back into rcps and into Recipe's static
        /// values. A non-numeric Value throws FormatException and leaves the earlier entries
        /// already updated. SetRecipes must have run first.
        /// </summary>
        private void CopyDbaseInterfaceToRecipes()
        {

            int cnt = 0;

            for (int ii = 0; ii < 8; ii++)
            {
                cnt = ii * NUMPARAMRECIPE;

                rcps[ii].nNum = (byte)ii;
                rcps[ii].BasePosition = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].OffsetPosition = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].Teach1Position = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].Teach2Position = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].LimitPosition = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].TollInPos = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].VSw1Position = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].VSw2Position = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].VSw3Position = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].VSw4Position = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].TollVSw1234 = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].DriveVelocity = Convert.ToDouble(recipes[cnt++].Value);
                rcps[ii].GripForce = Convert.ToDouble(recipes[cnt++].Value);
            }

            // After the loop cnt is 7*13 + 13 = 104, the first shared row.
            Recipe.HomePosition = Convert.ToDouble(recipes[cnt++].Value);
            Recipe.LimiteH = Convert.ToDouble(recipes[cnt++].Value);
            Recipe.LimiteL = Convert.ToDouble(recipes[cnt++].Value);
            Recipe.Acceleration = Convert.ToDouble(recipes[cnt++].Value);
            Recipe.Deceleration = Convert.ToDouble(recipes[cnt++].Value);

        }

        /// <summary>
        /// Sends the raw value to 0x607A sub 0 and then the row's node index to 0x2C03 sub 2, in
        /// that order.
        /// </summary>
        private void WriteParameter(byte IndxPos, UInt32 Value)
        {
            msg.WriteSdoDWord(NodeId, 0x607A, 0, Value);
            msg.WriteSdoByte(NodeId, 0x2C03, 2, IndxPos);
        }

        /// <summary>
        /// Sets the row index at 0x2C03 sub 4 and then reads 0x2C03 sub 5; CheckFrameUsb takes the
        /// answer from that read.
        /// </summary>
        private void ReadParameter(byte IndxPos)
        {
            msg.WriteSdoByte(NodeId, 0x2C03, 4, IndxPos);
            msg.ReadSdo(NodeId, 0x2C03, 5);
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
        /// Reads the frame in the CANopen SDO layout: bytes 1–2 are the object index, byte 3 the
        /// subindex and bytes 4–7 a signed 32-bit value. BitConverter uses the host's byte order.
        /// </summary>
        private void CheckFrameUsb(TPCANMsg frame)
        {
            UInt16 usIndex = BitConverter.ToUInt16(frame.DATA, 1);
            byte subindex = frame.DATA[3];
            Int32 value = BitConverter.ToInt32(frame.DATA, 4);
            double TruncVal = 0;

            // Verifico se la variabile ricevuta indietro è quella richiesta
            if (usIndex == 0x2C03)
            {
                // Only the answer to the read in ReadParameter is taken; all other frames are
                // dropped.
                if (subindex == 5)
                {
                    for (int ii =0;ii < recipes.Count;ii++)
                    {
                        if (recipes[ii].nIdx == nGlobalIndex)
                        {

                            if(recipes[ii].NScaling == KScalingPos)
                            { 
                                // A raw 32000 gives 10.00; negative raw values give negative
                                // millimetres, even on rows marked unsigned.
                                TruncVal = value * KScalingPos;
                            } else
                            {
                                TruncVal = value * KScalingTorque;
                            }

                            recipes[ii].Value = String.Format("{0:0.00}", TruncVal);
                            recipes[ii].backColor = Brushes.LightGray;
                            // Only a matched reply advances the received count. A frame with no
                            // matching row leaves it unchanged, and the timer repeats the request
                            // after 20 ticks.
                            nGlobalCntRcvParam++;

                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Drains the queue under msg.lockObj. The count is taken once, so frames added during the
        /// loop wait for the next call.
        /// </summary>
        private void UpdateUIScreenData()
        {

            lock (msg.lockObj)
            {
                // Process the received message
                for (int ij = msg.queueRcvReq.nCount(); ij > 0; ij--)
                {
                    CheckFrameUsb(msg.queueRcvReq.DeToQueue());
                }
            }
        }

        //                                 F2 Metodi la pubbliche passate del Mainwindows a UserControl
        public void SetNodeId(uint Node)
        {
            NodeId = Node;
        }

        /// <summary>
        /// Entry point for incoming frames; each call processes the whole receive queue at once, on
        /// the caller's thread.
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
        /// The caller pulls the next outgoing frame built by ReadParameter or WriteParameter here.
        /// </summary>
        public TPCANMsg DeQueueData()
        {
            return (msg.DeQueueData());
        }

        public int GetNumberSendFrame()
        {

            // ReadParameters also checks this count before it repeats a request.
            return msg.GetNumberSendFrame();
        }

        public void ClearAllData()
        {
        }
        //                                 F2 Metodi e function interface Panel di Mainwindows

        public void EnterPanel()
        {

            // Resets the transfer state, enables the buttons and stops the timer, so a read left
            // unfinished on exit is dropped, not resumed.
            this.Visibility = Visibility.Visible;
            nGlobalIndex = 0;
            nGlobalCntSndParam = 0;
            nGlobalCntRcvParam = 0;
            btReadAllParameters.IsEnabled = true;
            btLoadFromFile.IsEnabled = true;
            btStoreAllParameters.IsEnabled = true;
            btSaveToFile.IsEnabled = true;
            pgrBarData.Value = 0;
            lbResultRW.Content = "";
            bButtonRW = 0;
            DisableTimer();
            isActive = true;
            GC.Collect();
        }

        public void FunctionRaisesEvent(ushort nCode)
        {
            if (StatusUpdated != null)
                StatusUpdated(this, nCode);
        }

        public void ExitPanel()
        {
            // Stops the timer and zeroes the counters; the buttons keep their state until
            // EnterPanel enables them again.
            nGlobalIndex = 0;
            nGlobalCntSndParam = 0;
            nGlobalCntRcvParam = 0;
            isActive = false;
            this.Visibility = Visibility.Hidden;
            DisableTimer();
            GC.Collect();
        }

        public bool isPanelActive()
        {
            return (isActive);
        }

        public void ShowCmdPanel()
        {
            
        }
        public void StopCommandAndHidePanel()
        {
           
        }
    }
}
