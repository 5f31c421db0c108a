/*
 * Drives Form1 against GripperStub over a pty that socat creates per test, changing controls and
 * checking LED colours, log lines and status text. xUnit builds a new instance for each test, so
 * each test gets its own form, socat process and pty link, and portNumber keeps the link names
 * apart. Every wait goes through WaitFor, which pumps the message loop on the test thread so UI
 * work and the dialog-closing timer run between checks. The expected frames and LEDs follow from
 * how the stub decodes its 13-byte header (node, write flag at byte 3, index at 6–7, subindex at
 * 8, length at 11–12) and derives its status bits.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WindowsFormsApp2;
using Xunit;

namespace Gripper.Tests
{
    /// <summary>
    /// Form1 as Program starts it, with the gripper stand-in on a pty. Needs a display and
    /// stubs/libptymodem.so preloaded (the README's test command does both).
    /// </summary>
    public class SerialPanelTests : IDisposable
    {
        /// <summary>
        /// Suffixes of all 17 status labels, each found as lb_&lt;name&gt;_LED.
        /// </summary>
        private static readonly string[] Leds = { "Enable", "Error", "Jog", "MCMP", "HOME", "BASE", "OFFSET", "PR_POS",
            "TH_POS", "LIMIT", "UD_POS", "RCP_ACT", "RCP_RDY", "VS1", "VS2", "VS3", "VS4" };
        private static int portNumber;
        /// <summary>
        /// Each instance takes the next number, so the first link is /dev/ttyUSB91 and the next
        /// /dev/ttyUSB92.
        /// </summary>
        private readonly string port = "/dev/ttyUSB9" + Interlocked.Increment(ref portNumber);
        private readonly Process gripper;
        private readonly Form1 form;
        private readonly System.Windows.Forms.Timer dialogCloser = new System.Windows.Forms.Timer { Interval = 200 };
        private int dialogsClosed;

        static SerialPanelTests()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }

        public SerialPanelTests()
        {
            string stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GripperStub.exe");
            // socat makes a raw pty without echo, links it at port and runs the stub under mono on
            // it; with no argument the stub uses node id 32.
            gripper = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + " \"EXEC:mono " + stub + "\"") { UseShellExecute = false });
            // Waits at most 100 × 50 ms = 5 s for the link and does not fail here if it never
            // appears.
            for (int i = 0; i < 100 && !File.Exists(port); i++)
                Thread.Sleep(50);
            form = new Form1();
            form.Show();
            // Form1's error message boxes are modal: this timer ticks inside their loop and closes them.
            dialogCloser.Tick += (sender, e) =>
            {
                // ToArray copies the list first, since closing a form changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(open => open != form).ToArray())
                {
                    open.Close();
                    dialogsClosed++;
                }
            };
            dialogCloser.Start();
        }

        public void Dispose()
        {
            // The close handler is called directly: with a node that does not answer, the
            // controls are frozen almost all the time.
            if (Find<TextBox>("tb_SerialStatus").Text == "OPEN")
                typeof(Form1).GetMethod("btn_CloseSerial_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            dialogCloser.Dispose();
            form.Dispose();
            gripper.Kill();
            gripper.WaitForExit();
            File.Delete(port);
        }

        private T Find<T>(string name) where T : Control
        {
            // Single throws unless exactly one control in the whole tree has this name.
            return (T)form.Controls.Find(name, true).Single();
        }

        private Color Led(string name)
        {
            return Find<Label>("lb_" + name + "_LED").BackColor;
        }

        private string[] Log()
        {
            return Find<ListBox>("listBox1").Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        private static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Pumps the message loop between checks and gives up after 15 s by default, returning
            // the last result for the caller to assert.
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        private void Toggle(string name, bool on)
        {
            // These helpers wait for the control to become enabled first, because Form1 disables
            // controls at times, and fail if that takes over 15 s.
            CheckBox toggle = Find<CheckBox>(name);
            Assert.True(WaitFor(() => toggle.Enabled));
            toggle.Checked = on;
        }

        private void Click(string name)
        {
            Button button = Find<Button>(name);
            Assert.True(WaitFor(() => button.Enabled));
            button.PerformClick();
        }

        private void Select(string name, int index)
        {
            ComboBox box = Find<ComboBox>(name);
            Assert.True(WaitFor(() => box.Enabled));
            box.SelectedIndex = index;
        }

        /// <summary>Opens the port and waits until the start-up writes are done (RCP_RDY lit).</summary>
        private void Open()
        {
            Find<ComboBox>("cbCOM").SelectedItem = port;
            Find<Button>("btn_OpenSerial").PerformClick();
            // RCP_RDY comes from the stub's recipe-ready flag, which any control write whose
            // second byte is 7 or less sets.
            Assert.True(WaitFor(() => Led("RCP_RDY") == Color.Green));
        }

        [Fact]
        public void OpenSetsUpBinaryCrcModeAndEnableLightsEnable()
        {
            Open();
            Assert.Equal("OPEN", Find<TextBox>("tb_SerialStatus").Text);
            // 20 is node 32, 01 at byte 3 marks a write, 20 00 is index 0x2000 and 06 the
            // subindex: the one write the stub takes as CRC on or off.
            Assert.Contains(Log(), line => line.StartsWith("Msg Send (enabling CRC) -> 20 2B 0D 01 00 20 20 00 06"));
            Assert.Equal(Color.White, Led("Enable"));

            Toggle("cb_Enable", true);
            Assert.True(WaitFor(() => Led("Enable") == Color.Green));
            // The stub reports an undefined position while enabled with none of home, base or
            // limit set, which holds before any move.
            Assert.Equal(Color.Green, Led("UD_POS"));

            // After a write the port stays the open one: Open stays off, Close on.
            Assert.True(WaitFor(() => Find<CheckBox>("cb_Enable").Enabled));
            Assert.False(Find<Button>("btn_OpenSerial").Enabled);
            Assert.True(Find<Button>("btn_CloseSerial").Enabled);
        }

        [Fact]
        public void MoveEmergencyJogAndRecipeCommandsLightTheirLeds()
        {
            Open();
            // The stub sets HOME only for mode 900 when a move starts, so item 5 must encode that.
            Select("cb_Mode", 5);
            Toggle("cb_Enable", true);
            Assert.True(WaitFor(() => Led("Enable") == Color.Green));
            Toggle("cb_Move", true);
            // Move completed is set only when the move bit rises while enabled and not stopped.
            Assert.True(WaitFor(() => Led("MCMP") == Color.Green && Led("HOME") == Color.Green));
            Assert.True(WaitFor(() => Find<CheckBox>("cb_Move").Enabled));
            Assert.False(Find<CheckBox>("cb_Jog").Enabled);
            Assert.Equal(Color.White, Led("UD_POS"));
            Toggle("cb_Move", false);
            Assert.True(WaitFor(() => Led("MCMP") == Color.White));

            Toggle("cb_Emergency", true);
            Assert.True(WaitFor(() => Led("Error") == Color.Red && Led("Enable") == Color.White));
            // Emergency is released before Reset because the stub tests the emergency bit first,
            // so Reset would not clear the error while it stays set.
            Toggle("cb_Emergency", false);
            Toggle("cb_Reset", true);
            Assert.True(WaitFor(() => Led("Error") == Color.White && Led("Enable") == Color.Green));
            Toggle("cb_Reset", false);

            Select("cb_Mode", 6);
            // Jog shows only while enabled with the jog bit set and mode 901 or 902, so item 6
            // must give one of these.
            Toggle("cb_Jog", true);
            Assert.True(WaitFor(() => Led("Jog") == Color.Green));

            Select("cb_Recipe", 3);
            // A write to 0x2C00 subindex 3 with 8 data bytes: 09 is enable plus jog and 03 the
            // recipe, which is at most 7, so RCP_RDY stays lit.
            Assert.True(WaitFor(() => Log().Any(line => line.StartsWith("Msg Send -> 20 2B 0D 01 00 20 2C 00 03 00 00 00 08 09 03"))));
            Assert.True(WaitFor(() => Led("RCP_RDY") == Color.Green));
        }

        [Fact]
        public void ExpertModeWritesItsFourHexBytes()
        {
            Open();
            Find<CheckBox>("cb_ExpertMode").Checked = true;
            Assert.True(WaitFor(() => Find<TextBox>("textBox12").Enabled));
            // G1 is not hex; the test expects the register label to turn red for it.
            Find<TextBox>("textBox12").Text = "03";
            Find<TextBox>("textBox11").Text = "02";
            Find<TextBox>("textBox9").Text = "G1";
            Click("btn_WriteParams");
            Assert.True(WaitFor(() => Find<Label>("lb_WriteCommandRegister").BackColor == Color.Red));

            Find<TextBox>("textBox9").Text = "E1";
            Click("btn_WriteParams");

            // Bytes 03 02 00 E1 are enable plus move, recipe 2, no stop bit, and mode E1 << 2 | 00
            // >> 6 = 900, so the stub reports HOME and move completed.
            Assert.True(WaitFor(() => Log().Any(line => line.StartsWith("Msg Send -> 20 2B 0D 01 00 20 2C 00 03 00 00 00 08 03 02 00 E1"))));
            Assert.True(WaitFor(() => Led("MCMP") == Color.Green && Led("HOME") == Color.Green && Led("Enable") == Color.Green));
        }

        [Fact]
        public void ReadStatusLogsExchangeClearEmptiesAndCloseStopsPolling()
        {
            Open();
            WaitFor(() => false, 2000);
            Click("btn_Clear");
            Assert.True(WaitFor(() => Log().Length == 0));

            // The request reads 0x2C00 subindex 0x24 with 00 at byte 3 and length 0; the reply
            // carries 8 data bytes whose first, 80, holds only recipe-ready.
            Click("btn_ReadParams");
            // The exchange runs on the polling thread, so an exchange already under way at Clear may
            // leave its reply line alone; the asked-for read logs request and reply.
            Assert.True(WaitFor(() => Log().Any(line => line.StartsWith("Msg Send -> 20 2B 0D 00 00 20 2C 00 24 00 00 00 00"))
                && Log().Any(line => line.StartsWith("Msg Rcv -> 20 2B 0D 00 00 20 2C 00 24 00 00 00 08 80"))));

            Click("btn_CloseSerial");
            Assert.Equal("CLOSE", Find<TextBox>("tb_SerialStatus").Text);
            WaitFor(() => false, 2000);
            // The LEDs are expected to keep their last state once the port is closed.
            Assert.Equal(Color.Green, Led("RCP_RDY"));

            // A second opening sets the gripper up again from text mode, and a read gets its reply.
            Click("btn_Clear");
            Assert.True(WaitFor(() => Log().Length == 0));
            Open();
            Click("btn_ReadParams");
            Assert.True(WaitFor(() => Log().Any(line => line.StartsWith("Msg Rcv -> 20 2B 0D 00 00 20 2C 00 24 00 00 00 08 80"))));
            Assert.Equal(Color.Green, Led("RCP_RDY"));
        }

        [Fact]
        public void OpenWithoutPortDoesNothing()
        {
            Find<Button>("btn_OpenSerial").PerformClick();
            WaitFor(() => false, 500);
            Assert.Equal("CLOSE", Find<TextBox>("tb_SerialStatus").Text);
            Assert.False(Find<Button>("btn_CloseSerial").Enabled);
            Assert.Empty(Log());
        }

        [Fact]
        public void OpenWithBadNodeNumberReportsAndStaysClosed()
        {
            Find<TextBox>("tb_NodeNumber").Text = "x1";
            Find<ComboBox>("cbCOM").SelectedItem = port;
            Find<Button>("btn_OpenSerial").PerformClick();

            Assert.True(WaitFor(() => dialogsClosed > 0));
            Assert.Equal("CLOSE", Find<TextBox>("tb_SerialStatus").Text);
            Assert.True(Find<Button>("btn_OpenSerial").Enabled);
            Assert.False(Find<Button>("btn_CloseSerial").Enabled);
            Assert.True(Find<TextBox>("tb_NodeNumber").Enabled);
        }

        [Fact]
        public void NodeThatDoesNotAnswerLeavesEveryLedWhite()
        {
            // The stub runs as node 32: it leaves text mode only on a command naming 0x20 and
            // skips binary frames for other nodes, so node 5 never gets a reply.
            Find<TextBox>("tb_NodeNumber").Text = "5";
            Find<ComboBox>("cbCOM").SelectedItem = port;
            Find<Button>("btn_OpenSerial").PerformClick();

            Assert.True(WaitFor(() => Log().Any(line => line.StartsWith("Msg Send -> 05 2B 0D 00"))));
            // The 500 ms read timeouts run off the UI thread: the window never stalls that long.
            Stopwatch watch = Stopwatch.StartNew();
            // Each DoEvents call is timed; a 500 ms read blocking the UI thread would show up as a
            // stall above the 400 ms bound.
            long longestStall = 0;
            while (watch.ElapsedMilliseconds < 2000)
            {
                long before = watch.ElapsedMilliseconds;
                Application.DoEvents();
                longestStall = Math.Max(longestStall, watch.ElapsedMilliseconds - before);
                Thread.Sleep(20);
            }
            Assert.InRange(longestStall, 0, 400);
            Assert.DoesNotContain(Log(), line => line.StartsWith("Msg Rcv"));
            Assert.All(Leds, name => Assert.Equal(Color.White, Led(name)));
        }
    }
}
