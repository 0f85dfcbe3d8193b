/*
 * Shows upload and download speeds for one network adapter in a small borderless form placed
 * inside the Windows taskbar. The constructor loads config.txt, reads the saved adapter index and
 * creates a pair of performance counters for each adapter. Start reparents the form into the
 * taskbar's rebar and enables a one-second timer. Each tick refreshes every adapter, writes the
 * chosen adapter's rates to the two labels and moves the form again. The context menu opens a
 * picker whose choice is saved back to config.txt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NetSpeedMonitor
{
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
    public class Mainfrm : Form
    {
        IntPtr hShell = new IntPtr();
        IntPtr hBar = new IntPtr();
        Rect rectShell = new Rect();
        Rect rectBar = new Rect();
        /// <summary>
        /// Index into adapters of the adapter shown; it is loaded from and saved under the "selct"
        /// config key.
        /// </summary>
        int selct = 0;
        /// <summary>
        /// Built during field initialization, so a missing config.txt in the application folder
        /// fails construction of the form.
        /// </summary>
        Config config = new Config(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.txt"));
        List<NetworkAdapter> adapters = new List<NetworkAdapter>();
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lblUp;
        private Label lblDown;
        private Timer timer1;
        private ContextMenuStrip rightclick;
        private ToolStripMenuItem SelctSource;
        private ToolStripMenuItem exit;
        [DllImport("user32.dll", EntryPoint = "FindWindowEx")]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        [DllImport("user32.dll", EntryPoint = "SetParent")]
        static extern int SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        static extern bool GetWindowRect(IntPtr hWnd, ref Rect lpRect);
        private void EnumerateNetworkAdapters()
        {
            PerformanceCounterCategory networkCategory = new PerformanceCounterCategory("Network Interface");
            foreach (string instanceName in networkCategory.GetInstanceNames())
            {
                // Only an instance with exactly this name is skipped; all others are listed, in
                // the order the category returns them.
                if (instanceName == "MS TCP Loopback interface")
                {
                    continue;
                }
                NetworkAdapter nic = new NetworkAdapter(instanceName);
                nic.dlCounter = new PerformanceCounter("Network Interface", "Bytes Received/sec", instanceName);
                nic.ulCounter = new PerformanceCounter("Network Interface", "Bytes Sent/sec", instanceName);

                adapters.Add(nic);
            }
        }
        public Mainfrm()
        {
            InitializeComponent();
            // Throws if "selct" is absent or not an integer.
            selct = int.Parse(config.Items["selct"]);
            EnumerateNetworkAdapters();
            foreach (NetworkAdapter adapter in adapters)
            {
                adapter.refresh();
            }
        }



        public void SetValue(string up, string down)
        {
            lblUp.Text = up;
            lblDown.Text = down;
        }



        private void Main_Load(object sender, EventArgs e)
        {
            Start();
        }
        public void Start()
        {
            try
            {
                hShell = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null);
                // The rebar is found as a child of the taskbar window by class name; its rectangle
                // is the area the form is placed in.
                hBar = FindWindowEx(hShell, IntPtr.Zero, "ReBarWindow32", null);

                GetWindowRect(hShell, ref rectShell);
                GetWindowRect(hBar, ref rectBar);

                // After reparenting, Location is relative to the rebar rather than to the screen.
                SetParent(this.Handle, hBar);
                this.Width = 90; this.Height = rectBar.Bottom - rectBar.Top;
                // The form sits at the rebar's right edge, e.g. Left 100 and Right 1000 give a
                // width of 900, so x = 900 - 90 = 810.
                this.Location = new Point(rectBar.Right - rectBar.Left - this.Width, 0);
                // The timer starts only if the steps above did not throw; otherwise the error
                // message is shown and nothing updates.
                timer1.Enabled = true;
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }

        private void Main_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Close();
        }

        private void tableLayoutPanel1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Close();
        }

        private void label1_DoubleClick(object sender, EventArgs e)
        {
            // The timer is stopped before closing so no tick runs during teardown.
            timer1.Enabled = false;
            Close();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            foreach (NetworkAdapter adapter in adapters)
            {
                adapter.refresh();
            }
            // With an index out of range, the labels keep their previous text.
            if (selct < adapters.Count)
            {
                SetValue(FormatStr(adapters[selct].UploadSpeedKBps) + "-U", FormatStr(adapters[selct].DownloadSpeedKBps) + "-D");
            }
            // The handles and rectangles are fetched again every tick, so the form follows changes
            // to the taskbar's size.
            hShell = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null);
            hBar = FindWindowEx(hShell, IntPtr.Zero, "ReBarWindow32", null);

            GetWindowRect(hShell, ref rectShell);
            GetWindowRect(hBar, ref rectBar);

            this.Location = new Point(rectBar.Right - rectBar.Left - this.Width, 0);
        }

        private void SelctSource_Click(object sender, EventArgs e)
        {
            SelectSource frmsel = new SelectSource(adapters);
            if (frmsel.ShowDialog() == DialogResult.OK)
            {
                selct = frmsel.selectIndex;
                // The new index is written to the dictionary and the whole file is rewritten at
                // once.
                config.Items["selct"] = selct.ToString();
                config.Save();
            }
        }

        private void exit_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Inputs above 9 * 1024 are divided by 1024 and labelled MB: 10240 gives "10.00 MB", while
        /// 500 gives "500.00  KB".
        /// </summary>
        private string FormatStr(double value)
        {
            string unit = " KB";
            double r = value;
            if (value > 9 * 1024)
            {
                r = value / 1024;
                unit = "MB";
            }
            return r.ToString("0.00") + " " + unit;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a black 72x30 panel with the upload label in row 0 and the download label in
        /// row 1, and sets the timer interval to 1000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Mainfrm));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lblUp = new Label();
            this.lblDown = new Label();
            this.timer1 = new Timer(this.components);
            this.rightclick = new ContextMenuStrip(this.components);
            this.SelctSource = new ToolStripMenuItem();
            this.exit = new ToolStripMenuItem();
            this.tableLayoutPanel1.SuspendLayout();
            this.rightclick.SuspendLayout();
            this.SuspendLayout();
            // tableLayoutPanel1
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.BackColor = SystemColors.ControlText;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 73.61111F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 26.38889F));
            this.tableLayoutPanel1.Controls.Add(this.lblUp, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblDown, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Font = new Font("Comic Sans MS", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.tableLayoutPanel1.ForeColor = SystemColors.HighlightText;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new Size(72, 30);
            this.tableLayoutPanel1.TabIndex = 0;
            this.tableLayoutPanel1.MouseDoubleClick += new MouseEventHandler(this.tableLayoutPanel1_MouseDoubleClick);
            // lblUp
            this.lblUp.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblUp.AutoEllipsis = true;
            this.lblUp.AutoSize = true;
            this.lblUp.Font = new Font("Comic Sans MS", 7.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblUp.Location = new Point(3, 0);
            this.lblUp.Name = "lblUp";
            this.lblUp.Size = new Size(66, 15);
            this.lblUp.TabIndex = 2;
            this.lblUp.Text = "--  KB-U";
            this.lblUp.TextAlign = ContentAlignment.MiddleRight;
            this.lblUp.DoubleClick += new EventHandler(this.label1_DoubleClick);
            // lblDown
            this.lblDown.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblDown.AutoEllipsis = true;
            this.lblDown.AutoSize = true;
            this.lblDown.Font = new Font("Comic Sans MS", 7.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblDown.Location = new Point(3, 15);
            this.lblDown.Name = "lblDown";
            this.lblDown.Size = new Size(66, 15);
            this.lblDown.TabIndex = 3;
            this.lblDown.Text = "--  KB-D";
            this.lblDown.TextAlign = ContentAlignment.MiddleRight;
            this.lblDown.DoubleClick += new EventHandler(this.label1_DoubleClick);
            // timer1
            this.timer1.Interval = 1000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // rightclick
            this.rightclick.Items.AddRange(new ToolStripItem[] { this.SelctSource, this.exit });
            this.rightclick.Name = "rightclick";
            this.rightclick.RenderMode = ToolStripRenderMode.System;
            this.rightclick.Size = new Size(173, 48);
            // SelctSource
            this.SelctSource.Name = "SelctSource";
            this.SelctSource.Size = new Size(172, 22);
            this.SelctSource.Text = "选择要监测的网卡";
            this.SelctSource.Click += new EventHandler(this.SelctSource_Click);
            // exit
            this.exit.Name = "exit";
            this.exit.Size = new Size(172, 22);
            this.exit.Text = "退出";
            this.exit.Click += new EventHandler(this.exit_Click);
            // Mainfrm
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(72, 30);
            this.ContextMenuStrip = this.rightclick;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Mainfrm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Form1";
            this.Load += new EventHandler(this.Main_Load);
            this.MouseDoubleClick += new MouseEventHandler(this.Main_MouseDoubleClick);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.rightclick.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
