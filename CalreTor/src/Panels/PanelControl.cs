/*
 * Runs a WPF panel that drives one CAN node through SDO reads and writes sent via a BaseProtocol
 * instance, and shows the node's replies. A 20 ms timer walks a 40-entry object table one slot per
 * tick and requests only the slots marked for continuous update. The other slots are requested in
 * one burst, either on demand or when status bit 7 turns on. Replies reach AddtoQueue, are drained
 * from msg's receive queue, and are routed by CheckFrameUsb to text fields, status lamps, limits
 * and identity labels. Buttons, combo boxes and Return in a text field change one shared control
 * word or one object and write it at once; recipe and mode changes also schedule delayed
 * follow-ups with Task.Delay. The owner must pass in a PanelRecipe through SetPanelRecipe before
 * ExitPanel, a recipe copy, or the first rise of status bit 7.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Peak.Can.Basic;
using System.Timers;
using CalreTor.DataSection;
using CalreTor.Interface;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using CalreTor.HelperFunction;

namespace CalreTor.Panels
{

    public partial class PanelControl : UserControl, Interface.IPanel
    {

        /// <summary>
        /// Address of one object on the node. Index and SubIdx are what ReadSdo is given and what
        /// CheckFrameUsb matches replies against. UpDateAlways puts the entry in the timer poll
        /// instead of the one-shot read.
        /// </summary>
        private struct _OBJECT_SDO_
        {
            public ushort Index;
            public byte SubIdx;
            public ushort Lenght;
            public bool UpDateAlways;
        }

        /// <summary>
        /// These constants index vectData.
        /// </summary>
        const int RAM_MEM0 = 0;
        const int RAM_MEM1 = 1;
        /// <summary>
        /// Entry 2 addresses subindex 3 of 0x2C00, the same object that every control-word write in
        /// this class targets.
        /// </summary>
        const int RAM_CONTROL_WORD = 2;
        /// <summary>
        /// Target of cmbTeachNumber_SelectionChanged, which writes the teach selector's index 0–7
        /// here.
        /// </summary>
        const int RAM_GRIPPER_VALUE = 3;
        /// <summary>
        /// The only named entry polled by the timer; its replies drive the status lamps, the recipe
        /// readout and the bit-7 refresh logic in CheckFrameUsb.
        /// </summary>
        const int RAM_STATUS_WORD = 4;
        const int RAM_BASE_POSITION = 5;
        const int RAM_OFFSET_POSITION = 6;
        const int RAM_TEACH1_POS = 7;
        const int RAM_TEACH2_POS = 8;
        const int RAM_LIMIT_POSITION = 9;
        const int RAM_TOLL_IN_POS = 10;
        const int RAM_SW1 = 11;
        const int RAM_SW2 = 12;
        const int RAM_SW3 = 13;
        const int RAM_SW4 = 14;
        const int RAM_TOLL_VIRT_SW = 15;
        const int RAM_DRIVE_VELOCITY = 16;
        const int RAM_GRIP_FORCE = 17;
        const int RAM_ACCELERATION = 18;
        const int RAM_DECELERATION = 19;
        const int RAM_HOME_POSITION = 20;
        const int RAM_LIMIT_H = 21;
        const int RAM_LIMIT_L = 22;

        /// <summary>
        /// Raw units per displayed unit are 1/0.0003125 = 3200, so a raw 32000 shows as 10.00 and
        /// typing 10 writes 32000. The same factor is used for positions, tolerances, velocity,
        /// acceleration and deceleration.
        /// </summary>
        const double KScalingPos = 0.0003125;
        /// <summary>
        /// Added to the raw position before scaling; at 0.0 the displayed position is the plain
        /// scaled value.
        /// </summary>
        const double OFFSET_HW_ENCODER = 0.0;
        /// <summary>
        /// Grip force scale. At 1.0 the typed value is written as it is, then truncated to an
        /// integer by the uint cast, so 12.7 is sent as 12.
        /// </summary>
        const double KScalingTorque = 1.0;
        /// <summary>
        /// 15 sets all four recipe bits 8–11; cmbRecipeId_SelectionChanged sends it before the
        /// recipe actually chosen.
        /// </summary>
        const uint STANDBY_RECIPE = 15;
        /// <summary>
        /// Set by EnterPanel and cleared by ExitPanel; isPanelActive reports it.
        /// </summary>
        bool isActive = false;
        /// <summary>
        /// Raised only through FunctionRaisesEvent, carrying the caller's code.
        /// </summary>
        public event EventHandler<ushort> StatusUpdated;

        Recipe[] rcps;

        /// <summary>
        /// Node addressed by every read and write. 0x20 equals the combo default of index 32;
        /// cmbNumNode_SelectionChanged or SetNodeId replace it.
        /// </summary>
        uint NodeId = 0x20;
        private readonly object sync = new object();
        /// <summary>
        /// Every request goes through msg, and UpdateUIScreenData drains its queueRcvReq under its
        /// lockObj.
        /// </summary>
        BaseProtocol msg = new BaseProtocol();
        /// <summary>
        /// Elapsed runs ReadParameters on a thread-pool thread every 20 ms while the panel is
        /// entered; EnableTimer and DisableTimer start and stop it.
        /// </summary>
        System.Timers.Timer timerRefreshData = new System.Timers.Timer();

        /// <summary>
        /// Object table of 40 entries. Slots 0–22 have RAM_ names and slots 23–39 are addressed
        /// only by number. Only Index, SubIdx and UpDateAlways are read by the code.
        /// </summary>
        _OBJECT_SDO_[] vectData = new _OBJECT_SDO_[40];
        /// <summary>
        /// Cursor of the round-robin poll; ReadParameters wraps it to 0 once it reaches 40.
        /// </summary>
        ushort nGlobalIndex=0;

        /// <summary>
        /// Local image of the node's control word at 0x2C00 subindex 3. Every setter edits this
        /// copy, and each write sends all 32 bits, so a write carries every bit set earlier and not
        /// only the one just changed. Bits used: 0–5 and 19–20 single commands, 8–11 recipe, 22–31
        /// operating mode.
        /// </summary>
        uint dwControlWord = 0x0;

        /// <summary>
        /// Display strings for the mode combo. opModeDict holds the same strings keyed by mode
        /// number, so the selected text can be turned back into the number.
        /// </summary>
        public ObservableCollection<String> lstOpMode= new ObservableCollection<String>();
        public ObservableCollection<String> lstRecipe= new ObservableCollection<String>();
        public ObservableCollection<String> lstTeachParam= new ObservableCollection<string>();
        PanelRecipe pPanelRecipe = null;
        /// <summary>
        /// Becomes true after the first UpdateDbaseFromDrive call, so that call happens at most
        /// once per panel instance.
        /// </summary>
        bool FirstScan = false;

        Dictionary<uint, string> opModeDict = new Dictionary<uint, string>();

        /// <summary>
        /// Slots for tooltip texts from Tooltips.txt; SetTooltips uses entries 0 and 2–37.
        /// </summary>
        const int NUMTOOLTIPS = 50;
        string[] stTooltips = new string[NUMTOOLTIPS];
        /// <summary>
        /// Latch for the status bit 7 edge. It is cleared while the bit is off and set after the
        /// one-shot read, so the read repeats only on the next off-to-on change.
        /// </summary>
        bool bGlobalUpdateRAM = false;

        /// <summary>
        /// Bounds that the Return handlers check before writing. The constructor sets them all to 0
        /// except torque, which gets 0–100. Replies later fill the position max and min and the
        /// velocity, acceleration and deceleration maxima; the minima for velocity, acceleration
        /// and deceleration stay 0.
        /// </summary>
        LimitValues rangeLimit = new LimitValues();
        /// <summary>
        /// Fills the combo boxes and the object table, sets the limit defaults, then loads tooltips
        /// and blanks the fields. The drive command buttons start hidden and appear only once an
        /// identity reply reports model code 1 or 2.
        /// </summary>
        public PanelControl()
        {
            this.InitializeComponent();

            this.timerRefreshData.Elapsed += new
                  System.Timers.ElapsedEventHandler(OnTimedEvent);
            // One table slot per 20 ms tick means a full pass over the 40 slots takes 800 ms, so
            // each polled entry is requested about every 800 ms.
            this.timerRefreshData.Interval = 20;
            // The timer stays off until EnterPanel.
            this.timerRefreshData.Enabled = false;

            // Each mode string must be identical in the two calls of its pair. The selected text
            // is looked up in opModeDict to get the mode number back, here and in
            // DoRunAsyncReFreshData.
            lstOpMode.Add("0-TEACH MODE");
            opModeDict.Add(0, "0-TEACH MODE");
            lstOpMode.Add("100-P2P_SPEED_B - L_RCP");
            opModeDict.Add(100, "100-P2P_SPEED_B - L_RCP");
            lstOpMode.Add("101-P2P_SPEED_L - B_RCP");
            opModeDict.Add(101, "101-P2P_SPEED_L - B_RCP");
            lstOpMode.Add("110-P2P_SPEED_B - L_REG_V");
            opModeDict.Add(110, "110-P2P_SPEED_B - L_REG_V"); 
            lstOpMode.Add("111-P2P_SPEED_L - B_REG_V");
            opModeDict.Add(111, "111-P2P_SPEED_L - B_REG_V");
            lstOpMode.Add("200-P2P_FORCE_B - L_RCP");
            opModeDict.Add(200, "200-P2P_FORCE_B - L_RCP");
            lstOpMode.Add("201-P2P_FORCE_L - B_RCP");
            opModeDict.Add(201, "201-P2P_FORCE_L - B_RCP");
            lstOpMode.Add("210-P2P_FORCE_B - L_REG_V");
            opModeDict.Add(210, "210-P2P_FORCE_B - L_REG_V");
            lstOpMode.Add("211-P2P_FORCE_L - B_REG_V");
            opModeDict.Add(211, "211-P2P_FORCE_L - B_REG_V");
            lstOpMode.Add("220-P2P_FORCE_B - L_REG_FV");
            opModeDict.Add(220, "220-P2P_FORCE_B - L_REG_FV");
            lstOpMode.Add("221-P2P_FORCE_L - B_REG_FV");
            opModeDict.Add(221, "221-P2P_FORCE_L - B_REG_FV");
            lstOpMode.Add("300-GRP_PRP_B - L_RCP");
            opModeDict.Add(300, "300-GRP_PRP_B - L_RCP");
            lstOpMode.Add("310-GRP_PRP_B - L_REG_V");
            opModeDict.Add(310, "310-GRP_PRP_B - L_REG_V");
            lstOpMode.Add("320-GRP_PRP_B - L_REG_FV");
            opModeDict.Add(320, "320-GRP_PRP_B - L_REG_FV");
            lstOpMode.Add("800-P2P_SPEED_B-L_DIRECT");
            opModeDict.Add(800, "800-P2P_SPEED_B-L_DIRECT");
            lstOpMode.Add("820-P2P_FORCE_B-L_DIRECT");
            opModeDict.Add(820, "820-P2P_FORCE_B-L_DIRECT");
            lstOpMode.Add("840-GPR_PRP_B-L_DIRECT");
            opModeDict.Add(840, "840-GPR_PRP_B-L_DIRECT");
            lstOpMode.Add("900-HOME");
            opModeDict.Add(900, "900-HOME");
            lstOpMode.Add("901-JOG_POS");
            opModeDict.Add(901, "901-JOG_POS");
            lstOpMode.Add("902-JOG_NEG");
            opModeDict.Add(902, "902-JOG_NEG");
            cmbExecMode.ItemsSource = lstOpMode;
            cmbExecMode.SelectedIndex = 0;


            // DoRunAsync parses these texts with Convert.ToUInt32, so "005" gives recipe 5. They
            // must stay numeric and fit the four recipe bits (0–15).
            lstRecipe.Add("000");
            lstRecipe.Add("001");
            lstRecipe.Add("002");
            lstRecipe.Add("003");
            lstRecipe.Add("004");
            lstRecipe.Add("005");
            lstRecipe.Add("006");
            lstRecipe.Add("007");
            cmbRecipeId.ItemsSource = lstRecipe;
            cmbRecipeId.SelectedIndex = 0;

            // Items run from 0 through 128, so an item's index equals its node number; getReport
            // relies on this by printing SelectedIndex.
            for (int i=0; i<=128; i++)
                cmbNumNode.Items.Add(i);
            // Index 32 is node 32 (0x20), the same as NodeId's initial value.
            cmbNumNode.SelectedIndex = 32 ; //32

            // The order must match the index tests in bTeach_Click and the index written by
            // cmbTeachNumber_SelectionChanged: 0 is Base and 7 is Limit Low.
            lstTeachParam.Add("Base");
            lstTeachParam.Add("Offset");
            lstTeachParam.Add("Teach1");
            lstTeachParam.Add("Teach2");
            lstTeachParam.Add("Limit");
            lstTeachParam.Add("Home");
            lstTeachParam.Add("Limit High");
            lstTeachParam.Add("Limit Low");
            cmbTeachNumber.ItemsSource = lstTeachParam;
            cmbTeachNumber.SelectedIndex = 0;



            // Entries 0 and 1 are 8-byte identity objects read only once. CheckFrameUsb decodes
            // their replies from arrValue rather than from DATA.
            vectData[RAM_MEM0].Index = 0x2FFE;
            vectData[RAM_MEM0].Lenght = 8;
            vectData[RAM_MEM0].SubIdx = 0;
            vectData[RAM_MEM0].UpDateAlways = false;

            vectData[RAM_MEM1].Index = 0x100A;
            vectData[RAM_MEM1].Lenght = 8;
            vectData[RAM_MEM1].SubIdx = 0;
            vectData[RAM_MEM1].UpDateAlways = false;

            // Entries 2–22 share index 0x2C00 and differ only in SubIdx, which is why
            // CheckFrameUsb dispatches 0x2C00 replies on subindex alone.
            vectData[RAM_CONTROL_WORD].Index = 0x2C00;
            vectData[RAM_CONTROL_WORD].Lenght = 4;
            vectData[RAM_CONTROL_WORD].SubIdx = 3;
            vectData[RAM_CONTROL_WORD].UpDateAlways = false;

            vectData[RAM_GRIPPER_VALUE].Index = 0x2C00;
            vectData[RAM_GRIPPER_VALUE].Lenght = 4;
            vectData[RAM_GRIPPER_VALUE].SubIdx = 0x0D;
            vectData[RAM_GRIPPER_VALUE].UpDateAlways = false;

            vectData[RAM_STATUS_WORD].Index = 0x2C00;
            vectData[RAM_STATUS_WORD].Lenght = 4;
            vectData[RAM_STATUS_WORD].SubIdx = 0x24;
            // True puts the status word in the timer poll.
            vectData[RAM_STATUS_WORD].UpDateAlways = true;

            vectData[RAM_BASE_POSITION].Index = 0x2C00;
            vectData[RAM_BASE_POSITION].Lenght = 4;
            vectData[RAM_BASE_POSITION].SubIdx = 0x25;
            vectData[RAM_BASE_POSITION].UpDateAlways = false;

            vectData[RAM_OFFSET_POSITION].Index = 0x2C00;
            vectData[RAM_OFFSET_POSITION].Lenght = 4;
            vectData[RAM_OFFSET_POSITION].SubIdx = 0x26;
            vectData[RAM_OFFSET_POSITION].UpDateAlways = false;

            vectData[RAM_TEACH1_POS].Index = 0x2C00;
            vectData[RAM_TEACH1_POS].Lenght = 4;
            vectData[RAM_TEACH1_POS].SubIdx = 0x27;
            vectData[RAM_TEACH1_POS].UpDateAlways = false;

            vectData[RAM_TEACH2_POS].Index = 0x2C00;
            vectData[RAM_TEACH2_POS].Lenght = 4;
            vectData[RAM_TEACH2_POS].SubIdx = 0x28;
            vectData[RAM_TEACH2_POS].UpDateAlways = false;

            vectData[RAM_LIMIT_POSITION].Index = 0x2C00;
            vectData[RAM_LIMIT_POSITION].Lenght = 4;
            vectData[RAM_LIMIT_POSITION].SubIdx = 0x29;
            vectData[RAM_LIMIT_POSITION].UpDateAlways = false;

            vectData[RAM_TOLL_IN_POS].Index = 0x2C00;
            vectData[RAM_TOLL_IN_POS].Lenght = 4;
            vectData[RAM_TOLL_IN_POS].SubIdx = 0x2A;
            vectData[RAM_TOLL_IN_POS].UpDateAlways = false;

            vectData[RAM_SW1].Index = 0x2C00;
            vectData[RAM_SW1].Lenght = 4;
            vectData[RAM_SW1].SubIdx = 0x2B;
            vectData[RAM_SW1].UpDateAlways = false;

            vectData[RAM_SW2].Index = 0x2C00;
            vectData[RAM_SW2].Lenght = 4;
            vectData[RAM_SW2].SubIdx = 0x2C;
            vectData[RAM_SW2].UpDateAlways = false;

            vectData[RAM_SW3].Index = 0x2C00;
            vectData[RAM_SW3].Lenght = 4;
            vectData[RAM_SW3].SubIdx = 0x2D;
            vectData[RAM_SW3].UpDateAlways = false;

            vectData[RAM_SW4].Index = 0x2C00;
            vectData[RAM_SW4].Lenght = 4;
            vectData[RAM_SW4].SubIdx = 0x2E;
            vectData[RAM_SW4].UpDateAlways = false;

            vectData[RAM_TOLL_VIRT_SW].Index = 0x2C00;
            vectData[RAM_TOLL_VIRT_SW].Lenght = 4;
            vectData[RAM_TOLL_VIRT_SW].SubIdx = 0x2F;
            vectData[RAM_TOLL_VIRT_SW].UpDateAlways = false;

            vectData[RAM_DRIVE_VELOCITY].Index = 0x2C00;
            vectData[RAM_DRIVE_VELOCITY].Lenght = 4;
            vectData[RAM_DRIVE_VELOCITY].SubIdx = 0x30;
            vectData[RAM_DRIVE_VELOCITY].UpDateAlways = false;

            vectData[RAM_GRIP_FORCE].Index = 0x2C00;
            vectData[RAM_GRIP_FORCE].Lenght = 4;
            vectData[RAM_GRIP_FORCE].SubIdx = 0x31;
            vectData[RAM_GRIP_FORCE].UpDateAlways = false;

            vectData[RAM_ACCELERATION].Index = 0x2C00;
            vectData[RAM_ACCELERATION].Lenght = 4;
            vectData[RAM_ACCELERATION].SubIdx = 0x32;
            vectData[RAM_ACCELERATION].UpDateAlways = false;

            vectData[RAM_DECELERATION].Index = 0x2C00;
            vectData[RAM_DECELERATION].Lenght = 4;
            vectData[RAM_DECELERATION].SubIdx = 0x33;
            vectData[RAM_DECELERATION].UpDateAlways = false;

            vectData[RAM_HOME_POSITION].Index = 0x2C00;
            vectData[RAM_HOME_POSITION].Lenght = 4;
            vectData[RAM_HOME_POSITION].SubIdx = 0x34;
            vectData[RAM_HOME_POSITION].UpDateAlways = false;

            vectData[RAM_LIMIT_H].Index = 0x2C00;
            vectData[RAM_LIMIT_H].Lenght = 4;
            vectData[RAM_LIMIT_H].SubIdx = 0x35;
            vectData[RAM_LIMIT_H].UpDateAlways = false;

            vectData[RAM_LIMIT_L].Index = 0x2C00;
            vectData[RAM_LIMIT_L].Lenght = 4;
            vectData[RAM_LIMIT_L].SubIdx = 0x36;
            vectData[RAM_LIMIT_L].UpDateAlways = false;

            // Entries 23–26 are polled. CheckFrameUsb shows their replies in txtActTorque
            // (0x6077), txtActPos (0x6064), txtActVel (0x606C) and txtActTemp (0x20C2).
            vectData[23].Index = 0x6077;
            vectData[23].Lenght = 4;
            vectData[23].SubIdx = 0;
            vectData[23].UpDateAlways = true;

            vectData[24].Index = 0x6064;
            vectData[24].Lenght = 4;
            vectData[24].SubIdx = 0;
            vectData[24].UpDateAlways = true;

            vectData[25].Index = 0x606C;
            vectData[25].Lenght = 4;
            vectData[25].SubIdx = 0;
            vectData[25].UpDateAlways = true;

            vectData[26].Index = 0x20C2;
            vectData[26].Lenght = 4;
            vectData[26].SubIdx = 1;
            vectData[26].UpDateAlways = true;

            // Two one-byte objects at 0x2C0A: subindex 3 sets txtStateValue's colour and subindex
            // 1 fills its text.
            vectData[27].Index = 0x2C0A;
            vectData[27].Lenght = 1;
            vectData[27].SubIdx = 3;
            vectData[27].UpDateAlways = true;

            vectData[28].Index = 0x2C0A;
            vectData[28].Lenght = 1;
            vectData[28].SubIdx = 1;
            vectData[28].UpDateAlways = true;

            // Subindex 0x3E is polled and fills txtCycleTime; 0x3F is read once and fills the
            // working-time label.
            vectData[29].Index = 0x2C00;
            vectData[29].Lenght = 4;
            vectData[29].SubIdx = 0x3E;
            vectData[29].UpDateAlways = true;

            vectData[30].Index = 0x2C00;
            vectData[30].Lenght = 4;
            vectData[30].SubIdx = 0x3F;
            vectData[30].UpDateAlways = false;

            vectData[31].Index = 0x2C00;
            vectData[31].Lenght = 4;
            vectData[31].SubIdx = 0x40;
            vectData[31].UpDateAlways = false;

            vectData[32].Index = 0x2C00;
            vectData[32].Lenght = 4;
            vectData[32].SubIdx = 0x41;
            vectData[32].UpDateAlways = false;

            vectData[33].Index = 0x2C00;
            vectData[33].Lenght = 4;
            vectData[33].SubIdx = 0x42;
            vectData[33].UpDateAlways = false;

            // Subindex 0x47 feeds the error code box and is polled.
            vectData[34].Index = 0x2C00;
            vectData[34].Lenght = 4;
            vectData[34].SubIdx = 0x47;
            vectData[34].UpDateAlways = true;

            // Subindex 0x53 sets rangeLimit.PosMax and 0x54 sets PosMin. Until both replies
            // arrive, every position field accepts only 0.
            vectData[35].Index = 0x2C00;
            vectData[35].Lenght = 4;
            vectData[35].SubIdx = 0x53;
            vectData[35].UpDateAlways = false;

            vectData[36].Index = 0x2C00;
            vectData[36].Lenght = 4;
            vectData[36].SubIdx = 0x54;
            vectData[36].UpDateAlways = false;



            // These three objects set the velocity, acceleration and deceleration maxima in
            // rangeLimit when their replies arrive.
            vectData[37].Index = 0x607F;
            vectData[37].Lenght = 4;
            vectData[37].SubIdx = 0;
            vectData[37].UpDateAlways = false;

            vectData[38].Index = 0x60C5;
            vectData[38].Lenght = 4;
            vectData[38].SubIdx = 0;
            vectData[38].UpDateAlways = false;

            vectData[39].Index = 0x60C6;
            vectData[39].Lenght = 4;
            vectData[39].SubIdx = 0;
            vectData[39].UpDateAlways = false;


            // The velocity, acceleration and deceleration maxima stay 0 until their replies
            // arrive, so before then those fields reject everything except 0.
            rangeLimit.PosMax = 0;
            rangeLimit.PosMin = 0;
            rangeLimit.VelMax = 0;
            rangeLimit.VelMin = 0;
            rangeLimit.AccMax = 0;
            rangeLimit.AccMin = 0;
            rangeLimit.DecMax = 0;
            rangeLimit.DecMin = 0;
            // Torque bounds are the only ones fixed here, so txtGripForce accepts 0 to 100.
            rangeLimit.TorqueMax = 100;
            rangeLimit.TorqueMin = 0;
            txtTorqueMax.Text = rangeLimit.TorqueMax.ToString();
            txtTorqueMin.Text = rangeLimit.TorqueMin.ToString();

            // LoadToolTips must run before SetTooltips, which copies the loaded strings onto the
            // controls.
            LoadToolTips();
            SetTooltips();
            // The placeholders do not parse as numbers, so copying to the recipe store fails with
            // the format message until real values are shown.
            UpdateCurrentRecipeEmpty();
            EnableControlButtonDrive(false);
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread. ReadParameters only issues a request
        /// and touches no controls.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            ReadParameters();
        }

        /// <summary>
        /// Advances one slot per tick and sends a request only when that slot's UpDateAlways is
        /// set, so ticks on other slots send nothing. With 9 polled slots out of 40, one pass sends
        /// 9 requests spread over 800 ms.
        /// </summary>
        void ReadParameters()
        {
            // The index is wrapped before use so it is always in range, because the increment
            // below can bring it to 40.
            if (nGlobalIndex >= vectData.Length)
            {
                nGlobalIndex = 0;
            }
            if (vectData[nGlobalIndex].UpDateAlways)
                msg.ReadSdo(NodeId, vectData[nGlobalIndex].Index , vectData[nGlobalIndex].SubIdx);
            nGlobalIndex++;
        }

        /// <summary>
        /// Requests all 31 slots whose UpDateAlways is false, in one burst and in table order.
        /// Called by the refresh button and on each off-to-on change of status bit 7.
        /// </summary>
        void ReadParametersOneTime()
        {
            for (int i=0; i<vectData.Length; i++)
            {
                if (!vectData[i].UpDateAlways)
                    msg.ReadSdo(NodeId, vectData[i].Index, vectData[i].SubIdx);
            }
        }

        /// <summary>
        /// Builds a recipe from the text fields and hands it to the recipe store at the selected
        /// slot. When a field does not parse, the format message is shown and nothing is stored.
        /// </summary>
        private void btCopyDbase_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Recipe rc = new Recipe();
            try
            {
                rc.BasePosition = Convert.ToDouble(txtBasePos.Text);
                rc.OffsetPosition = Convert.ToDouble(txtOffsetPos.Text);
                rc.Teach1Position = Convert.ToDouble(txtTeach1.Text);
                rc.Teach2Position = Convert.ToDouble(txtTeach2.Text);
                rc.LimitPosition = Convert.ToDouble(txtLimit.Text);
                rc.TollInPos = Convert.ToDouble(txtTollInPos.Text);
                rc.VSw1Position = Convert.ToDouble(txtVirtualSw1.Text);
                rc.VSw2Position = Convert.ToDouble(txtVirtualSw2.Text);
                rc.VSw3Position = Convert.ToDouble(txtVirtualSw3.Text);
                rc.VSw4Position = Convert.ToDouble(txtVirtualSw4.Text);
                rc.TollVSw1234 = Convert.ToDouble(txtTollPosSw1234.Text);
                rc.DriveVelocity = Convert.ToDouble(txtDriveVelocity.Text);
                rc.GripForce = Convert.ToDouble(txtGripForce.Text);
                // Home, the limits, acceleration and deceleration are assigned to static Recipe
                // members shared by every recipe, not stored in rc. If a later one of these fails
                // to parse, the statics assigned before it keep their new values.
                Recipe.HomePosition = Convert.ToDouble(txtHomePos.Text);
                Recipe.LimiteH = Convert.ToDouble(txtLimitHigh.Text);
                Recipe.LimiteL = Convert.ToDouble(txtLimitLow.Text);
                Recipe.Acceleration= Convert.ToDouble(txtAcc.Text);
                Recipe.Deceleration = Convert.ToDouble(txtDecc.Text);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Format Value is Not Correct!!");
                return;
            }
            // Needs pPanelRecipe from SetPanelRecipe; the combo index 0–7 chooses the slot.
            pPanelRecipe.CopyToDbaseRAMRecipe(cmbRecipeId.SelectedIndex, rc);
        }

        private void btRefresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Re-reads every non-polled object; the replies refill the fields through
            // CheckFrameUsb.
            ReadParametersOneTime();
        }

        /// <summary>
        /// Every toggle handler sets its bit when checked and clears it when unchecked, then writes
        /// the whole control word to 0x2C00 subindex 3. Any mode, recipe or other command bits
        /// already in dwControlWord go out with it.
        /// </summary>
        private void btEnable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (btEnable.IsChecked == true)
            {
                // Enable is control-word bit 0.
                setSingleBit(0x1, 0);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
            else
            {
                setSingleBit(0x0, 0);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }

        }

        /// <summary>
        /// With both Enable and Stop checked, the word written has bits 0 and 19 set together
        /// (0x00080001), plus the mode and recipe bits.
        /// </summary>
        private void btStop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (btStop.IsChecked == true)
            {
                // Stop is control-word bit 19.
                setSingleBit(0x1, 19); //// STOP
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
            else
            {
                setSingleBit(0x0, 19);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
        }

        /// <summary>
        /// Move is limited only by button state: cmbExecMode_SelectionChanged disables it in modes
        /// 0, 901 and 902.
        /// </summary>
        private void btMove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (btMove.IsChecked == true)
            {
                // Move is control-word bit 1.
                setSingleBit(0x1, 1); //// MOVE
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
            else
            {
                setSingleBit(0x0, 1);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
        }

        /// <summary>
        /// The bit stays set until the toggle is unchecked; nothing clears it automatically.
        /// </summary>
        private void btResetErr_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (btResetErr.IsChecked == true)
            {
                // Error reset is control-word bit 2.
                setSingleBit(0x1,2);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
            else
            {
                setSingleBit(0x0, 2);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
        }

        /// <summary>
        /// This button is usable only in modes 901 and 902.
        /// </summary>
        private void btJog_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (btJog.IsChecked == true)
            {
                // Jog is control-word bit 3.
                setSingleBit(0x1, 3);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
            else
            {
                setSingleBit(0x0, 3);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
        }

        /// <summary>
        /// When checked, it writes bit 4 and then queues 120 identical read requests for the teach
        /// slot chosen in cmbTeachNumber, whose replies refresh that slot's field. Unchecking only
        /// clears the bit.
        /// </summary>
        private void bTeach_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (bTeach.IsChecked == true)
            {
                // Teach is control-word bit 4.
                setSingleBit(0x1, 4); //// TEACH
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);

                // A selector index outside 0–7 sends nothing on any of the 120 passes.
                for (int i = 0; i < 120;  i++)
                {
                    if (cmbTeachNumber.SelectedIndex == 0)
                        msg.ReadSdo(NodeId, vectData[RAM_BASE_POSITION].Index, vectData[RAM_BASE_POSITION].SubIdx);
                    else if (cmbTeachNumber.SelectedIndex == 1)
                        msg.ReadSdo(NodeId, vectData[RAM_OFFSET_POSITION].Index, vectData[RAM_OFFSET_POSITION].SubIdx);
                    else if (cmbTeachNumber.SelectedIndex == 2)
                        msg.ReadSdo(NodeId, vectData[RAM_TEACH1_POS].Index, vectData[RAM_TEACH1_POS].SubIdx);
                    else if (cmbTeachNumber.SelectedIndex == 3)
                        msg.ReadSdo(NodeId, vectData[RAM_TEACH2_POS].Index, vectData[RAM_TEACH2_POS].SubIdx);
                    else if (cmbTeachNumber.SelectedIndex == 4)
                        msg.ReadSdo(NodeId, vectData[RAM_LIMIT_POSITION].Index, vectData[RAM_LIMIT_POSITION].SubIdx);
                    else if (cmbTeachNumber.SelectedIndex == 5)
                        msg.ReadSdo(NodeId, vectData[RAM_HOME_POSITION].Index, vectData[RAM_HOME_POSITION].SubIdx);
                    else if (cmbTeachNumber.SelectedIndex == 6)
                        msg.ReadSdo(NodeId, vectData[RAM_LIMIT_H].Index, vectData[RAM_LIMIT_H].SubIdx);
                    else if (cmbTeachNumber.SelectedIndex == 7)
                        msg.ReadSdo(NodeId, vectData[RAM_LIMIT_L].Index, vectData[RAM_LIMIT_L].SubIdx);
                }
            }
            else
            {
                setSingleBit(0x0, 4);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
        }

        /// <summary>
        /// Emergency is control-word bit 5 and stays set for as long as the toggle stays checked.
        /// </summary>
        private void btEmergency_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (btEmergency.IsChecked == true)
            {
                setSingleBit(0x1, 5); //// EMERGENCY
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
            else
            {
                setSingleBit(0x0, 5);
                msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            }
        }

        /// <summary>
        /// Puts the chosen mode into bits 22–31, shows its picture and writes the word. It then
        /// sets which fields are read-only and which command buttons are usable, and finally
        /// schedules a delayed read of the force and velocity values that mode uses.
        /// </summary>
        private void cmbExecMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // One flag for each of the 18 editable fields. The order follows
            // EnableDisableTxtField, not the RAM_ order.
            bool[] var = new bool[18];
            // SelectedItem is the display string; the dictionary gives back the mode number, so
            // "210-P2P_FORCE_B - L_REG_V" yields 210.
            string st = cmbExecMode.SelectedItem.ToString();

            uint val = opModeDict.FindFirstKeyByValue(st);
            // Mode 900 shifted left by 22 is 0xE1000000, while bits 0–21 keep their commands and
            // recipe.
            setExecMode(val);
            SelOperatingModeImage(val);

            // The new mode takes effect on the node with this write, before the field flags below
            // are chosen.
            msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            // The flags are passed to IsReadOnly, so true locks a field; these modes lock all 18.
            if ((val == 100) || (val == 101) || (val == 200) || (val == 201) || (val == 300) || (val == 900)||(val == 901) || (val == 902))
            {
                var[0] = true; var[1] = true; var[2] = true; var[3] = true;
                var[4] = true; var[5] = true; var[6] = true; var[7] = true;
                var[8] = true; var[9] = true; var[10] = true; var[11] = true;
                var[12] = true; var[13] = true; var[14] = true; var[15] = true;
                var[16] = true; var[17] = true;
            }
            else if ((val == 110) || (val == 111) || (val == 210) || (val == 211) || (val == 310))
            {
                var[0] = true; var[1] = true; var[2] = true; var[3] = true;
                var[4] = true; var[5] = true; var[6] = true; var[7] = true;
                var[8] = true; var[9] = true; var[10] = true; var[11] = true;
                var[12] = true; var[13] = true; var[14] = true; var[15] = true;
                var[16] = false; var[17] = true;
            }
            else if ((val == 220) || (val == 221) || (val == 320))
            {
                var[0] = true; var[1] = true; var[2] = true; var[3] = true;
                var[4] = true; var[5] = true; var[6] = true; var[7] = true;
                var[8] = true; var[9] = true; var[10] = true; var[11] = true;
                var[12] = true; var[13] = false; var[14] = true; var[15] = true;
                var[16] = false; var[17] = true;
            }
            else
            { 
                var[0] = false; var[1] = false; var[2] = false; var[3] = false;
                var[4] = false; var[5] = false; var[6] = false; var[7] = false;
                var[8] = false; var[9] = false; var[10] = false; var[11] = false;
                var[12] = false; var[13] = false; var[14] = false; var[15] = false;
                var[16] = false; var[17] = false;
            }

            // Button rules: Teach only in mode 0, Jog only in 901 and 902, Move in every mode
            // except 0, 901 and 902. For example, mode 0 enables Teach and disables Move and Jog
            // in the first branch, then disables Jog again in the else branch below.
            btMove.IsEnabled = true;
            btJog.IsEnabled = true;
            if (val == 0)
            {
                bTeach.IsEnabled = true;
                btMove.IsEnabled = false;
                btJog.IsEnabled = false;
            } else
            {
                bTeach.IsEnabled = false; 
                bTeach.IsChecked = false;
            }



            // The jog modes also lock the recipe choice.
            if ((val == 901) || (val == 902))
            {
                cmbRecipeId.IsEnabled = false;
                btMove.IsEnabled = false;
            }
            else
            {
                cmbRecipeId.IsEnabled = true;
                btJog.IsEnabled = false;
            }

            EnableDisableTxtField(var);

            // Not awaited, so the handler returns at once and the reads follow 1.5 s later.
            DoRunAsyncReFreshData();
        }

        /// <summary>
        /// After a 1.5 s pause it requests one force object and one velocity object, chosen by
        /// mode. CheckFrameUsb sends replies from 0x60E0 and from 0x2C00 subindices 0x31 and 0x3D
        /// to txtGripForce, and replies from subindices 0x30 and 0x3C to txtDriveVelocity. Both
        /// fields therefore show whatever the current mode uses.
        /// </summary>
        public async Task DoRunAsyncReFreshData()
        {
            await Task.Delay(1500);

            // The mode is read again after the delay, so a selection made in the meantime decides
            // which objects are requested.
            string Values = cmbExecMode.SelectedItem.ToString();
            uint Value = opModeDict.FindFirstKeyByValue(Values);
            if ((Value == 100) || (Value == 101) || (Value == 110) || (Value == 111) || (Value == 900))
            { 
                msg.ReadSdo(NodeId, 0x60E0, 0);
            }
            else if ((Value == 220) || (Value == 221) ||(Value == 320) || (Value == 820) || (Value == 840))
            {
                msg.ReadSdo(NodeId, 0x2C00, 0x31);
            }
            else
            {
                msg.ReadSdo(NodeId, 0x2C00, 0x3D);
            }

            // For example, mode 210 falls into both else branches: subindex 0x3D for force and
            // 0x30 for velocity.
            if ((Value == 100) || (Value == 101) || (Value == 200) || (Value == 201) || (Value == 300) || (Value == 900))
            {
                msg.ReadSdo(NodeId, 0x2C00, 0x3C);
            }
            else
            {
                msg.ReadSdo(NodeId, 0x2C00, 0x30);
            }
        }

        /// <summary>
        /// Switching recipe takes two writes: recipe 15 goes out now and the chosen recipe 2 s
        /// later in DoRunAsync. The handler ignores its arguments, so EnterPanel calls it with
        /// nulls to resend the current recipe.
        /// </summary>
        private void cmbRecipeId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // send standby recipe
            setRecipeID(STANDBY_RECIPE);
            msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            // Not awaited, so control returns to WPF at once.
            DoRunAsync();
        }

        /// <summary>
        /// After the delay, await resumes on the caller's synchronization context, so the combo is
        /// read where the handler ran. The item text "003" becomes 3 and is shifted into bits 8–11
        /// as 0x300.
        /// </summary>
        public async Task DoRunAsync()
        {
            await Task.Delay(2000);
            string Value = cmbRecipeId.SelectedItem.ToString();
            setRecipeID(Convert.ToUInt32(Value));
            msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
        }

        /// <summary>
        /// Shows the same placeholder in all 18 recipe fields until replies replace it.
        /// </summary>
        void UpdateCurrentRecipeEmpty()
        {
            txtBasePos.Text = "#####";
            txtOffsetPos.Text = "#####";
            txtTeach1.Text = "#####";
            txtTeach2.Text = "#####";
            txtLimit.Text = "#####";
            txtTollInPos.Text = "#####";
            txtVirtualSw1.Text = "#####";
            txtVirtualSw2.Text = "#####";
            txtVirtualSw3.Text = "#####";
            txtVirtualSw4.Text = "#####";
            txtTollPosSw1234.Text = "#####";
            txtDriveVelocity.Text = "#####";
            txtGripForce.Text = "#####";
            txtHomePos.Text = "#####";
            txtLimitHigh.Text = "#####";
            txtLimitLow.Text = "#####";
            txtAcc.Text = "#####";
            txtDecc.Text = "#####";
        }

        /// <summary>
        /// Only NodeId changes and no request is sent here, so the fields keep the old node's
        /// values until new replies arrive.
        /// </summary>
        private void cmbNumNode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string st = cmbNumNode.SelectedItem.ToString();
            NodeId = Convert.ToUInt32(st);
        }

        /// <summary>
        /// Pattern shared by all field handlers. Any key other than Return turns the box yellow as
        /// an unsent edit. On Return, a value that parses and lies in range is reformatted to two
        /// decimals and written; an unparsable or out-of-range value blanks the box, turns it red
        /// and writes nothing.
        /// </summary>
        private void txtBasePos_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    // Both bounds are inclusive; while PosMin and PosMax are still 0, only 0
                    // passes.
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        // The value is scaled to raw counts and truncated by the int cast: 10
                        // becomes 32000, and 0.00015 becomes 0.
                        msg.WriteSdoInt32(NodeId, vectData[RAM_BASE_POSITION].Index, vectData[RAM_BASE_POSITION].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Same steps as txtBasePos_KeyDown, writing the offset entry.
        /// </summary>
        private void txtOffsetPos_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_OFFSET_POSITION].Index, vectData[RAM_OFFSET_POSITION].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Same steps and position bounds, writing the first teach entry.
        /// </summary>
        private void txtTeach1_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_TEACH1_POS].Index, vectData[RAM_TEACH1_POS].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Same steps and position bounds, writing the second teach entry.
        /// </summary>
        private void txtTeach2_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_TEACH2_POS].Index, vectData[RAM_TEACH2_POS].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Same steps and position bounds, writing the limit entry.
        /// </summary>
        private void txtLimit_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_LIMIT_POSITION].Index, vectData[RAM_LIMIT_POSITION].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// The tolerance accepts any non-negative value with no upper bound and is written
        /// unsigned, so 0.5 becomes 1600.
        /// </summary>
        private void txtTollInPos_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= 0)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoDWord(NodeId, vectData[RAM_TOLL_IN_POS].Index, vectData[RAM_TOLL_IN_POS].SubIdx, (uint)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Same rule as txtTollInPos_KeyDown, applied to the RAM_TOLL_VIRT_SW entry.
        /// </summary>
        private void txtTollPosSw1234_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= 0)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoDWord(NodeId, vectData[RAM_TOLL_VIRT_SW].Index, vectData[RAM_TOLL_VIRT_SW].SubIdx, (uint)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// The four virtual-switch handlers use the position bounds and write signed raw values.
        /// </summary>
        private void txtVirtualSw1_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_SW1].Index, vectData[RAM_SW1].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        private void txtVirtualSw2_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_SW2].Index, vectData[RAM_SW2].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        private void txtVirtualSw3_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_SW3].Index, vectData[RAM_SW3].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        private void txtVirtualSw4_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_SW4].Index, vectData[RAM_SW4].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Home position, also checked against the position bounds.
        /// </summary>
        private void txtHomePos_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_HOME_POSITION].Index, vectData[RAM_HOME_POSITION].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// High limit, checked against the same position bounds and written signed.
        /// </summary>
        private void txtLimitHigh_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_LIMIT_H].Index, vectData[RAM_LIMIT_H].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Low limit, checked against the same position bounds and written signed.
        /// </summary>
        private void txtLimitLow_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.PosMin && val <= rangeLimit.PosMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoInt32(NodeId, vectData[RAM_LIMIT_L].Index, vectData[RAM_LIMIT_L].SubIdx, (int)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Checked against TorqueMin and TorqueMax (0–100 from the constructor) and written
        /// unsigned with KScalingTorque, so 55.9 is sent as 55.
        /// </summary>
        private void txtGripForce_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.TorqueMin && val <= rangeLimit.TorqueMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoDWord(NodeId, vectData[RAM_GRIP_FORCE].Index, vectData[RAM_GRIP_FORCE].SubIdx, (uint)(val / KScalingTorque));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Velocity uses the position scale and rangeLimit.VelMin/VelMax. VelMax stays 0 until the
        /// 0x607F reply, so only 0 is accepted before then.
        /// </summary>
        private void txtDriveVelocity_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.VelMin && val <= rangeLimit.VelMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoDWord(NodeId, vectData[RAM_DRIVE_VELOCITY].Index, vectData[RAM_DRIVE_VELOCITY].SubIdx, (uint)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Same as velocity, but with AccMin/AccMax; AccMax is filled by the 0x60C5 reply.
        /// </summary>
        private void txtAcc_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.AccMin && val <= rangeLimit.AccMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoDWord(NodeId, vectData[RAM_ACCELERATION].Index, vectData[RAM_ACCELERATION].SubIdx, (uint)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Same as velocity; DecMax comes from the 0x60C6 reply.
        /// </summary>
        private void txtDecc_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox _txtb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                double val;
                bool isDouble = Double.TryParse(_txtb.Text, out val);
                if (isDouble == true)
                {
                    if (val >= rangeLimit.DecMin && val <= rangeLimit.DecMax)
                    {
                        _txtb.Background = Brushes.White;
                        _txtb.Text = String.Format("{0:0.00}", Convert.ToDouble(_txtb.Text));
                        msg.WriteSdoDWord(NodeId, vectData[RAM_DECELERATION].Index, vectData[RAM_DECELERATION].SubIdx, (uint)(val / KScalingPos));
                    }
                    else
                    {
                        _txtb.Text = " ";
                        _txtb.Background = Brushes.Red;
                    }
                }
                else
                {
                    _txtb.Text = " ";
                    _txtb.Background = Brushes.Red;
                }
            }
            else
            {
                _txtb.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Writes the selector index 0–7 to 0x2C00 subindex 0x0D each time the choice changes;
        /// bTeach_Click reads back the slot with the same index.
        /// </summary>
        private void cmbTeachNumber_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int val = cmbTeachNumber.SelectedIndex;
            msg.WriteSdoInt32(NodeId, vectData[RAM_GRIPPER_VALUE].Index, vectData[RAM_GRIPPER_VALUE].SubIdx, val);
        }

        /// <summary>
        /// Sets IsReadOnly from each flag and paints locked boxes light gray and open ones white.
        /// The index order differs from the screen order: 11 is home, 12 high limit, 13 grip force,
        /// 14 acceleration, 15 low limit, 16 drive velocity, 17 deceleration. The array must hold
        /// at least 18 flags.
        /// </summary>
        void EnableDisableTxtField(bool[] arr)
        {
            txtBasePos.IsReadOnly = arr[0];
            if (txtBasePos.IsReadOnly)
                txtBasePos.Background = Brushes.LightGray;
            else
                txtBasePos.Background = Brushes.White;

            txtOffsetPos.IsReadOnly = arr[1];
            if (txtOffsetPos.IsReadOnly)
                txtOffsetPos.Background = Brushes.LightGray;
            else
                txtOffsetPos.Background = Brushes.White;

            txtTeach1.IsReadOnly = arr[2];
            if (txtTeach1.IsReadOnly)
                txtTeach1.Background = Brushes.LightGray;
            else
                txtTeach1.Background = Brushes.White;

            txtTeach2.IsReadOnly = arr[3];
            if (txtTeach2.IsReadOnly)
                txtTeach2.Background = Brushes.LightGray;
            else
                txtTeach2.Background = Brushes.White;

            txtLimit.IsReadOnly = arr[4];
            if (txtLimit.IsReadOnly)
                txtLimit.Background = Brushes.LightGray;
            else
                txtLimit.Background = Brushes.White;

            txtTollInPos.IsReadOnly = arr[5];
            if (txtTollInPos.IsReadOnly)
                txtTollInPos.Background = Brushes.LightGray;
            else
                txtTollInPos.Background = Brushes.White;

            txtVirtualSw1.IsReadOnly = arr[6];
            if (txtVirtualSw1.IsReadOnly)
                txtVirtualSw1.Background = Brushes.LightGray;
            else
                txtVirtualSw1.Background = Brushes.White;

            txtVirtualSw2.IsReadOnly = arr[7];
            if (txtVirtualSw2.IsReadOnly)
                txtVirtualSw2.Background = Brushes.LightGray;
            else
                txtVirtualSw2.Background = Brushes.White;

            txtVirtualSw3.IsReadOnly = arr[8];
            if (txtVirtualSw3.IsReadOnly)
                txtVirtualSw3.Background = Brushes.LightGray;
            else
                txtVirtualSw3.Background = Brushes.White;

            txtVirtualSw4.IsReadOnly = arr[9];
            if (txtVirtualSw4.IsReadOnly)
                txtVirtualSw4.Background = Brushes.LightGray;
            else
                txtVirtualSw4.Background = Brushes.White;

            txtTollPosSw1234.IsReadOnly = arr[10];
            if (txtTollPosSw1234.IsReadOnly)
                txtTollPosSw1234.Background = Brushes.LightGray;
            else
                txtTollPosSw1234.Background = Brushes.White;

            txtHomePos.IsReadOnly = arr[11];
            if (txtHomePos.IsReadOnly)
                txtHomePos.Background = Brushes.LightGray;
            else
                txtHomePos.Background = Brushes.White;

            txtLimitHigh.IsReadOnly = arr[12];
            if (txtLimitHigh.IsReadOnly)
                txtLimitHigh.Background = Brushes.LightGray;
            else
                txtLimitHigh.Background = Brushes.White;
            
            txtGripForce.IsReadOnly = arr[13];
            if (txtGripForce.IsReadOnly)
                txtGripForce.Background = Brushes.LightGray;
            else
                txtGripForce.Background = Brushes.White;

            txtAcc.IsReadOnly = arr[14];
            if (txtAcc.IsReadOnly)
                txtAcc.Background = Brushes.LightGray;
            else
                txtAcc.Background = Brushes.White;

            txtLimitLow.IsReadOnly = arr[15];
            if (txtLimitLow.IsReadOnly)
                txtLimitLow.Background = Brushes.LightGray;
            else
                txtLimitLow.Background = Brushes.White;

            txtDriveVelocity.IsReadOnly = arr[16];
            if (txtDriveVelocity.IsReadOnly)
                txtDriveVelocity.Background = Brushes.LightGray;
            else
                txtDriveVelocity.Background = Brushes.White;

            txtDecc.IsReadOnly = arr[17];
            if (txtDecc.IsReadOnly)
                txtDecc.Background = Brushes.LightGray;
            else
                txtDecc.Background = Brushes.White;
        }

        void setRangeLimit()
        {
            pPanelRecipe.setRangeLimit(rangeLimit);
        }

        /// <summary>
        /// Hides all 20 mode pictures, then shows the one whose number matches; a number without a
        /// picture leaves them all hidden.
        /// </summary>
        void SelOperatingModeImage(uint value)
        {
            img_0.Visibility = System.Windows.Visibility.Collapsed;
            img_100.Visibility = System.Windows.Visibility.Collapsed;
            img_101.Visibility = System.Windows.Visibility.Collapsed;
            img_110.Visibility = System.Windows.Visibility.Collapsed;
            img_111.Visibility = System.Windows.Visibility.Collapsed;
            img_200.Visibility = System.Windows.Visibility.Collapsed;
            img_201.Visibility = System.Windows.Visibility.Collapsed;
            img_210.Visibility = System.Windows.Visibility.Collapsed;
            img_211.Visibility = System.Windows.Visibility.Collapsed;
            img_220.Visibility = System.Windows.Visibility.Collapsed;
            img_221.Visibility = System.Windows.Visibility.Collapsed;
            img_300.Visibility = System.Windows.Visibility.Collapsed;
            img_310.Visibility = System.Windows.Visibility.Collapsed;
            img_320.Visibility = System.Windows.Visibility.Collapsed;
            img_800.Visibility = System.Windows.Visibility.Collapsed;
            img_820.Visibility = System.Windows.Visibility.Collapsed;
            img_840.Visibility = System.Windows.Visibility.Collapsed;
            img_900.Visibility = System.Windows.Visibility.Collapsed;
            img_901.Visibility = System.Windows.Visibility.Collapsed;
            img_902.Visibility = System.Windows.Visibility.Collapsed;

            if (value == 0)
                img_0.Visibility = System.Windows.Visibility.Visible;
            else if (value == 100)
                img_100.Visibility = System.Windows.Visibility.Visible;
            else if (value == 101)
                img_101.Visibility = System.Windows.Visibility.Visible;
            else if (value == 110)
                img_110.Visibility = System.Windows.Visibility.Visible;
            else if (value == 111)
                img_111.Visibility = System.Windows.Visibility.Visible;
            else if (value == 200)
                img_200.Visibility = System.Windows.Visibility.Visible;
            else if (value == 201)
                img_201.Visibility = System.Windows.Visibility.Visible;
            else if (value == 210)
                img_210.Visibility = System.Windows.Visibility.Visible;
            else if (value == 211)
                img_211.Visibility = System.Windows.Visibility.Visible;
            else if (value == 220)
                img_220.Visibility = System.Windows.Visibility.Visible;
            else if (value == 221)
                img_221.Visibility = System.Windows.Visibility.Visible;
            else if (value == 300)
                img_300.Visibility = System.Windows.Visibility.Visible;
            else if (value == 310)
                img_310.Visibility = System.Windows.Visibility.Visible;
            else if (value == 320)
                img_320.Visibility = System.Windows.Visibility.Visible;
            else if (value == 800)
                img_800.Visibility = System.Windows.Visibility.Visible;
            else if (value == 820)
                img_820.Visibility = System.Windows.Visibility.Visible;
            else if (value == 840)
                img_840.Visibility = System.Windows.Visibility.Visible;
            else if (value == 900)
                img_900.Visibility = System.Windows.Visibility.Visible;
            else if (value == 901)
                img_901.Visibility = System.Windows.Visibility.Visible;
            else if (value == 902)
                img_902.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the layout keeps the buttons' space while they are
        /// off. Called with true only for identity model codes 1 and 2.
        /// </summary>
        void EnableControlButtonDrive(bool bEnable)
        {
            if (bEnable)
            { 
                btEnable.Visibility = System.Windows.Visibility.Visible;
                btMove.Visibility = System.Windows.Visibility.Visible;
                btStop.Visibility = System.Windows.Visibility.Visible;
                btJog.Visibility = System.Windows.Visibility.Visible;
                btEmergency.Visibility = System.Windows.Visibility.Visible;
                btResetErr.Visibility = System.Windows.Visibility.Visible;
                bTeach.Visibility = System.Windows.Visibility.Visible;
                cmbTeachNumber.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btEnable.Visibility = System.Windows.Visibility.Hidden;
                btMove.Visibility = System.Windows.Visibility.Hidden;
                btStop.Visibility = System.Windows.Visibility.Hidden;
                btJog.Visibility = System.Windows.Visibility.Hidden;
                btEmergency.Visibility = System.Windows.Visibility.Hidden;
                btResetErr.Visibility = System.Windows.Visibility.Hidden;
                bTeach.Visibility = System.Windows.Visibility.Hidden;
                cmbTeachNumber.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Entry 1 is never assigned, and lamp StaBit16 takes entry 8. The file's blocks must
        /// therefore follow this order: status lamps in entries 0 and 2–19, field labels in entries
        /// 20–37.
        /// </summary>
        void SetTooltips()
        {
            StaBit0.ToolTip = stTooltips[0];
            StaBit2.ToolTip = stTooltips[2];
            StaBit3.ToolTip = stTooltips[3];
            StaBit4.ToolTip = stTooltips[4];
            StaBit5.ToolTip = stTooltips[5];
            StaBit6.ToolTip = stTooltips[6];
            StaBit7.ToolTip = stTooltips[7];
            StaBit16.ToolTip = stTooltips[8];
            StaBit17.ToolTip = stTooltips[9];
            StaBit18.ToolTip = stTooltips[10];
            StaBit19.ToolTip = stTooltips[11];
            StaBit20.ToolTip = stTooltips[12];
            StaBit21.ToolTip = stTooltips[13];
            StaBit22.ToolTip = stTooltips[14];
            StaBit23.ToolTip = stTooltips[15];
            StaBit25.ToolTip = stTooltips[16];
            StaBit26.ToolTip = stTooltips[17];
            StaBit27.ToolTip = stTooltips[18];
            StaBit28.ToolTip = stTooltips[19];

            lbBase.ToolTip = stTooltips[20];
            lbOffset.ToolTip = stTooltips[21];
            lbTeach1.ToolTip = stTooltips[22];
            lbTeach2.ToolTip = stTooltips[23];
            lbLimit.ToolTip = stTooltips[24];
            lbTollInPos.ToolTip = stTooltips[25];
            lbVirtualSw1.ToolTip = stTooltips[26];
            lbVirtualSw2.ToolTip = stTooltips[27];
            lbVirtualSw3.ToolTip = stTooltips[28];
            lbVirtualSw4.ToolTip = stTooltips[29];
            lbTollPoSw.ToolTip = stTooltips[30];
            lbHome.ToolTip = stTooltips[31];
            lbLimitHigh.ToolTip = stTooltips[32];
            lbLimitLow.ToolTip = stTooltips[33];
            lbGripForce.ToolTip = stTooltips[34];
            lbDriveVel.ToolTip = stTooltips[35];
            lbAcc.ToolTip = stTooltips[36];
            lbDecc.ToolTip = stTooltips[37];
        }

        /// <summary>
        /// Reads Tooltips.txt from the working directory. Each blank line starts the next entry,
        /// and every line, blank ones included, is appended with a newline: lines "A","B","","C"
        /// give entry 0 "A\nB\n" and entry 1 "\nC\n". Reading stops once a 51st entry would start.
        /// </summary>
        void LoadToolTips()
        {
            int idx = 0;
            try
            {

                string localDir = System.IO.Directory.GetCurrentDirectory() + "\\Tooltips.txt";
                var fullDir = Path.GetFullPath(localDir);
                // A missing file raises FileNotFoundException, which is an IOException, so the
                // message box is shown and the tooltips stay null.
                TextReader tr = File.OpenText(fullDir);
                string line = tr.ReadLine();
                while ((line) != null)
                {
                    if (line.Equals(""))
                    {
                        idx++;
                        if (idx > (NUMTOOLTIPS -1))
                        {
                            break;
                        }
                    }
                    // += on a null string treats it as empty, so the first line of each entry
                    // needs no setup.
                    stTooltips[idx] += line + "\n";
                    line = tr.ReadLine();
                }
                tr.Close();
                tr = null;
            }
            catch (IOException x)
            {
                System.Windows.MessageBox.Show(x.ToString()+"Error Read Tooltips.txt");
                return;
            }
        }

        /// <summary>
        /// Returns a multi-line text of the current time and the identity labels as currently
        /// shown. Date and time parts are not zero-padded, so month 3 prints as 3 rather than 03.
        /// </summary>
        public string getReport()
        {
            DateTime dat = DateTime.Now;
            string rep = "Report : " + Convert.ToString(dat.Year) + "_" + Convert.ToString(dat.Month) + "_" +
                Convert.ToString(dat.Day) + ":" + Convert.ToString(dat.Hour) + "h_" + Convert.ToString(dat.Minute) + "m_" +
                Convert.ToString(dat.Second) + "s\n" +
                "Number Node : " + Convert.ToString(cmbNumNode.SelectedIndex) + "\n" +
                "Model Number : " + Convert.ToString(lbModel.Content) + "\n" +
                "Year  : " + Convert.ToString(lbYear.Content) + "\n" +
                "Batch : " + Convert.ToString(lbBatch.Content) + "\n"+
                "Serial  : " + Convert.ToString(lbSerial.Content) + "\n" +
                "Revision : " + Convert.ToString(lbRevision.Content) + "\n" +
                "Fw Version : " + Convert.ToString(lbFwVersion.Content) + "\n" +
                "Working Hours : " + Convert.ToString(lbWorkingHours.Content) + "\n";
            return rep;
        }

        public void SetRecipes(ref Recipe[] rcp)
        {
            rcps = rcp;
        }

        /// <summary>
        /// Must run before ExitPanel, a recipe copy, or the first rise of status bit 7, since all
        /// of them use pPanelRecipe. Each call adds another UpdateRecipes handler.
        /// </summary>
        public void SetPanelRecipe(ref PanelRecipe pr)
        {
            pPanelRecipe = pr;
            pPanelRecipe.UpdateRecipes += new EventHandler(OnUpdateRecipe);
        }

        private void OnUpdateRecipe(Object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Sets control-word bit 20 to Val, writes it, and clears it 2 s later, producing a timed
        /// pulse.
        /// </summary>
        public void SetPositionZero(uint Val)
        {
            setSingleBit(Val, 20); //// PZero
            msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
            DoRunAsync1();
        }

        /// <summary>
        /// Clears bit 20 and writes the whole word, so any command or mode bits changed during the
        /// 2 s are also sent again.
        /// </summary>
        public async Task DoRunAsync1()
        {
            await Task.Delay(2000);
            setSingleBit(0x0, 20); //// PZero
            msg.WriteSdoDWord(NodeId, 0x2C00, 0x3, dwControlWord);
        }

        public uint getNodeId()
        {
            return NodeId;
        }

        /// <summary>
        /// Keeps bits 0–21 and replaces bits 22–31 with the mode. A mode above 1023 loses its high
        /// bits in the shift, so 1024 writes 0.
        /// </summary>
        void setExecMode(uint Val)
        {
            uint tmp = (Val << 22);
            dwControlWord &= 0x3FFFFF;
            dwControlWord |= tmp;
        }

        /// <summary>
        /// Clears bits 8–11 and ORs in the recipe, so recipe 5 gives 0x500. Values above 15 reach
        /// bits 12 and up, because only the four recipe bits are cleared.
        /// </summary>
        void setRecipeID(uint Val)
        {
            uint tmp = (Val << 8);
            dwControlWord &= 0xFFFFF0FF;
            dwControlWord |= tmp;
        }

        void setRegID(uint Val)
        {
            uint tmp = (Val << 6);
            dwControlWord &= 0xFFFF003F;
            dwControlWord |= tmp;
        }

        /// <summary>
        /// Clears bit nPos, then ORs in Val shifted to that position. Val must be 0 or 1, since a
        /// larger value would also set bits above nPos.
        /// </summary>
        void setSingleBit( uint Val, ushort nPos)
        {
            uint reg = ((Val) << (nPos));
            dwControlWord &= ~(1u << nPos);
            dwControlWord |= reg;
        }

        /// <summary>
        /// Returns the shared Brushes.Green or Brushes.LightGray objects. CheckFrameUsb compares
        /// backgrounds to them by reference, so this method must keep returning exactly these two
        /// brushes.
        /// </summary>
        Brush CheckBitColor(uint Val, ushort nPos)
        {
            uint tmp = (Val >> nPos) & 0x1;
            if (tmp == 1)
            {
                return Brushes.Green;
            }
            else
                return Brushes.LightGray;
        }

        string GetErrorID(uint Value)
        {
            uint tmp = (Value >> 8) & 0xff;
            return Convert.ToString(tmp);
        }

        /// <summary>
        /// Takes the top three bits of the status word, giving 0–7: 0x60000000 gives "3".
        /// </summary>
        string GetRecipeID(uint Value)
        {
            uint tmp = (Value >> 29) & 0x7;
            return Convert.ToString(tmp);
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
        /// Routes one reply to the control it feeds, by object index and, for 0x2C00, by subindex.
        /// Expedited values are read from DATA starting at byte 4, while the two 8-byte identity
        /// objects use arrValue. Replies with an unlisted index or subindex are ignored. It updates
        /// WPF controls, so it must run on the UI thread.
        /// </summary>
        private void CheckFrameUsb(TPCANMsg frame)
        {
            ushort wIdx = frame.wIndex;

            byte bSubIdx = frame.u8SubIndex;


            if (wIdx == 0x2C00)
            {
                // The status word colours the lamps and handles the bit-7 edge.
                if (bSubIdx == vectData[RAM_STATUS_WORD].SubIdx)
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));

                    StaBit0.Background = CheckBitColor(tmp, 0);
                    StaBit2.Background = CheckBitColor(tmp, 2);
                    StaBit3.Background = CheckBitColor(tmp, 3);
                    StaBit4.Background = CheckBitColor(tmp, 4);
                    StaBit5.Background = CheckBitColor(tmp, 5);
                    StaBit6.Background = CheckBitColor(tmp, 6);
                    StaBit7.Background = CheckBitColor(tmp, 7);
                    // Bit 7 off clears the latch. The first status frame with bit 7 on after that
                    // triggers the full one-shot read; the very first such frame also asks
                    // pPanelRecipe to reload its store from the node.
                    if( (StaBit7.Background == Brushes.LightGray) )
                    {
                        bGlobalUpdateRAM  = false;
                    }
                    else if ((!bGlobalUpdateRAM) && (StaBit7.Background == Brushes.Green))
                    {
                        ReadParametersOneTime();
                        bGlobalUpdateRAM = true;
                        if (!FirstScan)
                        {
                            pPanelRecipe.UpdateDbaseFromDrive();
                            FirstScan = true;
                        }
                    }
                    // Shown on every status frame while bit 5 is set, which is about every 800 ms
                    // under the timer poll.
                    if (StaBit5.Background == Brushes.Green)
                    {
                        System.Windows.MessageBox.Show("POWER OFF THE DRIVE ");
                    }
                    StaBit16.Background = CheckBitColor(tmp, 16);
                    StaBit17.Background = CheckBitColor(tmp, 17);
                    StaBit18.Background = CheckBitColor(tmp, 18);
                    StaBit19.Background = CheckBitColor(tmp, 19);
                    StaBit20.Background = CheckBitColor(tmp, 20);
                    StaBit21.Background = CheckBitColor(tmp, 21);
                    StaBit22.Background = CheckBitColor(tmp, 22);
                    StaBit23.Background = CheckBitColor(tmp, 23);
                    StaBit25.Background = CheckBitColor(tmp, 25);
                    StaBit26.Background = CheckBitColor(tmp, 26);
                    StaBit27.Background = CheckBitColor(tmp, 27);
                    StaBit28.Background = CheckBitColor(tmp, 28);
                    txtRegRecipe.Text = GetRecipeID(tmp);
                }
                else if (bSubIdx == vectData[RAM_BASE_POSITION ].SubIdx)
                {
                    // Position replies are signed, so raw -3200 shows as -1.00. The background is
                    // reset only on editable boxes, which clears the yellow or red of a pending
                    // edit.
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtBasePos.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if(!txtBasePos.IsReadOnly)
                        txtBasePos.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_OFFSET_POSITION].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtOffsetPos.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtOffsetPos.IsReadOnly)
                        txtOffsetPos.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_TEACH1_POS].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtTeach1.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtTeach1.IsReadOnly)
                        txtTeach1.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_TEACH2_POS].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtTeach2.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtTeach2.IsReadOnly)
                        txtTeach2.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_LIMIT_POSITION].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtLimit.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtLimit.IsReadOnly)
                        txtLimit.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_HOME_POSITION].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtHomePos.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtHomePos.IsReadOnly)
                        txtHomePos.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_LIMIT_H].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtLimitHigh.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtLimitHigh.IsReadOnly)
                        txtLimitHigh.Background = Brushes.White;
                }

                else if (bSubIdx == vectData[RAM_GRIPPER_VALUE].SubIdx)
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));

                }
                else if (bSubIdx == vectData[RAM_SW1].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtVirtualSw1.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtVirtualSw1.IsReadOnly)
                        txtVirtualSw1.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_SW2].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtVirtualSw2.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtVirtualSw2.IsReadOnly)
                        txtVirtualSw2.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_SW3].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtVirtualSw3.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtVirtualSw3.IsReadOnly)
                        txtVirtualSw3.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_SW4].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtVirtualSw4.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtVirtualSw4.IsReadOnly)
                        txtVirtualSw4.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_TOLL_IN_POS].SubIdx)
                {
                    // Tolerances are unsigned on the wire, matching the unsigned write in their
                    // Return handlers.
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                    txtTollInPos.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtTollInPos.IsReadOnly)
                        txtTollInPos.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_TOLL_VIRT_SW].SubIdx)
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                    txtTollPosSw1234.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtTollPosSw1234.IsReadOnly)
                        txtTollPosSw1234.Background = Brushes.White;
                }
                else if ((bSubIdx == vectData[RAM_DRIVE_VELOCITY].SubIdx) || (bSubIdx == 0x3C))
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                    txtDriveVelocity.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtDriveVelocity.IsReadOnly)
                        txtDriveVelocity.Background = Brushes.White;
                }
                else if ((bSubIdx == vectData[RAM_GRIP_FORCE].SubIdx)  || (bSubIdx == 0x3D) )
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                    txtGripForce.Text = String.Format("{0:0.00}", tmp * KScalingTorque);
                    if (!txtGripForce.IsReadOnly)
                        txtGripForce.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_ACCELERATION].SubIdx)
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                    txtAcc.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtAcc.IsReadOnly)
                        txtAcc.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_DECELERATION].SubIdx)
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                    txtDecc.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtDecc.IsReadOnly)
                        txtDecc.Background = Brushes.White;
                }
                else if (bSubIdx == vectData[RAM_LIMIT_L].SubIdx)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtLimitLow.Text = String.Format("{0:0.00}", tmp * KScalingPos);
                    if (!txtLimitLow.IsReadOnly)
                        txtLimitLow.Background = Brushes.White;
                }
                else if (bSubIdx == 0x3E)
                {
                    // Cycle time is shown raw, with no scaling.
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    txtCycleTime.Text = Convert.ToString(tmp);
                    txtCycleTime.Background = Brushes.Green;
                }else if (bSubIdx == 0x3F)
                {
                    // Milliseconds are shown as days:hours:minutes:seconds, two digits each, so
                    // 90061000 ms gives 01:01:01:01.
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                    TimeSpan time = TimeSpan.FromMilliseconds(tmp);
                    string answer = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}",
                                time.Days,
                                time.Hours,
                                time.Minutes,
                                time.Seconds);
                    lbWorkingHours.Content = answer;
                }
                else if (bSubIdx == 0x40)
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                }
                else if (bSubIdx == 0x41)
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                }
                else if (bSubIdx == 0x42)
                {
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                }
                
                else if (bSubIdx == 0x47)
                {
                    // Printed as eight hex digits; 0 turns the box green and any other code turns
                    // it red.
                    uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                    txtRegErrorCode.Text = "0x" + tmp.ToString("X8");
                    if (tmp == 0)
                        txtRegErrorCode.Background = Brushes.Green;
                    else
                        txtRegErrorCode.Background = Brushes.Red;
                }
                else if (bSubIdx == 0x53)
                {
                    // Sets the upper position bound used by the Return handlers; raw 320000 gives
                    // 100.00.
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    rangeLimit.PosMax = (tmp * KScalingPos);
                    txtPosMax.Text = String.Format("{0:0.00}", rangeLimit.PosMax);

                }
                else if (bSubIdx == 0x54)
                {
                    int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                    rangeLimit.PosMin = (tmp * KScalingPos);
                    txtPosMin.Text = String.Format("{0:0.00}", rangeLimit.PosMin);
                }

            }
            else if (wIdx == 0x6064)
            {
                // OFFSET_HW_ENCODER is added in raw units before scaling.
                int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                txtActPos.Text = String.Format("{0:0.00}", (tmp + OFFSET_HW_ENCODER) * KScalingPos);
            }
            else if (wIdx == 0x606C)
            {
                int tmp = (BitConverter.ToInt32(frame.DATA, 4));
                txtActVel.Text = String.Format("{0:0.00}", tmp * KScalingPos);
            }
            else if (wIdx == 0x6077)
            {
                // Only 16 bits are read, signed and in tenths: 123 shows as 12.30 and -50 as
                // -5.00.
                short tmp = (BitConverter.ToInt16(frame.DATA, 4));
                txtActTorque.Text = String.Format("{0:0.00}", tmp * 0.1);
            }
            else if (wIdx == 0x20C2)
            {
                // Divided by 1000, so 25500 shows as 25.50.
                double tmp = Convert.ToDouble(BitConverter.ToInt32(frame.DATA, 4)) / 1000;
                txtActTemp.Text = String.Format("{0:0.00}", tmp);
            }
            else if (wIdx == 0x2FFE)
            {
                // Identity word taken from arrValue: byte 7 is the model code, byte 6 the year
                // code, bits 24–47 the batch, bits 8–23 the serial and bits 0–7 the revision. Both
                // model panels are hidden first, so only the matching one is shown.
                UInt64 tmp = Convert.ToUInt64(BitConverter.ToInt64(frame.arrValue, 0));
                byte model = frame.arrValue[7];
                Int16 year = Convert.ToInt16(frame.arrValue[6]);
                UInt32 batch = Convert.ToUInt32((tmp >> 24) & 0xFFFFFF);
                UInt32 serial = Convert.ToUInt32((tmp >> 8) & 0xFFFF);
                UInt32 revision = Convert.ToUInt32(tmp & 0xFF);
                MPCF1.Visibility = System.Windows.Visibility.Collapsed;
                MPCF2.Visibility = System.Windows.Visibility.Collapsed;

                // Year codes 0x41–0x5A become 2020 onward, so 0x43 gives 2022; any other byte is
                // shown as its plain number.
                if ((year >= 0x41) &&(year <= 0x5A))
                {
                    year = (short) (year - 0x41);
                    year += 2020;
                }
                // Model codes 1 and 2 unhide the drive command buttons; any other code hides them
                // and shows a placeholder.
                if (model == 1)
                {
                    lbModel.Content = "MPCF3270";
                    EnableControlButtonDrive(true);
                    MPCF1.Visibility = System.Windows.Visibility.Visible;
                }
                else if (model == 2)
                {
                    lbModel.Content = "MPLF2550";
                    EnableControlButtonDrive(true);
                    MPCF2.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    lbModel.Content = "#######";
                    EnableControlButtonDrive(false);
                }
                lbYear.Content = Convert.ToString(year); 
                lbBatch.Content = Convert.ToString(batch);
                lbSerial.Content = Convert.ToString(serial);
                lbRevision.Content = Convert.ToString(revision);
            }
            else if (wIdx == 0x100A)
            {
                // Each non-zero byte becomes one character, so zero bytes anywhere in the value
                // are dropped.
                string txt = "";
                for (int i = 0; i < frame.arrValue.Length; i++)
                {
                    if (frame.arrValue[i] != 0)
                        txt += Convert.ToChar(frame.arrValue[i]);
                }
                lbFwVersion.Content = txt;
            }
            else if (wIdx == 0x2C0A)
            {
                // Subindex 1 gives the number in the box and subindex 3 its colour; values other
                // than 0 and 0xFF leave the colour as it was.
                if (bSubIdx == 1)
                {
                    byte tmp = frame.DATA[4];
                    txtStateValue.Text = Convert.ToString(tmp);
                }
                else if (bSubIdx == 0x3)
                {
                    byte tmp = frame.DATA[4];
                    if (tmp == 0)
                    {
                        txtStateValue.Background = Brushes.Red;
                    }
                    else if (tmp == 0xFF)
                    {
                        txtStateValue.Background = Brushes.Green;
                    }
                }
            }
            else if (wIdx == 0x607F)
            {
                // Only the maxima come from the node; the minima shown are rangeLimit's constant
                // 0.
                uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                rangeLimit.VelMax = (tmp * KScalingPos);
                txtVelMax.Text = String.Format("{0:0.00}", rangeLimit.VelMax);
                txtVelMin.Text = String.Format("{0:0.00}", rangeLimit.VelMin);
            }
            else if (wIdx == 0x60C5)
            {
                uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                rangeLimit.AccMax = (tmp * KScalingPos);
                txtAccMax.Text = String.Format("{0:0.00}", rangeLimit.AccMax);
                txtAccMin.Text = String.Format("{0:0.00}", rangeLimit.AccMin);
            }
            else if (wIdx == 0x60C6)
            {
                uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                rangeLimit.DecMax = (tmp * KScalingPos);
                txtDecMax.Text = String.Format("{0:0.00}", rangeLimit.DecMax);
                txtDecMin.Text = String.Format("{0:0.00}", rangeLimit.DecMin);
            }
            else if (wIdx == 0x60E0)
            {
                // Force read through 0x60E0 is divided by 10 before display, unlike subindices
                // 0x31 and 0x3D, so raw 455 shows as 45.50.
                uint tmp = (BitConverter.ToUInt32(frame.DATA, 4));
                txtGripForce.Text = String.Format("{0:0.00}", tmp * KScalingTorque / 10);
                if (!txtGripForce.IsReadOnly)
                    txtGripForce.Background = Brushes.White;
            }

        }

        private void AppendTextMultiline(RichTextBox box, string text, string color)
    {
        var bc = new BrushConverter();
        var tr = new TextRange(box.Document.ContentEnd, box.Document.ContentEnd);
        tr.Text = text;
        try
        {
            tr.ApplyPropertyValue(TextElement.ForegroundProperty, bc.ConvertFromString(color));
        }
        catch (FormatException) { }
    }

        /// <summary>
        /// Holds msg.lockObj for the whole drain, so other holders of that lock cannot change the
        /// receive queue mid-loop. The count is read once, so frames added afterwards wait for the
        /// next call.
        /// </summary>
        private void UpdateUIScreenData()
        {
            lock (msg.lockObj)
            {
                for (int i = msg.queueRcvReq.nCount(); i > 0; i--)
                {
                    CheckFrameUsb(msg.queueRcvReq.DeToQueue());
                }
            }
        }

        // Interface Implementation

        public void SetNodeId(uint Node)
        {
            NodeId = Node;
        }

        /// <summary>
        /// Each incoming frame is handed to msg, and the receive queue is then drained at once on
        /// the calling thread. That thread must be the UI thread, because CheckFrameUsb updates
        /// controls.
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
        /// Order: show the panel, drop queued frames, start the poll, mark it active, then resend
        /// the recipe (standby now, the selected recipe 2 s later).
        /// </summary>
        public void EnterPanel()
        {
            Visibility = System.Windows.Visibility.Visible;
            ClearQueue();
            EnableTimer();
            isActive = true;
            GC.Collect();
            cmbRecipeId_SelectionChanged(null, null);
        }

        /// <summary>
        /// Raises StatusUpdated with the given code; nothing happens when there are no subscribers.
        /// </summary>
        public void FunctionRaisesEvent(ushort nCode)
        {
            StatusUpdated?.Invoke(this, nCode);
        }
        /// <summary>
        /// Hands the limits gathered from replies to pPanelRecipe before stopping the poll, so
        /// SetPanelRecipe must have been called first.
        /// </summary>
        public void ExitPanel()
        {
            isActive = false;
            Visibility = System.Windows.Visibility.Collapsed;
            pPanelRecipe.setRangeLimit(rangeLimit);
            DisableTimer();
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
        }
    }
}
