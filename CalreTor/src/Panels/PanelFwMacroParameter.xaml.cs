/*
 * Drives three downloads to a CAN node from one WPF panel. A firmware image is flashed through the
 * FwData bootloader calls, a macro text file is replayed line by line as SDO writes, and a
 * parameter file's parsed objects are written as typed SDO writes. The firmware path runs
 * synchronously on the UI thread: it releases the shared CANPeakDeviceManager, steps through init,
 * reset, connect, load, upload, checksum compare and run, and initializes the manager again before
 * each return. The two SDO paths are async void methods that pace their writes with Task.Delay and
 * fill their own progress bars. StatusUpdated reports a numeric status to the host around each
 * operation, and received frames enter through AddtoQueue.
 */
using CANDevicePeak;
using CalreTor.HelperFunction;
using CalreTor.Interface;
using Peak.Can.Basic;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CalreTor.Panels
{
    /// <summary>
    /// Interaction logic for PanelFwMacroParameter.xaml
    /// </summary>
    public partial class PanelFwMacroParameter : UserControl, IPanel
    {
        /// <summary>
        /// Parses the .xdc file chosen in btParamFileDialog_Click; btParamDownload_Click and
        /// SendObjectsList read its object list, so a file must be parsed before the parameter
        /// download sends anything.
        /// </summary>
        private ParserFile ps = new ParserFile();
        /// <summary>
        /// Both are filled by ref from the FwData checksum calls during a firmware download; the
        /// MCU is only started when the two are equal.
        /// </summary>
        private uint ulHostCheckSum;
        private uint ulMCUCheckSum;

        /// <summary>
        /// Passed by ref to cblInitCANbootloader; holds the bootloader CAN IDs, the node ID and the
        /// bootloader address range.
        /// </summary>
        private TBootloaderParameters tBootloaderParameters = new TBootloaderParameters();
        /// <summary>
        /// The code and config zones go by ref to cblMCUConnet, with pNull as the middle zone.
        /// </summary>
        private TMCUMemoryZone tCode = new TMCUMemoryZone();
        /// <summary>
        /// Never filled in by this class, so it keeps the values of a newly constructed
        /// TMCUMemoryZone.
        /// </summary>
        private TMCUMemoryZone pNull = new TMCUMemoryZone();
        private TMCUMemoryZone tData = new TMCUMemoryZone();
        private TMCUMemoryZone tConfig = new TMCUMemoryZone();
        /// <summary>
        /// Filled by cblOpenCANInterface and passed to every later FwData call in the same
        /// download, up to cblCloseCANInterface.
        /// </summary>
        private int iCANHandle;

        /// <summary>
        /// Shared device manager set through SetDeviceManager; the firmware path calls Uninitialize
        /// on it before FwData opens its own interface and Initialize again before returning.
        /// </summary>
        private CANPeakDeviceManager pDeviceManager;
        private int iResult = 0;
        /// <summary>
        /// Raised through FunctionRaisesEvent: 1 when a download starts, 0 when it ends or fails,
        /// and 6 and 7 on entering and leaving the panel.
        /// </summary>
        public event EventHandler<ushort> StatusUpdated;
        /// <summary>
        /// Set by EnterPanel, cleared by ExitPanel and reported by isPanelActive.
        /// </summary>
        private bool isActive = false;
        private readonly object sync = new object();
        private uint nAxisVisu;
        private uint nMaxCfgAxis;
        private UInt16 nPassword;
        private bool bSimulationEnabled = false;
        /// <summary>
        /// Ten entries, each created in the constructor, so isObjectListed never meets a null
        /// element.
        /// </summary>
        private _OBJECT_SDO_[] vectData = new _OBJECT_SDO_[10];
        /// <summary>
        /// The popup text must match this exactly, as an ordinal, case-sensitive String.Equals,
        /// before a firmware download is allowed.
        /// </summary>
        private const String PASSWORDUPDATE = "update";

        // Node Id Used For Network Communication
        private UInt32 NodeId = 32;
        public const byte NumPage = 10;
        /// <summary>
        /// Builds every SDO write of the macro and parameter paths and holds the receive queue with
        /// its lock.
        /// </summary>
        private BaseProtocol msg = new BaseProtocol();

        /// <summary>
        /// Interval of 250 ms; this class only enables and stops it, through EnableTimer and
        /// DisableTimer.
        /// </summary>
        private System.Timers.Timer timerRefreshData = new System.Timers.Timer(250);

        #region MSG
        private string msgReboot = " Download Ok : Reboot The Device";
        private string msgDownload = "Download";
        private string msgParameter = "Parameters";
        private string msgSoftware = "Software";
        private string msgFirmware = "Firmware";
        private string msgNofileSelected = "No file Selected";
        private string msgNodeNumber = "Node Number";
        private string msgNodeNumberRange = "Number Range";
        private string msgNodeIsPresent = "Node is Ready";

        private string msgScanNetwork = "Scan Network";

        private string msgErrorUploadCode = "Error Upload Code";
        private string msgErrorRunMCU = "Error Run MCU";
        private string msgErrorResetDrive = "Error Reset Drive";
        private string msgErrorMCUConnet = "Error MCU Connect";
        private string msgErrorLoadHEXFile = "Error Load Hex File";
        private string msgErrorInitCANbootloader = "Error Iniy CanBOOTLoader";
        private string msgErrorComputeHostCheckSum = "Error Compute Checksum Host";
        private string msgErrorCheckSumDifferent = "Error Check Sum Different";
        private string msgErrorMCUChecksum = " Error MCU Check Sum";
        private string msgNoObjectFindInsideFile = "No Object Find Inside File";
        private string msgNotCorrectParameterFile = "No Correct Paramters File";
        private string msgNoDataTypeFound = "No Data Type Found";

        #endregion
        /// <summary>
        /// Set by CheckParametersFile to the number of lines after the header that do not start
        /// with "//"; used to size the macro progress bar.
        /// </summary>
        private uint nMsgCounter=0;

        /// <summary>
        /// Set only by a correct password in the popup and cleared by EnterPanel and ExitPanel;
        /// while it is true the firmware button skips the popup and downloads directly.
        /// </summary>
        private Boolean bDownloadFw = false;

        /// <summary>
        /// Invoked through the dispatcher at Render priority so that progress values set during the
        /// synchronous firmware download are drawn while the UI thread stays busy.
        /// </summary>
        private Action EmptyDelegate = delegate () { };
        public PanelFwMacroParameter()
        {
            InitializeComponent();
            for (int ii = 0; ii < vectData.Length; ii++)
            {
                vectData[ii] = new _OBJECT_SDO_();
            }

            prbSwVersion.Value = 0;
            prbFwVersion.Value = 0;
            prbParamVersion.Value = 0;

            
            // These are the defaults for the bootloader message IDs and memory zones.
            // FwDownloadAction sets the same values again before each download.
            tBootloaderParameters.uiBootID = 0x308;
            tBootloaderParameters.uiEraseID = 0x30A;
            tBootloaderParameters.uiReadID = 0x309;
            tBootloaderParameters.uiWriteID = 0x30B;
            tBootloaderParameters.uiCheckSumID = 0x30C;
            tBootloaderParameters.uiRunID = 0x30D;
            tBootloaderParameters.uiNodeID = NodeId;
            tBootloaderParameters.bUseID = true;
            tBootloaderParameters.ulBootloaderStartAddress = 0x54000;
            tBootloaderParameters.ulBootloaderEndAddress = 0x557FE;
            tCode.ulStartAddress = 0x00000000;
            tCode.ulEndAddress = 0x000557FE;
            tCode.iInstructionsxRow = 128;
            tCode.iRowsxSector = 8;
            tCode.iAddressesxInstruction = 2;
            tCode.iBytesxInstruction = 4;

            tConfig.ulStartAddress = 0x00F80000;
            tConfig.ulEndAddress = 0x00F80012;
            tConfig.iInstructionsxRow = 1;
            tConfig.iRowsxSector = 8;
            tConfig.iAddressesxInstruction = 2;
            tConfig.iBytesxInstruction = 2;

            bDownloadFw = false;
        }

        /// <summary>
        /// Cancel closes the popup without changing bDownloadFw.
        /// </summary>
        private void bClosePopWindow_Click(object sender, RoutedEventArgs e)
        {
            PopPassword.IsOpen = false;
        }

        /// <summary>
        /// A wrong entry keeps the popup open and turns the box red. A right one closes the popup,
        /// sets bDownloadFw and starts the download at once, so the user goes straight on to the
        /// confirmation dialog.
        /// </summary>
        private void bOKPopWindow_Click(object sender, RoutedEventArgs e)
        {
            if (txtPasswordBox.Password.Equals(PASSWORDUPDATE))
            {
                bDownloadFw = true;
                PopPassword.IsOpen = false;
                FwDownloadAction();
            }
            else
            {
                PopPassword.IsOpen = true;
                txtPasswordBox.Background = Brushes.Red;
                bDownloadFw = false;
            }
        }

        private void btFwDownload_Click(object sender, RoutedEventArgs e)
        {
            // The popup opens with a white box, clearing any red left by an earlier wrong entry.
            if (bDownloadFw==false)
            {
                PopPassword.IsOpen = true;
                txtPasswordBox.Background = Brushes.White;
            }
            else
            FwDownloadAction();
        }

        /// <summary>
        /// Each step sets a progress value out of the Maximum of 1000 set when the file was chosen:
        /// 50 after init, 150 before connect, 200 after connect, 800 after the hex load, 850 after
        /// upload, 900 and 950 after the two checksums and 1000 after run. On any failure it closes
        /// the CAN handle if one is open, initializes the manager again, zeroes the bar, shows an
        /// error and raises status 0.
        /// </summary>
        private void FwDownloadAction()
        {
            // Both the button handler and the popup handler call this method, so this check lets
            // only a password-approved call go on.
            if (bDownloadFw==false) return;

            // The text box holds only the file name; cblLoadHEXFile gets the full path, which is
            // kept in lbFwFilePath.ToolTip.
            if (txtFwFilePath.Text.Equals(""))
            {
                MessageBox.Show(msgNofileSelected, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                MessageBoxResult dialogResult = MessageBox.Show(msgDownload, msgFirmware, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    FunctionRaisesEvent(1);
                    pDeviceManager.Uninitialize();
                    System.Threading.Thread.Sleep(1000);
                    // Repeats the constructor values so each download starts from the same IDs and
                    // zones; uiNodeID also picks up any NodeId set through SetNodeId after
                    // construction.
                    tBootloaderParameters.uiBootID = 0x308;
                    tBootloaderParameters.uiEraseID = 0x30A;
                    tBootloaderParameters.uiReadID = 0x309;
                    tBootloaderParameters.uiWriteID = 0x30B;
                    tBootloaderParameters.uiCheckSumID = 0x30C;
                    tBootloaderParameters.uiRunID = 0x30D;
                    tBootloaderParameters.bUseID = true;
                    tBootloaderParameters.ulBootloaderStartAddress = 0x54000;
                    tBootloaderParameters.ulBootloaderEndAddress = 0x557FE;
                    tBootloaderParameters.uiNodeID = NodeId;
                    tCode.ulStartAddress = 0x00000000;
                    tCode.ulEndAddress = 0x000557FE;
                    tCode.iInstructionsxRow = 128;
                    tCode.iRowsxSector = 8;
                    tCode.iAddressesxInstruction = 2;
                    tCode.iBytesxInstruction = 4;

                    tConfig.ulStartAddress = 0x00F80000;
                    tConfig.ulEndAddress = 0x00F80012;
                    tConfig.iInstructionsxRow = 1;
                    tConfig.iRowsxSector = 8;
                    tConfig.iAddressesxInstruction = 2;
                    tConfig.iBytesxInstruction = 2;


                    iResult = FwData.cblInitCANbootloader(ref tBootloaderParameters);
                    // No CAN handle is open yet when init fails, so this path only initializes the
                    // manager again and does not close an interface.
                    if (iResult < 0)
                    {
                        pDeviceManager.Initialize();
                        prbFwVersion.Value = 0;
                        MessageBox.Show(msgErrorInitCANbootloader, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                        FunctionRaisesEvent(0);
                        return;
                    }
                    prbFwVersion.Value = 50;
                
                    //cblResetDrive
                    System.Threading.Thread.Sleep(1000);
                    // Opens the interface into iCANHandle and resets the node given by uiNodeID.
                    // The reset counts as failed on any non-zero result, while the later steps
                    // fail only on a negative one.
                    iResult = FwData.cblOpenCANInterface(0, 1, 0, 0, 0, ref iCANHandle);
                    iResult = FwData.cblResetDrive(iCANHandle, tBootloaderParameters.uiNodeID);
                    if (iResult != 0)
                    {
                        iResult = FwData.cblCloseCANInterface(iCANHandle);
                        pDeviceManager.Initialize();
                        prbFwVersion.Value = 0;
                        MessageBox.Show(msgErrorResetDrive, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                        FunctionRaisesEvent(0);
                        return;
                    }
                    System.Threading.Thread.Sleep(1000);

                    // cblMCUConnet
                    prbFwVersion.Value = 150;
                    // Forces a render pass so the bar shows 150 before cblMCUConnet blocks the
                    // thread.
                    btFwDownload.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
                    iResult = FwData.cblMCUConnet(iCANHandle, 10000, ref tCode, ref pNull, ref tConfig);
                    System.Threading.Thread.Sleep(1000);

                    if (iResult < 0)
                    {
                        iResult = FwData.cblCloseCANInterface(iCANHandle);
                        pDeviceManager.Initialize();
                        prbFwVersion.Value = 0;
                        MessageBox.Show(msgErrorMCUConnet, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                        FunctionRaisesEvent(0);
                        return;
                    }
                    prbFwVersion.Value = 200;
                    btFwDownload.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);

                    // cblLoadHEXFile
                    iResult = FwData.cblLoadHEXFile(iCANHandle, lbFwFilePath.ToolTip.ToString());
                    // A negative result from loading the file ends the download before anything is
                    // uploaded to the MCU.
                    if (iResult < 0)
                    {
                        iResult = FwData.cblCloseCANInterface(iCANHandle);
                        pDeviceManager.Initialize();
                        prbFwVersion.Value = 0;
                        MessageBox.Show(msgErrorLoadHEXFile, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                        FunctionRaisesEvent(0);
                        return;
                    }
                    prbFwVersion.Value = 800;
                    btFwDownload.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);

                    // cblUploadCode
                    iResult = FwData.cblUploadCode(iCANHandle, true, false, false);
                    if (iResult < 0)
                    {
                        iResult = FwData.cblCloseCANInterface(iCANHandle);
                        pDeviceManager.Initialize();
                        prbFwVersion.Value = 0;
                        MessageBox.Show(msgErrorUploadCode, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                        FunctionRaisesEvent(0);
                        return;
                    }
                    prbFwVersion.Value = 850;
                    btFwDownload.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);

                    // cblComputeHostChecksum
                    iResult = FwData.cblComputeHostChecksum(iCANHandle, ref ulHostCheckSum);
                    if (iResult < 0)
                    {
                        iResult = FwData.cblCloseCANInterface(iCANHandle);
                        pDeviceManager.Initialize();
                        prbFwVersion.Value = 0;
                        MessageBox.Show(msgErrorComputeHostCheckSum, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                        FunctionRaisesEvent(0);
                        return;
                    }
                    prbFwVersion.Value = 900;
                    btFwDownload.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);

                    // cblComputeMCUChecksum
                    iResult = FwData.cblComputeMCUChecksum(iCANHandle, ref ulMCUCheckSum);
                    if (iResult < 0)
                    {
                        iResult = FwData.cblCloseCANInterface(iCANHandle);
                        pDeviceManager.Initialize();
                        prbFwVersion.Value = 0;
                        MessageBox.Show(msgErrorMCUChecksum, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                        FunctionRaisesEvent(0);
                        return;
                    }
                    prbFwVersion.Value = 950;
                    btFwDownload.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);

                    // Run is sent only when the host checksum equals the checksum read back from
                    // the MCU; a mismatch closes the interface and reports the error without
                    // starting the MCU.
                    if (ulHostCheckSum == ulMCUCheckSum)
                    {
                        // cblRunMCU
                        iResult = FwData.cblRunMCU(iCANHandle);
                        if (iResult < 0)
                        {
                            iResult = FwData.cblCloseCANInterface(iCANHandle);
                            pDeviceManager.Initialize();
                            prbFwVersion.Value = 0;
                            MessageBox.Show(msgErrorRunMCU, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                            FunctionRaisesEvent(0);
                            return;
                        }
                    }
                    else
                    {
                        iResult = FwData.cblCloseCANInterface(iCANHandle);
                        pDeviceManager.Initialize();
                        prbFwVersion.Value = 0;
                        MessageBox.Show(msgErrorCheckSumDifferent, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                        FunctionRaisesEvent(0);
                        return;
                    }

                    prbFwVersion.Value = 1000;
                    btFwDownload.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);

                    // The interface is closed and the manager initialized again only after the
                    // user dismisses this box; the bar then returns to 0 for the next download.
                    MessageBox.Show("Download Successful Executed ", " ", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    iResult = FwData.cblCloseCANInterface(iCANHandle);
                    pDeviceManager.Initialize();
                    prbFwVersion.Value = 0;
                    FunctionRaisesEvent(0);
                } // End Download Done
            }
        }

        /// <summary>
        /// After the confirmation it calls SendParametersFile, which is async, so this handler
        /// returns while the writes continue.
        /// </summary>
        private void btSwDownload_Click(object sender, RoutedEventArgs e)
        {
            if (txtSwFilePath.Text.Equals(""))
            {
                MessageBox.Show(msgNofileSelected, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                MessageBoxResult dialogResult = MessageBox.Show(msgDownload, "", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    SendParametersFile();
                }
            }
        }

        /// <summary>
        /// The object count is checked again because a file name can be shown while the parser
        /// found no objects; the bar gets one step per object.
        /// </summary>
        private void btParamDownload_Click(object sender, RoutedEventArgs e)
        {
            if (txtParamFilePath.Text.Equals(""))
            {
                MessageBox.Show(msgNofileSelected, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                MessageBoxResult dialogResult = MessageBox.Show(msgDownload, "", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (dialogResult == MessageBoxResult.Yes)
                {
                    if (ps.GetNumObjectDbase() > 0)
                    {
                        prbParamVersion.Maximum = ps.GetNumObjectDbase();
                        prbParamVersion.Value = 0;
                        SendObjectsList();
                    }
                    else
                    {
                        MessageBox.Show(msgNoObjectFindInsideFile, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }

        }

        /// <summary>
        /// Keeps the short name in the text box and the full path in the label tooltip, which the
        /// download reads; Maximum is fixed at 1000 to match the steps in FwDownloadAction. Cancel
        /// clears both, so a later download reports that no file is selected.
        /// </summary>
        private void btFwFileDialog_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Firmware (.hexenc)|*.hexenc";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();
            // Get the selected file name and display in a TextBox        
            if (result == true)
            {
                //Get File Name
                String strFileName = dlg.FileName;
                txtFwFilePath.Text = System.IO.Path.GetFileName(dlg.FileName);
                lbFwFilePath.ToolTip = strFileName;
                prbFwVersion.Maximum = 1000;
                prbFwVersion.Value = 0;
            }
            else
            {
                txtFwFilePath.Text = "";
                lbFwFilePath.ToolTip = "";
            }
        }

        private void btSwFileDialog_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Macro (.mlm)|*.mlm";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();
            // Get the selected file name and display in a TextBox        
            if (result == true)
            {
                // Used For Open And save File
                String strFileName = dlg.FileName;
                txtSwFilePath.Text = System.IO.Path.GetFileName(dlg.FileName);

                lbSwFilePath.ToolTip = strFileName;
                // Lines are counted before Maximum is set; if the header check fails, nMsgCounter
                // stays 0 and the bar is still set up.
                CheckParametersFile();
                // Covers SendParametersFile's steps: its erase loop adds 60 × 20 = 1200, and each
                // non-comment line after the header adds 1. A file with 500 such lines gets a
                // Maximum of 1780 and the bar ends at 1700.
                prbSwVersion.Maximum = nMsgCounter+1280;
                prbSwVersion.Value = 0;
            }
            else
            {
                txtSwFilePath.Text = "";
                lbSwFilePath.ToolTip = "";
            }
        }

        /// <summary>
        /// The file is parsed as soon as it is chosen, so ps already holds the object list when
        /// Download is pressed. An empty list shows a message but the file name stays in the text
        /// box.
        /// </summary>
        private void btParamFileDialog_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Parameters (.xdc)|*.xdc";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();
            // Get the selected file name and display in a TextBox        
            if (result == true)
            {
                // Used For Open And save File
                String strFileName = dlg.FileName;
                txtParamFilePath.Text = System.IO.Path.GetFileName(dlg.FileName);

                lbParamPath.ToolTip = strFileName;
                ps.SetFilePath(lbParamPath.ToolTip.ToString());
                ps.StartParserReadObjects();
                if (ps.GetNumObjectDbase()>0)
                {
                    prbParamVersion.Maximum = ps.GetNumObjectDbase();
                    prbParamVersion.Value = 0;
                }
                else
                {
                    MessageBox.Show(msgNoObjectFindInsideFile, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

            }
            else
            {
                txtParamFilePath.Text = "";
                lbParamPath.ToolTip = "";
            }
        }

        /// <summary>
        /// Must be called before a firmware download, because FwDownloadAction calls Uninitialize
        /// and Initialize on this manager.
        /// </summary>
        public void SetDeviceManager(CANPeakDeviceManager DeviceManager)
        {
            pDeviceManager = DeviceManager;
        }

        /// <summary>
        /// Counts lines in the same way SendParametersFile advances its bar. For the lines
        /// "[Composer", "// note", "0x00 a 0x012000 5" and "text", the first passes the header
        /// check, the comment is not counted and the other two give nMsgCounter = 2.
        /// </summary>
        private void CheckParametersFile()
        {
            nMsgCounter = 0;
            System.IO.StreamReader file = null;
            try
            {
                String line;
                file = new System.IO.StreamReader(lbSwFilePath.ToolTip.ToString());
                // On an empty file ReadLine returns null and StartsWith throws. The catch below
                // then closes the file and shows the exception text, and nMsgCounter stays 0.
                line = file.ReadLine();
                // The file is rejected when its first line does not start with "[Composer", and
                // nMsgCounter stays 0.
                if (!line.StartsWith("[Composer"))
                {
                    file.Close();
                    MessageBox.Show(msgNotCorrectParameterFile, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                while ((line = file.ReadLine()) != null)
                {
                    // The increment and decrement cancel out for "//" lines; the "0x00" branch is
                    // empty, so every other line counts the same.
                    nMsgCounter++;
                    if(line.StartsWith("//"))
                    {
                        nMsgCounter--;
                    }
                    else if (line.StartsWith("0x00"))
                    {

                    }
                }
                file.Close();
            }
            catch (Exception ex)
            {
                if (file != null) file.Close();
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Writes to 0x2C02 sub-index 3, checks the header, then makes 60 paced writes to 0x2C04
        /// sub-index 4 and waits 3 s. It then writes each valid data line with 30 ms between
        /// non-comment lines, sends the save write and, if the user agrees, the reboot write. It is
        /// async void, so the caller returns at the first await while the rest runs on the UI
        /// thread.
        /// </summary>
        private async void SendParametersFile()
        {
            prbSwVersion.Value = 0;
            FunctionRaisesEvent(1);

            UInt32 NumNodeFreezed = nAxisVisu;

            // This write goes out before the file is opened, so it reaches the node even when the
            // header check below rejects the file.
            msg.WriteSdoInt32(NodeId, 0x2C02, 3, 0);


            string line;
            System.IO.StreamReader file = null;
            try
            {
                file = new System.IO.StreamReader(lbSwFilePath.ToolTip.ToString());
                line = file.ReadLine();
                if (!line.StartsWith("[Composer"))
                {
                    FunctionRaisesEvent(0);
                    file.Close();
                    MessageBox.Show(msgNotCorrectParameterFile, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Delete initial File
                for (int ii=0;ii<60;ii++)
                {
                    // Writes 0 through 59, 800 ms apart, so this loop alone takes about 48 s; each
                    // pass adds 20 to the bar.
                    msg.WriteSdoInt32(NodeId, 0x2C04, 4, ii);
                    prbSwVersion.Value += 20;
                    await Task.Delay(800);
                }
                await Task.Delay(3000);

                // Start downloading
                while ((line = file.ReadLine()) != null)
                {
                    // Comment lines get no progress step, in line with CheckParametersFile, which
                    // does not count them.
                    if(line.StartsWith("//"))
                    { 

                    }
                    else
                    { 
                    // Only lines that start with "0x00" and split into exactly four tokens are
                    // written; other non-comment lines still advance the bar by one. The split is
                    // on single spaces, so a doubled space adds an empty token and changes the
                    // count.
                    if(line.StartsWith("0x00"))
                    {
                         string[] arrSt;
                        arrSt = line.Split(' ');
                        if (arrSt.Length == 4)
                        {
                            // The third token is read by position: characters 2–3 give the
                            // sub-index and 4–7 the index, both in hex. For "0x032C10", SubIdx =
                            // 0x03 and Index = 0x2C10. A token shorter than eight characters
                            // throws, and the catch ends the download.
                            byte SubIdx = Convert.ToByte(arrSt[2].Substring(2, 2), 16);
                            UInt16 Index = Convert.ToUInt16(arrSt[2].Substring(4, 4), 16);
                            string sValue = arrSt[3];
                            UInt64 Value = 0;
                            // The value may be hex with a 0x prefix or decimal; either form must
                            // fit in a UInt64, or Convert throws.
                            if (sValue.StartsWith("0x"))
                            {
                                Value = Convert.ToUInt64(sValue, 16);
                            }
                            else
                            {
                                Value = Convert.ToUInt64(sValue);
                            }
                            // Sub-index 3 is sent as a 64-bit write and any other sub-index as one
                            // byte. The unchecked cast keeps only the low 8 bits, so 0x1FF is sent
                            // as 0xFF.
                            if (SubIdx == 3) msg.WriteSdoUInt64(NodeId, Index, SubIdx, 10, Value);
                            else msg.WriteSdoByte(NodeId, Index, SubIdx, (byte)Value);
                        }
                    }
                    // One step for each non-comment line, whether or not it produced a write; the
                    // 30 ms delay paces consecutive writes.
                    prbSwVersion.Value++;
                    await Task.Delay(30);
                    }
                }

                // Save File 
                msg.WriteSdoDWord(NodeId, 0x1010, 1, 0x65766173);

                file.Close();

                // The reboot write is sent only on Yes; either way the bar goes back to 0 and the
                // status to 0.
                MessageBoxResult result1 = MessageBox.Show(msgReboot, "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result1 == MessageBoxResult.Yes)
                {
                    msg.WriteSdoDWord(NodeId, 0x2FFF, 0, 0x64747372);

                }
                prbSwVersion.Value = 0;
                FunctionRaisesEvent(0);

            }
            catch (Exception ee)
            {
                // Any read or parse error lands here, closes the file and returns the status to
                // Idle. Writes sent before the error have already reached the node.
                if (file != null) file.Close();
                FunctionRaisesEvent(0);
                MessageBox.Show(ee.ToString());
            }
        }

        /// <summary>
        /// Writes each parsed object as an SDO, choosing the method by obj.DataType: 1 and 2 as
        /// SByte, 3 as Int16, 4 as Int32, 21 as Int64, 5 as Byte, 6 as UInt16, 7 as UInt32, 27 as
        /// UInt64, and 9 as the raw ActualValue text. Values starting with 0x are read as hex and
        /// all others as decimal. After the loop come fixed zero writes, the save write and an
        /// optional reboot write.
        /// </summary>
        private async void SendObjectsList()
        {
            UInt32 NumNodeFreezed = nAxisVisu;
            FunctionRaisesEvent(1);
            try
            {
                // GetNumObjectDbase is called again on each pass; null elements are skipped with
                // no progress step or delay.
                for (int ii = 0; ii < ps.GetNumObjectDbase(); ii++)
                {
                    ObjectType obj = ps.GetObjectElement(ii);
                    if (obj != null)
                    {
                    
                        if (obj.DataType == 2 || obj.DataType==1)
                        {
                            SByte data;
                            // With base 16, Convert accepts the 0x prefix and reads the bits as two's
                            // complement, so "0xFF" gives -1. A decimal value outside -128..127 throws
                            // OverflowException, which the catch below reports.
                            if (obj.ActualValue.StartsWith("0x")) data = Convert.ToSByte(obj.ActualValue, 16);
                            else data = Convert.ToSByte(obj.ActualValue);
                            msg.WriteSdoSByte(NodeId, obj.Index, obj.SubIndex, data);
                        }
                        else if (obj.DataType == 3)
                        {
                            // As in the SByte case, hex is read as two's complement, so "0x8000"
                            // gives -32768.
                            Int16 data;
                            if (obj.ActualValue.StartsWith("0x")) data = Convert.ToInt16(obj.ActualValue, 16);
                            else data = Convert.ToInt16(obj.ActualValue);
                            msg.WriteSdoInt16(NodeId, obj.Index, obj.SubIndex, data);
                        }
                        else if (obj.DataType == 4)
                        {
                            // "0xFFFFFFFF" gives -1 here; a decimal value outside the Int32 range
                            // throws OverflowException.
                            Int32 data;
                            if (obj.ActualValue.StartsWith("0x")) data = Convert.ToInt32(obj.ActualValue, 16);
                            else data = Convert.ToInt32(obj.ActualValue);
                            msg.WriteSdoInt32(NodeId, obj.Index, obj.SubIndex, data);
                        }
                        else if (obj.DataType == 21)
                        {
                            Int64 data;
                            if (obj.ActualValue.StartsWith("0x")) data = Convert.ToInt64(obj.ActualValue, 16);
                            else data = Convert.ToInt64(obj.ActualValue);

                            msg.WriteSdoInt64(NodeId, obj.Index, obj.SubIndex, 10, data);
                        }
                        else if (obj.DataType == 5)
                        {
                            // The unsigned types reject negative decimal text with
                            // OverflowException, which the catch below handles.
                            Byte data;
                            if (obj.ActualValue.StartsWith("0x")) data = Convert.ToByte(obj.ActualValue, 16);
                            else data = Convert.ToByte(obj.ActualValue);
                            msg.WriteSdoByte(NodeId, obj.Index, obj.SubIndex, data);
                        }
                        else if (obj.DataType == 6)
                        {
                            UInt16 data;
                            if (obj.ActualValue.StartsWith("0x")) data = Convert.ToUInt16(obj.ActualValue, 16);
                            else data = Convert.ToUInt16(obj.ActualValue);
                            msg.WriteSdoWord(NodeId, obj.Index, obj.SubIndex, data);
                        }
                        else if (obj.DataType == 7)
                        {
                            UInt32 data;
                            if (obj.ActualValue.StartsWith("0x")) data = Convert.ToUInt32(obj.ActualValue, 16);
                            else data = Convert.ToUInt32(obj.ActualValue);
                            msg.WriteSdoDWord(NodeId, obj.Index, obj.SubIndex, data);
                        }
                        else if (obj.DataType == 27)
                        {
                            UInt64 data;
                            if (obj.ActualValue.StartsWith("0x")) data = Convert.ToUInt64(obj.ActualValue, 16);
                            else data = Convert.ToUInt64(obj.ActualValue);
                            msg.WriteSdoUInt64(NodeId, obj.Index, obj.SubIndex, 10, data);
                        }
                        else if (obj.DataType == 9)
                        {
                            // The text goes to WriteSdoArrData unchanged, so no conversion takes
                            // place in this branch.
                            msg.WriteSdoArrData(NodeId, obj.Index, obj.SubIndex, 10, obj.ActualValue);
                        }
                        else
                        {
                            // An unknown type shows a message for that object and the loop goes
                            // on; the bar still advances.
                            MessageBox.Show(msgNoDataTypeFound, " ", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        // One step for each non-null object, matching the Maximum set to the
                        // object count; the 10 ms delay paces the writes.
                        prbParamVersion.Value ++;
                        await Task.Delay(10);
                    }
                }
            }
            catch (Exception ee) when (ee is FormatException || ee is OverflowException)
            {
                // A value that does not fit its data type ends the download before the save.
                prbParamVersion.Value = 0;
                FunctionRaisesEvent(0);
                MessageBox.Show(ee.ToString());
                return;
            }
            // Reached only when no object raised a format or overflow error; these writes go out
            // in this order before the save write.
            msg.WriteSdoWord(NodeId, 0x6040, 0, 0);


            msg.WriteSdoInt32(NodeId, 0x2C02, 3, 0);
            // Sub-indices 1 to 12 of 0x2C08 are each written with 0 as a byte.
            msg.WriteSdoByte(NodeId, 0x2C08, 1, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 2, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 3, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 4, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 5, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 6, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 7, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 8, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 9, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 10, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 11, 0);
            msg.WriteSdoByte(NodeId, 0x2C08, 12, 0);

            // Save Parameters
            msg.WriteSdoDWord(NodeId, 0x1010, 1, 0x65766173);


            // Unlike the macro path, a Yes here is followed by a message asking for a network
            // scan.
            MessageBoxResult result1 = MessageBox.Show(msgReboot, "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result1 == MessageBoxResult.Yes)
            {
                msg.WriteSdoDWord(NodeId, 0x2FFF, 0, 0x64747372);
                MessageBox.Show(msgScanNetwork, " ", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            prbParamVersion.Value = 0;
            FunctionRaisesEvent(0);
        }

        /// <summary>
        /// On System.Timers.Timer, setting Enabled and calling Start or Stop change the same state,
        /// so each pair does one thing twice.
        /// </summary>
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
        /// Keeps the low 7 bits of the frame ID, so ID 0x5A3 gives 0x23.
        /// </summary>
        private void CheckFrameUsb(TPCANMsg frame)
        {
            UInt32 commandVal = frame.ID & 127;
        }

        /// <summary>
        /// Drains the receive queue under msg.lockObj. The count is read once when the loop starts,
        /// so exactly that many frames are dequeued, and each goes to CheckFrameUsb.
        /// </summary>
        private void UpdateUIScreenData()
        {
            lock (msg.lockObj)
            {
                for (int ii = msg.queueRcvReq.nCount(); ii > 0; ii--)
                {
                    CheckFrameUsb(msg.queueRcvReq.DeToQueue());
                }
            }
        }

        /// <summary>
        /// A linear scan of the ten vectData entries that returns true at the first entry whose
        /// Index equals the argument.
        /// </summary>
        private bool isObjectListed(UInt16 index)
        {
            for (int ii = 0; ii < vectData.Length; ii++)
            {
                if (index == vectData[ii].Index)
                    return true;
            }
            return false;
        }

        #region CallingFunction   

        /// <summary>
        /// SDO writes use the new value at once; the firmware path copies it into
        /// tBootloaderParameters only when a download starts.
        /// </summary>
        public void SetNodeId(UInt32 Node)
        {
            NodeId = Node;
        }

        /// <summary>
        /// Each frame is queued and the queue is drained at once, on the caller's thread.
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

        /// <summary>
        /// Clearing bDownloadFw means the password is asked for again on each visit to the panel.
        /// </summary>
        public void EnterPanel()
        {
            this.Visibility = System.Windows.Visibility.Visible;
            bDownloadFw = false;
            FunctionRaisesEvent(6); // Sign Is Update
            isActive = true;
            GC.Collect();
        }

        /// <summary>
        /// Raises StatusUpdated synchronously on the calling thread; with no subscriber it does
        /// nothing.
        /// </summary>
        public void FunctionRaisesEvent(UInt16 nCode)// 0 Idle 1 Wait 2 Request Ok 3 Request KO
        {
            if (StatusUpdated != null)
                StatusUpdated(this, nCode);
        }

        /// <summary>
        /// Clearing bDownloadFw here withdraws the password approval when the panel is left.
        /// </summary>
        public void ExitPanel()
        {
            isActive = false;
            this.Visibility = System.Windows.Visibility.Collapsed;
            bDownloadFw = false;
            FunctionRaisesEvent(7); // Sign Is not Update
            GC.Collect();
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
            DisableTimer();
        }
        #endregion
    }
}
