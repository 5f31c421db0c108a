/*
 * Main window that opens a PEAK CAN card, polls it every 10 ms on the UI dispatcher and switches
 * between five panels. Each tick reads the card status, sends queued SDO frames from active
 * panels, then drains received messages and hands each read reply to one panel. Tab buttons exit
 * every panel before entering the chosen one, and tabs 1 to 4 get the control panel's node id. The
 * recipe array is created here and passed to the recipe and control panels. A password popup
 * guards setting the zero position, and a report button saves the control panel's report to a text
 * file.
 */
using CalreTor.DataSection;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CalreTor.Interface;
using Peak.Can.Basic;
using System.Windows.Threading;
using CANDevicePeak;
using CalreTor.Panels;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Windows.Forms;


namespace CalreTor
{
 public partial class MainWindow : Window
    {

        /// <summary>
        /// Recreated by every InitCard call, including a bus reinit; the tick handler reads status
        /// and frames through it.
        /// </summary>
        private CANPeakDeviceManager DeviceManager;
        

        /// <summary>
        /// Ticks every 10 ms; started only by InitCard when the card reports running, and stopped
        /// by reinit and ShutDownApplication.
        /// </summary>
        private DispatcherTimer tClock1;
        /// <summary>
        /// Slot order matters: 0 control, 1 recipe, 2 parameters, 3 SDO, 4 debug. Tab numbers and
        /// reply routing index this array directly.
        /// </summary>
        private IPanel[] panel = new IPanel[5];
        private const string PASSWORDUPDATE = "update";
        private const string PASSWORDZEROPOSITION = "zeroposition";
        /// <summary>
        /// Tick counter for the CAN LED blink, reset to 0 at 29.
        /// </summary>
        ulong nFramesCounter = 0;
        /// <summary>
        /// CONTROL and RECIPE equal panel slots 0 and 1; tabs 2 to 4 store raw numbers in
        /// nCurrentTab.
        /// </summary>
        private enum PAGE {CONTROL,RECIPE};
        /// <summary>
        /// Eight recipes, all created in the constructor before SetRecipes hands the array to the
        /// recipe and control panels.
        /// </summary>
        private Recipe[] rcp = new Recipe[8];
        private ushort nCurrentTab = 0;
        /// <summary>
        /// Popup mode: 2 while the Set Position password popup is open, reset to 0 on cancel; the
        /// OK handler acts only in mode 2.
        /// </summary>
        private uint nChangePageOrHoming = 0;

        public MainWindow()
        {
            InitializeComponent();
            
            tClock1 = new DispatcherTimer(DispatcherPriority.Loaded);
            tClock1.Tick += dispatcherTimer_Tick;
            // The interval is set here, but the timer does not run until InitCard starts it.
            tClock1.Interval = new TimeSpan(0, 0, 0, 0, 10);

            for (int i = 0; i < rcp.Length; i++) rcp[i] = new Recipe(); 
            
           
            // Every slot must be filled before CloseAllActivePanel and the tick handler index the
            // array, since they call into each slot without a null check.
            panel[0] = pControl; panel[1] = pRecipe; panel[2] = pFwMacroParameter;
            panel[3] = pSdo; panel[4] = pDebug;



            pFwMacroParameter.StatusUpdated += EvtHandlerFwMacroParam;

         

            
            btnParam.IsEnabled = true;
            btnParam.Visibility = Visibility.Visible;


            btnRecipe.IsEnabled = true;
            btnRecipe.Visibility = Visibility.Visible;

            btnCtrlPanel.IsEnabled = true;
            btnCtrlPanel.Visibility = Visibility.Visible;

            // Hidden at start; a tick with a non-OK status shows it.
            btReinitBus.IsEnabled = false;
            btReinitBus.Visibility = Visibility.Hidden;

            // Ticks from a timer started here run on this dispatcher thread, so none can run
            // before the constructor has wired the recipes and panels below.
            InitCard();
                       
            nChangePageOrHoming = 0;
            pRecipe.SetRecipes(ref rcp);
            
            pControl.SetRecipes(ref rcp);
            
            pControl.SetPanelRecipe(ref pRecipe);

            // Exit all slots, then enter only slot 0, matching nCurrentTab = 0.
            CloseAllActivePanel();
            panel[0].EnterPanel();

            nCurrentTab = 0;

            SetInternationalCulture();

        }
        /// <summary>
        /// Static, so one lock is shared by every MainWindow instance; all status and frame
        /// handling of a tick runs under it.
        /// </summary>
        private readonly static Object lockObj = new Object();

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            int nCont = 0;
            TPCANStatus stsResult;

            stsResult = DeviceManager.DeviceStatusCard();

            if (DeviceManager == null)
                return;

            // When the device is not running, the tick returns here, leaving the LED, diagnostic
            // label and reinit button as they were.
            lock(lockObj){
                //If the handle is invalid, it is ignored
                if (!DeviceManager.IsRunning())
                    return;

     
       
                if (stsResult == TPCANStatus.PCAN_ERROR_OK)
                {
                    btReinitBus.IsEnabled = false;
                    btReinitBus.Visibility = Visibility.Hidden;
                    nFramesCounter++;


                    // Blink cycle of 29 ticks: at tick 15 the LED turns green, and at 29 it turns
                    // grey and the counter restarts. At 10 ms per tick, that is green near 150 ms
                    // and grey near 290 ms.
                    if (nFramesCounter % 15 == 0)
                        LedCanOpen.Background = Brushes.Green;

                   if (nFramesCounter % 29 == 0)
                    {
                        LedCanOpen.Background = Brushes.LightGray;

                        nFramesCounter = 0;
                    }



                    // One frame is sent per active panel that has pending frames, taken from the
                    // recipe panel whenever it has any. Example: the control panel is active with
                    // 3 frames and the recipe panel holds 2, so this tick sends one recipe frame
                    // and none of the control panel's.
                    for (int i = 0; i < panel.Length; i++)
                        if (panel[i].isPanelActive() && panel[i].GetNumberSendFrame() > 0)
                        {
                            if(panel[1].GetNumberSendFrame() > 0) { nCont++; DeviceManager.SendSdo(panel[1].DeQueueData()); }
                            else { nCont++; DeviceManager.SendSdo(panel[i].DeQueueData()); };
                        }

                    
                        // Reading stops at the first message with null DATA; all earlier ones are
                        // handled in this tick.
                        TPCANMsg t = DeviceManager.ReadMessages();
                        while (t.DATA!=null)
                        {

                        // Only messages flagged as read replies are routed; the others are read
                        // and discarded.
                        if (t.u8IsReadMsg == 1)
                        {

                            ushort idx = t.wIndex;
                            byte sidx = t.u8SubIndex;
                       

                            // Each reply goes to one panel only, the first active one in order 0
                            // to 4.
                            if (panel[0].isPanelActive())
                            {
                                // Replies for index 0x2C03 go to the recipe panel even while the
                                // control panel is shown.
                                if (idx == 0x2C03)
                                    panel[1].AddtoQueue(t);
                                else panel[0].AddtoQueue(t);
                            }

                            else                            
                            if (panel[1].isPanelActive())                                
                                    panel[1].AddtoQueue(t);
                                
                                else
                                if (panel[2].isPanelActive())
                                
                                    panel[2].AddtoQueue(t);

                                else
                                if (panel[3].isPanelActive())
                                    panel[3].AddtoQueue(t);

                                else
                                if (panel[4].isPanelActive())
                                    panel[4].AddtoQueue(t);
                        }
                        

                        t = DeviceManager.ReadMessages();
                    }


                }
                else
                {   LedCanOpen.Background = Brushes.Red;

                    // On error, no frames are sent or read; the LED turns red and the reinit
                    // button appears.
                    btReinitBus.IsEnabled = true;
                    btReinitBus.Visibility = Visibility.Visible;

                }

                // Shows the raw status, OK or error, on every tick while the device is running.
                lbDiagnostic.Content = stsResult;
            }


        }

        void EvtHandlerFwMacroParam(object sender, ushort nCode)
        {


        }

        private void SetInternationalCulture() {
            // This will force the current thread to always use dot as decimal separator.
           CultureInfo myCurrentCulture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            // The culture is cloned to get a writable copy and set on the constructor's thread,
            // the UI thread, where the timer and click handlers also run.
            myCurrentCulture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = myCurrentCulture;
        }
        private void ShutDownApplication()
        {

            // Only the timer is halted; the device manager is not uninitialized here.
            tClock1.Stop();

            tClock1.IsEnabled = false;

        }

        /// <summary>
        /// Calls ExitPanel on all five slots, active or not.
        /// </summary>
        private void CloseAllActivePanel()
        {   
            for (int i = 0; i < panel.Length; i++) {
                panel[i].ExitPanel();
            }
        }

        private void UpDateAllPanelsWithSlaves()
        {

           

        }


        /// <summary>
        /// Only active panels get ShowCmdPanel.
        /// </summary>
        private void UpdateAllPanelsNumAxis()
        {
            for (int i = 0; i < panel.Length; i++)
            {
                if (panel[i].isPanelActive()) panel[i].ShowCmdPanel();
                
            }
        }


        /// <summary>
        /// Creates and initializes a new manager and returns true only when it then reports
        /// running, after handing it to the parameter panel, starting the timer and hiding the
        /// reinit button. On false, the timer stays stopped and the button keeps its state.
        /// </summary>
        private bool InitCard()
        {

            DeviceManager = new CANPeakDeviceManager();

            if (DeviceManager == null)
            {
                this.Close();
            }

            DeviceManager.Initialize();

            if (DeviceManager.IsRunning())
            {
                pFwMacroParameter.SetDeviceManager(DeviceManager);

                tClock1.Start();

         

                btReinitBus.IsEnabled = false;
                btReinitBus.Visibility = Visibility.Hidden;
                return true;
            }
            else return false;

        }

        



        private void btnCtrlPanel_Click(object sender, RoutedEventArgs e)
        {
            // There is no exit and re-enter when the control tab is already current.
            if (nCurrentTab != (ushort)PAGE.CONTROL)
            {
                CloseAllActivePanel();
                panel[0].EnterPanel();
                nCurrentTab = (ushort)PAGE.CONTROL;
            }
        }

    

        /// <summary>
        /// The recipe tab is stored as PAGE.RECIPE (1), which matches panel[1].
        /// </summary>
        private void btnRecipe_Click(object sender, RoutedEventArgs e)
        {
            if (nCurrentTab != (ushort)PAGE.RECIPE) {
                CloseAllActivePanel();
                // The node id is copied from the control panel on every switch, before entering.
                panel[1].SetNodeId(pControl.getNodeId());
                panel[1].EnterPanel();
                nCurrentTab = (ushort)PAGE.RECIPE;
            }

        }

        /// <summary>
        /// Unlike the control and recipe tabs, this exits and re-enters even when tab 2 is already
        /// current; the SDO and debug buttons do the same.
        /// </summary>
        private void btnParam_Click(object sender, RoutedEventArgs e)
        {

            CloseAllActivePanel();
            panel[2].SetNodeId(pControl.getNodeId());
            panel[2].EnterPanel();
            nCurrentTab = 2;

        }

        private void btnSdo_Click(object sender, RoutedEventArgs e)
        {

            CloseAllActivePanel();
            panel[3].SetNodeId(pControl.getNodeId());
            panel[3].EnterPanel();
            nCurrentTab = 3;

        }

        private void btnDebug_Click(object sender, RoutedEventArgs e)
        {

            CloseAllActivePanel();
            panel[4].SetNodeId(pControl.getNodeId());
            panel[4].EnterPanel();
            nCurrentTab = 4;

        }

      

        private void bClosePopWindow_Click(object sender, RoutedEventArgs e)
        {
            
                // Resetting the mode makes a later OK do nothing until Set Position is pressed
                // again.
                PopPassword.IsOpen = false; nChangePageOrHoming = 0;
            
        }

        private void bOKPopWindow_Click(object sender, RoutedEventArgs e)
        {

            // Exact, case-sensitive match. The correct password in mode 2 sets the zero position
            // and closes the popup; the correct password in another mode does nothing; a wrong one
            // keeps the popup open with a red box.
            if (txtPasswordBox.Password.Equals(PASSWORDZEROPOSITION))
            {
                if (nChangePageOrHoming == 2)
                {
                    uint uValCMD = 1;

                    
                    pControl.SetPositionZero(uValCMD);

                    PopPassword.IsOpen = false;
                }
            }
        
            else {
                PopPassword.IsOpen = true;
                txtPasswordBox.Background = Brushes.Red;

            }



        }

        private void btCloseApplication_Click(object sender, RoutedEventArgs e)
        {
            // Ends the process directly; neither the timer nor the device is stopped on this path.
            Environment.Exit(0);
        }

        

        private void btReport_Click(object sender, RoutedEventArgs e)
        {

            

            // MessageBox below is qualified because System.Windows and System.Windows.Forms are
            // both imported and each has one.
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            // Set filter for file extension and default file extension
            saveFileDialog.Title = "Report File";
            saveFileDialog.DefaultExt =  "txt";
            saveFileDialog.Filter = "Txt files format (*.txt)|*.txt|All files (*.*)|*.*";

            // FilterIndex is 1-based, so the txt filter is preselected.
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)

            {

                try
                {




                    // StreamWriter creates or overwrites the chosen file. Only IOException is
                    // caught and shown; using closes the file on that path too.
                    using (TextWriter tw = new StreamWriter(saveFileDialog.FileName))
                    {
                        tw.WriteLine(pControl.getReport());
                        tw.Flush();
                    }
                   

                    
                }
                catch (IOException  x)
                {
                    // code to handle file error
                    System.Windows.MessageBox.Show(x.ToString());
                }
                
            }


        }

        private void btLogDiag_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The timer is stopped before Uninitialize so no tick uses the old manager; InitCard then
        /// builds a new one and restarts the timer only if it runs.
        /// </summary>
        private void btReinitBus_Click(object sender, RoutedEventArgs e)
        {


   
            if (DeviceManager != null){
                tClock1.Stop();
                DeviceManager.Uninitialize();
            }

            
            InitCard();

        }

       

        /// <summary>
        /// Clears the box and its red error colour, opens the popup and sets mode 2 so OK can set
        /// the zero position.
        /// </summary>
        private void btSetPosition_Click(object sender, RoutedEventArgs e)
        {
            txtPasswordBox.Password = "";
            PopPassword.IsOpen = true;
            txtPasswordBox.Background = Brushes.White;
            nChangePageOrHoming = 2;
        }

     }
    }
