/*
 * Drives a gripper over a serial port from a Windows Forms window. Opening a port sends a setup
 * sequence, then starts a background loop that sends the command register when asked and reads the
 * status register once per cycle. The command toggles and combo boxes never touch the port. They
 * edit the four bytes in pacchettoNew, set SpecificMsg and raise writeData, which taskRW picks up
 * on its next cycle. Status replies pass from ReadParameter to UpdateUI, which colours the lamps,
 * and all window updates go through BeginInvoke while four blink timers flash the read and write
 * lamps. Closing sets stopIsPressed, joins the loop thread and only then closes the port.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Text;

namespace WindowsFormsApp2
{
    public partial class Form1 : Form
    {
        // Constants definition
        private ushort Index = 0x2C00; // Index of the operative data
        /// <summary>
        /// Goes into byte 8 of every 27-byte write packet built by WriteParameters, right after the
        /// two Index bytes.
        /// </summary>
        private byte SubIndexControl = 3; // Sub-index of the Command register for writing a command
        /// <summary>
        /// Goes into byte 8 of the 19-byte read request; bytes 13 to 16 of the reply to that
        /// request are what UpdateUI decodes into lamps.
        /// </summary>
        private byte SubIndexStatus = 0x24; // Sub-index of the Status register for reading a command
        /// <summary>
        /// Read from tb_NodeNumber in the constructor and again on each port open. It fills bytes 0
        /// and 5 of every binary packet and, as lowercase hex text, part of the setup line. Text
        /// that is not a whole number from 0 to 255 makes Convert.ToByte throw.
        /// </summary>
        private byte NodeId; // ID number of the slave
        /// <summary>
        /// Caption for the next non-expert write. WriteParameters logs only a timestamp when it is
        /// empty, and the startup write in taskRW clears it so that write has no caption.
        /// </summary>
        private string SpecificMsg = "";
        /// <summary>
        /// Caption used for every expert-mode write, whatever bytes are typed.
        /// </summary>
        private string GenericMsg = "Sending new command data...";
        /// <summary>
        /// Logged before a read request, but only when ReadParameter decides the exchange is to be
        /// logged.
        /// </summary>
        private string ReadingMsg = "Updating gripper status...";
        /// <summary>
        /// Counts finished off-phases of a lamp blink. All four blink timers share this one
        /// counter, and each resets it to zero when it reaches blink_count_max.
        /// </summary>
        private int blink_count;
        /// <summary>
        /// Three off-phases on a 150 ms timer make one blink sequence six ticks long, about 900 ms.
        /// </summary>
        private int blink_count_max = 3;
        /// <summary>
        /// Flipped by cb_ExpertMode_Check instead of read from the check box. It decides whether
        /// WriteParameters takes its four bytes from the hex boxes or from pacchettoNew, and which
        /// controls commandFrozen enables again.
        /// </summary>
        private bool expertMode;
        /// <summary>
        /// Raised by the UI handlers to ask for a write. The loop clears it just before sending, so
        /// a request raised while a send is under way still goes out in the next cycle.
        /// </summary>
        private bool writeData = false;
        private bool writeDataSent = false; // a write went out and no reply has been read since
        /// <summary>
        /// Set by the Read button and cleared by ReadParameter once it has logged one whole
        /// exchange. It affects logging only, because the status register is read on every cycle
        /// anyway.
        /// </summary>
        private bool plotReadData = false;
        /// <summary>
        /// Read when the queued WriteParameters action runs on the UI thread. taskRW turns it off
        /// for the startup write, so that write leaves no lines in the log.
        /// </summary>
        private bool plotWrittenData = true;
        private string timestamp;
        /// <summary>
        /// Set in Form1_Load and cleared only by the action taskRW queues. The startup write and
        /// the first recipe selection therefore happen once per program run, on the first opened
        /// connection.
        /// </summary>
        private bool firstEntry;
        /// <summary>
        /// The only exit condition of the taskRW loop. The close handler sets it, and the open
        /// handler clears it before starting a new thread.
        /// </summary>
        private bool stopIsPressed;
        private string[] portsAvailable;
        /// <summary>
        /// Command register bytes as last sent. The toggle and mode handlers build the new byte
        /// from this array, so each handler changes only its own bits.
        /// </summary>
        private byte[] pacchettoOld = new byte[4];
        /// <summary>
        /// Command register bytes to send next: [0] is Byte3 and [3] is Byte0. WriteParameters puts
        /// [3] at packet byte 13 and [0] at byte 16, the same order expert mode uses for textBox12
        /// through textBox9.
        /// </summary>
        private byte[] pacchettoNew = new byte[4];
        /// <summary>
        /// Outer form size captured in Form1_Load. Every resize scales the controls against this
        /// size and the rectangles saved with it.
        /// </summary>
        private Size formOriginalSize;
        /// <summary>
        /// Must be at least the number of controls on the form, which is 75 as laid out, because
        /// storeInitialSize fills one slot per control. Adding a control to the form means raising
        /// this value.
        /// </summary>
        private static int NUMBER_OF_CONTROLS = 75;
        /// <summary>
        /// Slot i holds the location and size of Controls[i] at load time, so the Controls order
        /// must not change after Form1_Load.
        /// </summary>
        private Rectangle[] originalRectList = new Rectangle[NUMBER_OF_CONTROLS];
        /// <summary>
        /// Original font size per control, in the same slot order as originalRectList.
        /// </summary>
        private float[] originalFontSizeList = new float[NUMBER_OF_CONTROLS];
        /// <summary>
        /// Extra factor applied to every scaled font size; at 1 the fonts follow the window zoom
        /// alone.
        /// </summary>
        private float fontScale = 1;
        /// <summary>
        /// A new port object is created on each open, with the port name chosen in cbCOM.
        /// </summary>
        private SerialPort Serial1;
        /// <summary>
        /// The read/write loop thread. ThreadSafeStop joins it before the port is closed.
        /// </summary>
        private Thread ThreadExecution;
        /// <summary>
        /// Builds the controls, then fills the port, recipe and mode lists and takes the default
        /// node number.
        /// </summary>
        public Form1()
        {
            // Must run first, because every control used below is created inside
            // InitializeComponent.
            InitializeComponent();
            //Creazione lista porte disponibili e visualizzazione su ComboBox
            portsAvailable = SerialPort.GetPortNames();
            // The port list is taken once here; cbCOM_Click rebuilds it each time the box is
            // clicked.
            cbCOM.Items.AddRange(portsAvailable);

            // The hex boxes start at "00", so an expert write with no edits sends four zero data
            // bytes.
            textBox9.Text = "00";
            textBox10.Text = "00";
            textBox11.Text = "00";
            textBox12.Text = "00";

            // Item i selects recipe byte i, because cb_Recipe_ItemsChanged maps index 0–7 to the
            // values 0x00–0x07.
            object[] itFeature = new object[] {"000", "001", "002", "003","004", "005", "006", "007" };
            cb_Recipe.Items.AddRange(itFeature);

            // The item order matters. cb_Mode_ItemsChanged maps index 0–7 to the values 100, 101,
            // 200, 201, 300, 900, 901 and 902, and commandFrozen treats indices 6 and 7 as the JOG
            // modes.
            object[] Mode = new object[] {
                "Mode 100, P2P_SPEED_B-L_RCP",
                "Mode 101, P2P_SPEED_L-B_RCP",
                "Mode 200, P2P_FORCE_B-L_RCP",
                "Mode 201, P2P_FORCE_L-B_RCP",
                "Mode 300, GRP_PRB_B-L_RCP",
                "Mode 900, HOME",
                "Mode 901, JOG_POS",
                "Mode 902, JOG_NEG"
            };
            cb_Mode.Items.AddRange(Mode);

            // With the default text "32", NodeId is 32 (0x20) until a port is opened and the box
            // is read again.
            NodeId = Convert.ToByte(tb_NodeNumber.Text);
        }


        /// <summary>
        /// Worker thread body. Each cycle sends at most one write, then does one status read, then
        /// sleeps 500 ms. It repeats until stopIsPressed is set. Exceptions are caught per cycle,
        /// so a failure is logged and the loop goes on.
        /// </summary>
        public void taskRW()
        {
            // stopIsPressed is checked only here, so after Close the current cycle still finishes,
            // including its 1.5 s write pause and 500 ms sleep.
            while(!stopIsPressed)
            {
                try
                {
                    //questo codice viene eseguito solo al primo ingresso nel ciclo per inizializzare la logica di scrittura
                    if (firstEntry == true)
                    {
                        // Startup write: recipe byte 1 with an empty caption and logging switched
                        // off. Recipe 0 is then chosen through the combo box below, so the value
                        // really changes and a second write follows.
                        pacchettoNew[2] = 1;
                        SpecificMsg = "";
                        plotWrittenData = false;
                        writeData = true;
                    }
                    // A command set while this write is under way sets writeData again and goes out
                    // in the next cycle. A write with no reply read after it is sent again.
                    if (writeData == true || writeDataSent == true)
                    {
                        // Cleared before the send rather than after. A handler that raises
                        // writeData during the 1.5 s pause is then not lost.
                        writeData = false;
                        writeDataSent = true;
                        // WriteParameters only queues the packet build and send on the UI thread
                        // through BeginInvoke, so this call returns at once. The 1.5 s sleep gives
                        // the queued send time to run before the status read.
                        WriteParameters(NodeId, Index, expertMode, pacchettoNew);
                        pacchettoOld = pacchettoNew;
                        // Controls stay disabled for the 1.5 s pause, so no new command can be
                        // raised meanwhile. commandFrozen(false) then restores each control to the
                        // state that the port, expert mode and selected mode call for.
                        this.commandFrozen(true);
                        Thread.Sleep(1500);
                        this.commandFrozen(false);
                    }
                    if(firstEntry == true)
                    {
                        // Queued after the WriteParameters action, so the startup write still runs
                        // with plotWrittenData false. Setting index 0 from the initial -1 fires
                        // cb_Recipe_ItemsChanged, which sets recipe byte 0 and raises writeData
                        // for a later cycle.
                        this.BeginInvoke(new Action(() =>
                        {
                            cb_Recipe.SelectedIndex = 0;
                            firstEntry = false;
                            plotWrittenData = true;
                        }));
                    }
                    
                    //Metodo per leggere e scrivere sulla porta seriale
                    CheckGripperStatus();
                }
                catch (System.InvalidOperationException e)//Connessione seriale non aperta
                {
                    // DisplayError shows a modal message box on this worker thread, so the loop
                    // waits here until the user closes the box.
                    DisplayError(e);
                     
                    this.BeginInvoke(new Action(() =>
                    {
                        Console.WriteLine(e);
                        listBox1.Items.Add("*** ERROR ***");
                        listBox1.Items.Add("Check serial port.");
                        listBox1.Items.Add(e);
                        listBox1.Items.Add("");
                        // Selecting the last item scrolls the new lines into view, and resetting
                        // to -1 right after leaves nothing selected. The same pair appears after
                        // every multi-line log entry.
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        listBox1.SelectedIndex = -1;
                    }));
                }
                catch (System.IO.IOException e)//Connessione seriale non aperta
                {
                    DisplayError(e);
                    
                    this.BeginInvoke(new Action(() =>
                    {
                        Console.WriteLine(e);
                        listBox1.Items.Add("*** ERROR ***");
                        listBox1.Items.Add("Check serial port.");
                        listBox1.Items.Add(e);
                        listBox1.Items.Add("");
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        listBox1.SelectedIndex = -1;
                    }));
                }
                catch (TimeoutException e)//Nessun dato ricevuto entro il timeout
                {
                    DisplayError(e);
                    this.BeginInvoke(new Action(() =>
                    {
                        Console.WriteLine(e);
                        listBox1.Items.Add("*** ERROR ***");
                        listBox1.Items.Add("No input data on the serial within the timeout.");
                        listBox1.Items.Add(e);
                        listBox1.Items.Add("");
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        listBox1.SelectedIndex = -1;
                    }));
                }
                catch (ThreadAbortException e)//Thread interrotto
                {
                    // A thread abort is logged as a warning, with no message box.
                    this.BeginInvoke(new Action(() =>
                    {
                        Console.WriteLine(e);
                        listBox1.Items.Add("*** Warning ***");
                        listBox1.Items.Add("Interrupted thread.");
                        listBox1.Items.Add(e);
                        listBox1.Items.Add("");
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        listBox1.SelectedIndex = -1;
                    }));
                }
                catch (Exception e)//Default
                {
                    DisplayError(e);
                    
                    this.BeginInvoke(new Action(() =>
                    {
                        Console.WriteLine(e);
                        listBox1.Items.Add("*** ERROR ***");
                        listBox1.Items.Add("Check error code.");
                        listBox1.Items.Add(e);
                        listBox1.Items.Add("");
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        listBox1.SelectedIndex = -1;
                    }));
                }
                // Half-second pause between cycles, on top of the 100 ms wait in ReadParameter and
                // the 1.5 s after any write.
                Thread.Sleep(500);
            } 
        }

        

        

        // Method to update the ON/OFF of LEDs of the RGC GUI
        public void CheckGripperStatus()
        {
            // The serial transfer and its 100 ms wait run on the calling worker thread, so the
            // window stays responsive; ReadParameter and UpdateUI hand their display work to the
            // UI thread. Exceptions are caught here, not by the catches in taskRW.
            try
            {
                // ReadParameter catches its own exceptions and returns null. UpdateUI then treats
                // all four status bytes as zero and turns every lamp white.
                byte[] ParametersRead = ReadParameter(NodeId, Index);
                UpdateUI(ParametersRead);
            }
            catch
            {
                // Only a timestamped line is logged here, and the loop carries on with its next
                // cycle.
                this.BeginInvoke(new Action(() =>
                {
                    timestamp = DateTime.Now.ToString();
                    listBox1.Items.Add("[" + timestamp + "] Error: failing to update parameters!");
                }));
            }
        }

        // Method to update the ON/OFF of LEDs of the RGC GUI
        private void UpdateUI(byte[] ParametersRead)
        {
            // Runs on the UI thread and decodes reply bytes 13, 15 and 16 into lamp colours. Byte
            // 14 is decoded but drives no lamp. Each lamp is set in both branches, so a bit that
            // clears turns its lamp back to white.
            this.BeginInvoke(new Action(() => 
            { 
                byte Param1 = 0x00;
                byte Param2 = 0x00;
                byte Param3 = 0x00;
                byte Param4 = 0x00;

                try
                {
                    // A null reply leaves all four bytes at 0x00, which whitens every lamp.
                    if (ParametersRead != null)
                    {
                        Param1 = ParametersRead[13];
                        Param2 = ParametersRead[14];
                        Param3 = ParametersRead[15];
                        Param4 = ParametersRead[16];
                    }
                }
                catch { }
                // CheckByte puts the top bit first, so index 7 is bit 0. For example, Param1 =
                // 0x05 gives DecParam1[7] = 1 and DecParam1[5] = 1, which lights ENABLE green and
                // ERROR red.
                int[] DecParam1 = CheckByte(Param1);
                int[] DecParam2 = CheckByte(Param2);
                int[] DecParam3 = CheckByte(Param3);
                int[] DecParam4 = CheckByte(Param4);

                //Update UI according to last bytes read

                if (DecParam1[7] == 1)
                {
                    lb_Enable_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_Enable_LED.BackColor = Color.White;
                }

                // DecParam1[5] is bit 2 (0x04) of byte 13. ERROR is the only lamp that lights red
                // instead of green.
                if (DecParam1[5] == 1)
                {
                    lb_Error_LED.BackColor = Color.Red;
                }
                else
                {
                    lb_Error_LED.BackColor = Color.White;
                }

                // DecParam1[4] is bit 3 (0x08) of byte 13.
                if (DecParam1[4] == 1)
                {
                    lb_Jog_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_Jog_LED.BackColor = Color.White;
                }

                // DecParam1[1] is bit 6 (0x40) of byte 13.
                if (DecParam1[1] == 1)
                {
                    lb_MCMP_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_MCMP_LED.BackColor = Color.White;
                }

                // DecParam1[0] is bit 7 (0x80) of byte 13, shown on the RCP_RDY lamp in the third
                // column.
                if (DecParam1[0] == 1)
                {
                    lb_RCP_RDY_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_RCP_RDY_LED.BackColor = Color.White;
                }

                //##########
                if (DecParam3[7] == 1)
                {
                    // Byte 15 drives eight lamps in bit order: bit 0 (0x01) is HOME, bit 1 BASE,
                    // bit 2 OFFSET, bit 3 PR_POS, bit 4 TH_POS, bit 5 LIMIT, bit 6 UD_POS and bit
                    // 7 (0x80) RCP_ACT.
                    lb_HOME_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_HOME_LED.BackColor = Color.White;
                }

                if (DecParam3[6] == 1)
                {
                    lb_BASE_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_BASE_LED.BackColor = Color.White;
                }

                if (DecParam3[5] == 1)
                {
                    lb_OFFSET_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_OFFSET_LED.BackColor = Color.White;
                }

                if (DecParam3[4] == 1)
                {
                    lb_PR_POS_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_PR_POS_LED.BackColor = Color.White;
                }

                //##########
                if (DecParam3[3] == 1)
                {
                    lb_TH_POS_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_TH_POS_LED.BackColor = Color.White;
                }

                if (DecParam3[2] == 1)
                {
                    lb_LIMIT_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_LIMIT_LED.BackColor = Color.White;
                }

                if (DecParam3[1] == 1)
                {
                    lb_UD_POS_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_UD_POS_LED.BackColor = Color.White;
                }

                if (DecParam3[0] == 1)
                {
                    lb_RCP_ACT_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_RCP_ACT_LED.BackColor = Color.White;
                }

                //##########
                if (DecParam4[6] == 1)
                {
                    // In byte 16, bits 1 to 4 (0x02, 0x04, 0x08, 0x10) light VS1 to VS4; bits 0,
                    // 5, 6 and 7 drive no lamp.
                    lb_VS1_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_VS1_LED.BackColor = Color.White;
                }

                if (DecParam4[5] == 1)
                {
                    lb_VS2_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_VS2_LED.BackColor = Color.White;
                }

                if (DecParam4[4] == 1)
                {
                    lb_VS3_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_VS3_LED.BackColor = Color.White;
                }

                if (DecParam4[3] == 1)
                {
                    lb_VS4_LED.BackColor = Color.Green;
                }
                else
                {
                    lb_VS4_LED.BackColor = Color.White;
                }
            }));            
        }

        //Conversion of the read byte into an array for UI display
        private int[] CheckByte(byte byteDaInterpretare)
        {
            // Returns eight 0/1 flags with the most significant bit first: index 0 is bit 7 (0x80)
            // and index 7 is bit 0 (0x01). For example, 0xC1 becomes {1,1,0,0,0,0,0,1}. Zero gives
            // all zeros.
            int[] byteInterpretato = new int[8];
            if ((byteDaInterpretare & 1) == 1)
                byteInterpretato[7] = 1;
            else
                byteInterpretato[7] = 0;
            if ((byteDaInterpretare & 2) == 2)
                byteInterpretato[6] = 1;
            else
                byteInterpretato[6] = 0;
            if ((byteDaInterpretare & 4) == 4)
                byteInterpretato[5] = 1;
            else
                byteInterpretato[5] = 0;
            if ((byteDaInterpretare & 8) == 8)
                byteInterpretato[4] = 1;
            else
                byteInterpretato[4] = 0;
            if ((byteDaInterpretare & 16) == 16)
                byteInterpretato[3] = 1;
            else
                byteInterpretato[3] = 0;
            if ((byteDaInterpretare & 32) == 32)
                byteInterpretato[2] = 1;
            else
                byteInterpretato[2] = 0;
            if ((byteDaInterpretare & 64) == 64)
                byteInterpretato[1] = 1;
            else
                byteInterpretato[1] = 0;
            if ((byteDaInterpretare & 128) == 128)
                byteInterpretato[0] = 1;
            else
                byteInterpretato[0] = 0;
            return byteInterpretato;
        }//fine metodo

        // Method to open the serial commuinication
        private void btn_OpenSerial_Click(object sender, EventArgs e)
        {
            // The whole open sequence runs on the UI thread when this queued action is processed,
            // including the 300 ms of sleeps in SetBinaryCrcMode.
            this.BeginInvoke(new Action(() => 
            {
                // With no port selected, the click does nothing and writes nothing to the log.
                if (cbCOM.SelectedIndex != -1)
                {
                    // 115200 baud, 8 data bits, no parity, one stop bit, with DTR and RTS held
                    // low.
                    Serial1 = new SerialPort(cbCOM.SelectedItem.ToString(), 115200, Parity.None, 8, StopBits.One);
                    Serial1.DtrEnable = false;
                    Serial1.RtsEnable = false;
                    // The 500 ms read timeout bounds how long ReadParameter waits. Serial1.Read
                    // throws TimeoutException when nothing arrives in that time.
                    Serial1.ReadTimeout = 500;

                    if (!Serial1.IsOpen)
                    {
                        // Buttons and the node box switch before the open is tried; the catch
                        // below switches them back if any step fails.
                        btn_OpenSerial.Enabled = false;
                        btn_CloseSerial.Enabled = true;
                        tb_NodeNumber.Enabled = false;

                        //Apertura della porta seriale
                        timestamp = DateTime.Now.ToString() ;
                        listBox1.Items.Add("[" + timestamp + "] Opening serial port...");
                        try
                        {
                            // Convert.ToByte throws for text that is not a number from 0 to 255.
                            // The catch below then puts the buttons back, and no port is opened.
                            NodeId = Convert.ToByte(tb_NodeNumber.Text);
                            Serial1.Open();
                            // Both buffers are emptied, so bytes left over from before the open
                            // are not read as a reply.
                            Serial1.DiscardOutBuffer();
                            Serial1.DiscardInBuffer();
                            tb_SerialStatus.BackColor = Color.Green;
                            tb_SerialStatus.Text = "OPEN";
                            tb_SerialStatus.TextAlign = HorizontalAlignment.Center;

                            // Configuration of the clave in binary mode and adding CRC to packages
                            SetBinaryCrcMode(NodeId);

                            // Creazione thread per il ciclo principale
                            stopIsPressed = false;
                            // A new thread is made on each open. stopIsPressed was cleared just
                            // above, so the new loop runs until the next Close.
                            ThreadExecution = new Thread(new ThreadStart(this.taskRW));
                            // A background thread does not keep the process running once the
                            // window has closed.
                            ThreadExecution.IsBackground = true;
                            ThreadExecution.Name = "Main cycle of read/write";
                            ThreadExecution.Start();
                            
                            plotWrittenData = true;
                        }
                        catch (Exception err)// Errore Apertura porta
                        {
                            // The message box appears before the log lines, because the log lines
                            // are queued and run only after this handler returns.
                            DisplayError(err);
                            btn_OpenSerial.Enabled = true;
                            btn_CloseSerial.Enabled = false;
                            tb_NodeNumber.Enabled = true;
                            this.BeginInvoke(new Action(() =>
                            {
                                Console.WriteLine(err);
                                listBox1.Items.Add("*** ERROR ***");
                                listBox1.Items.Add("Serial port opening failed. Check error code.");
                                listBox1.Items.Add(err);
                                listBox1.Items.Add("");
                                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                listBox1.SelectedIndex = -1;
                            }));
                        }

                    }
                    else
                    {
                        try
                        {
                            {
                                btn_OpenSerial.Enabled = false;
                                btn_CloseSerial.Enabled = true;
                                tb_NodeNumber.Enabled = false;
                            }
                        }
                        catch (Exception err)// Errore Apertura porta
                        {
                            DisplayError(err);
                            btn_OpenSerial.Enabled = false;
                            btn_CloseSerial.Enabled = true;
                            this.BeginInvoke(new Action(() =>
                            {
                                Console.WriteLine(err);
                                listBox1.Items.Add("*** ERROR ***");
                                listBox1.Items.Add("Serial port opening failed. Check error code.");
                                listBox1.Items.Add(err);
                                listBox1.Items.Add("");
                                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                                listBox1.SelectedIndex = -1;
                            }));
                        }
                    }
                }
            }));
        }

        private void btn_ReadParams_Click(object sender, EventArgs e)
        {
            // Only asks for the next status exchange to be logged; the read itself happens on
            // every cycle regardless.
            plotReadData = true;
        }

        // Method to configure the gripper in binary mode and enable CRC
        private void SetBinaryCrcMode(byte NodeId)
        {
            // Sends three messages 100 ms apart: a lone 0x0D byte, an ASCII line with the node
            // number in hex, and an 18-byte binary packet. Each one is logged in hex first. Errors
            // are shown in a message box and not rethrown, so the open goes on and starts the loop
            // even when setup fails.
            byte[] Pacchetto_Writing = new byte[32];
            byte[] Pacchetto_Reading = new byte[32];
            string msg_WakeUpByte = "";
            string msg_SetBinaryMode = "";
            string msg_SetCRC = "";

            try
            {
                Pacchetto_Writing[0] = 0x0D;   //0x0D
                msg_WakeUpByte = "Msg Send (wake-up byte) -> ";
                msg_WakeUpByte += Pacchetto_Writing[0].ToString("X2");
                this.BeginInvoke(new Action(() =>
                {
                    listBox1.Items.Add(msg_WakeUpByte);
                }));
                // Only the first byte of the 32-byte buffer is sent here.
                Serial1.Write(Pacchetto_Writing, 0, 1);
                System.Threading.Thread.Sleep(100);

                // For NodeId 32, Convert.ToString gives "20", so '2' and '0' land in bytes 2 and 3
                // and size ends at 3. The fixed text then fills bytes 4 to 18, and size + 16 = 19
                // bytes go out. A one-digit node such as 10 ("a") gives size 2 and an 18-byte
                // line.
                Pacchetto_Writing[0] = Convert.ToByte('0');
                Pacchetto_Writing[1] = Convert.ToByte('x');
                string Temp1 = Convert.ToString(NodeId, 16);
                char[] Temp2 = new char[Temp1.Length];
                int size = 0;
                for (int i = 0; i < Temp1.Length; i++)
                {
                    Temp2[i] = Convert.ToChar(Temp1.Substring(i, 1));
                    size = i + 2;
                    Pacchetto_Writing[size] = Convert.ToByte(Temp2[i]);
                }
                Pacchetto_Writing[size + 1] = Convert.ToByte(' ');
                Pacchetto_Writing[size + 2] = Convert.ToByte('W');
                Pacchetto_Writing[size + 3] = Convert.ToByte(' ');
                Pacchetto_Writing[size + 4] = Convert.ToByte('0');
                Pacchetto_Writing[size + 5] = Convert.ToByte('x');
                Pacchetto_Writing[size + 6] = Convert.ToByte('8');
                Pacchetto_Writing[size + 7] = Convert.ToByte('2');
                Pacchetto_Writing[size + 8] = Convert.ToByte('0');
                Pacchetto_Writing[size + 9] = Convert.ToByte('0');
                Pacchetto_Writing[size + 10] = Convert.ToByte('0');
                Pacchetto_Writing[size + 11] = Convert.ToByte(' ');
                Pacchetto_Writing[size + 12] = Convert.ToByte('0');
                Pacchetto_Writing[size + 13] = Convert.ToByte('x');
                Pacchetto_Writing[size + 14] = Convert.ToByte('1');
                Pacchetto_Writing[size + 15] = 0x0D;

                msg_SetBinaryMode = "Msg Send (setting Binary mode) -> ";
                for (int i = 0; i < size + 16; i++)
                {
                    msg_SetBinaryMode = msg_SetBinaryMode + Pacchetto_Writing[i].ToString("X2") + " ";
                }
                this.BeginInvoke(new Action(() =>
                {
                    listBox1.Items.Add(msg_SetBinaryMode);
                }));
                Serial1.Write(Pacchetto_Writing, 0, size + 16);
                System.Threading.Thread.Sleep(100);

                // Uses the same header layout as the read and write packets, with the node in
                // bytes 0 and 5. It is sent with no CRC bytes and ends with four 0x55 bytes, 18
                // bytes in all.
                Pacchetto_Writing[0] = NodeId;
                Pacchetto_Writing[1] = 0x2B;
                Pacchetto_Writing[2] = 0x0D;
                Pacchetto_Writing[3] = 1;
                Pacchetto_Writing[4] = 0x00;
                Pacchetto_Writing[5] = NodeId;
                Pacchetto_Writing[6] = 0x20;
                Pacchetto_Writing[7] = 0;
                Pacchetto_Writing[8] = 6;   //6
                Pacchetto_Writing[9] = 0x00;
                Pacchetto_Writing[10] = 0x00;
                Pacchetto_Writing[11] = 0;
                Pacchetto_Writing[12] = 1;   //1
                Pacchetto_Writing[13] = 1;   //1
                Pacchetto_Writing[14] = 0x55;
                Pacchetto_Writing[15] = 0x55;
                Pacchetto_Writing[16] = 0x55;
                Pacchetto_Writing[17] = 0x55;

                msg_SetCRC = "Msg Send (enabling CRC) -> ";
                for (int i = 0; i < 18; i++)
                {
                    msg_SetCRC = msg_SetCRC + Pacchetto_Writing[i].ToString("X2") + " ";
                }
                this.BeginInvoke(new Action(() =>
                {
                    listBox1.Items.Add(msg_SetCRC);
                    listBox1.Items.Add("");
                    listBox1.SelectedIndex = listBox1.Items.Count - 1;
                    listBox1.SelectedIndex = -1;
                }));
                Serial1.Write(Pacchetto_Writing, 0, 18);
                System.Threading.Thread.Sleep(100);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        // Method to read paramerters
        private byte[] ReadParameter(byte NodeId, UInt16 Index)
        {
            // Builds a 19-byte request with a CRC over its first 13 bytes, sends it, waits 100 ms
            // and reads up to 27 bytes into a 32-byte buffer. It returns the whole buffer, so
            // positions that were not filled stay zero. Any exception, TimeoutException included,
            // flashes the read lamp red and returns null.
            try
            {
                byte[] Pacchetto_Writing = new byte[32];
                byte[] Pacchetto_Reading = new byte[32];
                string msgCmd_Send = "";
                string msgCmd_Rec = "";

                Pacchetto_Writing[0] = NodeId;
                Pacchetto_Writing[1] = 0x2B;
                Pacchetto_Writing[2] = 0x0D;
                Pacchetto_Writing[3] = 0;
                Pacchetto_Writing[4] = 0x00;
                Pacchetto_Writing[5] = NodeId;
                // Index is sent most significant byte first: for 0x2C00, byte 6 is 0x2C and byte 7
                // is 0x00.
                byte Index_LSB = (byte)(Index & 0x00FF);
                byte Index_MSB = (byte)((Index & 0xFF00) >> 8);
                Pacchetto_Writing[6] = Index_MSB;   
                Pacchetto_Writing[7] = Index_LSB;
                Pacchetto_Writing[8] = SubIndexStatus; 
                Pacchetto_Writing[9] = 0x00;
                Pacchetto_Writing[10] = 0x00;
                Pacchetto_Writing[11] = 0x00;
                Pacchetto_Writing[12] = 0x00;

                // The CRC covers bytes 0–12 only. CalCRC returns {low, high}, and the high byte is
                // placed first, at byte 13.
                byte[] Calculated_CRC = CalCRC(Pacchetto_Writing, true);
                Pacchetto_Writing[13] = Calculated_CRC[1];
                Pacchetto_Writing[14] = Calculated_CRC[0];
                Pacchetto_Writing[15] = 0x55;
                Pacchetto_Writing[16] = 0x55;
                Pacchetto_Writing[17] = 0x55;
                Pacchetto_Writing[18] = 0x55;

                // The request and the reply are logged only while a write is pending or a manual
                // read was asked for. Routine polling every cycle stays out of the log. The choice
                // is made once, so a read asked for during this exchange is logged whole next time.
                bool readAsked = plotReadData;
                bool logExchange = writeDataSent == true || readAsked == true;
                if(logExchange)
                {
                    timestamp = DateTime.Now.ToString();
                    this.BeginInvoke(new Action(() =>
                    {
                        listBox1.Items.Add("[" + timestamp + "] " + ReadingMsg);
                    }));
                }

                msgCmd_Send = "Msg Send -> ";
                // Logs all 19 bytes, the same count that Serial1.Write sends below.
                for (int i = 0; i < 19; i++)
                {
                    msgCmd_Send = msgCmd_Send + Pacchetto_Writing[i].ToString("X2") + " ";
                }
                if (logExchange)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        listBox1.Items.Add(msgCmd_Send);
                    }));
                }

                Serial1.Write(Pacchetto_Writing, 0, 19);
                // The pause gives the reply time to arrive. Read then returns whatever is
                // buffered, at least one byte, or throws after the 500 ms ReadTimeout if nothing
                // comes.
                System.Threading.Thread.Sleep(100);
                // A short reply leaves the later buffer positions at zero, so UpdateUI sees 0x00
                // for any of bytes 13–16 that did not arrive.
                int num_bytes_read = Serial1.Read(Pacchetto_Reading, 0, 27);

                msgCmd_Rec = "Msg Rcv -> ";
                // Only the bytes actually received are logged, so a short reply shows as a short
                // line.
                for (int i = 0; i < num_bytes_read; i++)
                {
                    msgCmd_Rec = msgCmd_Rec + Pacchetto_Reading[i].ToString("X2") + " ";
                }
                if (logExchange)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        listBox1.Items.Add(msgCmd_Rec);
                        listBox1.Items.Add("");
                        listBox1.SelectedIndex = listBox1.Items.Count - 1;
                        listBox1.SelectedIndex = -1;
                    }));
                    if(readAsked == true)
                    {
                        // Cleared only when readAsked was captured before the exchange. A Read
                        // click during this exchange therefore stays set and logs the next one.
                        plotReadData = false;
                    }
                    if(writeDataSent == true)
                    {
                        // Clearing this stops taskRW from sending the write again. When Read
                        // throws before this point, the flag stays set and the same command is
                        // sent once more next cycle.
                        writeDataSent = false;
                    }
                }

                //##### LED BLINK #####
                this.BeginInvoke(new Action(() =>
                {
                    // A completed exchange flashes the read lamp green, whether or not it was
                    // logged.
                    blinkGreenRead();
                }));
                //#####################

                return Pacchetto_Reading;
            }
            catch (Exception)
            {
                this.BeginInvoke(new Action(() =>
                {
                    blinkRedRead();
                }));

                // A null reply whitens every lamp through UpdateUI and leaves writeDataSent as it
                // was.
                return null;
            }
        }//fine metodo

        //Calculation of CRC for packages
        private byte[] CalCRC(byte[] Command, bool forRead)
        {
            // A bitwise 16-bit CRC, most significant bit first, with polynomial 0x8005, starting
            // value zero and no final XOR. It covers the first 13 bytes of a read request or the
            // first 21 of a write packet, and returns {low byte, high byte}.
            Int16 USWORD = 0x0000;
            Int16 CRCARC = unchecked((Int16)0x8005);
            byte[] CRCRes = new byte[2];

            USWORD = 0;
            int N_comm;
            if (forRead)
                N_comm = 13;
            else
                N_comm = 21;
            for (int i = 0; i < N_comm; ++i)
            {
                int comm;
                comm = Command[i];
                // Each message byte is XORed into the top eight bits of the 16-bit register before
                // its eight shift steps.
                USWORD = (Int16)(USWORD ^ (Int16)((Int16)comm << 8));
                for (int j = 0; j < 8; ++j)
                {
                    // The Int16 register is widened to int for the test; a negative value
                    // sign-extends, so the 0x8000 mask still catches bit 15.
                    if((USWORD & 0x8000) == 0x8000)
                    {
                        // When bit 15 is set, shift left and XOR the polynomial. For example, the
                        // byte 0x01 into a zero register gives 0x0100, which takes seven plain
                        // shifts to reach 0x8000; the eighth shift drops that bit and the XOR
                        // leaves 0x8005.
                        USWORD = (Int16)((Int16)(USWORD << 1) ^ CRCARC);
                    }
                    else
                    {
                        USWORD <<= 1;
                    }
                }
            }
            // Split into {low, high}; both callers send index 1 first, so the CRC goes out high
            // byte first.
            CRCRes[0] = (byte)(USWORD & 0x00FF);
            CRCRes[1] = (byte)((USWORD & 0xFF00) >> 8);
            return CRCRes;
        } //fine metodo


        private void btn_WriteParams_Click(object sender, EventArgs e)
        {
            // Used only in expert mode, where this is the button's only effect. The loop sends the
            // hex-box bytes on its next cycle.
            writeData = true;
        }

        // Method to send command and parameters
        private void WriteParameters(byte NodeId, UInt16 Index, Boolean expertMode, byte[] pacchettoCmd)
        {
            // The packet is built, logged and sent inside this queued UI-thread action, with the
            // arguments captured at call time. A bad hex entry or a send failure flashes the write
            // lamp red, and success flashes it green.
            this.BeginInvoke(new Action(() =>
            {
                string msg_SpecificMsg;
                
                byte mainData1 = 0x00;
                byte mainData2 = 0x00;
                byte mainData3 = 0x00;
                byte mainData4 = 0x00;

                //scrittura dei dati in formato esadecimale
                if (expertMode)
                {
                    // Expert mode takes the four bytes from the hex text boxes, with textBox12 as
                    // Byte0. An empty or non-hex entry turns the write lamp red and sends nothing.
                    try
                    {
                        // textBox12 holds Byte0 and goes out first, at packet byte 13. Hex text
                        // "ff" gives 255. Empty text or a non-hex character throws, and the method
                        // ends before anything is sent.
                        mainData1 = Convert.ToByte(textBox12.Text, 16);
                        mainData2 = Convert.ToByte(textBox11.Text, 16);
                        mainData3 = Convert.ToByte(textBox10.Text, 16);
                        mainData4 = Convert.ToByte(textBox9.Text, 16);
                    }
                    catch (Exception)
                    {
                        blinkRedWrite();
                        return;
                    }
                    msg_SpecificMsg = GenericMsg;
                }
                else//scrittura per pacchetto versione release
                {
                    // pacchettoCmd[3] is Byte0 and is sent first. For mode 901 with ENABLE on,
                    // bytes 13–16 would be 0x01, recipe, 0x40 and 0xE1.
                    mainData1 = pacchettoCmd[3];
                    mainData2 = pacchettoCmd[2];
                    mainData3 = pacchettoCmd[1];
                    mainData4 = pacchettoCmd[0];
                    msg_SpecificMsg = SpecificMsg;
                }
               
                byte confirmCode1 = 0x00;
                byte confirmCode2 = 0x00;
                byte confirmCode3 = 0x00;
                byte confirmCode4 = 0x00;
                // Eight data bytes: the four command bytes plus the four zero confirm bytes in
                // positions 13–20. The length is sent most significant byte first, so bytes 11 and
                // 12 are 0x00 and 0x08.
                UInt16 DataLength = 0x08;
                String msgCmd;

                try
                {
                    byte[] Pacchetto_Writing = new byte[32];
                    byte[] Pacchetto_Reading = new byte[32];

                    Pacchetto_Writing[0] = NodeId;
                    Pacchetto_Writing[1] = 0x2B;
                    Pacchetto_Writing[2] = 0x0D;
                    Pacchetto_Writing[3] = 0x01;
                    Pacchetto_Writing[4] = 0x00;
                    Pacchetto_Writing[5] = NodeId;
                    byte Index_LSB = (byte)(Index & 0x00FF);
                    byte Index_MSB = (byte)((Index & 0xFF00) >> 8);
                    Pacchetto_Writing[6] = Index_MSB;   
                    Pacchetto_Writing[7] = Index_LSB;
                    Pacchetto_Writing[8] = SubIndexControl; 
                    Pacchetto_Writing[9] = 0x00;
                    Pacchetto_Writing[10] = 0x00;
                    byte Length_LSB = (byte)(DataLength & 0x00FF);
                    byte Length_MSB = (byte)((DataLength & 0xFF00) >> 8);
                    Pacchetto_Writing[11] = Length_MSB;
                    Pacchetto_Writing[12] = Length_LSB;
                    Pacchetto_Writing[13] = mainData1;
                    Pacchetto_Writing[14] = mainData2;
                    Pacchetto_Writing[15] = mainData3;
                    Pacchetto_Writing[16] = mainData4;
                    Pacchetto_Writing[17] = confirmCode1; 
                    Pacchetto_Writing[18] = confirmCode2; 
                    Pacchetto_Writing[19] = confirmCode3; 
                    Pacchetto_Writing[20] = confirmCode4; 
                    // The CRC covers bytes 0–20, everything before it, and is placed high byte
                    // first at 21 and 22.
                    byte[] Calculated_CRC = CalCRC(Pacchetto_Writing, false);
                    Pacchetto_Writing[21] = Calculated_CRC[1];
                    Pacchetto_Writing[22] = Calculated_CRC[0];
                    Pacchetto_Writing[23] = 0x55;
                    Pacchetto_Writing[24] = 0x55;
                    Pacchetto_Writing[25] = 0x55;
                    Pacchetto_Writing[26] = 0x55;

                    // An empty caption still leaves a timestamp line, and only while
                    // plotWrittenData is set.
                    if (msg_SpecificMsg!="")
                    {
                        timestamp = DateTime.Now.ToString();
                        if (plotWrittenData == true)
                        { listBox1.Items.Add("[" + timestamp + "] " + msg_SpecificMsg); }
                    }
                    else
                    {
                        timestamp = DateTime.Now.ToString();
                        if (plotWrittenData == true)
                        { listBox1.Items.Add("[" + timestamp + "]"); }
                    }

                    msgCmd = "Msg Send -> ";
                    for (int i = 0; i < 27; i++)
                    {
                        msgCmd = msgCmd + Pacchetto_Writing[i].ToString("X2") + " ";
                    }
                    if (plotWrittenData == true)
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            listBox1.Items.Add(msgCmd);
                            listBox1.Items.Add("");
                            listBox1.SelectedIndex = listBox1.Items.Count - 1;
                            listBox1.SelectedIndex = -1;
                        }));
                    }
                    // 27 bytes go out. An exception here, for instance from a closed port, is
                    // caught below and flashes the write lamp red instead of green.
                    Serial1.Write(Pacchetto_Writing, 0, 27);
                    System.Threading.Thread.Sleep(100);

                    blinkGreenWrite();
                }
                catch (Exception)
                {
                    blinkRedWrite();
                }
            }));
        }

        //##### LED BLINK #####
        private void blinkGreenWrite()
        {
            // Starting a timer that is already running leaves it running; its tick handler stops
            // it after blink_count_max off-phases.
            this.BeginInvoke(new Action(() =>
            {
                timer_blinkGreenWrite.Start();
            }));
        }

        private void blinkGreenRead()
        {
            this.BeginInvoke(new Action(() =>
            {
                timer_blinkGreenRead.Start();
            }));
        }

        private void blinkRedWrite()
        {
            this.BeginInvoke(new Action(() =>
            {
                timer_blinkRedWrite.Start();
            }));
        }

        private void blinkRedRead()
        {
            this.BeginInvoke(new Action(() =>
            {
                timer_blinkRedRead.Start();
            }));
        }
        //#####################

        private void btn_CloseSerial_Click(object sender, EventArgs e)
        {
            // Serial1 is already set whenever this button is enabled, because only the open
            // handler and commandFrozen enable it and both run after a port object exists.
            if (Serial1.IsOpen == true)
            {
                // The flag ends the loop at its next check, and ThreadSafeStop waits for the thread
                // to end before the port is closed.
                stopIsPressed = true;
                // This handler already runs on the UI thread, so Invoke calls ThreadSafeStop
                // directly. The Join inside blocks the window until the loop ends, which can take
                // most of a cycle if a 1.5 s write pause is under way.
                stopCiclo stop = new stopCiclo(ThreadSafeStop);
                this.Invoke(stop);

                

                timestamp = DateTime.Now.ToString();
                // The log and status updates run only after the join has returned.
                listBox1.Items.Add("[" + timestamp + "] Closing serial port...");
                listBox1.Items.Add("");
                listBox1.SelectedIndex = listBox1.Items.Count - 1;
                listBox1.SelectedIndex = -1;
                // Closed only after the loop thread has ended, so no read from the loop is in
                // progress when the port closes.
                Serial1.Close();

                tb_SerialStatus.BackColor = Color.Red;
                tb_SerialStatus.Text = "CLOSE";

                btn_OpenSerial.Enabled = true;
                btn_CloseSerial.Enabled = false;
                tb_NodeNumber.Enabled = true;
            }
        }

        // Thread-safe method to stop the thread
        private void ThreadSafeStop()
        {
            // Called from any other thread, the method re-runs itself on the UI thread and returns
            // once that call has finished.
            if (this.InvokeRequired)
            {
                stopCiclo stop = new stopCiclo(ThreadSafeStop);
                this.Invoke(stop);
                return;
            }
            try
            {                
                // Returns only once taskRW has seen stopIsPressed and left its loop.
                this.ThreadExecution.Join();
            }
            catch (Exception err)
            {
                DisplayError(err);
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Captured once at load. All later resizes scale against this size and the rectangles
            // stored next, never against the previous size.
            this.formOriginalSize = this.Size;
            this.storeInitialSize();

            //tooltips
            toolTip.SetToolTip(this.lb_Enable_LED, "Gripper enabled");
            toolTip.SetToolTip(this.lb_Error_LED, "Presence of error");
            toolTip.SetToolTip(this.lb_Jog_LED, "Gripper in JOG mode");
            toolTip.SetToolTip(this.lb_MCMP_LED, "Movement execution completed");
            toolTip.SetToolTip(this.lb_HOME_LED, "Home Position reached");
            toolTip.SetToolTip(this.lb_BASE_LED, "Base Position reached");
            toolTip.SetToolTip(this.lb_OFFSET_LED, "Offset Position reached");
            toolTip.SetToolTip(this.lb_PR_POS_LED, "Part detected between Offset position and Limit Position");
            toolTip.SetToolTip(this.lb_TH_POS_LED, "Part detected between Teach1 position and Teach2 Position");
            toolTip.SetToolTip(this.lb_LIMIT_LED, "Limit Position reached");
            toolTip.SetToolTip(this.lb_UD_POS_LED, "Gripper stopped in undefined position");
            toolTip.SetToolTip(this.lb_RCP_ACT_LED, "Recipe mode activated");
            toolTip.SetToolTip(this.lb_RCP_RDY_LED, "Recipe correctly uploaded");
            toolTip.SetToolTip(this.lb_VS1_LED, "Virtual switch 1 activated");
            toolTip.SetToolTip(this.lb_VS2_LED, "Virtual switch 2 activated");
            toolTip.SetToolTip(this.lb_VS3_LED, "Virtual switch 3 activated");
            toolTip.SetToolTip(this.lb_VS4_LED, "Virtual switch 4 activated"); 
            toolTip.SetToolTip(this.btn_ReadParams, "Read data from gripper");
            toolTip.SetToolTip(this.btn_Clear, "Clear the list box");
            toolTip.SetToolTip(this.cb_Recipe, "Index of the recipe to be upload");
            toolTip.SetToolTip(this.cb_Mode, "Mode of movement to be upload");
            toolTip.SetToolTip(this.cb_Emergency, "Immediate stop of any movement without deceleration ramps");
            toolTip.SetToolTip(this.cb_ExpertMode, "Possibility to directly write data values (in hex)");
            toolTip.SetToolTip(this.textBox9, "Byte 3 of the Gripper Control Register (0x2C00-0x03)");
            toolTip.SetToolTip(this.label11, "Byte 3 of the Gripper Control Register (0x2C00-0x03)");
            toolTip.SetToolTip(this.textBox10, "Byte 2 of the Gripper Control Register (0x2C00-0x03)");
            toolTip.SetToolTip(this.label12, "Byte 2 of the Gripper Control Register (0x2C00-0x03)");
            toolTip.SetToolTip(this.textBox11, "Byte 1 of the Gripper Control Register (0x2C00-0x03)");
            toolTip.SetToolTip(this.label13, "Byte 1 of the Gripper Control Register (0x2C00-0x03)");
            toolTip.SetToolTip(this.textBox12, "Byte 0 of the Gripper Control Register (0x2C00-0x03)");
            toolTip.SetToolTip(this.label14, "Byte 0 of the Gripper Control Register (0x2C00-0x03)");
            toolTip.SetToolTip(this.btn_WriteParams, "Send data to gripper");

            // Arms the startup write that taskRW sends on the first cycle after the port is
            // opened.
            this.firstEntry = true;
        }

        private void storeInitialSize()
        {
            // Writes one slot per control. As laid out there are 75 controls, exactly the length
            // of both arrays.
            for (int i = 0; i < this.Controls.Count; i++)
            {
                this.originalRectList[i] = new Rectangle(this.Controls[i].Location, this.Controls[i].Size);
                this.originalFontSizeList[i] = this.Controls[i].Font.Size;
            }
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // Every resize recomputes all controls from the values stored at load.
            resizeChildrenControls(this.originalRectList, this.Controls, this.originalFontSizeList);
        }

        private void resizeChildrenControls(Rectangle[] originalRectList, Control.ControlCollection controlList, float[] originalFontSizeList)
        {
            // Factors compare the current outer size with the load-time size. For example, a form
            // widened from 1000 to 1500 with its height unchanged gives x = 1.5 and y = 1.0, so a
            // control stored at X 650 moves to 975.
            float xScaleFactor = (float)this.Width / (float)this.formOriginalSize.Width;
            float yScaleFactor = (float)this.Height / (float)this.formOriginalSize.Height;
            for (int i = 0; i < controlList.Count; i++)
            {
                int newX = (int)(originalRectList[i].X * xScaleFactor);
                int newY = (int)(originalRectList[i].Y * yScaleFactor);
                int newWidth = (int)(originalRectList[i].Width * xScaleFactor);
                int newHeight = (int)(originalRectList[i].Height * yScaleFactor);
                controlList[i].Location = new Point(newX, newY);
                controlList[i].Size = new Size(newWidth, newHeight);
                
                // Fonts follow the smaller of the two factors, so text grows only as far as both
                // directions allow; in the example above it stays at 1.0.
                float zoomScale = xScaleFactor;
                if (xScaleFactor >= yScaleFactor)
                    zoomScale = yScaleFactor;


                // Always computed from the stored original size, so repeated resizes do not
                // compound the change.
                float currentFontSize = (originalFontSizeList[i] * zoomScale) * fontScale;
                Font newFont = new Font(controlList[i].Font.FontFamily, currentFontSize);
                controlList[i].Font = newFont;
            }
        }

        private void btn_Clear_click(object sender, EventArgs e)
        {
            // The clear is queued, so it runs after any log lines already queued by the loop.
            this.BeginInvoke(new Action(() =>
            {
                listBox1.Items.Clear();
            }));
        }

        //##### LED BLINK #####
        private void timer_blinkGreenRead_Tick(object sender, EventArgs e)
        {
            // Each 150 ms tick toggles the read lamp between white and green. The shared counter
            // goes up on each return to white, and the timer stops at the third, leaving the lamp
            // white.
            this.BeginInvoke(new Action(() =>
            {
                if (lb_ReadStatusRegister.BackColor == Color.White)
                {
                    lb_ReadStatusRegister.BackColor = Color.Green;
                }
                else
                {
                    lb_ReadStatusRegister.BackColor = Color.White;
                    blink_count++;
                }

                // Reset to zero on stopping, so the next blink from any of the four timers starts
                // its count fresh.
                if (blink_count == blink_count_max)
                {
                    timer_blinkGreenRead.Stop();
                    blink_count = 0;
                }
            }));
        }

        /// <summary>
        /// Same cycle as the green read blink, but in red, started after a failed read.
        /// </summary>
        private void timer_blinkRedRead_Tick(object sender, EventArgs e)
        {
            this.BeginInvoke(new Action(() =>
            {
                if (lb_ReadStatusRegister.BackColor == Color.White)
                {
                    lb_ReadStatusRegister.BackColor = Color.Red;
                }
                else
                {
                    lb_ReadStatusRegister.BackColor = Color.White;
                    blink_count++;
                }

                if (blink_count == blink_count_max)
                {
                    timer_blinkRedRead.Stop();
                    blink_count = 0;
                }
            }));
        }

        /// <summary>
        /// Same cycle on the write lamp, started after a write has been sent.
        /// </summary>
        private void timer_blinkGreenWrite_Tick(object sender, EventArgs e)
        {
            this.BeginInvoke(new Action(() =>
            {
                if (lb_WriteCommandRegister.BackColor == Color.White)
                {
                    lb_WriteCommandRegister.BackColor = Color.Green;
                }
                else
                {
                    lb_WriteCommandRegister.BackColor = Color.White;
                    blink_count++;
                }

                if (blink_count == blink_count_max)
                {
                    timer_blinkGreenWrite.Stop();
                    blink_count = 0;
                }
            }));
        }

        /// <summary>
        /// Same cycle on the write lamp in red, started after a bad hex entry or a failed send.
        /// </summary>
        private void timer_blinkRedWrite_Tick(object sender, EventArgs e)
        {
            this.BeginInvoke(new Action(() =>
            {
                if (lb_WriteCommandRegister.BackColor == Color.White)
                {
                    lb_WriteCommandRegister.BackColor = Color.Red;
                }
                else
                {
                    lb_WriteCommandRegister.BackColor = Color.White;
                    blink_count++;
                }

                if (blink_count == blink_count_max)
                {
                    timer_blinkRedWrite.Stop();
                    blink_count = 0;
                }
            }));
        }
        //#####################

        private void cb_ExpertMode_Check(object sender, EventArgs e)
        {
            // The field is flipped rather than read from Checked, so it matches the box as long as
            // each change raises this event exactly once.
            if (expertMode == false)
            {
                expertMode = true;
                this.BeginInvoke(new Action(() =>
                {
                    // Expert mode disables the mode-driven toggles and combo boxes, and enables
                    // the hex boxes and the Write button; leaving it reverses this. EMERGENCY and
                    // RESET stay enabled in both states.
                    cb_Enable.Enabled = false;
                    cb_Move.Enabled = false;
                    cb_Stop.Enabled = false;
                    cb_Jog.Enabled = false;
                    cb_Recipe.Enabled = false;
                    cb_Mode.Enabled = false;
                    textBox9.Enabled = true;
                    textBox10.Enabled = true;
                    textBox11.Enabled = true;
                    textBox12.Enabled = true;
                    btn_WriteParams.Enabled = true;
                }));
            }
            else
            {
                expertMode = false;
                this.BeginInvoke(new Action(() =>
                {
                    cb_Enable.Enabled = true;
                    cb_Move.Enabled = true;
                    cb_Stop.Enabled = true;
                    cb_Jog.Enabled = true;
                    cb_Recipe.Enabled = true;
                    cb_Mode.Enabled = true;
                    textBox9.Enabled = false;
                    textBox10.Enabled = false;
                    textBox11.Enabled = false;
                    textBox12.Enabled = false;
                    btn_WriteParams.Enabled = false;
                }));
            }
        }

        // Pressing the ENABLE button
        private void cb_enable_CheckedChanged(object sender, EventArgs e)
        {
            // Each change of the toggle sends a write. ENABLE is bit 0 (0x01) of Byte0, which is
            // pacchettoNew[3].
            if (cb_Enable.Checked)
            {
                cb_Enable.BackColor = Color.LightGreen;
                // OR onto the last-sent byte sets bit 0 alone: a last-sent 0x02 becomes 0x03.
                pacchettoNew[3] = (byte)(pacchettoOld[3] | 0x01);
                SpecificMsg = "Sending enable command...";
                writeData = true;
            }
            else
            {
                cb_Enable.BackColor = SystemColors.Control;
                // 0xFE clears bit 0 alone: 0x03 becomes 0x02.
                pacchettoNew[3] = (byte)(pacchettoOld[3] & 0xFE);
                SpecificMsg = "Sending disable command...";
                writeData = true;
            }
            
        }

        //Pressing the MOVE button
        private void cb_Move_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_Move.Checked)
            {
                cb_Move.BackColor = Color.LightGreen;
                // MOVE is bit 1 (0x02) of Byte0; 0xFD below clears that bit alone.
                pacchettoNew[3] = (byte)(pacchettoOld[3] | 0x02);
                SpecificMsg = "Sending motion start command...";
                writeData = true;
            }
            else
            {
                cb_Move.BackColor = SystemColors.Control;
                pacchettoNew[3] = (byte)(pacchettoOld[3] & 0xFD);
                // An empty caption logs only a timestamp for this write.
                SpecificMsg = "";
                writeData = true;
            }
        }

        //Pressing the JOG button
        private void cb_Jog_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_Jog.Checked)
            {
                cb_Jog.BackColor = Color.LightGreen;
                // JOG is bit 3 (0x08) of Byte0; 0xF7 below clears that bit alone.
                pacchettoNew[3] = (byte)(pacchettoOld[3] | 0x08);
                SpecificMsg = "Sending motion start command (JOG mode)...";
                writeData = true;
            }
            else
            {
                cb_Jog.BackColor = SystemColors.Control;
                pacchettoNew[3] = (byte)(pacchettoOld[3] & 0xF7);
                SpecificMsg = "Sending motion stop command (JOG mode)...";
                writeData = true;
            }
        }

        //Pressing the STOP button
        private void cb_stop_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_Stop.Checked)
            {
                cb_Stop.BackColor = Color.LightGreen;
                // STOP is bit 3 (0x08) of Byte2, which is pacchettoNew[1]. That byte's top two
                // bits hold the low mode bits, and the OR leaves them as last sent.
                pacchettoNew[1] = (byte)(pacchettoOld[1] | 0x08);
                SpecificMsg = "Sending motion stop command...";
                writeData = true;
            }
            else
            {
                cb_Stop.BackColor = SystemColors.Control;
                pacchettoNew[1] = (byte)(pacchettoOld[1] & 0xF7);
                SpecificMsg = "";
                writeData = true;
            }
        }

        //Pressing the EMERGENCY button
        private void cb_Emergency_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_Emergency.Checked)
            {
                cb_Emergency.BackColor = Color.LightGreen;
                // EMERGENCY is bit 5 (0x20) of Byte0; 0xDF below clears that bit alone.
                pacchettoNew[3] = (byte)(pacchettoOld[3] | 0x20);
                SpecificMsg = "Sending emergency stop command...";
                writeData = true;
            }
            else
            {
                cb_Emergency.BackColor = SystemColors.Control;
                pacchettoNew[3] = (byte)(pacchettoOld[3] & 0xDF);
                SpecificMsg = "";
                writeData = true;
            }
        }

        //Pressing the RESET button
        private void cb_Reset_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_Reset.Checked)
            {
                cb_Reset.BackColor = Color.LightGreen;
                // RESET is bit 2 (0x04) of Byte0; 0xFB below clears that bit alone. Unchecking
                // sends a second write with the bit clear.
                pacchettoNew[3] = (byte)(pacchettoOld[3] | 0x04);
                SpecificMsg = "Sending reset error command...";
                writeData = true;
            }
            else
            {
                cb_Reset.BackColor = SystemColors.Control;
                pacchettoNew[3] = (byte)(pacchettoOld[3] & 0xFB);
                SpecificMsg = "";
                writeData = true;
            }
        }

        //Selecting Recipe from the combobox
        private void cb_Recipe_ItemsChanged(object sender, EventArgs e)
        {
            this.BeginInvoke(new Action(() =>
            {
                // The RCP_RDY lamp goes white at once and shows the device's bit again at the next
                // status read.
                lb_RCP_RDY_LED.BackColor = Color.White;
                // No selection only logs a line and sends nothing.
                if (cb_Recipe.SelectedIndex == -1)
                {
                    listBox1.Items.Add("No recipe selected");
                }
                if (cb_Recipe.SelectedIndex == 0)
                {
                    // Byte1 takes the selected index as its value, 0 to 7, and the write goes out
                    // on the loop's next cycle.
                    pacchettoNew[2] = 0x00;
                    SpecificMsg = "Setting recipe 0...";
                    writeData = true;
                }
                if (cb_Recipe.SelectedIndex == 1)
                {
                    pacchettoNew[2] = 0x01;
                    SpecificMsg = "Setting recipe 1...";
                    writeData = true;
                }
                if (cb_Recipe.SelectedIndex == 2)
                {
                    pacchettoNew[2] = 0x02;
                    SpecificMsg = "Setting recipe 2...";
                    writeData = true;
                }
                if (cb_Recipe.SelectedIndex == 3)
                {
                    pacchettoNew[2] = 0x03;
                    SpecificMsg = "Setting recipe 3...";
                    writeData = true;
                }
                if (cb_Recipe.SelectedIndex == 4)
                {
                    pacchettoNew[2] = 0x04;
                    SpecificMsg = "Setting recipe 4...";
                    writeData = true;
                }
                if (cb_Recipe.SelectedIndex == 5)
                {
                    pacchettoNew[2] = 0x05;
                    SpecificMsg = "Setting recipe 5...";
                    writeData = true;
                }
                if (cb_Recipe.SelectedIndex == 6)
                {
                    pacchettoNew[2] = 0x06;
                    SpecificMsg = "Setting recipe 6...";
                    writeData = true;
                }
                if (cb_Recipe.SelectedIndex == 7)
                {
                    pacchettoNew[2] = 0x07;
                    SpecificMsg = "Setting recipe 7...";
                    writeData = true;
                }
            }));
        }

        //Selecting Mode from the combobox
        private void cb_Mode_ItemsChanged(object sender, EventArgs e)
        {
            this.BeginInvoke(new Action(() =>
            {
                if (cb_Mode.SelectedIndex == -1)
                {
                    listBox1.Items.Add("No operating mode selected");
                }
                // The mode value is split across two bytes. Bits 9–2 go to Byte3 (pacchettoNew[0])
                // and bits 1–0 to the top of Byte2. Index -1 matches no branch below, so nothing
                // is sent.
                byte pacchetto13_7_6;
                bool Jog;
                if (cb_Mode.SelectedIndex == 0)
                {
                    UInt16 MODE = 100;
                    // For mode 100: 100 >> 2 = 25 (0x19), and 100 & 3 = 0, so the top bits of
                    // Byte2 are 00.
                    pacchettoNew[0] = (byte)(MODE >> 2);

                    pacchetto13_7_6 = (byte)(MODE & 3);
                    pacchetto13_7_6 <<= 6;
                    // & 0x3F keeps the low six bits of the last-sent Byte2, including the STOP
                    // bit, and drops the old mode bits before the new ones are ORed in.
                    pacchettoNew[1] = (byte)(pacchettoOld[1] & 0x3F);
                    pacchettoNew[1] = (byte)(pacchettoNew[1] | pacchetto13_7_6);
                    SpecificMsg = "Point to point from Base to Limit position selected";
                    writeData = true;

                    Jog = false;
                    ButtonsEnable(Jog);
                }
                if (cb_Mode.SelectedIndex == 1)
                {
                    UInt16 MODE = 101;
                    // For mode 101: Byte3 is again 25, and 101 & 3 = 1 becomes 0x40 in Byte2.
                    pacchettoNew[0] = (byte)(MODE >> 2);

                    pacchetto13_7_6 = (byte)(MODE & 3);
                    pacchetto13_7_6 <<= 6;
                    pacchettoNew[1] = (byte)(pacchettoOld[1] & 0x3F);
                    pacchettoNew[1] = (byte)(pacchettoNew[1] | pacchetto13_7_6);
                    SpecificMsg = "Point to point from Limit to Base position selected";
                    writeData = true;

                    Jog = false;
                    ButtonsEnable(Jog);
                }
                if (cb_Mode.SelectedIndex == 2)
                {
                    UInt16 MODE = 200;
                    // For mode 200: 200 >> 2 = 50 (0x32), and the low bits are 0.
                    pacchettoNew[0] = (byte)(MODE >> 2);

                    pacchetto13_7_6 = (byte)(MODE & 3);
                    pacchetto13_7_6 <<= 6;
                    pacchettoNew[1] = (byte)(pacchettoOld[1] & 0x3F);
                    pacchettoNew[1] = (byte)(pacchettoNew[1] | pacchetto13_7_6);
                    SpecificMsg = "Point to point from Base to Limit position with force control selected";
                    writeData = true;

                    Jog = false;
                    ButtonsEnable(Jog);
                }
                if (cb_Mode.SelectedIndex == 3)
                {
                    UInt16 MODE = 201;
                    pacchettoNew[0] = (byte)(MODE >> 2);

                    pacchetto13_7_6 = (byte)(MODE & 3);
                    pacchetto13_7_6 <<= 6;
                    pacchettoNew[1] = (byte)(pacchettoOld[1] & 0x3F);
                    pacchettoNew[1] = (byte)(pacchettoNew[1] | pacchetto13_7_6);
                    SpecificMsg = "Point to point from Limit to Base position with force control selected";
                    writeData = true;

                    Jog = false;
                    ButtonsEnable(Jog);
                }
                if (cb_Mode.SelectedIndex == 4)
                {
                    UInt16 MODE = 300;
                    // For mode 300: 300 >> 2 = 75 (0x4B), and the low bits are 0.
                    pacchettoNew[0] = (byte)(MODE >> 2);

                    pacchetto13_7_6 = (byte)(MODE & 3);
                    pacchetto13_7_6 <<= 6;
                    pacchettoNew[1] = (byte)(pacchettoOld[1] & 0x3F);
                    pacchettoNew[1] = (byte)(pacchettoNew[1] | pacchetto13_7_6);
                    SpecificMsg = "Point to point from Base to Limit position with force control and pre-positioning selected";
                    writeData = true;

                    Jog = false;
                    ButtonsEnable(Jog);
                }
                if (cb_Mode.SelectedIndex == 5)
                {
                    UInt16 MODE = 900;
                    // For mode 900: 900 >> 2 = 225 (0xE1), which still fits in a byte, and the low
                    // bits are 0.
                    pacchettoNew[0] = (byte)(MODE >> 2);

                    pacchetto13_7_6 = (byte)(MODE & 3);
                    pacchetto13_7_6 <<= 6;
                    pacchettoNew[1] = (byte)(pacchettoOld[1] & 0x3F);
                    pacchettoNew[1] = (byte)(pacchettoNew[1] | pacchetto13_7_6);
                    SpecificMsg = "Movement to Home position selected";
                    writeData = true;

                    Jog = false;
                    ButtonsEnable(Jog);
                }
                if (cb_Mode.SelectedIndex == 6)
                {
                    UInt16 MODE = 901;
                    // For mode 901: Byte3 is 225 (0xE1), and 901 & 3 = 1 gives 0x40 in Byte2.
                    pacchettoNew[0] = (byte)(MODE >> 2);

                    pacchetto13_7_6 = (byte)(MODE & 3);
                    pacchetto13_7_6 <<= 6;
                    pacchettoNew[1] = (byte)(pacchettoOld[1] & 0x3F);
                    pacchettoNew[1] = (byte)(pacchettoNew[1] | pacchetto13_7_6);
                    SpecificMsg = "Movement in JOG mode selected (positive direction)";
                    writeData = true;

                    // The JOG modes enable only the JOG toggle; MOVE and STOP are disabled.
                    Jog = true;
                    ButtonsEnable(Jog);
                }
                if (cb_Mode.SelectedIndex == 7)
                {
                    UInt16 MODE = 902;
                    // For mode 902: Byte3 is 225 (0xE1), and 902 & 3 = 2 gives 0x80 in Byte2.
                    pacchettoNew[0] = (byte)(MODE >> 2);

                    pacchetto13_7_6 = (byte)(MODE & 3);
                    pacchetto13_7_6 <<= 6;
                    pacchettoNew[1] = (byte)(pacchettoOld[1] & 0x3F);
                    pacchettoNew[1] = (byte)(pacchettoNew[1] | pacchetto13_7_6);
                    SpecificMsg = "Movement in JOG mode selected (negative direction)";
                    writeData = true;

                    Jog = true;
                    ButtonsEnable(Jog);
                }
            }));
        }

        private void ButtonsEnable(bool Jog)
        {
            // Switches only the three motion toggles. commandFrozen(false) applies the same rule
            // from cb_Mode's index, so the two must stay in step.
            this.BeginInvoke(new Action(() =>
            {
                if (Jog)
                {
                    cb_Jog.Enabled = true;
                    cb_Move.Enabled = false;
                    cb_Stop.Enabled = false;
                }
                else
                {
                    cb_Jog.Enabled = false;
                    cb_Move.Enabled = true;
                    cb_Stop.Enabled = true;
                }
            }));
        }

        private void commandFrozen(bool v)
        {
            // true disables every control that can raise a command or change the connection; false
            // restores each control to its state from the current port, expert mode and mode
            // index. The change is queued on the UI thread.
            this.BeginInvoke(new Action(() => {

                if (v)
                {
                    cbCOM.Enabled = false;
                    btn_OpenSerial.Enabled = false;
                    btn_CloseSerial.Enabled = false;
                    btn_ReadParams.Enabled = false;
                    btn_Clear.Enabled = false;
                    cb_Recipe.Enabled = false;
                    cb_Mode.Enabled = false;
                    cb_Enable.Enabled = false;
                    cb_Move.Enabled = false;
                    cb_Stop.Enabled = false;
                    cb_Jog.Enabled = false;
                    cb_Emergency.Enabled = false;
                    cb_Reset.Enabled = false;
                    cb_ExpertMode.Enabled = false;
                    btn_WriteParams.Enabled = false;
                }
                else
                {
                    // Each control goes back to the state that the port, expert mode and the JOG
                    // modes (6 and 7) give it.
                    cbCOM.Enabled = true;
                    // Open is enabled exactly while the port is closed, and Close exactly while it
                    // is open.
                    btn_OpenSerial.Enabled = !Serial1.IsOpen;
                    btn_CloseSerial.Enabled = Serial1.IsOpen;
                    btn_ReadParams.Enabled = true;
                    btn_Clear.Enabled = true;
                    cb_Recipe.Enabled = !expertMode;
                    cb_Mode.Enabled = !expertMode;
                    cb_Enable.Enabled = !expertMode;
                    cb_Move.Enabled = !expertMode && cb_Mode.SelectedIndex < 6;
                    cb_Stop.Enabled = !expertMode && cb_Mode.SelectedIndex < 6;
                    // JOG is enabled for no selection (-1) or a JOG mode (6 or 7); MOVE and STOP
                    // for any index below 6, including -1. With no mode chosen, all three are
                    // enabled.
                    cb_Jog.Enabled = !expertMode && (cb_Mode.SelectedIndex < 0 || cb_Mode.SelectedIndex >= 6);
                    cb_Emergency.Enabled = true;
                    cb_Reset.Enabled = true;
                    cb_ExpertMode.Enabled = true;
                    btn_WriteParams.Enabled = expertMode;
                }
            }));
        }

        // Method to display error occured in a message box
        public void DisplayError(System.Exception ex)
        {
            // Modal: it blocks whichever thread calls it, the worker loop or the UI thread, until
            // the user closes it.
            MessageBox.Show("Error Message: " + ex.Message + "\nError Source: " + ex.Source, "Errore", MessageBoxButtons.OK);
        }

        private void cbCOM_Click(object sender, EventArgs e)
        {
            // Clearing also drops the current selection, so the port must be picked again after
            // each click.
            this.cbCOM.Items.Clear();
            portsAvailable = SerialPort.GetPortNames();
            this.cbCOM.Items.AddRange(portsAvailable);
        }

        /* LIST EVENTS */
        private void listBox1_KeyDown(object sender, KeyEventArgs e)
        {
            // Check if Ctrl (Control) and C are pressed
            if (e.Control && e.KeyCode == Keys.C)
            {
                // Ctrl+C copies the selected log lines, one per line. With nothing selected, the
                // clipboard is left unchanged.
                StringBuilder sb = new StringBuilder();
                foreach (var item in listBox1.SelectedItems)
                {
                    sb.AppendLine(item.ToString());
                }
                if (sb.Length > 0)
                {
                    Clipboard.SetText(sb.ToString());
                }
            }
        }


        /// <summary>
        /// A parameterless delegate used to pass ThreadSafeStop through Invoke.
        /// </summary>
        private delegate void stopCiclo();
    }
}
