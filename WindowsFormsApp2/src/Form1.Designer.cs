namespace WindowsFormsApp2
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Label MakeLed(int x, int y, string name, int tabIndex)
        {
            System.Windows.Forms.Label led = new System.Windows.Forms.Label();
            led.BackColor = System.Drawing.Color.White;
            led.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            led.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            led.Location = new System.Drawing.Point(x, y);
            led.Name = name;
            led.Size = new System.Drawing.Size(20, 20);
            led.TabIndex = tabIndex;
            return led;
        }

        private System.Windows.Forms.Label MakeStatusLabel(int x, int y, int width, string name, int tabIndex, string text)
        {
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            label.AutoSize = true;
            label.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label.Location = new System.Drawing.Point(x, y);
            label.Name = name;
            label.Size = new System.Drawing.Size(width, 17);
            label.TabIndex = tabIndex;
            label.Text = text;
            return label;
        }

        private System.Windows.Forms.CheckBox MakeToggle(int x, int y, string name, int tabIndex, string text)
        {
            System.Windows.Forms.CheckBox toggle = new System.Windows.Forms.CheckBox();
            toggle.Appearance = System.Windows.Forms.Appearance.Button;
            toggle.Location = new System.Drawing.Point(x, y);
            toggle.Name = name;
            toggle.Size = new System.Drawing.Size(115, 44);
            toggle.TabIndex = tabIndex;
            toggle.Text = text;
            toggle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            toggle.UseVisualStyleBackColor = true;
            return toggle;
        }

        private System.Windows.Forms.Label MakeSmallLabel(int x, int y, int width, string name, int tabIndex, string text)
        {
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            label.AutoSize = true;
            label.Location = new System.Drawing.Point(x, y);
            label.Name = name;
            label.Size = new System.Drawing.Size(width, 13);
            label.TabIndex = tabIndex;
            label.Text = text;
            return label;
        }

        private System.Windows.Forms.TextBox MakeHexBox(int x, string name, int tabIndex)
        {
            System.Windows.Forms.TextBox box = new System.Windows.Forms.TextBox();
            box.Enabled = false;
            box.Location = new System.Drawing.Point(x, 374);
            box.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            box.MaxLength = 2;
            box.Name = name;
            box.Size = new System.Drawing.Size(25, 20);
            box.TabIndex = tabIndex;
            return box;
        }

        private System.Windows.Forms.Timer MakeBlinkTimer(System.EventHandler tick)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer(this.components);
            timer.Interval = 150;
            timer.Tick += tick;
            return timer;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.pb_logo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pb_logo)).BeginInit();
            this.SuspendLayout();
            // 
            // btn_OpenSerial
            // 
            this.btn_OpenSerial = new System.Windows.Forms.Button();
            this.btn_OpenSerial.Location = new System.Drawing.Point(225, 91);
            this.btn_OpenSerial.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btn_OpenSerial.Name = "btn_OpenSerial";
            this.btn_OpenSerial.Size = new System.Drawing.Size(176, 31);
            this.btn_OpenSerial.TabIndex = 0;
            this.btn_OpenSerial.Text = "Open serial port";
            this.btn_OpenSerial.UseVisualStyleBackColor = true;
            this.btn_OpenSerial.Click += new System.EventHandler(this.btn_OpenSerial_Click);
            // 
            // btn_ReadParams
            // 
            this.btn_ReadParams = new System.Windows.Forms.Button();
            this.btn_ReadParams.Location = new System.Drawing.Point(10, 423);
            this.btn_ReadParams.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btn_ReadParams.Name = "btn_ReadParams";
            this.btn_ReadParams.Size = new System.Drawing.Size(176, 30);
            this.btn_ReadParams.TabIndex = 1;
            this.btn_ReadParams.Text = "Read Status Register";
            this.btn_ReadParams.UseVisualStyleBackColor = true;
            this.btn_ReadParams.Click += new System.EventHandler(this.btn_ReadParams_Click);
            // 
            // listBox1
            // 
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(10, 460);
            this.listBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.listBox1.Name = "listBox1";
            this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBox1.Size = new System.Drawing.Size(981, 186);
            this.listBox1.TabIndex = 11;
            this.listBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBox1_KeyDown);
            // 
            // cbCOM
            // 
            this.cbCOM = new System.Windows.Forms.ComboBox();
            this.cbCOM.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCOM.FormattingEnabled = true;
            this.cbCOM.Location = new System.Drawing.Point(10, 95);
            this.cbCOM.Name = "cbCOM";
            this.cbCOM.Size = new System.Drawing.Size(176, 21);
            this.cbCOM.TabIndex = 19;
            this.cbCOM.Click += new System.EventHandler(this.cbCOM_Click);
            // 
            // btn_WriteParams
            // 
            this.btn_WriteParams = new System.Windows.Forms.Button();
            this.btn_WriteParams.Enabled = false;
            this.btn_WriteParams.Location = new System.Drawing.Point(650, 423);
            this.btn_WriteParams.Name = "btn_WriteParams";
            this.btn_WriteParams.Size = new System.Drawing.Size(176, 30);
            this.btn_WriteParams.TabIndex = 20;
            this.btn_WriteParams.Text = "Write Command Register";
            this.btn_WriteParams.UseVisualStyleBackColor = true;
            this.btn_WriteParams.Click += new System.EventHandler(this.btn_WriteParams_Click);
            // 
            // data bytes
            // 
            this.label6 = MakeSmallLabel(650, 377, 33, "label6", 24, "Data:");
            this.textBox9 = MakeHexBox(718, "textBox9", 999);
            this.label11 = MakeSmallLabel(699, 377, 18, "label11", 33, "0x");
            this.textBox10 = MakeHexBox(778, "textBox10", 998);
            this.label12 = MakeSmallLabel(759, 377, 18, "label12", 35, "0x");
            this.textBox11 = MakeHexBox(838, "textBox11", 997);
            this.label13 = MakeSmallLabel(819, 377, 18, "label13", 37, "0x");
            this.textBox12 = MakeHexBox(898, "textBox12", 996);
            this.label14 = MakeSmallLabel(879, 377, 18, "label14", 39, "0x");
            // 
            // btn_CloseSerial
            // 
            this.btn_CloseSerial = new System.Windows.Forms.Button();
            this.btn_CloseSerial.Enabled = false;
            this.btn_CloseSerial.Location = new System.Drawing.Point(225, 127);
            this.btn_CloseSerial.Name = "btn_CloseSerial";
            this.btn_CloseSerial.Size = new System.Drawing.Size(176, 31);
            this.btn_CloseSerial.TabIndex = 41;
            this.btn_CloseSerial.Text = "Close serial port";
            this.btn_CloseSerial.UseVisualStyleBackColor = true;
            this.btn_CloseSerial.Click += new System.EventHandler(this.btn_CloseSerial_Click);
            // 
            // lb_GripperStatus
            // 
            this.lb_GripperStatus = new System.Windows.Forms.Label();
            this.lb_GripperStatus.AutoSize = true;
            this.lb_GripperStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_GripperStatus.Location = new System.Drawing.Point(66, 9);
            this.lb_GripperStatus.Name = "lb_GripperStatus";
            this.lb_GripperStatus.Size = new System.Drawing.Size(252, 31);
            this.lb_GripperStatus.TabIndex = 42;
            this.lb_GripperStatus.Text = "GRIPPER STATUS";
            // 
            // lb_GripperControl
            // 
            this.lb_GripperControl = new System.Windows.Forms.Label();
            this.lb_GripperControl.AutoSize = true;
            this.lb_GripperControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_GripperControl.Location = new System.Drawing.Point(670, 9);
            this.lb_GripperControl.Name = "lb_GripperControl";
            this.lb_GripperControl.Size = new System.Drawing.Size(278, 31);
            this.lb_GripperControl.TabIndex = 43;
            this.lb_GripperControl.Text = "GRIPPER CONTROL";
            // 
            // tb_SerialStatus
            // 
            this.tb_SerialStatus = new System.Windows.Forms.TextBox();
            this.tb_SerialStatus.BackColor = System.Drawing.Color.Red;
            this.tb_SerialStatus.Cursor = System.Windows.Forms.Cursors.Default;
            this.tb_SerialStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tb_SerialStatus.Location = new System.Drawing.Point(10, 131);
            this.tb_SerialStatus.Name = "tb_SerialStatus";
            this.tb_SerialStatus.ReadOnly = true;
            this.tb_SerialStatus.Size = new System.Drawing.Size(176, 19);
            this.tb_SerialStatus.TabIndex = 44;
            this.tb_SerialStatus.TabStop = false;
            this.tb_SerialStatus.Text = "CLOSE";
            this.tb_SerialStatus.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // status labels
            // 
            this.lb_Enable = MakeStatusLabel(10, 177, 62, "lb_Enable", 45, "ENABLE");
            this.lb_Error = MakeStatusLabel(10, 212, 58, "lb_Error", 47, "ERROR");
            this.lb_Jog = MakeStatusLabel(10, 247, 37, "lb_Jog", 49, "JOG");
            this.lb_MCMP = MakeStatusLabel(10, 282, 48, "lb_MCMP", 55, "MCMP");
            this.lb_RCP_RDY = MakeStatusLabel(310, 212, 73, "lb_RCP_RDY", 57, "RCP_RDY");
            this.lb_HOME = MakeStatusLabel(160, 177, 49, "lb_HOME", 59, "HOME");
            this.lb_BASE = MakeStatusLabel(160, 212, 44, "lb_BASE", 61, "BASE");
            this.lb_OFFSET = MakeStatusLabel(160, 247, 62, "lb_OFFSET", 63, "OFFSET");
            this.lb_PR_POS = MakeStatusLabel(160, 282, 64, "lb_PR_POS", 65, "PR_POS");
            this.lb_TH_POS = MakeStatusLabel(160, 317, 64, "lb_TH_POS", 67, "TH_POS");
            this.lb_LIMIT = MakeStatusLabel(160, 352, 42, "lb_LIMIT", 69, "LIMIT");
            this.lb_UD_POS = MakeStatusLabel(160, 387, 65, "lb_UD_POS", 71, "UD_POS");
            this.lb_RCP_ACT = MakeStatusLabel(310, 177, 71, "lb_RCP_ACT", 73, "RCP_ACT");
            this.lb_VS1 = MakeStatusLabel(310, 247, 34, "lb_VS1", 77, "VS1");
            this.lb_VS2 = MakeStatusLabel(310, 282, 34, "lb_VS2", 79, "VS2");
            this.lb_VS3 = MakeStatusLabel(310, 317, 34, "lb_VS3", 81, "VS3");
            this.lb_VS4 = MakeStatusLabel(310, 352, 34, "lb_VS4", 83, "VS4");
            // 
            // command toggles
            // 
            this.cb_Enable = MakeToggle(650, 139, "cb_Enable", 88, "ENABLE");
            this.cb_Enable.CheckedChanged += new System.EventHandler(this.cb_enable_CheckedChanged);
            this.cb_Jog = MakeToggle(650, 201, "cb_Jog", 89, "JOG");
            this.cb_Jog.CheckedChanged += new System.EventHandler(this.cb_Jog_CheckedChanged);
            // 
            // cb_Recipe
            // 
            this.cb_Recipe = new System.Windows.Forms.ComboBox();
            this.cb_Recipe.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Recipe.FormattingEnabled = true;
            this.cb_Recipe.Location = new System.Drawing.Point(650, 95);
            this.cb_Recipe.Name = "cb_Recipe";
            this.cb_Recipe.Size = new System.Drawing.Size(80, 21);
            this.cb_Recipe.TabIndex = 90;
            this.cb_Recipe.SelectedIndexChanged += new System.EventHandler(this.cb_Recipe_ItemsChanged);
            this.cb_Move = MakeToggle(767, 139, "cb_Move", 93, "MOVE");
            this.cb_Move.CheckedChanged += new System.EventHandler(this.cb_Move_CheckedChanged);
            this.cb_Stop = MakeToggle(884, 139, "cb_Stop", 94, "STOP");
            this.cb_Stop.CheckedChanged += new System.EventHandler(this.cb_stop_CheckedChanged);
            // 
            // btn_Clear
            // 
            this.btn_Clear = new System.Windows.Forms.Button();
            this.btn_Clear.Location = new System.Drawing.Point(10, 666);
            this.btn_Clear.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btn_Clear.Name = "btn_Clear";
            this.btn_Clear.Size = new System.Drawing.Size(176, 30);
            this.btn_Clear.TabIndex = 95;
            this.btn_Clear.Text = "Clear";
            this.btn_Clear.UseVisualStyleBackColor = true;
            this.btn_Clear.Click += new System.EventHandler(this.btn_Clear_click);
            // 
            // blink timers
            // 
            this.timer_blinkGreenRead = MakeBlinkTimer(new System.EventHandler(this.timer_blinkGreenRead_Tick));
            this.timer_blinkRedRead = MakeBlinkTimer(new System.EventHandler(this.timer_blinkRedRead_Tick));
            this.timer_blinkGreenWrite = MakeBlinkTimer(new System.EventHandler(this.timer_blinkGreenWrite_Tick));
            this.timer_blinkRedWrite = MakeBlinkTimer(new System.EventHandler(this.timer_blinkRedWrite_Tick));
            this.cb_Emergency = MakeToggle(767, 201, "cb_Emergency", 98, "EMERGENCY");
            this.cb_Emergency.CheckedChanged += new System.EventHandler(this.cb_Emergency_CheckedChanged);
            // 
            // cb_Mode
            // 
            this.cb_Mode = new System.Windows.Forms.ComboBox();
            this.cb_Mode.DropDownHeight = 120;
            this.cb_Mode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Mode.FormattingEnabled = true;
            this.cb_Mode.IntegralHeight = false;
            this.cb_Mode.Location = new System.Drawing.Point(785, 95);
            this.cb_Mode.Name = "cb_Mode";
            this.cb_Mode.Size = new System.Drawing.Size(190, 21);
            this.cb_Mode.TabIndex = 1;
            this.cb_Mode.SelectedIndexChanged += new System.EventHandler(this.cb_Mode_ItemsChanged);
            // 
            // cb_ExpertMode
            // 
            this.cb_ExpertMode = new System.Windows.Forms.CheckBox();
            this.cb_ExpertMode.AutoSize = true;
            this.cb_ExpertMode.Location = new System.Drawing.Point(650, 317);
            this.cb_ExpertMode.Name = "cb_ExpertMode";
            this.cb_ExpertMode.Size = new System.Drawing.Size(193, 17);
            this.cb_ExpertMode.TabIndex = 100;
            this.cb_ExpertMode.Text = "Expert mode (register 0x2C00-0x03)";
            this.cb_ExpertMode.UseVisualStyleBackColor = true;
            this.cb_ExpertMode.CheckedChanged += new System.EventHandler(this.cb_ExpertMode_Check);
            // 
            // byte captions
            // 
            this.label1 = MakeSmallLabel(699, 352, 34, "label1", 101, "Byte3");
            this.label2 = MakeSmallLabel(759, 352, 34, "label2", 102, "Byte2");
            this.label3 = MakeSmallLabel(819, 352, 34, "label3", 103, "Byte1");
            this.label4 = MakeSmallLabel(879, 352, 34, "label4", 104, "Byte0");
            // 
            // toolTip
            // 
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 1000;
            this.toolTip.ReshowDelay = 500;
            this.cb_Reset = MakeToggle(884, 201, "cb_Reset", 106, "RESET");
            this.cb_Reset.CheckedChanged += new System.EventHandler(this.cb_Reset_CheckedChanged);
            // 
            // pb_logo
            // 
            this.pb_logo.Image = ((System.Drawing.Image)(resources.GetObject("pb_logo.Image")));
            this.pb_logo.Location = new System.Drawing.Point(432, 9);
            this.pb_logo.Margin = new System.Windows.Forms.Padding(0);
            this.pb_logo.Name = "pb_logo";
            this.pb_logo.Size = new System.Drawing.Size(190, 70);
            this.pb_logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pb_logo.TabIndex = 108;
            this.pb_logo.TabStop = false;
            this.lb_selectRCP = MakeSmallLabel(650, 72, 77, "lb_selectRCP", 109, "Select Recipe:");
            // 
            // LEDs
            // 
            this.lb_Enable_LED = MakeLed(110, 177, "lb_Enable_LED", 110);
            this.lb_Error_LED = MakeLed(110, 212, "lb_Error_LED", 111);
            this.lb_Jog_LED = MakeLed(110, 247, "lb_Jog_LED", 112);
            this.lb_MCMP_LED = MakeLed(110, 282, "lb_MCMP_LED", 113);
            this.lb_HOME_LED = MakeLed(260, 177, "lb_HOME_LED", 114);
            this.lb_BASE_LED = MakeLed(260, 212, "lb_BASE_LED", 115);
            this.lb_OFFSET_LED = MakeLed(260, 247, "lb_OFFSET_LED", 116);
            this.lb_PR_POS_LED = MakeLed(260, 282, "lb_PR_POS_LED", 117);
            this.lb_TH_POS_LED = MakeLed(260, 317, "lb_TH_POS_LED", 118);
            this.lb_LIMIT_LED = MakeLed(260, 352, "lb_LIMIT_LED", 119);
            this.lb_UD_POS_LED = MakeLed(260, 387, "lb_UD_POS_LED", 120);
            this.lb_RCP_ACT_LED = MakeLed(410, 177, "lb_RCP_ACT_LED", 121);
            this.lb_RCP_RDY_LED = MakeLed(410, 212, "lb_RCP_RDY_LED", 122);
            this.lb_VS1_LED = MakeLed(410, 247, "lb_VS1_LED", 123);
            this.lb_VS2_LED = MakeLed(410, 282, "lb_VS2_LED", 124);
            this.lb_VS3_LED = MakeLed(410, 317, "lb_VS3_LED", 125);
            this.lb_VS4_LED = MakeLed(410, 352, "lb_VS4_LED", 126);
            // 
            // timer_task
            // 
            this.timer_task = new System.Windows.Forms.Timer(this.components);
            this.timer_task.Interval = 500;
            this.lb_selectCOM = MakeSmallLabel(10, 72, 67, "lb_selectCOM", 127, "Select COM:");
            this.lb_selectMode = MakeSmallLabel(782, 72, 70, "lb_selectMode", 128, "Select Mode:");
            this.lb_ReadStatusRegister = MakeLed(200, 428, "lb_ReadStatusRegister", 129);
            this.lb_WriteCommandRegister = MakeLed(840, 428, "lb_WriteCommandRegister", 130);
            // 
            // lb_SWVersion
            // 
            this.lb_SWVersion = new System.Windows.Forms.Label();
            this.lb_SWVersion.AutoSize = true;
            this.lb_SWVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb_SWVersion.Location = new System.Drawing.Point(816, 675);
            this.lb_SWVersion.Name = "lb_SWVersion";
            this.lb_SWVersion.Size = new System.Drawing.Size(107, 13);
            this.lb_SWVersion.TabIndex = 0;
            this.lb_SWVersion.Text = "Software version: 3.7";
            this.lb_NodeNumber = MakeSmallLabel(653, 275, 96, "lb_NodeNumber", 1000, "Node Number (int):");
            // 
            // tb_NodeNumber
            // 
            this.tb_NodeNumber = new System.Windows.Forms.TextBox();
            this.tb_NodeNumber.Location = new System.Drawing.Point(767, 272);
            this.tb_NodeNumber.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.tb_NodeNumber.MaxLength = 4;
            this.tb_NodeNumber.Name = "tb_NodeNumber";
            this.tb_NodeNumber.Size = new System.Drawing.Size(55, 20);
            this.tb_NodeNumber.TabIndex = 1001;
            this.tb_NodeNumber.TabStop = false;
            this.tb_NodeNumber.Text = "32";
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(1006, 721);
            this.Controls.Add(this.tb_NodeNumber);
            this.Controls.Add(this.lb_NodeNumber);
            this.Controls.Add(this.lb_SWVersion);
            this.Controls.Add(this.lb_WriteCommandRegister);
            this.Controls.Add(this.lb_ReadStatusRegister);
            this.Controls.Add(this.lb_selectMode);
            this.Controls.Add(this.lb_selectCOM);
            this.Controls.Add(this.lb_VS4_LED);
            this.Controls.Add(this.lb_VS3_LED);
            this.Controls.Add(this.lb_VS2_LED);
            this.Controls.Add(this.lb_VS1_LED);
            this.Controls.Add(this.lb_RCP_RDY_LED);
            this.Controls.Add(this.lb_RCP_ACT_LED);
            this.Controls.Add(this.lb_UD_POS_LED);
            this.Controls.Add(this.lb_LIMIT_LED);
            this.Controls.Add(this.lb_TH_POS_LED);
            this.Controls.Add(this.lb_PR_POS_LED);
            this.Controls.Add(this.lb_OFFSET_LED);
            this.Controls.Add(this.lb_BASE_LED);
            this.Controls.Add(this.lb_HOME_LED);
            this.Controls.Add(this.lb_MCMP_LED);
            this.Controls.Add(this.lb_Jog_LED);
            this.Controls.Add(this.lb_Error_LED);
            this.Controls.Add(this.lb_Enable_LED);
            this.Controls.Add(this.lb_selectRCP);
            this.Controls.Add(this.pb_logo);
            this.Controls.Add(this.cb_Reset);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cb_ExpertMode);
            this.Controls.Add(this.cb_Mode);
            this.Controls.Add(this.cb_Emergency);
            this.Controls.Add(this.btn_Clear);
            this.Controls.Add(this.cb_Stop);
            this.Controls.Add(this.cb_Move);
            this.Controls.Add(this.cb_Recipe);
            this.Controls.Add(this.cb_Jog);
            this.Controls.Add(this.cb_Enable);
            this.Controls.Add(this.lb_VS4);
            this.Controls.Add(this.lb_VS3);
            this.Controls.Add(this.lb_VS2);
            this.Controls.Add(this.lb_VS1);
            this.Controls.Add(this.lb_RCP_ACT);
            this.Controls.Add(this.lb_UD_POS);
            this.Controls.Add(this.lb_LIMIT);
            this.Controls.Add(this.lb_TH_POS);
            this.Controls.Add(this.lb_PR_POS);
            this.Controls.Add(this.lb_OFFSET);
            this.Controls.Add(this.lb_BASE);
            this.Controls.Add(this.lb_HOME);
            this.Controls.Add(this.lb_RCP_RDY);
            this.Controls.Add(this.lb_MCMP);
            this.Controls.Add(this.lb_Jog);
            this.Controls.Add(this.lb_Error);
            this.Controls.Add(this.lb_Enable);
            this.Controls.Add(this.tb_SerialStatus);
            this.Controls.Add(this.lb_GripperControl);
            this.Controls.Add(this.lb_GripperStatus);
            this.Controls.Add(this.btn_CloseSerial);
            this.Controls.Add(this.textBox12);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.textBox11);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.textBox10);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.textBox9);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btn_WriteParams);
            this.Controls.Add(this.cbCOM);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.btn_ReadParams);
            this.Controls.Add(this.btn_OpenSerial);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TelviVik";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pb_logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btn_OpenSerial;
        private System.Windows.Forms.Button btn_ReadParams;
        private System.Windows.Forms.ComboBox cbCOM;
        private System.Windows.Forms.Button btn_WriteParams;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textBox9;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox textBox10;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox textBox11;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox textBox12;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Button btn_CloseSerial;
        private System.Windows.Forms.Label lb_GripperStatus;
        private System.Windows.Forms.Label lb_GripperControl;
        private System.Windows.Forms.TextBox tb_SerialStatus;
        private System.Windows.Forms.Label lb_Enable;
        private System.Windows.Forms.Label lb_Error;
        private System.Windows.Forms.Label lb_Jog;
        private System.Windows.Forms.Label lb_MCMP;
        private System.Windows.Forms.Label lb_RCP_RDY;
        private System.Windows.Forms.Label lb_HOME;
        private System.Windows.Forms.Label lb_BASE;
        private System.Windows.Forms.Label lb_OFFSET;
        private System.Windows.Forms.Label lb_PR_POS;
        private System.Windows.Forms.Label lb_TH_POS;
        private System.Windows.Forms.Label lb_LIMIT;
        private System.Windows.Forms.Label lb_UD_POS;
        private System.Windows.Forms.Label lb_RCP_ACT;
        private System.Windows.Forms.Label lb_VS1;
        private System.Windows.Forms.Label lb_VS2;
        private System.Windows.Forms.Label lb_VS3;
        private System.Windows.Forms.Label lb_VS4;
        private System.Windows.Forms.CheckBox cb_Enable;
        private System.Windows.Forms.CheckBox cb_Jog;
        private System.Windows.Forms.ComboBox cb_Recipe;
        private System.Windows.Forms.CheckBox cb_Move;
        private System.Windows.Forms.CheckBox cb_Stop;
        private System.Windows.Forms.Button btn_Clear;
        private System.Windows.Forms.Timer timer_blinkGreenRead;
        private System.Windows.Forms.Timer timer_blinkRedRead;
        private System.Windows.Forms.Timer timer_blinkGreenWrite;
        private System.Windows.Forms.Timer timer_blinkRedWrite;
        private System.Windows.Forms.CheckBox cb_Emergency;
        private System.Windows.Forms.ComboBox cb_Mode;
        private System.Windows.Forms.CheckBox cb_ExpertMode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.CheckBox cb_Reset;
        private System.Windows.Forms.PictureBox pb_logo;
        private System.Windows.Forms.Label lb_selectRCP;
        private System.Windows.Forms.Label lb_Enable_LED;
        private System.Windows.Forms.Label lb_Error_LED;
        private System.Windows.Forms.Label lb_Jog_LED;
        private System.Windows.Forms.Label lb_MCMP_LED;
        private System.Windows.Forms.Label lb_HOME_LED;
        private System.Windows.Forms.Label lb_BASE_LED;
        private System.Windows.Forms.Label lb_OFFSET_LED;
        private System.Windows.Forms.Label lb_PR_POS_LED;
        private System.Windows.Forms.Label lb_TH_POS_LED;
        private System.Windows.Forms.Label lb_LIMIT_LED;
        private System.Windows.Forms.Label lb_UD_POS_LED;
        private System.Windows.Forms.Label lb_RCP_ACT_LED;
        private System.Windows.Forms.Label lb_RCP_RDY_LED;
        private System.Windows.Forms.Label lb_VS1_LED;
        private System.Windows.Forms.Label lb_VS2_LED;
        private System.Windows.Forms.Label lb_VS3_LED;
        private System.Windows.Forms.Label lb_VS4_LED;
        private System.Windows.Forms.Timer timer_task;
        private System.Windows.Forms.Label lb_selectCOM;
        private System.Windows.Forms.Label lb_selectMode;
        private System.Windows.Forms.Label lb_ReadStatusRegister;
        private System.Windows.Forms.Label lb_WriteCommandRegister;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Label lb_SWVersion;
        private System.Windows.Forms.Label lb_NodeNumber;
        private System.Windows.Forms.TextBox tb_NodeNumber;
    }
}
