/*
 * Runs the whole borderless hardware-probe window. It builds a side navigation, a header, a status
 * bar and eight scrollable pages keyed by string, and shows one page at a time through SwitchPage,
 * which also lays that page out. On Load a background thread collects a hardware report; back on
 * the UI thread the report fills every page and starts live sensors, which a 100 ms timer samples
 * to refresh whichever page is selected. The CPU, GPU, memory and disk benchmarks each run on
 * their own background thread behind the shared _busy gate and post progress back through
 * SafeInvoke. An optional self-test mode walks the pages on a timer, runs the benchmarks and saves
 * window screenshots.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace HwTest
{
    /// <summary>
    /// 主窗口：自绘标题栏 + 侧边导航 + 页面宿主。
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// PrintWindow draws a window into a device context; CaptureForm and CaptureLcd call it to
        /// turn the main form or a full-screen test window into a PNG during the self-test.
        /// </summary>
        [DllImport("user32.dll")] private static extern bool PrintWindow(IntPtr hwnd, IntPtr hdc, uint flags);
        [DllImport("user32.dll")] private static extern IntPtr GetWindowDC(IntPtr hwnd);
        [DllImport("user32.dll")] private static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        // ---------------- 数据 ----------------
        private Report _r            = new Report();
        /// <summary>
        /// Stays null until the hardware report has been applied; UiTick checks it and skips all
        /// sensor work until then, so the pages show only report data during the scan.
        /// </summary>
        private Sensors _sensors;
        /// <summary>
        /// Replaced with a fresh snapshot on every UiTick; ApplyTiles, the gauges and the
        /// sparklines all read this one copy, so a single tick shows consistent numbers across
        /// controls.
        /// </summary>
        private Sensors _snap        = new Sensors();
        /// <summary>
        /// Single gate shared by all four benchmarks: each Run method returns at once while it is
        /// set, so only one benchmark runs at a time. It is set on the UI thread and cleared inside
        /// the completion or error callback posted by the worker.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Text drawn by the status bar's Paint handler; workers change it only inside SafeInvoke,
        /// and the 100 ms UiTick invalidates the bar so changes appear without an explicit repaint.
        /// </summary>
        private string _status       = "就绪";
        /// <summary>
        /// Percentage for the status-bar progress strip; any negative value hides the strip, so
        /// every benchmark resets it to -1 when it finishes or fails.
        /// </summary>
        private int _statusPct       = -1;
        /// <summary>
        /// Starts true so the title area shows the scanning text from the first paint until the
        /// collected report has been applied.
        /// </summary>
        private bool _collecting     = true;
        /// <summary>
        /// Set only after every page has been built; the constructor's ClientSize assignment raises
        /// OnResize before the pages exist, and this flag keeps that early resize from laying them
        /// out.
        /// </summary>
        private bool _ready;

        // 标题栏按钮区域
        private Rectangle _tb, _btnMin, _btnMax, _btnClose;
        /// <summary>
        /// Index of the title button under the mouse: 0 minimise, 1 maximise, 2 close, -1 none;
        /// WindowButtons uses it to pick the highlighted button.
        /// </summary>
        private int _hoverBtn = -1;
        /// <summary>
        /// True between a left press in the top 44 pixels and the next mouse-up; while set,
        /// OnMouseMove moves the form with the cursor.
        /// </summary>
        private bool _drag;
        /// <summary>
        /// Cursor position relative to the form's top-left corner at the moment the drag began,
        /// kept in screen coordinates.
        /// </summary>
        private Point _dragStart;

        // ---------------- 布局 ----------------
        private SideNav _nav;
        /// <summary>
        /// Fill-docked host for all ScrollPage instances; the pages are stacked in it and only the
        /// selected one is visible.
        /// </summary>
        private Panel _content;
        private HeaderBar _header;
        private Panel _statusBar;
        private Label _lblStatus;
        /// <summary>
        /// Discarded on every resize once the form is ready.
        /// </summary>
        private Bitmap _bgCache;

        // 页面
        private ScrollPage _pgOverview, _pgCpu, _pgGpu, _pgMem, _pgLcd, _pgSys, _pgMon, _pgDisk;
        /// <summary>
        /// Maps each navigation key to its page; NewPage fills it, and SwitchPage walks it to hide
        /// every page except the requested one.
        /// </summary>
        private Dictionary<string, ScrollPage> _pages = new Dictionary<string, ScrollPage>();

        // 概览控件
        private OverviewCard _cCpu, _cGpu, _cMem, _cDisp, _cDisk, _cOs;
        /// <summary>
        /// Result cards on the overview page; the benchmark completion callbacks write the latest
        /// score into them, and clicking one switches to that benchmark's page.
        /// </summary>
        private ResCard _rCpu, _rMem, _rGpu, _rDisk;
        private Label _lblScan;

        // CPU 页
        private SectionCard _cpuSpec;
        private Gauge _gCpu, _gFreq;
        private ChartPanel _chartCpu;
        private FlatButton _btnCpuRun, _btnCpuStop;
        private Label _lblCpuStage;
        private ProgressBarEx _pbCpu;
        private CpuResultBox _cpuResult;

        // GPU 页
        private SectionCard _gpuSpec;
        private Gauge _gGpu;
        private ChartPanel _chartGpu;
        private RenderSurface _surface;
        private FlatButton _btnGpuRun, _btnGpuStop;
        private Label _lblGpuStage;
        private ProgressBarEx _pbGpu;
        private GpuResultBox _gpuResult;
        /// <summary>
        /// Workload level passed to GpuBench.Run, in the range 1 to 5 as combo index + 1; the
        /// default 3 matches the combo's preselected index 2.
        /// </summary>
        private int _gpuLevel = 3;
        private ComboBox _cbGpuLevel;

        // 内存页
        private SectionCard _memSpec, _memMods;
        private MemResultBox _memResult;
        private Gauge _gMem;
        private FlatButton _btnMemRun, _btnMemStop;
        private Label _lblMemStage;
        private ProgressBarEx _pbMem;
        /// <summary>
        /// Duration handed to MemBench.Bandwidth as its last argument; the memory page's stage text
        /// also speaks of an 8-second check.
        /// </summary>
        private int _memSeconds = 8;

        // 屏幕页
        private SectionCard _lcdInfo;
        private ComboBox _cbMonitor;
        /// <summary>
        /// Same order as the pattern table in BuildLcd; LayoutLcd places them four per row by their
        /// index here.
        /// </summary>
        private List<PatternThumb> _thumbs = new List<PatternThumb>();
        private Label _lblLcdHint;

        // 硬盘页
        private SectionCard _diskBenchCard;
        private ComboBox _cbDiskTarget, _cbDiskSize;
        private FlatButton _btnDiskRun, _btnDiskStop;
        private Label _lblDiskStage;
        private ProgressBarEx _pbDisk;
        private DiskResultBox _diskResult;

        // 系统页
        private SectionCard _sysOs, _sysBoard, _sysDisk, _sysNet;
        private FlatButton _btnExport;
        private Label _lblExport;

        // 监控页控件
        private ReadoutTile _roCpu, _roGpu, _roMem, _roDisk, _roNet;
        private SparklineView _spCpu, _spGpu, _spMem, _spDisk, _spNet;

        // 概览页底部传感器
        private ReadoutTile _ovCpu, _ovGpu, _ovMem, _ovDisk, _ovNet;

        // 定时器
        private Timer _uiTimer;
        /// <summary>
        /// One throttle shared by the CPU chart (about 900 ms) and the monitor sparklines (about
        /// 600 ms). UiTick serves only the selected page, so on any tick just one of the two checks
        /// runs.
        /// </summary>
        private DateTime _lastSensorPaint = DateTime.MinValue;

        // 自动化截图
        private bool _selfTest;
        /// <summary>
        /// Drives SelfTestTick every 800 ms; stopped on the last step just before the form closes.
        /// </summary>
        private Timer _stTimer;
        /// <summary>
        /// State of the self-test sequence. The values are labels rather than a count: 0, 1, 2, 20,
        /// 21, 30, 31, 32, 40, 41, 45, 42, 43 is the order actually taken.
        /// </summary>
        private int _stStep;
        private string _stDir;
        /// <summary>
        /// Time the current self-test step began; each step waits on seconds measured from here, so
        /// every jump to a new step must reset it.
        /// </summary>
        private DateTime _stStepAt;
        /// <summary>
        /// Volatile because the Stop button sets it on the UI thread while the watcher threads in
        /// RunCpuBench poll it in a loop.
        /// </summary>
        private volatile bool _cpuCancel;
        /// <summary>
        /// Latest single-core and multi-core results, kept after the run for the overview card and
        /// for ExportReport; a multi result stays null when that run is cancelled before starting
        /// multi-core.
        /// </summary>
        private CpuScore _lastSingle, _lastMulti;
        /// <summary>
        /// Stop flags set by each page's Stop button and polled by that benchmark's watcher thread,
        /// which passes the request on to the bench object's own Cancel.
        /// </summary>
        private volatile bool _gpuCancel, _diskCancel, _memCancel;
        private MemScore _memLast;
        /// <summary>
        /// Latest finished memory and disk results, read only by ExportReport to write the
        /// test-result section.
        /// </summary>
        private DiskScore _diskLast;

        /// <summary>
        /// Top margin of page content inside each scroll page.
        /// </summary>
        private int ContentTop { get { return 16; } }
        private int ContentLeft { get { return 20; } }
        /// <summary>
        /// Usable page width: client width minus the sidebar and 36 pixels of margin, at least 600.
        /// With a 1200-wide client and a 200-wide sidebar that is 964; a 700-wide client still
        /// gives 600. Before the sidebar exists it assumes 200.
        /// </summary>
        private int ContentWidth { get { return Math.Max(600, ClientSize.Width - (_nav != null ? _nav.Width : 200) - 36); } }

        public MainForm() : this(false) { }
        /// <summary>
        /// Builds the window and all pages, then waits for Load to start hardware collection. The
        /// selfTest flag switches on the screenshot walk-through once the form is shown.
        /// </summary>
        public MainForm(bool selfTest)
        {
            _selfTest = selfTest;
            Text = "硬件检测工具";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            var wa = Screen.PrimaryScreen.WorkingArea;
            // Fits the window to the primary work area within fixed bounds. A 1920 x 1080 work
            // area gives 1200 x 760; a 1024-wide area gives 1012, since 1024 - 12 lies between 940
            // and 1200. The 12 pixels keep the window inside the work area.
            int w = Math.Min(1200, Math.Max(940, wa.Width - 12));
            int h = Math.Min(760, Math.Max(660, wa.Height - 12));
            ClientSize = new Size(w, h);
            // The minimum follows the starting size, so a clamped start size is still allowed: a
            // 708-high start gives a minimum height of 660, and a 940-wide start gives a minimum
            // width of 940.
            MinimumSize = new Size(Math.Min(940, w), Math.Min(660, h));
            BackColor = Theme.Bg;
            DoubleBuffered = true;
            KeyPreview = true;
            Font = Theme.Body;
            try
            {
                // Reuses the executable's own icon for the window; if extraction fails or returns
                // null, the default form icon stays.
                var ic = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                if (ic != null) Icon = ic;
            }
            catch { }

            // Order matters: BuildContent ends by calling SwitchPage, which writes to _nav, so the
            // sidebar must exist first. StartCollect later writes to _lblScan, which BuildContent
            // creates.
            BuildTitleBarButtons();
            BuildSidebar();
            BuildContent();
            BuildStatusBar();

            // Everything is built, so from here on OnResize may lay out the selected page.
            _ready = true;
            // A Windows Forms timer raises Tick on the UI thread, so UiTick can touch controls
            // directly without marshalling.
            _uiTimer = new Timer();
            _uiTimer.Interval = 100;
            _uiTimer.Tick += (s, e) => UiTick();
            _uiTimer.Start();

            // Collection starts on Load rather than in the constructor, because by then the window
            // handle exists and the worker's BeginInvoke in SafeInvoke has a handle to post to.
            Load += (s, e) => { StartCollect(); if (_selfTest) BeginSelfTest(); };
        }

        // ============================================================
        #region 自动化截图

        private void BeginSelfTest()
        {
            // Screenshots go to a fresh folder under the temp path; an old folder is deleted first
            // so stale shots do not mix with this run. Any IO failure here is swallowed, and a
            // failed save later is logged by CaptureForm.
            _stDir = Path.Combine(Path.GetTempPath(), "hwprobe_shots");
            try { if (Directory.Exists(_stDir)) Directory.Delete(_stDir, true); Directory.CreateDirectory(_stDir); } catch { }

            _stStep = 0;
            _stStepAt = DateTime.Now;
            _stTimer = new Timer();
            // 800 ms ticks mean each step's wait is rounded up to the next tick: a "more than 3
            // seconds" check first passes at about 3.2 s.
            _stTimer.Interval = 800;
            _stTimer.Tick += (s, e) => SelfTestTick();
            _stTimer.Start();
        }

        /// <summary>
        /// Each tick checks the time spent in the current step and, once that step's condition
        /// holds, captures the window, switches page or starts a benchmark, then moves on. Steps
        /// that start a benchmark jump to a labelled waiting state that holds until _busy clears,
        /// so each result screenshot is taken only after the run has finished.
        /// </summary>
        private void SelfTestTick()
        {
            var dt = (DateTime.Now - _stStepAt).TotalSeconds;
            switch (_stStep)
            {
                case 0:
                    // Three seconds gives hardware collection time to fill the overview before the
                    // first shot.
                    if (dt > 3) { CaptureForm("01_overview"); SwitchPage("monitor"); NextStep(); }
                    break;
                case 1:
                    if (dt > 3) { CaptureForm("02_monitor"); SwitchPage("cpu"); NextStep(); }
                    break;
                case 2:
                    // Starts the CPU run and enters waiting state 20; _stStepAt is reset by hand
                    // because NextStep is not used for this jump.
                    if (dt > 1) { RunCpuBench(); _stStepAt = DateTime.Now; _stStep = 20; }
                    break;
                case 20:
                    // _busy clears only in the CPU completion or error callback, so this waits out
                    // the whole run, plus at least two seconds from its start.
                    if (!_busy && dt > 2) { CaptureForm("04_cpu_result"); SwitchPage("gpu"); NextStep(); }
                    break;
                case 21:
                    // Captures the GPU page at rest, then starts the render benchmark and waits in
                    // state 30.
                    if (dt > 1) { CaptureForm("05_gpu_idle"); RunGpuBench(false); _stStep = 30; _stStepAt = DateTime.Now; }
                    break;
                case 30:
                    // This shot is re-saved under the same name on every tick from 1.5 to 5
                    // seconds, so the file ends up holding the last frame taken in that window.
                    if (dt > 1.5) CaptureForm("06_gpu_running");
                    if (dt > 5)  { CaptureForm("07_gpu_running2"); _stStep = 31; _stStepAt = DateTime.Now; }
                    break;
                case 31:
                    // Waits until the GPU run has finished and cleared _busy, then moves from 31
                    // to 32 through NextStep.
                    if (!_busy && dt > 1) { CaptureForm("08_gpu_result"); SwitchPage("mem"); NextStep(); }
                    break;
                case 32:
                    if (dt > 1) { RunMemBench(); _stStep = 40; _stStepAt = DateTime.Now; }
                    break;
                case 40:
                    if (!_busy && dt > 2) { CaptureForm("09_mem_result"); SwitchPage("disk"); NextStep(); }
                    break;
                case 41:
                    if (dt > 1) { RunDiskBench(); _stStep = 45; _stStepAt = DateTime.Now; }
                    break;
                case 45:
                    // Jumps back to 42 by hand after the disk result shot; 42 then advances to 43
                    // through NextStep.
                    if (!_busy && dt > 2) { CaptureForm("10_disk_result"); SwitchPage("lcd"); _stStep = 42; _stStepAt = DateTime.Now; }
                    break;
                case 42:
                    // Takes the full-screen pattern capture before the LCD page shot, then moves
                    // to the system page.
                    if (dt > 1) { CaptureLcd(); CaptureForm("11_lcd"); SwitchPage("sys"); NextStep(); }
                    break;
                case 43:
                    // Final step: stops the step timer and closes the form, which ends the
                    // self-test run through OnFormClosing.
                    if (dt > 1) { CaptureForm("12_sys"); _stTimer.Stop(); Close(); }
                    break;
                case 44:
                    break;
            }
        }
        /// <summary>
        /// Advances to the next numbered step and restarts that step's clock.
        /// </summary>
        private void NextStep() { _stStep++; _stStepAt = DateTime.Now; }

        /// <summary>
        /// Opens a pattern window on monitor 0 showing the grid, forces it to a fixed 1180 x 700
        /// rectangle at the screen origin, captures it into a bitmap of the same size and closes
        /// it. Errors are logged instead of being raised, so the self-test keeps going.
        /// </summary>
        private void CaptureLcd()
        {
            try
            {
                var f = new LcdForm(0);
                f.StartAt("grid");
                f.Show(this);
                // Bounds are set after Show so the window takes this rectangle rather than the one
                // it picks for itself on showing.
                f.Bounds = new Rectangle(0, 0, 1180, 700);
                f.Refresh();
                // Pumping messages, pausing 250 ms and pumping again gives the new window time to
                // handle its paint messages before the capture.
                Application.DoEvents();
                System.Threading.Thread.Sleep(250);
                Application.DoEvents();
                var bmpL = new Bitmap(1180, 700);
                using (var gg = Graphics.FromImage(bmpL))
                {
                    IntPtr hdc = gg.GetHdc();
                    PrintWindow(f.Handle, hdc, 2);
                    gg.ReleaseHdc(hdc);
                }
                bmpL.Save(Path.Combine(_stDir, "10b_lcd_fullscreen.png"), System.Drawing.Imaging.ImageFormat.Png);
                bmpL.Dispose();
                f.Close();
                Log.Write("shot lcd fullscreen");
            }
            catch (Exception e) { Log.Write("lcd capture failed: " + e.Message); }
        }

        /// <summary>
        /// Renders the whole main form through PrintWindow into a bitmap of the form's size and
        /// saves it as name.png in the self-test folder; failures are logged and swallowed.
        /// </summary>
        private void CaptureForm(string name)
        {
            try
            {
                // With no border, Width and Height equal the client size, so the bitmap covers
                // exactly the drawn surface.
                var bmp = new Bitmap(Width, Height);
                using (var g = Graphics.FromImage(bmp))
                {
                    IntPtr hdc = g.GetHdc();
                    PrintWindow(Handle, hdc, 2);
                    g.ReleaseHdc(hdc);
                }
                bmp.Save(Path.Combine(_stDir, name + ".png"), System.Drawing.Imaging.ImageFormat.Png);
                bmp.Dispose();
                Log.Write("shot " + name);
            }
            catch (Exception e) { Log.Write("capture failed: " + e.Message); }
        }
        #endregion

        // ============================================================
        // 标题栏
        // ============================================================
        private void BuildTitleBarButtons()
        {
            // Lays out the custom title strip and its three 46 x 44 buttons from the right edge.
            // With a client width of 1200, close starts at 1154, maximise at 1108 and minimise at
            // 1062. Rebuilt on every resize so the hit tests follow the right edge.
            _tb = new Rectangle(0, 0, ClientSize.Width, 44);
            _btnClose = new Rectangle(ClientSize.Width - 46, 0, 46, 44);
            _btnMax   = new Rectangle(ClientSize.Width - 92, 0, 46, 44);
            _btnMin   = new Rectangle(ClientSize.Width - 138, 0, 46, 44);
        }


        // ============================================================
        // 标签栏（侧边导航）
        // ============================================================
        private void BuildSidebar()
        {
            // The item keys must match the page keys registered by NewPage and the cases in
            // LayoutPage, PageTitle and PageDesc, because selection is passed straight to
            // SwitchPage.
            _nav = new SideNav();
            _nav.Dock = DockStyle.Left;
            _nav.Width = 200;
            _nav.Items.Add(new SideNav.Item { Key = "overview", Text = "硬件概览",         Icon = "home" });
            _nav.Items.Add(new SideNav.Item { Key = "monitor",  Text = "实时监控",         Icon = "monitor" });
            _nav.Items.Add(new SideNav.Item { Key = "cpu",      Text = "CPU 检测",         Icon = "cpu" });
            _nav.Items.Add(new SideNav.Item { Key = "gpu",      Text = "显卡检测",         Icon = "gpu" });
            _nav.Items.Add(new SideNav.Item { Key = "mem",      Text = "内存检测",         Icon = "ram" });
            _nav.Items.Add(new SideNav.Item { Key = "disk",     Text = "硬盘测试",         Icon = "disk" });
            _nav.Items.Add(new SideNav.Item { Key = "lcd",      Text = "液晶面板测试",     Icon = "lcd" });
            _nav.Items.Add(new SideNav.Item { Key = "sys",      Text = "系统信息",         Icon = "sys" });
            try
            {
                // The logo is an optional manifest resource; when it is missing, or decoding
                // fails, the sidebar is shown without it.
                var ls = typeof(MainForm).Assembly.GetManifestResourceStream("logo.png");
                if (ls != null) { _nav.Logo = new Bitmap(ls); ls.Dispose(); }
            }
            catch { }
            _nav.Selected = "overview";
            // Every user selection in the sidebar is routed through SwitchPage, which shows the
            // page, lays it out and updates the header.
            _nav.SelectionChanged += (s, e) => SwitchPage(_nav.Selected);
            Controls.Add(_nav);
        }

        // ============================================================
        // 状态栏
        // ============================================================
        private void BuildStatusBar()
        {
            // Builds the 30-pixel bottom bar, which holds no child controls; everything on it is
            // painted from the form's current fields, and UiTick invalidates it every 100 ms.
            var bar = new Panel();
            _statusBar = bar;
            bar.Dock = DockStyle.Bottom;
            bar.Height = 30;
            bar.BackColor = Theme.Sidebar;
            bar.Paint += (s, e) =>
            {
                Graphics g = e.Graphics;
                Draw.SetupQuality(g);
                using (var pen = new Pen(Theme.Border))
                    g.DrawLine(pen, 0, 0, bar.Width, 0);
                // The status dot is yellow while a benchmark holds _busy and green otherwise.
                Draw.Dot(g, 18, 15, 3, _busy ? Theme.Yellow : Theme.Green);
                Draw.Text(g, _status, Theme.Tiny, Theme.TextDim, 30, 8);
                // Progress strip shown only while a benchmark reports a percentage; -1 hides it.
                if (_statusPct >= 0)
                {
                    var r = new Rectangle(bar.Width - 220, 12, 160, 5);
                    Draw.Progress(g, r, _statusPct, Theme.Accent);
                }
                // Uses the host name from the report when it has one, and otherwise the machine
                // name from the environment, so the bar reads sensibly before collection finishes.
                Draw.TextRight(g, string.Format("{0}  ·  {1}", _r.Os.Host.Length > 0 ? _r.Os.Host : Environment.MachineName, _r.Cpu.Name),
                               Theme.Tiny, Theme.TextMute, new Rectangle(0, 8, bar.Width - 16, 14));
            };
            Controls.Add(bar);
        }

        // ============================================================
        // 主内容区（顶部标题栏 + 内容页）
        // ============================================================
        private void BuildContent()
        {
            // 标题栏
            _header = new HeaderBar();
            // The header owns the visible window buttons; its events map to the same minimise,
            // maximise toggle and close actions as the hit tests in OnMouseDown.
            _header.Dock = DockStyle.Top;
            _header.Height = 68;
            _header.MinimizeClicked += (s, e) => WindowState = FormWindowState.Minimized;
            _header.MaximizeClicked += (s, e) => WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
            _header.CloseClicked += (s, e) => Close();
            Controls.Add(_header);

            // 内容宿主
            _content = new Panel();
            _content.Dock = DockStyle.Fill;
            _content.BackColor = Theme.Bg;
            Controls.Add(_content);
            // Bringing the Fill-docked panel to the front makes it take whatever space the docked
            // sidebar, header and status bar leave over.
            _content.BringToFront();

            // Pages are created hidden; each key registered here is what the sidebar, SwitchPage
            // and LayoutPage use.
            _pgOverview = NewPage("overview");
            _pgMon      = NewPage("monitor");
            _pgCpu      = NewPage("cpu");
            _pgGpu      = NewPage("gpu");
            _pgMem      = NewPage("mem");
            _pgDisk     = NewPage("disk");
            _pgLcd      = NewPage("lcd");
            _pgSys      = NewPage("sys");

            // Each Build method adds its controls to its page but sets no bounds; positions come
            // from the matching Layout method when the page is shown or resized.
            BuildOverview();
            BuildMonitor();
            BuildCpu();
            BuildGpu();
            BuildMem();
            BuildDisk();
            BuildLcd();
            BuildSys();
            // Shows the overview first and lays it out, which also syncs the sidebar and header.
            SwitchPage("overview");
        }

        /// <summary>
        /// Creates a hidden Fill-docked scroll page inside the content host and registers it under
        /// its key; a repeated key would replace the dictionary entry but leave the old page in the
        /// host.
        /// </summary>
        private ScrollPage NewPage(string key)
        {
            var p = new ScrollPage();
            p.Dock = DockStyle.Fill;
            p.Visible = false;
            _content.Controls.Add(p);
            _pages[key] = p;
            return p;
        }

        /// <summary>
        /// Makes one page visible, lays it out and updates the sidebar and header text. An unknown
        /// key hides every page but is still written into the sidebar selection.
        /// </summary>
        private void SwitchPage(string key)
        {
            foreach (var kv in _pages)
                kv.Value.Visible = kv.Key == key;
            ScrollPage p;
            if (_pages.TryGetValue(key, out p))
            {
                p.BringToFront();
                // Each visit starts scrolled to the top.
                p.AutoScrollPosition = new Point(0, 0);
                // Layout happens on every switch because OnResize lays out only the page selected
                // at the time; a page hidden during a resize is brought up to the current size
                // here.
                LayoutPage(key);
            }
            _nav.Selected = key;
            _nav.Invalidate();
            if (_header != null)
            {
                _header.Title    = PageTitle(key);
                _header.Subtitle = PageDesc(key);
                _header.Invalidate();
            }
            // The render surface animates at rest only while the GPU page is shown, and stops when
            // the user leaves it.
            if (_surface != null)
            {
                if (key == "gpu") _surface.StartIdleAnimation();
                else _surface.StopIdleAnimation();
            }
        }

        /// <summary>
        /// Dispatches to the page's own Layout method; unknown keys do nothing.
        /// </summary>
        private void LayoutPage(string key)
        {
            switch (key)
            {
                case "overview": LayoutOverview(); break;
                case "monitor":  LayoutMonitor(); break;
                case "cpu":      LayoutCpu(); break;
                case "gpu":      LayoutGpu(); break;
                case "mem":      LayoutMem(); break;
                case "disk":	 LayoutDisk(); break;
                case "lcd":      LayoutLcd(); break;
                case "sys":      LayoutSys(); break;
            }
        }

        /// <summary>
        /// Header title for each page; any key that is not listed, including "overview", gets the
        /// overview title.
        /// </summary>
        private string PageTitle(string key)
        {
            switch (key)
            {
                case "monitor": return "实时监控";
                case "cpu":     return "CPU 处理器检测";
                case "gpu":     return "显卡检测与测试";
                case "mem":     return "内存检测与测试";
                case "disk":    return "硬盘基准测试";
                case "lcd":     return "液晶面板测试";
                case "sys":     return "系统信息";
                default:        return "硬件概览";
            }
        }

        /// <summary>
        /// Header subtitle for each page, with the same fallback to the overview text.
        /// </summary>
        private string PageDesc(string key)
        {
            switch (key)
            {
                case "monitor": return "实时查看 CPU / 显卡 / 内存 / 硬盘 / 以太网的占用率与吞吐速率";
                case "cpu":     return "读取处理器规格并运行单核 / 多核整数与浮点基准测试";
                case "gpu":     return "读取显卡规格、驱动与实时负载，并运行 2D / 3D 渲染压力测试";
                case "mem":     return "查看内存条 SPD 信息，测试带宽、访问延迟与运行稳定性";
                case "disk":    return "测试硬盘顺序读写速度与 4K 随机 IOPS，评估 SSD / HDD 真实性能";
                case "lcd":     return "全屏显示纯色、灰阶、渐变、响应时间等测试图样，检查坏点与色彩表现";
                case "sys":     return "操作系统、主板、BIOS、磁盘与网络等完整信息，可导出检测报告";
                default:        return "CPU / 显卡 / 内存 / 显示器 / 存储 一目了然，点击左侧菜单进入各项测试";
            }
        }

        #region 标题栏拖动缩放

        /// <summary>
        /// Rebuilds the title hit rectangles on every resize. Once the form is ready it lays out
        /// the selected page again and repaints, so cards follow the new ContentWidth.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            BuildTitleBarButtons();
            if (_ready && _nav != null && _nav.Selected != null)
            {
                if (_nav.Selected.Length > 0)
                    LayoutPage(_nav.Selected);
                if (_bgCache != null) { _bgCache.Dispose(); _bgCache = null; }
                Invalidate();
            }
        }

        /// <summary>
        /// Paints the form's own background: a base fill, a faint gradient over the top 240 pixels,
        /// then a dark title strip with the app name offset past the sidebar, the scan status and
        /// the window buttons.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            using (var b = new SolidBrush(Theme.Bg)) g.FillRectangle(b, ClientRectangle);
            // 顶部极淡渐变
            using (var lg = new LinearGradientBrush(new Rectangle(0, 0, Width, 240),
                   Color.FromArgb(18, 30, 52), Theme.Bg, LinearGradientMode.Vertical))
                g.FillRectangle(lg, 0, 0, Width, 240);

            // 自绘标题栏（避让侧边导航）
            {
                // Title strip of 44 pixels, the same height as the hit rectangles and the drag
                // area in OnMouseDown.
                var rc = new Rectangle(0, 0, Width, 44);
                using (var b = new SolidBrush(Color.FromArgb(238, 12, 16, 24))) g.FillRectangle(b, rc);
                using (var pen = new Pen(Theme.Border))
                    g.DrawLine(pen, 0, 43, Width, 43);
                // The icon and titles start past the sidebar width so they sit to its right.
                Draw.Icon(g, "cpu", new Rectangle(_nav.Width + 20, 14, 16, 16), Theme.Accent);
                Draw.Text(g, "硬件检测", Theme.H3, Theme.Text, _nav.Width + 44, 13);
                Draw.Text(g, "HARDWARE PROBE", Theme.Tiny, Theme.TextMute, _nav.Width + 44 + 68, 16);

                // 扫描状态
                if (_collecting)
                    Draw.TextRight(g, "正在检测硬件…", Theme.Tiny, Theme.Yellow,
                        new Rectangle(_btnMin.X - 170, 15, 150, 16));
                else
                    Draw.TextRight(g, string.Format("扫描耗时 {0:0.00}s", _r.CollectSeconds), Theme.Tiny, Theme.TextMute,
                        new Rectangle(_btnMin.X - 170, 15, 150, 16));

                // 窗口按钮（自绘）
                WindowButtons(g);
            }
        }

        /// <summary>
        /// Draws the three title buttons in the order minimise, maximise, close. Only the hovered
        /// one gets a rounded background, red for close and grey otherwise, and the close glyph
        /// turns white when hovered.
        /// </summary>
        private void WindowButtons(Graphics g)
        {
            for (int i = 0; i < 3; i++)
            {
                Rectangle r = i == 0 ? _btnMin : i == 1 ? _btnMax : _btnClose;
                bool hover = _hoverBtn == i;
                Color bg = hover ? (i == 2 ? Color.FromArgb(200, 40, 48) : Color.FromArgb(40, 48, 66)) : Color.Transparent;
                // Inset by 4 x 6 pixels so the highlight sits inside the 46 x 44 hit area; for
                // example, a 46 x 44 rectangle becomes 38 x 32.
                if (hover) Draw.FillRound(g, Rectangle.Inflate(r, -4, -6), 4, bg);
                using (var pen = new Pen(hover && i == 2 ? Color.White : Theme.TextDim, 1.2f))
                {
                    int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
                    switch (i)
                    {
                        case 0: g.DrawLine(pen, cx - 5, cy, cx + 5, cy); break;                    // min
                        case 1: g.DrawRectangle(pen, cx - 5, cy - 5, 10, 10); break;               // max
                        default:
                            g.DrawLine(pen, cx - 5, cy - 5, cx + 5, cy + 5);
                            g.DrawLine(pen, cx + 5, cy - 5, cx - 5, cy + 5);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the hover state for the title buttons, repainting only the top-right strip when
        /// the button under the mouse changes, and moves the window while a title drag is active.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int hover = -1;
            if (_btnClose.Contains(e.Location)) hover = 2;
            else if (_btnMax.Contains(e.Location)) hover = 1;
            else if (_btnMin.Contains(e.Location)) hover = 0;
            if (hover != _hoverBtn)
            {
                _hoverBtn = hover;
                // A 150 x 44 strip at the right edge covers all three buttons, which span the last
                // 138 pixels, so a hover change repaints only that area.
                Invalidate(new Rectangle(Width - 150, 0, 150, 44));
            }
            if (_drag && e.Button == MouseButtons.Left)
            {
                // Keeps the grab point under the cursor: with the form at (100, 50) and a press at
                // screen (300, 60), the offset is (200, 10); when the cursor reaches (350, 80),
                // the form moves to (150, 70).
                Point p = MousePosition;
                Location = new Point(p.X - _dragStart.X, p.Y - _dragStart.Y);
            }
        }

        /// <summary>
        /// Left clicks are checked against close, maximise and minimise first, so a click on a
        /// button never starts a drag; any other left press in the top 44 pixels starts a drag.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            if (_btnClose.Contains(e.Location)) { Close(); return; }
            if (_btnMax.Contains(e.Location))
            {
                WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
                return;
            }
            if (_btnMin.Contains(e.Location)) { WindowState = FormWindowState.Minimized; return; }
            if (e.Y < 44)
            {
                _drag = true;
                // Stores the cursor offset from the window origin in screen coordinates, so
                // OnMouseMove can place the form without converting points.
                _dragStart = new Point(MousePosition.X - Location.X, MousePosition.Y - Location.Y);
            }
        }

        /// <summary>
        /// Ends any drag on any button release.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            _drag = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Clears the hover highlight when the mouse leaves the form, repainting the same button
        /// strip.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            _hoverBtn = -1;
            Invalidate(new Rectangle(Width - 150, 0, 150, 44));
            base.OnMouseLeave(e);
        }
        #endregion

        // ============================================================
        // 硬件信息采集
        // ============================================================
        private void StartCollect()
        {
            // Runs Hardware.Collect on a background thread so the UI stays responsive, then hands
            // the report to the UI thread. Sensors are created and started only there, after the
            // report supplies the CPU base clock, which is why UiTick does nothing with sensors
            // until collection ends.
            _collecting = true;
            _status = "正在检测硬件…";
            _lblScan.Text = "正在读取系统硬件信息，请稍候…";
            new System.Threading.Thread(() =>
            {
                Report rep = Hardware.Collect();
                SafeInvoke(() =>
                {
                    _r = rep;
                    _collecting = false;
                    // The completion text notes when the report carries errors, but
                    // ApplyReportCore sets the idle status once every page has been filled.
                    _status = rep.Errors.Count == 0 ? "硬件信息读取完成" : "硬件信息读取完成（部分项目不可用）";
                    _sensors = new Sensors();
                    // The base clock from the report is passed to the sensors before Start.
                    _sensors.SetCpuBase(_r.Cpu.BaseMHz);
                    _sensors.Start();
                    ApplyReport();
                });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs the action on the UI thread: posted with BeginInvoke from a worker, or run directly
        /// when already on the UI thread. A disposed form is skipped, and any exception from
        /// posting is swallowed, so a worker that finishes while the form closes does not throw on
        /// its own thread.
        /// </summary>
        private void SafeInvoke(MethodInvoker action)
        {
            try
            {
                if (IsDisposed) return;
                if (InvokeRequired) BeginInvoke(action);
                else action();
            }
            catch { }
        }

        /// <summary>
        /// Guards the report fill so one failing page is logged rather than escaping into the
        /// posted callback; steps after the failure are then not run.
        /// </summary>
        private void ApplyReport()
        {
            try { ApplyReportCore(); }
            catch (Exception e) { Log.Write("ApplyReport failed: " + e); }
        }

        /// <summary>
        /// Writes report data into the six overview cards. It is called once per report and again
        /// on every UiTick while the overview is shown, so it must stay cheap and free of side
        /// effects beyond the card text. It returns early if the overview has not been built.
        /// </summary>
        private void ApplyOverviewCards()
        {
            if (_cCpu == null) return;
            _cCpu.Value = _r.Cpu.Name;
            _cCpu.Sub = string.Format("{0} 核 {1} 线程  ·  {2}  ·  {3}", _r.Cpu.Cores, _r.Cpu.Threads, Fmt.Clock(_r.Cpu.BaseMHz),
                _r.Cpu.Codename.Length > 0 ? _r.Cpu.Codename : "处理器");
            // The tag tells whether the CPU matched a known spec entry.
            _cCpu.Tag = _r.Cpu.Spec != null ? "已识别" : "通用识别";

            // MainGpu picks the card shown here; an empty name yields the "no discrete card" text,
            // and zero VRAM is labelled as shared memory.
            var g = _r.MainGpu();
            _cGpu.Value = g.Name.Length > 0 ? g.Name : "未检测到独立显卡";
            _cGpu.Sub = string.Format("{0}  ·  驱动 {1}", g.Vram > 0 ? Fmt.Bytes(g.Vram) + " 显存" : "共享内存",
                g.DriverVersion.Length > 0 ? g.DriverVersion : "—");

            _cMem.Value = Fmt.Bytes(_r.Mem.Total);
            _cMem.Sub = string.Format("{0} {1}  ·  {2} 条  ·  可用 {3}",
                _r.Mem.Type.Length > 0 ? _r.Mem.Type : "内存",
                _r.Mem.Speed.Length > 0 ? _r.Mem.Speed + " MT/s" : "",
                _r.Mem.Modules.Count,
                Fmt.Bytes(_r.Mem.Available));

            // With no monitors a blank MonitorInfo is used, so the card still formats.
            var m = _r.Monitors.Count > 0 ? _r.Monitors[0] : new MonitorInfo();
            _cDisp.Value = m.Name;
            _cDisp.Sub = string.Format("{0} x {1}", m.Width, m.Height)
                + (m.Year > 0 ? string.Format("  ·  {0} 年", m.Year) : "")
                + (_r.Monitors.Count > 1 ? string.Format("  ·  {0} 台显示器", _r.Monitors.Count) : "");

            // The disk card is left unchanged when the report lists no disks.
            if (_r.Disks.Count > 0)
            {
                var d = _r.Disks[0];
                _cDisk.Value = d.Model;
                _cDisk.Sub = string.Format("{0}  ·  {1}  ·  {2} 个分区", Fmt.Bytes(d.Size), d.Interface, d.Partitions);
            }

            _cOs.Value = _r.Os.Caption;
            _cOs.Sub = string.Format("{0}  ·  内部版本 {1}  ·  已运行 {2}", _r.Os.Arch, _r.Os.Build, Fmt.Uptime(_r.Os.Uptime));
        }

        /// <summary>
        /// Fills every page from the current report: overview cards, scan summary, the spec tables
        /// on the CPU, GPU, memory, LCD and system pages, and the monitor list. It then re-lays the
        /// selected page, since row counts change card contents, and sets the idle status.
        /// </summary>
        private void ApplyReportCore()
        {
            ApplyOverviewCards();
            _lblScan.Text = _r.Errors.Count == 0
                ? string.Format("检测完成 · 耗时 {0:0.00} 秒 · 所有项目读取正常", _r.CollectSeconds)
                : string.Format("检测完成 · 耗时 {0:0.00} 秒 · {1} 个项目不可用", _r.CollectSeconds, _r.Errors.Count);

            _cpuSpec.SetRows(BuildCpuRows());
            _chartCpu.Max = 100f;
            // Clears the frequency text so it stays empty until UiTick has a reading.
            _gFreq.ValueText = "";

            _gpuSpec.SetRows(BuildGpuRows());
            _surface.Accent = Theme.Accent;

            _memSpec.SetRows(BuildMemRows());
            _memMods.SetRows(BuildModuleRows());

            _lcdInfo.SetRows(BuildLcdRows());
            FillMonitorCombo();

            _sysOs.SetRows(BuildOsRows());
            _sysBoard.SetRows(BuildBoardRows());
            _sysDisk.SetRows(BuildDiskRows());
            _sysNet.SetRows(BuildNetRows());

            // Row counts may have changed, so the page on screen is laid out again at once rather
            // than on the next resize.
            LayoutPage(_nav.Selected);
            _status = "就绪";
            Invalidate();
        }

        // ============================================================
        // 概览页
        // ============================================================
        private void BuildOverview()
        {
            // Builds the overview: a scan status label, six spec cards in a 3 x 2 grid, four
            // clickable benchmark result cards and five live sensor tiles that open the monitor
            // page.
            _lblScan = new Label();
            _lblScan.AutoSize = true;
            _lblScan.ForeColor = Theme.TextMute;
            _lblScan.Font = Theme.Tiny;
            _lblScan.BackColor = Theme.Bg;
            _lblScan.Text = "初始化…";
            _pgOverview.Inner.Controls.Add(_lblScan);

            _cCpu  = new OverviewCard { Title = "处理器 CPU", Icon = "cpu",  Tint = Theme.Accent };
            _cGpu  = new OverviewCard { Title = "显卡 GPU",   Icon = "gpu",  Tint = Theme.Green };
            _cMem  = new OverviewCard { Title = "内存 RAM",   Icon = "ram",  Tint = Theme.Purple };
            _cDisp = new OverviewCard { Title = "显示器",     Icon = "lcd",  Tint = Theme.Yellow };
            _cDisk = new OverviewCard { Title = "存储",       Icon = "sys",  Tint = Theme.Blue };
            _cOs   = new OverviewCard { Title = "操作系统",   Icon = "home", Tint = Theme.Accent2 };
            foreach (var c in new[] { _cCpu, _cGpu, _cMem, _cDisp, _cDisk, _cOs })
                _pgOverview.Inner.Controls.Add(c);

            _rCpu  = new ResCard { Title = "CPU 性能得分", Unit = "分",  Tint = Theme.Accent };
            _rMem  = new ResCard { Title = "内存带宽得分", Unit = "分",  Tint = Theme.Purple };
            _rGpu  = new ResCard { Title = "显示帧率",     Unit = "FPS", Tint = Theme.Green };
            _rDisk = new ResCard { Title = "硬盘性能得分", Unit = "分",  Tint = Theme.Blue };
            foreach (var rc in new[] { _rCpu, _rMem, _rGpu, _rDisk })
            {
                _pgOverview.Inner.Controls.Add(rc);
                rc.Cursor = Cursors.Hand;
            }
            // Each result card leads to the page of the benchmark that fills it.
            _rCpu.Click  += (s, e) => SwitchPage("cpu");
            _rMem.Click  += (s, e) => SwitchPage("mem");
            _rGpu.Click  += (s, e) => SwitchPage("gpu");
            _rDisk.Click += (s, e) => SwitchPage("disk");

            _ovCpu  = new ReadoutTile { Title = "CPU 占用", Tint = Theme.Accent, IconName = "cpu",  Height = 64 };
            _ovGpu  = new ReadoutTile { Title = "GPU 占用", Tint = Theme.Green,  IconName = "gpu",  Height = 64 };
            _ovMem  = new ReadoutTile { Title = "内存占用", Tint = Theme.Purple, IconName = "ram",  Height = 64 };
            _ovDisk = new ReadoutTile { Title = "磁盘读写", Tint = Theme.Blue,   IconName = "disk", Height = 64 };
            _ovNet  = new ReadoutTile { Title = "网络吞吐", Tint = Theme.Yellow, IconName = "net",  Height = 64 };
            foreach (var t in new[] { _ovCpu, _ovGpu, _ovMem, _ovDisk, _ovNet })
            {
                _pgOverview.Inner.Controls.Add(t);
                t.Cursor = Cursors.Hand;
                // Every sensor tile opens the monitor page, which shows the same readings with
                // history.
                t.Click += (s, e) => SwitchPage("monitor");
            }
        }

        /// <summary>
        /// Places the cards in a grid sized from ContentWidth. With w = 964: spec cards are (964 -
        /// 24) / 3 = 313 wide in two rows of 96, result cards start at y = 16 + 2 x 108 + 4 = 236
        /// and are 232 wide, tiles start at 342 and are (964 - 48) / 5 = 183 wide, and the page
        /// height becomes 454.
        /// </summary>
        private void LayoutOverview()
        {
            int x = ContentLeft, y = ContentTop, w = ContentWidth;
            int gap = 12, cols = 3;
            int cw = (w - gap * (cols - 1)) / cols;
            int ch = 96;
            var cards = new[] { _cCpu, _cGpu, _cMem, _cDisp, _cDisk, _cOs };
            for (int i = 0; i < cards.Length; i++)
            {
                int cx = x + i % cols * (cw + gap);
                int cy = y + i / cols * (ch + gap);
                cards[i].Bounds = new Rectangle(cx, cy, cw, ch);
            }

            int ry = y + 2 * (ch + gap) + 4;
            int rw = (w - gap * 3) / 4;
            _rCpu.Bounds  = new Rectangle(x, ry, rw, 96);
            _rMem.Bounds  = new Rectangle(x + rw + gap, ry, rw, 96);
            _rGpu.Bounds  = new Rectangle(x + (rw + gap) * 2, ry, rw, 96);
            // The last result card takes the remainder, w - 3 x (rw + gap), so rounding in rw
            // never leaves a gap at the right edge.
            _rDisk.Bounds = new Rectangle(x + (rw + gap) * 3, ry, w - (rw + gap) * 3, 96);

            int sy = ry + 106;
            int n = 5;
            int tw = (w - gap * (n - 1)) / n;
            var tiles = new[] { _ovCpu, _ovGpu, _ovMem, _ovDisk, _ovNet };
            for (int i = 0; i < n; i++)
                tiles[i].Bounds = new Rectangle(x + i * (tw + gap), sy, tw, 66);

            _lblScan.Location = new Point(x + 2, sy + 78);
            // Setting Inner's height is what gives the scroll page its scroll range, so it must
            // cover the last control.
            _pgOverview.Inner.Height = sy + 112;
        }

        // ============================================================
        // 实时监控页
        // ============================================================
        private void BuildMonitor()
        {
            // Builds the monitor page: five readout tiles in a row, four half-width sparklines, a
            // full-width network sparkline and a source hint label.
            _roCpu  = new ReadoutTile { Title = "处理器 CPU", Tint = Theme.Accent, IconName = "cpu" };
            _roGpu  = new ReadoutTile { Title = "显卡 GPU",   Tint = Theme.Green,  IconName = "gpu" };
            _roMem  = new ReadoutTile { Title = "内存 RAM",   Tint = Theme.Purple, IconName = "ram" };
            _roDisk = new ReadoutTile { Title = "硬盘 I/O",   Tint = Theme.Blue,   IconName = "disk" };
            _roNet  = new ReadoutTile { Title = "以太网",     Tint = Theme.Yellow, IconName = "net" };
            foreach (var t in new[] { _roCpu, _roGpu, _roMem, _roDisk, _roNet })
                _pgMon.Inner.Controls.Add(t);

            _spCpu  = new SparklineView { Title = "CPU 占用率", Unit = "%",    Tint = Theme.Accent, Max = 100f };
            _spGpu  = new SparklineView { Title = "GPU 占用率", Unit = "%",    Tint = Theme.Green,  Max = 100f };
            _spMem  = new SparklineView { Title = "内存占用率", Unit = "%",    Tint = Theme.Purple, Max = 100f };
            _spDisk = new SparklineView { Title = "磁盘吞吐",   Unit = "MB/s", Tint = Theme.Blue,   Max = 100f };
            // The network scale is 10 MB/s rather than 100, since typical traffic is far smaller
            // than disk throughput.
            _spNet  = new SparklineView { Title = "网络吞吐",   Unit = "MB/s", Tint = Theme.Yellow, Max = 10f };
            foreach (var sp in new[] { _spCpu, _spGpu, _spMem, _spDisk, _spNet })
                _pgMon.Inner.Controls.Add(sp);

            var hint = new Label();
            hint.AutoSize = false;
            hint.Font = Theme.Tiny;
            hint.ForeColor = Theme.TextMute;
            hint.BackColor = Theme.Bg;
            hint.Text = "数据来源：Windows 性能计数器 / 内核系统时间 / GlobalMemoryStatusEx，采样间隔约 1 秒，仅统计整机占用。";
            // The hint has no field; LayoutMonitor finds it again through this Tag.
            hint.Tag = "hint";
            _pgMon.Inner.Controls.Add(hint);
        }

        /// <summary>
        /// Lays out the monitor page: tiles 64 high, then a 2 x 2 sparkline grid with 124-pixel row
        /// pitch, then the network line across the full width, the hint and the page height.
        /// </summary>
        private void LayoutMonitor()
        {
            int x = ContentLeft, y = ContentTop, w = ContentWidth;
            int gap = 12, n = 5;
            int tw = (w - gap * (n - 1)) / n;
            var tiles = new[] { _roCpu, _roGpu, _roMem, _roDisk, _roNet };
            for (int i = 0; i < n; i++)
                tiles[i].Bounds = new Rectangle(x + i * (tw + gap), y, tw, 64);

            int sy = y + 76;
            int hw = (w - gap) / 2;
            _spCpu.Bounds  = new Rectangle(x, sy, hw, 116);
            _spGpu.Bounds  = new Rectangle(x + hw + gap, sy, hw, 116);
            _spMem.Bounds  = new Rectangle(x, sy + 124, hw, 116);
            _spDisk.Bounds = new Rectangle(x + hw + gap, sy + 124, hw, 116);
            // Network spans the full width below the 2 x 2 grid.
            _spNet.Bounds  = new Rectangle(x, sy + 248, w, 110);

            foreach (Control c in _pgMon.Inner.Controls)
                if (c.Tag != null && c.Tag.ToString() == "hint")
                    c.Bounds = new Rectangle(x, sy + 368, w, 20);
            _pgMon.Inner.Height = y + 398;
        }

        // ============================================================
        // CPU 页
        // ============================================================
        private void BuildCpu()
        {
            // Builds the CPU page: spec table, load and frequency gauges, a live load chart, run
            // and stop buttons, a stage label, a progress bar and the result box.
            _cpuSpec = new SectionCard { Title = "处理器规格", AccentColor = Theme.Accent };
            _pgCpu.Inner.Controls.Add(_cpuSpec);

            _gCpu  = new Gauge { Label = "CPU 占用", RingColor = Theme.Accent, Height = 112 };
            _gFreq = new Gauge { Label = "当前频率", RingColor = Theme.Green, Height = 112, ShowPercent = false };
            _pgCpu.Inner.Controls.Add(_gCpu);
            _pgCpu.Inner.Controls.Add(_gFreq);

            _chartCpu = new ChartPanel { Title = "实时占用率（%）", Unit = "100%", LineColor = Theme.Accent, Max = 100f };
            _pgCpu.Inner.Controls.Add(_chartCpu);

            _btnCpuRun  = new FlatButton { Text = "开始跑分", Kind = FlatButton.Style.Primary, IconName = "play", Width = 118 };
            _btnCpuStop = new FlatButton { Text = "停止", Kind = FlatButton.Style.Danger, IconName = "stop", Width = 82, Enabled = false };
            _btnCpuRun.Click  += (s, e) => RunCpuBench();
            // Stop only sets the flag; the watcher threads in RunCpuBench pass it on to the
            // running bench.
            _btnCpuStop.Click += (s, e) => _cpuCancel = true;
            _pgCpu.Inner.Controls.Add(_btnCpuRun);
            _pgCpu.Inner.Controls.Add(_btnCpuStop);

            _lblCpuStage = new Label();
            _lblCpuStage.AutoSize = false;
            _lblCpuStage.ForeColor = Theme.TextDim;
            _lblCpuStage.Font = Theme.Small;
            _lblCpuStage.BackColor = Theme.Panel;
            _lblCpuStage.Text = "点击「开始跑分」测量单核与多核整数/浮点性能";
            _pgCpu.Inner.Controls.Add(_lblCpuStage);

            _pbCpu = new ProgressBarEx();
            _pgCpu.Inner.Controls.Add(_pbCpu);

            _cpuResult = new CpuResultBox();
            _pgCpu.Inner.Controls.Add(_cpuResult);
        }

        /// <summary>
        /// Splits the page 52/48 with the spec table on the left. With w = 964: left = 501, the
        /// right column is 964 - 501 - 12 = 451 wide starting at x = 533, and each gauge is (451 -
        /// 12) / 2 = 219 wide.
        /// </summary>
        private void LayoutCpu()
        {
            int x = ContentLeft, y = ContentTop, w = ContentWidth;
            int left = (int)(w * 0.52);
            int gap = 12;
            int rw = w - left - gap;
            int rx = x + left + gap;
            _cpuSpec.Bounds     = new Rectangle(x, y, left, 500);
            _gCpu.Bounds        = new Rectangle(rx, y, (rw - gap) / 2, 112);
            _gFreq.Bounds       = new Rectangle(rx + (rw - gap) / 2 + gap, y, (rw - gap) / 2, 112);
            _chartCpu.Bounds    = new Rectangle(rx, y + 122, rw, 80);
            _btnCpuRun.Bounds   = new Rectangle(rx, y + 212, 120, 34);
            _btnCpuStop.Bounds  = new Rectangle(rx + 130, y + 212, 82, 34);
            _lblCpuStage.Bounds = new Rectangle(rx, y + 254, rw, 20);
            _pbCpu.Bounds       = new Rectangle(rx, y + 276, rw, 5);
            _cpuResult.Bounds   = new Rectangle(rx, y + 290, rw, 200);
            // The page is at least 660 tall even when the columns end higher.
            _pgCpu.Inner.Height = Math.Max(660, y + 490);
        }

        /// <summary>
        /// Runs a single-thread bench, then, unless cancelled, a multi-thread bench, on a
        /// background thread. Progress and results are posted back through SafeInvoke; _busy and
        /// the buttons are restored in both the success and the error path.
        /// </summary>
        private void RunCpuBench()
        {
            if (_busy) return;
            _busy = true;
            _cpuCancel = false;
            _btnCpuRun.Enabled = false;
            _btnCpuStop.Enabled = true;
            _cpuResult.Clear();
            // The multi-core result is reset so a run cancelled during the single-core part does
            // not report an old multi-core score.
            _lastMulti = null;
            int iters = 12000000;
            // The thread count falls back to the logical processor count when the report has none.
            int threads = _r.Cpu.Threads > 0 ? _r.Cpu.Threads : Environment.ProcessorCount;
            new System.Threading.Thread(() =>
            {
                try
                {
                    var single = new CpuBench();
                    single.Cancel = false;
                    // Progress comes in on the worker and is posted to the UI thread before
                    // touching controls.
                    single.Progress = (pct, stage) => SafeInvoke(() =>
                    {
                        _pbCpu.Value = pct;
                        _lblCpuStage.Text = stage;
                        _statusPct = (int)pct;
                        _status = "CPU 测试中 · " + stage;
                    });
                    // The watcher polls every 120 ms and copies a user stop into the bench's
                    // Cancel; it exits once either flag is set.
                    new System.Threading.Thread(() =>
                    {
                        while (!single.Cancel && !_cpuCancel) System.Threading.Thread.Sleep(120);
                        single.Cancel = true;
                    }) { IsBackground = true }.Start();
                    _lastSingle = single.Run(1, iters, iters / 2);
                    single.Cancel = true; // the run is over: this ends its stop watcher
                    SafeInvoke(() =>
                    {
                        _cpuResult.SetSingle(_lastSingle);
                        _pbCpu.Value = 0;
                        _lblCpuStage.Text = "单核完成，开始多核测试…";
                    });

                    // A stop during the single-core stage skips the multi-core stage entirely.
                    if (!_cpuCancel)
                    {
                        var multi = new CpuBench();
                        multi.Progress = (pct, stage) => SafeInvoke(() =>
                        {
                            _pbCpu.Value = pct;
                            _lblCpuStage.Text = "多核 · " + stage;
                            _statusPct = (int)pct;
                        });
                        new System.Threading.Thread(() =>
                        {
                            while (!multi.Cancel && !_cpuCancel) System.Threading.Thread.Sleep(120);
                            multi.Cancel = true;
                        }) { IsBackground = true }.Start();
                        _lastMulti = multi.Run(threads, iters, iters / 2);
                        multi.Cancel = true; // the run is over: this ends its stop watcher
                    }

                    // Completion callback: releases _busy, restores the buttons, hides the status
                    // progress and shows both results.
                    SafeInvoke(() =>
                    {
                        _busy = false;
                        _btnCpuRun.Enabled = true;
                        _btnCpuStop.Enabled = false;
                        _statusPct = -1;
                        _status = "CPU 测试完成";
                        _pbCpu.Value = 100;
                        _lblCpuStage.Text = _cpuCancel ? "已取消" : "测试完成";
                        _cpuResult.SetMulti(_lastMulti, _lastSingle);
                        // The overview card shows the single-core score first and is overwritten
                        // by the multi-core score when that run produced a positive score; a
                        // cancelled run leaves the single-core score on the card.
                        if (_lastSingle != null)
                        {
                            _rCpu.Value = _lastSingle.Score.ToString();
                            _rCpu.Sub = _lastSingle.Grade;
                        }
                        if (_lastMulti != null && _lastMulti.Score > 0)
                        {
                            _rCpu.Value = _lastMulti.Score.ToString();
                            _rCpu.Sub = _lastMulti.Grade;
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Any exception ends the run: it is logged and the UI is unlocked with the
                    // message in the status bar.
                    Log.Write("cpu bench: " + ex);
                    SafeInvoke(() =>
                    {
                        _busy = false;
                        _btnCpuRun.Enabled = true;
                        _btnCpuStop.Enabled = false;
                        _statusPct = -1;
                        _status = "CPU 测试异常：" + ex.Message;
                    });
                }
            }) { IsBackground = true }.Start();
        }

        // ============================================================
        // 显卡页
        // ============================================================
        private void BuildGpu()
        {
            // Builds the GPU page: spec table, load gauge, FPS chart, the render surface the
            // benchmark draws on, run and stop buttons, a load-level combo, a stage label, a
            // progress bar and the result box.
            _gpuSpec = new SectionCard { Title = "显卡规格", AccentColor = Theme.Green };
            _pgGpu.Inner.Controls.Add(_gpuSpec);

            _gGpu = new Gauge { Label = "GPU 占用", RingColor = Theme.Green, Height = 112 };
            _pgGpu.Inner.Controls.Add(_gGpu);

            _chartGpu = new ChartPanel { Title = "渲染帧率（FPS）", Unit = "FPS", LineColor = Theme.Green, Max = 120f };
            _pgGpu.Inner.Controls.Add(_chartGpu);

            // The benchmark draws into this control, and SwitchPage starts and stops its idle
            // animation.
            _surface = new RenderSurface();
            _pgGpu.Inner.Controls.Add(_surface);

            _btnGpuRun  = new FlatButton { Text = "开始显卡测试", Kind = FlatButton.Style.Primary, IconName = "play", Width = 130 };
            _btnGpuStop = new FlatButton { Text = "停止", Kind = FlatButton.Style.Danger, IconName = "stop", Width = 82, Enabled = false };
            _btnGpuRun.Click  += (s, e) => RunGpuBench(false);
            _btnGpuStop.Click += (s, e) => _gpuCancel = true;
            _pgGpu.Inner.Controls.Add(_btnGpuRun);
            _pgGpu.Inner.Controls.Add(_btnGpuStop);

            _cbGpuLevel = new ComboBox();
            _cbGpuLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            _cbGpuLevel.FlatStyle = FlatStyle.Flat;
            _cbGpuLevel.BackColor = Theme.PanelAlt;
            _cbGpuLevel.ForeColor = Theme.Text;
            _cbGpuLevel.Font = Theme.Small;
            _cbGpuLevel.Items.AddRange(new object[] { "负载 1 · 轻载", "负载 2 · 低", "负载 3 · 中", "负载 4 · 高", "负载 5 · 极高" });
            _cbGpuLevel.SelectedIndex = 2;
            // Maps combo index 0 to 4 to levels 1 to 5.
            _cbGpuLevel.SelectedIndexChanged += (s, e) => _gpuLevel = _cbGpuLevel.SelectedIndex + 1;
            _pgGpu.Inner.Controls.Add(_cbGpuLevel);

            _lblGpuStage = new Label();
            _lblGpuStage.AutoSize = false;
            _lblGpuStage.ForeColor = Theme.TextDim;
            _lblGpuStage.Font = Theme.Small;
            _lblGpuStage.BackColor = Theme.Panel;
            _lblGpuStage.Text = "GDI+ 双缓冲实时渲染，验证显卡 2D 加速与显示链路";
            _pgGpu.Inner.Controls.Add(_lblGpuStage);

            _pbGpu = new ProgressBarEx();
            _pgGpu.Inner.Controls.Add(_pbGpu);

            _gpuResult = new GpuResultBox();
            _pgGpu.Inner.Controls.Add(_gpuResult);
        }

        /// <summary>
        /// Splits the page 42/58 with the spec table on the left. With w = 964: left = 404, the
        /// right column is 548 wide, and the render surface is (int)(548 x 0.376) = 206 high;
        /// buttons, combo, label, progress bar and results stack below it by that height.
        /// </summary>
        private void LayoutGpu()
        {
            int x = ContentLeft, y = ContentTop, w = ContentWidth;
            int left = (int)(w * 0.42);
            int gap = 12;
            int rw = w - left - gap;
            int rx = x + left + gap;
            _gpuSpec.Bounds  = new Rectangle(x, y, left, 402);
            _gGpu.Bounds     = new Rectangle(x, y + 414, (left - gap) / 2, 90);
            _chartGpu.Bounds = new Rectangle(x + (left - gap) / 2 + gap, y + 414, (left - gap) / 2, 90);
            // The surface height follows its width at a fixed ratio, so everything below it moves
            // with the window size.
            _surface.Bounds  = new Rectangle(rx, y, rw, (int)(rw * 0.376));
            int h = _surface.Bounds.Height;
            _btnGpuRun.Bounds   = new Rectangle(rx, y + h + 8, 126, 32);
            _btnGpuStop.Bounds  = new Rectangle(rx + 134, y + h + 8, 78, 32);
            _cbGpuLevel.Bounds  = new Rectangle(rx + 220, y + h + 11, 146, 26);
            _lblGpuStage.Bounds = new Rectangle(rx, y + h + 44, rw, 18);
            _pbGpu.Bounds       = new Rectangle(rx, y + h + 62, rw, 5);
            _gpuResult.Bounds   = new Rectangle(rx, y + h + 72, rw, 144);
            _pgGpu.Inner.Height = y + 500;
        }

        /// <summary>
        /// Runs the 10-second render benchmark on a background thread against the render surface,
        /// pushing FPS samples to the chart and posting the final frame stats to the result box and
        /// the overview card. The argument is not read by the method body.
        /// </summary>
        private void RunGpuBench(bool fill)
        {
            if (_busy) return;
            _busy = true;
            _gpuCancel = false;
            _btnGpuRun.Enabled = false;
            _btnGpuStop.Enabled = true;
            _chartGpu.Clear();
            // The chart scale is reset to 60 FPS for each run, in place of the 120 set at build
            // time.
            _chartGpu.Max = 60f;
            _gpuResult.Clear();
            int secs = 10;
            // The accent colour is read here on the UI thread and captured for the worker.
            Color accent = Theme.Accent;
            new System.Threading.Thread(() =>
            {
                try
                {
                    var bench = new GpuBench();
                    // Watcher thread that polls every 100 ms and copies a user stop into
                    // bench.Cancel.
                    new System.Threading.Thread(() =>
                    {
                        while (!bench.Cancel && !_gpuCancel) System.Threading.Thread.Sleep(100);
                        bench.Cancel = true;
                    }) { IsBackground = true }.Start();
                    GpuFrame frame = bench.Run(_surface, secs, _gpuLevel, accent, (el, fps) => SafeInvoke(() =>
                    {
                        _chartGpu.Push((float)fps);
                        _lblGpuStage.Text = string.Format("渲染中… {0:0.0}s / {1}s   当前 {2:0.0} FPS", el, secs, fps);
                        // Progress is elapsed over duration: 2.5 s of 10 gives 25; the cap keeps a
                        // late sample from passing 100.
                        _pbGpu.Value = Math.Min(100, el / secs * 100.0);
                        _statusPct = (int)Math.Min(100, el / secs * 100.0);
                        _status = string.Format("显卡测试中 · {0:0.0} FPS", fps);
                    }));
                    bench.Cancel = true; // the run is over: this ends its stop watcher
                    SafeInvoke(() =>
                    {
                        _busy = false;
                        _btnGpuRun.Enabled = true;
                        _btnGpuStop.Enabled = false;
                        _statusPct = -1;
                        _pbGpu.Value = 100;
                        // A cancelled run still reports the frames it rendered; only the stage
                        // label differs.
                        _lblGpuStage.Text = frame.Aborted ? "已取消" : "测试完成";
                        _status = "显卡测试完成";
                        _gpuResult.Set(frame, _surface.Width, _surface.Height, _gpuLevel);
                        // The overview card shows FPS rounded to a whole number, with object count
                        // and frame time underneath.
                        _rGpu.Value = frame.Fps.ToString("0");
                        _rGpu.Sub = string.Format("{0} 帧平均 · {1}", frame.Objects, Fmt.Rate(frame.FrameMs, "ms/帧"));
                    });
                }
                catch (Exception ex)
                {
                    Log.Write("gpu bench: " + ex);
                    SafeInvoke(() =>
                    {
                        _busy = false;
                        _btnGpuRun.Enabled = true;
                        _btnGpuStop.Enabled = false;
                        _statusPct = -1;
                        _status = "显卡测试异常：" + ex.Message;
                    });
                }
            }) { IsBackground = true }.Start();
        }

        // ============================================================
        // 硬盘页
        // ============================================================
        private void BuildDisk()
        {
            // Builds the disk page: a settings card with target folder and data-size combos, run
            // and stop buttons, a stage label, a progress bar and the result box.
            _diskBenchCard = new SectionCard { Title = "基准测试设置", AccentColor = Theme.Blue };
            _pgDisk.Inner.Controls.Add(_diskBenchCard);

            var lblTarget = new Label();
            lblTarget.AutoSize = true;
            lblTarget.Font = Theme.Small;
            lblTarget.ForeColor = Theme.TextDim;
            lblTarget.BackColor = Theme.Bg;
            lblTarget.Text = "测试位置";
            // The two labels have no fields; LayoutDisk finds them again by these tags.
            lblTarget.Tag = "lblTarget";
            _pgDisk.Inner.Controls.Add(lblTarget);

            _cbDiskTarget = new ComboBox();
            _cbDiskTarget.DropDownStyle = ComboBoxStyle.DropDownList;
            _cbDiskTarget.FlatStyle = FlatStyle.Flat;
            _cbDiskTarget.BackColor = Theme.PanelAlt;
            _cbDiskTarget.ForeColor = Theme.Text;
            _cbDiskTarget.Font = Theme.Small;
            foreach (var dir in DiskBench.CandidateDirs())
                _cbDiskTarget.Items.Add(dir);
            // Falls back to the temp folder when DiskBench offers no candidates, so selecting
            // index 0 is always valid.
            if (_cbDiskTarget.Items.Count == 0)
                _cbDiskTarget.Items.Add(Path.GetTempPath());
            _cbDiskTarget.SelectedIndex = 0;
            _pgDisk.Inner.Controls.Add(_cbDiskTarget);

            var lblSize = new Label();
            lblSize.AutoSize = true;
            lblSize.Font = Theme.Small;
            lblSize.ForeColor = Theme.TextDim;
            lblSize.BackColor = Theme.Bg;
            lblSize.Text = "数据量";
            lblSize.Tag = "lblSize";
            _pgDisk.Inner.Controls.Add(lblSize);

            _cbDiskSize = new ComboBox();
            _cbDiskSize.DropDownStyle = ComboBoxStyle.DropDownList;
            _cbDiskSize.FlatStyle = FlatStyle.Flat;
            _cbDiskSize.BackColor = Theme.PanelAlt;
            _cbDiskSize.ForeColor = Theme.Text;
            _cbDiskSize.Font = Theme.Small;
            _cbDiskSize.Items.AddRange(new object[] { "128 MB（快速）", "512 MB（标准）", "1 GB（深度）", "4 GB（持续测试）" });
            // Index 1, the 512 MB option, is preselected; RunDiskBench maps each index to a byte
            // count.
            _cbDiskSize.SelectedIndex = 1;
            _pgDisk.Inner.Controls.Add(_cbDiskSize);

            _btnDiskRun  = new FlatButton { Text = "开始基准测试", Kind = FlatButton.Style.Primary, IconName = "play", Width = 132 };
            _btnDiskStop = new FlatButton { Text = "停止", Kind = FlatButton.Style.Danger, IconName = "stop", Width = 80, Enabled = false };
            _btnDiskRun.Click  += (s, e) => RunDiskBench();
            _btnDiskStop.Click += (s, e) => _diskCancel = true;
            _pgDisk.Inner.Controls.Add(_btnDiskRun);
            _pgDisk.Inner.Controls.Add(_btnDiskStop);

            _lblDiskStage = new Label();
            _lblDiskStage.AutoSize = false;
            _lblDiskStage.ForeColor = Theme.TextDim;
            _lblDiskStage.Font = Theme.Small;
            _lblDiskStage.BackColor = Theme.Bg;
            _lblDiskStage.Text = "顺序读 / 顺序写 / 4K 随机读 / 4K 随机写；测试文件自动创建并删除";
            _pgDisk.Inner.Controls.Add(_lblDiskStage);

            _pbDisk = new ProgressBarEx();
            _pgDisk.Inner.Controls.Add(_pbDisk);

            _diskResult = new DiskResultBox();
            _pgDisk.Inner.Controls.Add(_diskResult);
        }

        /// <summary>
        /// Places the settings controls inside the 140-high card at fixed offsets, then the
        /// progress bar and the results below the card.
        /// </summary>
        private void LayoutDisk()
        {
            int x = ContentLeft, y = ContentTop, w = ContentWidth;
            _diskBenchCard.Bounds = new Rectangle(x, y, w, 140);
            // The card goes to the back so the labels, combos and buttons placed over it stay
            // visible.
            _diskBenchCard.SendToBack();
            foreach (Control c in _pgDisk.Inner.Controls)
            {
                if (c.Tag == null) continue;
                string tag = c.Tag.ToString();
                if (tag == "lblTarget") c.Location = new Point(x + 20, y + 56);
                else if (tag == "lblSize") c.Location = new Point(x + 356, y + 56);
            }
            _cbDiskTarget.Bounds = new Rectangle(x + 84, y + 53, 256, 26);
            _cbDiskSize.Bounds   = new Rectangle(x + 414, y + 53, 160, 26);
            _btnDiskRun.Bounds   = new Rectangle(x + 20, y + 92, 132, 34);
            _btnDiskStop.Bounds  = new Rectangle(x + 160, y + 92, 80, 34);
            _lblDiskStage.Bounds = new Rectangle(x + 256, y + 100, w - 276, 20);

            int ry = y + 158;
            _pbDisk.Bounds     = new Rectangle(x, ry, w, 5);
            _diskResult.Bounds = new Rectangle(x, ry + 16, w, 260);
            _pgDisk.Inner.Height = ry + 290;
        }

        /// <summary>
        /// Runs the disk benchmark on a background thread against the selected folder and size,
        /// posting stage progress back. Score and throughput go to the overview card only when the
        /// score is positive.
        /// </summary>
        private void RunDiskBench()
        {
            if (_busy) return;
            _busy = true;
            _diskCancel = false;
            _btnDiskRun.Enabled = false;
            _btnDiskStop.Enabled = true;
            _diskResult.Clear();
            // Falls back to the temp folder when nothing is selected.
            string dir = _cbDiskTarget.SelectedItem != null ? _cbDiskTarget.SelectedItem.ToString() : Path.GetTempPath();
            // Index 0 gives 128 MiB, 2 gives 1 GiB and 3 gives 4 GiB; index 1 and any other value
            // keep the 512 MiB default.
            long bytes = 512L * 1024 * 1024;
            if (_cbDiskSize.SelectedIndex == 0) bytes = 128L * 1024 * 1024;
            if (_cbDiskSize.SelectedIndex == 2) bytes = 1024L * 1024 * 1024;
            if (_cbDiskSize.SelectedIndex == 3) bytes = 4096L * 1024 * 1024;
            new System.Threading.Thread(() =>
            {
                try
                {
                    var bench = new DiskBench();
                    bench.Progress = (pct, stage) => SafeInvoke(() =>
                    {
                        _pbDisk.Value = pct;
                        _lblDiskStage.Text = stage;
                        _statusPct = (int)pct;
                        _status = "硬盘测试中 · " + stage;
                    });
                    new System.Threading.Thread(() =>
                    {
                        while (!bench.Cancel && !_diskCancel) System.Threading.Thread.Sleep(100);
                        bench.Cancel = true;
                    }) { IsBackground = true }.Start();
                    DiskScore ds = bench.Run(dir, bytes, true);
                    bench.Cancel = true; // the run is over: this ends its stop watcher
                    SafeInvoke(() =>
                    {
                        _busy = false;
                        _btnDiskRun.Enabled = true;
                        _btnDiskStop.Enabled = false;
                        _statusPct = -1;
                        // The label prefers "cancelled", then the benchmark's error text, then
                        // "done"; the progress bar is 0 only when cancelled.
                        _pbDisk.Value = ds.Aborted ? 0 : 100;
                        _lblDiskStage.Text = ds.Aborted ? "已取消" : ds.Error.Length > 0 ? "测试失败：" + ds.Error : "测试完成";
                        _status = ds.Error.Length > 0 ? "硬盘测试失败" : "硬盘测试完成";
                        _diskResult.Set(ds);
                        _diskLast = ds;
                        // A failed or cancelled run with no score leaves the overview card on its
                        // previous value.
                        if (ds.Score > 0)
                        {
                            _rDisk.Value = ds.Score.ToString();
                            _rDisk.Sub = string.Format("读 {0:0} · 写 {1:0} MB/s", ds.SeqReadMBs, ds.SeqWriteMBs);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Write("disk bench: " + ex);
                    SafeInvoke(() =>
                    {
                        _busy = false;
                        _btnDiskRun.Enabled = true;
                        _btnDiskStop.Enabled = false;
                        _statusPct = -1;
                        _status = "硬盘测试异常：" + ex.Message;
                    });
                }
            }) { IsBackground = true }.Start();
        }

        // ============================================================
        // 内存页
        // ============================================================
        private void BuildMem()
        {
            // Builds the memory page: overview and module tables, a load gauge, run and stop
            // buttons, a stage label, a progress bar and the result box.
            _memSpec = new SectionCard { Title = "内存概况", AccentColor = Theme.Purple };
            _memMods = new SectionCard { Title = "内存条（SPD）", AccentColor = Theme.Purple };
            _pgMem.Inner.Controls.Add(_memSpec);
            _pgMem.Inner.Controls.Add(_memMods);

            _gMem = new Gauge { Label = "内存占用", RingColor = Theme.Purple, Height = 112 };
            _pgMem.Inner.Controls.Add(_gMem);

            _btnMemRun  = new FlatButton { Text = "开始内存测试", Kind = FlatButton.Style.Primary, IconName = "play", Width = 132 };
            _btnMemStop = new FlatButton { Text = "停止", Kind = FlatButton.Style.Danger, IconName = "stop", Width = 82, Enabled = false };
            _btnMemRun.Click  += (s, e) => RunMemBench();
            _btnMemStop.Click += (s, e) => _memCancel = true;
            _pgMem.Inner.Controls.Add(_btnMemRun);
            _pgMem.Inner.Controls.Add(_btnMemStop);

            _lblMemStage = new Label();
            _lblMemStage.AutoSize = false;
            _lblMemStage.ForeColor = Theme.TextDim;
            _lblMemStage.Font = Theme.Small;
            _lblMemStage.BackColor = Theme.Panel;
            _lblMemStage.Text = "测试内容：顺序写入 / 拷贝 / 读取带宽，缓存访问延迟，8 秒多线程稳定性校验";
            _pgMem.Inner.Controls.Add(_lblMemStage);

            _pbMem = new ProgressBarEx();
            _pgMem.Inner.Controls.Add(_pbMem);

            _memResult = new MemResultBox();
            _pgMem.Inner.Controls.Add(_memResult);
        }

        /// <summary>
        /// Splits the page in half: tables on the left, and on the right the 112-pixel gauge beside
        /// the buttons, with the stage label, progress bar and results stacked below.
        /// </summary>
        private void LayoutMem()
        {
            int x = ContentLeft, y = ContentTop, w = ContentWidth;
            int left = (int)(w * 0.5);
            int gap = 12;
            int rw = w - left - gap;
            int rx = x + left + gap;
            _memSpec.Bounds     = new Rectangle(x, y, left, 322);
            _memMods.Bounds     = new Rectangle(x, y + 334, left, 140);
            _gMem.Bounds        = new Rectangle(rx, y, 112, 112);
            _btnMemRun.Bounds   = new Rectangle(rx + 126, y + 14, 130, 34);
            _btnMemStop.Bounds  = new Rectangle(rx + 264, y + 14, 82, 34);
            _lblMemStage.Bounds = new Rectangle(rx, y + 120, rw, 20);
            _pbMem.Bounds       = new Rectangle(rx, y + 144, rw, 5);
            _memResult.Bounds   = new Rectangle(rx, y + 158, rw, 236);
            _pgMem.Inner.Height = Math.Max(620, y + 540);
        }

        /// <summary>
        /// Runs the memory benchmark on a background thread, sized from the report, and posts
        /// results back. The overview card is updated only when the run was not cancelled.
        /// </summary>
        private void RunMemBench()
        {
            if (_busy) return;
            _busy = true;
            _memCancel = false;
            _btnMemRun.Enabled = false;
            _btnMemStop.Enabled = true;
            _memResult.Clear();
            // Uses the report's thread count capped at 16, or the processor count when the report
            // has none.
            int threads = _r.Cpu.Threads > 0 ? Math.Min(_r.Cpu.Threads, 16) : Environment.ProcessorCount;
            long bytes = 160L * 1024 * 1024;
            // The buffer is 160 MiB but never more than a sixth of total memory: with 512 MiB
            // total it drops to about 85 MiB, while with 8 GiB the sixth is about 1365 MiB, so 160
            // stays.
            if (_r.Mem.Total > 0 && bytes > _r.Mem.Total / 6) bytes = _r.Mem.Total / 6;
            new System.Threading.Thread(() =>
            {
                try
                {
                    var bench = new MemBench();
                    bench.Progress = (pct, stage) => SafeInvoke(() =>
                    {
                        _pbMem.Value = pct;
                        _lblMemStage.Text = stage;
                        _statusPct = (int)pct;
                        _status = "内存测试中 · " + stage;
                    });
                    new System.Threading.Thread(() =>
                    {
                        while (!bench.Cancel && !_memCancel) System.Threading.Thread.Sleep(100);
                        bench.Cancel = true;
                    }) { IsBackground = true }.Start();
                    // Blocks this worker until the bandwidth run ends or the watcher cancels it.
                    MemScore ms = bench.Bandwidth(bytes, threads, true, _memSeconds);
                    bench.Cancel = true; // the run is over: this ends its stop watcher
                    SafeInvoke(() =>
                    {
                        _busy = false;
                        _btnMemRun.Enabled = true;
                        _btnMemStop.Enabled = false;
                        _statusPct = -1;
                        // A cancelled run resets the progress bar to 0 and still shows whatever
                        // the result object holds.
                        _pbMem.Value = ms.Aborted ? 0 : 100;
                        _lblMemStage.Text = ms.Aborted ? "已取消" : "测试完成";
                        _status = "内存测试完成";
                        _memResult.Set(ms);
                        _memLast = ms;
                        if (!ms.Aborted)
                        {
                            _rMem.Value = ms.Score.ToString();
                            _rMem.Sub = string.Format("读取 {0} GB/s · 延迟 {1:0.0} ns", ms.ReadGBs.ToString("0.0"), ms.LatencyNs);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Write("mem bench: " + ex);
                    SafeInvoke(() =>
                    {
                        _busy = false;
                        _btnMemRun.Enabled = true;
                        _btnMemStop.Enabled = false;
                        _statusPct = -1;
                        _status = "内存测试异常：" + ex.Message;
                    });
                }
            }) { IsBackground = true }.Start();
        }

        // ============================================================
        // 液晶面板页
        // ============================================================
        private void BuildLcd()
        {
            // Builds the LCD page: a panel info table, a heading, twelve pattern thumbnails, a
            // monitor picker, a key-help label and a button.
            _lcdInfo = new SectionCard { Title = "面板信息", AccentColor = Theme.Yellow };
            _pgLcd.Inner.Controls.Add(_lcdInfo);

            var section = new Label();
            section.AutoSize = true;
            section.Font = Theme.H3;
            section.ForeColor = Theme.Text;
            section.BackColor = Theme.Bg;
            section.Text = "选择测试图样（点击卡片进入全屏）";
            _pgLcd.Inner.Controls.Add(section);
            // The heading has no field; LayoutLcd finds it by this tag.
            section.Tag = "section";

            // Each row holds a title, the pattern key passed to LcdForm, and a short description.
            var patterns = new[]
            {
                new[] { "纯色",     "white",    "白 / 黑 / 红 / 绿 / 蓝" },
                new[] { "灰阶",     "gray32",   "32 级灰阶与渐变" },
                new[] { "渐变",     "gradient", "色彩过渡 / 色带" },
                new[] { "棋盘格",   "checker",  "1px 像素清晰度" },
                new[] { "几何网格", "grid",     "失真 / 聚焦 / 摩尔纹" },
                new[] { "文字清晰", "text",     "字号与字符锐度" },
                new[] { "响应时间", "move",     "运动拖影与过冲" },
                new[] { "像素漂移", "shift",    "1px 映射与坏列" },
                new[] { "坏点寻迹", "probe",    "全屏扫描亮点/暗点" },
                new[] { "漏光检测", "bleed",    "黑底白块看漏光" },
                new[] { "输出模式", "dpi",      "原生分辨率检查" },
                new[] { "自动巡演", "auto",     "按序播放全部图样" },
            };
            foreach (var p in patterns)
            {
                var thumb = new PatternThumb();
                thumb.Title = p[0];
                thumb.Key = p[1];
                thumb.Desc = p[2];
                // The handler reads the key from the clicked thumb rather than from the loop
                // variable.
                thumb.Click += (s, e) => LaunchLcd(((PatternThumb)s).Key);
                _pgLcd.Inner.Controls.Add(thumb);
                _thumbs.Add(thumb);
            }

            _cbMonitor = new ComboBox();
            _cbMonitor.DropDownStyle = ComboBoxStyle.DropDownList;
            _cbMonitor.FlatStyle = FlatStyle.Flat;
            _cbMonitor.BackColor = Theme.PanelAlt;
            _cbMonitor.ForeColor = Theme.Text;
            _cbMonitor.Font = Theme.Small;
            _pgLcd.Inner.Controls.Add(_cbMonitor);

            _lblLcdHint = new Label();
            _lblLcdHint.AutoSize = false;
            _lblLcdHint.Font = Theme.Small;
            _lblLcdHint.ForeColor = Theme.TextDim;
            _lblLcdHint.BackColor = Theme.Bg;
            _lblLcdHint.Text = "全屏操作：空格/→ 下一图样\u3000← 上一图样\u3000数字键 跳转\u3000A 自动播放\u3000F1 隐藏信息\u3000Esc 退出";
            _pgLcd.Inner.Controls.Add(_lblLcdHint);

            var btnExit = new FlatButton();
            btnExit.Text = "退出全屏测试";
            btnExit.Kind = FlatButton.Style.Ghost;
            btnExit.IconName = "stop";
            btnExit.Width = 150;
            btnExit.Click += (s, e) => CloseLcd();
            _pgLcd.Inner.Controls.Add(btnExit);
            // LayoutLcd looks this button up by name, since no field keeps it.
            btnExit.Name = "btnExitLcd";
        }

        /// <summary>
        /// Places the info card, the heading and the thumbnails in four columns. With w = 964 each
        /// thumb is (964 - 36) / 4 = 232 wide. Twelve thumbs give three rows, so the picker row
        /// sits at 16 + 230 + 3 x 106 = 564.
        /// </summary>
        private void LayoutLcd()
        {
            int x = ContentLeft, y = ContentTop, w = ContentWidth;
            int gap = 12;
            _lcdInfo.Bounds = new Rectangle(x, y, w, 190);
            foreach (Control c in _pgLcd.Inner.Controls)
                if (c.Tag != null && c.Tag.ToString() == "section")
                    c.Location = new Point(x + 2, y + 204);

            int cols = 4;
            int tw = (w - gap * (cols - 1)) / cols;
            int th = 94;
            int ty = y + 230;
            for (int i = 0; i < _thumbs.Count; i++)
            {
                int tx = x + i % cols * (tw + gap);
                int tyy = ty + i / cols * (th + gap);
                _thumbs[i].Bounds = new Rectangle(tx, tyy, tw, th);
            }
            // Ceiling division: 12 thumbs give 3 rows, and 13 would give 4.
            int rows = (_thumbs.Count + cols - 1) / cols;
            int by = ty + rows * (th + gap);
            _cbMonitor.Bounds = new Rectangle(x, by + 4, 260, 26);
            _lblLcdHint.Bounds = new Rectangle(x + 276, by + 2, w - 276 - 160, 30);
            // The Controls name indexer returns null when no control has this name, hence the
            // check.
            Control exit = _pgLcd.Inner.Controls["btnExitLcd"];
            if (exit != null)
                exit.Bounds = new Rectangle(x + w - 150, by, 150, 36);
            _pgLcd.Inner.Height = by + 80;
        }

        /// <summary>
        /// Only updates the status text, pointing the user to Esc inside the full-screen window;
        /// the main form keeps no reference to the LcdForm instances it opens.
        /// </summary>
        private void CloseLcd()
        {
            _status = "全屏测试窗口如未关闭，请按 Esc 退出";
            Invalidate();
        }

        /// <summary>
        /// Refills the picker from the report with name, resolution and a primary mark, and selects
        /// the first monitor when there is one.
        /// </summary>
        private void FillMonitorCombo()
        {
            _cbMonitor.Items.Clear();
            foreach (var m in _r.Monitors)
                _cbMonitor.Items.Add(string.Format("{0}  {1}x{2}{3}", m.Name, m.Width, m.Height, m.Primary ? " (主屏)" : ""));
            if (_cbMonitor.Items.Count > 0) _cbMonitor.SelectedIndex = 0;
        }

        /// <summary>
        /// Opens a full-screen pattern window on the picked monitor, falling back to index 0 when
        /// nothing is picked, and brings the main form back to the front when it closes.
        /// </summary>
        private void LaunchLcd(string key)
        {
            int index = _cbMonitor.SelectedIndex;
            if (index < 0) index = 0;
            var f = new LcdForm(index);
            f.RefreshHz = _r.MainGpu().Refresh;
            // The auto tour starts after Show, while a single pattern is chosen before Show so the
            // window opens on it.
            if (key == "auto")
            {
                f.Show(this);
                f.BeginAutoTour();
            }
            else
            {
                f.StartAt(key);
                f.Show(this);
            }
            f.FormClosed += (s, e) => Activate();
        }

        // ============================================================
        // 系统信息页
        // ============================================================
        private void BuildSys()
        {
            // Builds the system page: four info tables in a 2 x 2 grid, plus an export button and
            // its hint label.
            _sysOs    = new SectionCard { Title = "操作系统",    AccentColor = Theme.Accent };
            _sysBoard = new SectionCard { Title = "主板与 BIOS", AccentColor = Theme.Blue };
            _sysDisk  = new SectionCard { Title = "存储设备",    AccentColor = Theme.Green };
            _sysNet   = new SectionCard { Title = "网络与音频",  AccentColor = Theme.Purple };
            _pgSys.Inner.Controls.Add(_sysOs);
            _pgSys.Inner.Controls.Add(_sysBoard);
            _pgSys.Inner.Controls.Add(_sysDisk);
            _pgSys.Inner.Controls.Add(_sysNet);

            _btnExport = new FlatButton { Text = "导出检测报告", Kind = FlatButton.Style.Primary, IconName = "export", Width = 160 };
            _btnExport.Click += (s, e) => ExportReport();
            _pgSys.Inner.Controls.Add(_btnExport);

            _lblExport = new Label();
            _lblExport.AutoSize = true;
            _lblExport.Font = Theme.Tiny;
            _lblExport.ForeColor = Theme.TextMute;
            _lblExport.BackColor = Theme.Bg;
            _lblExport.Text = "报告为纯文本格式，包含本机所有硬件信息与测试结果";
            _pgSys.Inner.Controls.Add(_lblExport);
        }

        /// <summary>
        /// Places the four tables in two columns of (w - 12) / 2, which is 476 with w = 964, then
        /// the export row beneath, and repaints the overview and content hosts.
        /// </summary>
        private void LayoutSys()
        {
            int x = ContentLeft, y = ContentTop, w = ContentWidth;
            int gap = 12;
            int hw = (w - gap) / 2;
            _sysOs.Bounds    = new Rectangle(x, y, hw, 292);
            _sysBoard.Bounds = new Rectangle(x + hw + gap, y, hw, 292);
            _sysDisk.Bounds  = new Rectangle(x, y + 304, hw, 230);
            _sysNet.Bounds   = new Rectangle(x + hw + gap, y + 304, hw, 230);
            _btnExport.Bounds = new Rectangle(x, y + 548, 156, 34);
            _lblExport.Location = new Point(x + 168, y + 558);
            _pgSys.Inner.Height = y + 600;
            _pgOverview.Inner.Invalidate(true);
            _content.Invalidate(true);
        }

        /// <summary>
        /// Asks for a file name, then writes a plain-text report built from the same row builders
        /// the pages use, plus per-GPU and per-module lines and whichever benchmark results exist.
        /// The file is written as UTF-8, and an error is shown in a message box.
        /// </summary>
        private void ExportReport()
        {
            var dlg = new SaveFileDialog();
            dlg.Filter = "文本文件 (*.txt)|*.txt|所有文件 (*.*)|*.*";
            // The default file name carries the current date and time, so repeated exports do not
            // collide.
            dlg.FileName = string.Format("硬件检测报告_{0:yyyyMMdd_HHmmss}.txt", DateTime.Now);
            dlg.Title = "导出检测报告";
            // Cancelling the dialog writes nothing.
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("============================================================");
                sb.AppendLine("              硬件检测工具");
                sb.AppendLine("============================================================");
                sb.AppendLine("生成时间: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sb.AppendLine("主机名称: " + _r.Os.Host);
                sb.AppendLine("登录用户: " + _r.Os.User);
                sb.AppendLine();

                sb.AppendLine("[操作系统]");
                AppendRows(sb, BuildOsRows());
                sb.AppendLine();

                sb.AppendLine("[CPU 处理器]");
                AppendRows(sb, BuildCpuRows());
                sb.AppendLine();

                sb.AppendLine("[显卡]");
                // Lists every GPU in the report, not only the main one shown on the GPU page.
                foreach (var g in _r.Gpus)
                {
                    sb.AppendLine("  设备: " + g.Name);
                    sb.AppendLine("  显存: " + (g.Vram > 0 ? Fmt.Bytes(g.Vram) : "—"));
                    sb.AppendLine("  驱动: " + g.DriverVersion + "  (" + g.DriverDate + ")");
                    sb.AppendLine();
                }

                sb.AppendLine("[内存]");
                AppendRows(sb, BuildMemRows());
                foreach (var m in _r.Mem.Modules)
                    sb.AppendLine(string.Format("  {0}: {1} {2} {3} @ {4} MT/s", m.Slot, Fmt.Bytes(m.Capacity), m.Type, m.Manufacturer, m.ConfiguredSpeed));
                sb.AppendLine();

                sb.AppendLine("[显示器]");
                AppendRows(sb, BuildLcdRows());
                sb.AppendLine();

                sb.AppendLine("[主板 / BIOS]");
                AppendRows(sb, BuildBoardRows());
                sb.AppendLine();

                sb.AppendLine("[存储]");
                AppendRows(sb, BuildDiskRows());
                sb.AppendLine();

                sb.AppendLine("[网络 / 音频]");
                AppendRows(sb, BuildNetRows());
                sb.AppendLine();

                sb.AppendLine("[测试结果]");
                // A result line appears only for benchmarks that have finished at least once this
                // session.
                if (_lastSingle != null)
                    sb.AppendLine(string.Format("  CPU 单核: {0} 分  (整数 {1:0} / 浮点 {2:0} Mops)", _lastSingle.Score, _lastSingle.IntMops, _lastSingle.FloatMops));
                if (_lastMulti != null)
                    sb.AppendLine(string.Format("  CPU 多核: {0} 分  加速比 {1:0.00}x", _lastMulti.Score, _lastMulti.MopsSpeedupSafe(_lastSingle)));
                if (_diskLast != null)
                    sb.AppendLine(string.Format("  硬盘: 顺序读 {0:0.0} / 写 {1:0.0} MB/s, 4K 随机读 {2:0} IOPS, 得分 {3}",
                        _diskLast.SeqReadMBs, _diskLast.SeqWriteMBs, _diskLast.RndReadIOPS, _diskLast.Score));
                if (_memLast != null)
                    sb.AppendLine(string.Format("  内存: 读取 {0:0.00} GB/s  拷贝 {1:0.00} GB/s  写入 {2:0.00} GB/s  延迟 {3:0.0} ns  稳定性错误 {4}",
                        _memLast.ReadGBs, _memLast.CopyGBs, _memLast.FillGBs, _memLast.LatencyNs, _memLast.StabilityErrors));
                sb.AppendLine();
                sb.AppendLine("------------------------------------------------------------");
                sb.AppendLine("本报告由 硬件检测工具 生成，数据来源 WMI / 注册表 / 性能计数器。");

                // Encoding.UTF8 writes a byte-order mark, which helps plain-text viewers read the
                // Chinese labels correctly.
                File.WriteAllText(dlg.FileName, sb.ToString(), Encoding.UTF8);
                _lblExport.Text = "已导出：" + dlg.FileName;
                _status = "报告已导出";
            }
            catch (Exception e)
            {
                MessageBox.Show(this, "导出失败：" + e.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ============================================================
        // 信息行
        // ============================================================
        private static void AppendRows(System.Text.StringBuilder sb, List<KeyValuePair<string, string>> rows)
        {
            // Writes each row indented by two spaces, with the key left-aligned and padded to 14
            // characters.
            foreach (var r in rows)
                sb.AppendLine(string.Format("  {0,-14}{1}", r.Key, r.Value));
        }

        /// <summary>
        /// CPU spec rows for both the CPU page and the report; empty codename, socket, process,
        /// iGPU and identifier show a dash, and so does a TDP of zero.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildCpuRows()
        {
            var c = _r.Cpu;
            return new List<KeyValuePair<string, string>> {
                Kv("名称", c.Name), Kv("厂商", c.Vendor), Kv("代号", c.Codename.Length>0?c.Codename:"—"),
                Kv("插槽", c.Socket.Length>0?c.Socket:"—"), Kv("核心 / 线程", string.Format("{0} 核 / {1} 线程", c.Cores, c.Threads)),
                Kv("基准频率", Fmt.Clock(c.BaseMHz)), Kv("最大频率", Fmt.Clock(c.MaxMHz)),
                Kv("二级缓存", Fmt.Cache(c.L2)), Kv("三级缓存", Fmt.Cache(c.L3)),
                Kv("制程工艺", c.Process.Length>0?c.Process:"—"), Kv("热设计功耗", c.Tdp>0?c.Tdp+" W":"—"),
                Kv("集成显卡", c.Igpu.Length>0?c.Igpu:"—"), Kv("指令集", c.Identifier.Length>0?c.Identifier:"—"),
            };
        }
        /// <summary>
        /// GPU rows for the main GPU. Spec rows are added only when a known spec matched, and a
        /// line listing the other cards only when there is more than one.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildGpuRows()
        {
            var g = _r.MainGpu();
            var rows = new List<KeyValuePair<string, string>> {
                Kv("名称", g.Name.Length>0?g.Name:"—"), Kv("厂商", g.Vendor.Length>0?g.Vendor:"—"),
                Kv("设备 ID", g.VendorId.Length>0?g.VendorId+":"+g.DeviceId:"—"),
                Kv("显存容量", g.Vram>0?Fmt.Bytes(g.Vram):"—"), Kv("显存类型", g.MemoryType.Length>0?g.MemoryType:"—"),
                Kv("驱动版本", g.DriverVersion.Length>0?g.DriverVersion:"—"),
                Kv("驱动日期", g.DriverDate.Length>0?g.DriverDate:"—"),
                Kv("当前分辨率", g.Width>0?string.Format("{0} x {1} @ {2} Hz", g.Width, g.Height, g.Refresh):"—"),
                Kv("设备状态", g.Status.Length>0?g.Status:"正常"),
            };
            if (g.Spec != null)
            {
                rows.Add(Kv("架构", g.Spec.Architecture + (g.Spec.Process.Length>0 ? " · "+g.Spec.Process : "")));
                rows.Add(Kv("流处理器", g.Spec.Shaders > 0 ? g.Spec.Shaders.ToString() : "—"));
                rows.Add(Kv("显存位宽", g.Spec.BusWidth > 0 ? g.Spec.BusWidth + " bit" : "—"));
                rows.Add(Kv("核心频率", Fmt.ClockMHz(g.Spec.CoreMHz) + (g.Spec.BoostMHz > 0 ? " / " + Fmt.ClockMHz(g.Spec.BoostMHz) : "")));
                rows.Add(Kv("显存频率", g.Spec.MemoryMHz > 0 ? Fmt.ClockMHz(g.Spec.MemoryMHz) : "—"));
                // Bandwidth is MemoryMHz x 2 x bus width / 8 / 1000: 1750 MHz on a 256-bit bus
                // gives 1750 x 2 x 256 / 8 / 1000 = 112.0 GB/s. It is shown only when both inputs
                // are positive.
                if (g.Spec.BusWidth > 0 && g.Spec.MemoryMHz > 0)
                    rows.Add(Kv("显存带宽", (g.Spec.MemoryMHz * 2.0 * g.Spec.BusWidth / 8.0 / 1000.0).ToString("0.0") + " GB/s"));
                rows.Add(Kv("DirectX", g.Spec.DirectX.Length>0?g.Spec.DirectX:"—"));
                rows.Add(Kv("TDP", g.Spec.Tdp>0?g.Spec.Tdp+" W":"—"));
            }
            // The other cards are compared by reference, joined with full-width semicolons, and
            // the trailing separator is trimmed.
            if (_r.Gpus.Count > 1)
            {
                string others = "";
                foreach (var o in _r.Gpus)
                    if (!ReferenceEquals(o, g)) others += o.Name + "；";
                rows.Add(Kv("其它显卡", others.TrimEnd('；')));
            }
            return rows;
        }
        private List<KeyValuePair<string, string>> BuildMemRows()
        {
            var m = _r.Mem;
            // "Installed" falls back to the total when the report has no installed figure. The
            // channel label only counts modules, so two or more modules read as dual or multi
            // channel.
            return new List<KeyValuePair<string, string>> {
                Kv("总容量", Fmt.Bytes(m.Total)), Kv("已安装", Fmt.Bytes(m.Installed>0?m.Installed:m.Total)),
                Kv("可用容量", Fmt.Bytes(m.Available)), Kv("内存类型", m.Type.Length>0?m.Type:"—"),
                Kv("频率", m.Speed.Length>0?m.Speed+" MT/s":"—"), Kv("插槽使用", string.Format("{0} / {1}", m.Modules.Count, m.Slots)),
                Kv("最大支持", m.MaxCapacity>0?Fmt.Bytes(m.MaxCapacity):"—"),
                Kv("通道模式", m.Modules.Count>=2?"双通道 / 多通道":"单通道"),
            };
        }
        /// <summary>
        /// One row per module keyed by slot; the configured speed is used when non-zero, otherwise
        /// the rated speed. With no modules a single placeholder row keeps the table from being
        /// empty.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildModuleRows()
        {
            var rows = new List<KeyValuePair<string, string>>();
            foreach (var m in _r.Mem.Modules)
            {
                string desc = string.Format("{0} {1} {2} @ {3} MT/s", Fmt.Bytes(m.Capacity), m.Type, m.Manufacturer,
                    m.ConfiguredSpeed > 0 ? m.ConfiguredSpeed : m.Speed);
                rows.Add(Kv(m.Slot, desc));
            }
            if (rows.Count == 0) rows.Add(Kv("内存条", "未读取到 SPD 信息"));
            return rows;
        }
        /// <summary>
        /// Detailed storage rows: five per physical disk followed by one per volume, or a single
        /// placeholder when both lists are empty.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildDiskInfoRows()
        {
            var rows = new List<KeyValuePair<string, string>>();
            foreach (var d in _r.Disks)
            {
                rows.Add(Kv(d.Kind, d.Model));
                rows.Add(Kv("容量", Fmt.Bytes(d.Size)));
                rows.Add(Kv("接口", d.Interface));
                rows.Add(Kv("固件", d.Firmware.Length>0?d.Firmware:"—"));
                rows.Add(Kv("序列号", d.Serial.Length>0?d.Serial:"—"));
            }
            foreach (var v in _r.Volumes)
                rows.Add(Kv("分区 " + v.Id, string.Format("{0} · {1} 可用 / {2}", v.Label, Fmt.Bytes(v.Free), Fmt.Bytes(v.Size))));
            if (rows.Count == 0) rows.Add(Kv("存储设备", "未检测到"));
            return rows;
        }
        /// <summary>
        /// Operating system rows; empty values become dashes through Kv.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildOsRows()
        {
            var o = _r.Os;
            return new List<KeyValuePair<string, string>> {
                Kv("操作系统", o.Caption), Kv("版本号", o.Version), Kv("系统架构", o.Arch),
                Kv("内部版本", o.Build), Kv("安装日期", o.InstallDate), Kv("启动时间", o.BootDate),
                Kv("已运行", Fmt.Uptime(o.Uptime)), Kv("计算机名", o.Host), Kv("当前用户", o.User),
            };
        }
        /// <summary>
        /// Board and BIOS rows; the system model joins vendor and model and trims the space left
        /// when either part is empty.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildBoardRows()
        {
            var b = _r.Board;
            return new List<KeyValuePair<string, string>> {
                Kv("主板厂商", b.Manufacturer), Kv("主板型号", b.Product), Kv("主板版本", b.Version.Length>0?b.Version:"—"),
                Kv("BIOS 厂商", b.BiosVendor), Kv("BIOS 版本", b.BiosVersion.Length>0?b.BiosVersion:"—"),
                Kv("BIOS 日期", b.BiosDate.Length>0?b.BiosDate:"—"), Kv("SMBIOS", b.Smbios.Length>0?b.Smbios:"—"),
                Kv("系统型号", (b.SystemVendor+" "+b.SystemModel).Trim()), Kv("系统序列号", b.SystemSerial.Length>0?b.SystemSerial:"—"),
            };
        }
        /// <summary>
        /// Compact storage rows for the system page and the report: one line per disk and one per
        /// volume with free space, size and file system.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildDiskRows()
        {
            var rows = new List<KeyValuePair<string, string>>();
            foreach (var d in _r.Disks)
                rows.Add(Kv(d.Kind, string.Format("{0}  {1}  {2}", d.Model, Fmt.Bytes(d.Size), d.Interface)));
            foreach (var v in _r.Volumes)
                rows.Add(Kv("分区 " + v.Id, string.Format("{0}  {1} / {2} 可用  {3}", v.Label, Fmt.Bytes(v.Free), Fmt.Bytes(v.Size), v.Fs)));
            if (rows.Count == 0) rows.Add(Kv("存储设备", "未检测到"));
            return rows;
        }
        /// <summary>
        /// Network adapters first, with speed left blank when zero, then sound devices under an
        /// empty key, then a battery row when the report has a non-negative battery percentage.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildNetRows()
        {
            var rows = new List<KeyValuePair<string, string>>();
            foreach (var n in _r.Nets)
                rows.Add(Kv("网卡", string.Format("{0}  {1}  {2}", n.Name,
                    n.Speed > 0 ? Fmt.Speed(n.Speed) : "", n.Ip)));
            foreach (var s in _r.Sound) rows.Add(Kv("", s));
            if (_r.BatteryPercent >= 0)
                rows.Add(Kv("电池", string.Format("{0}  {1}%", _r.BatteryName, _r.BatteryPercent)));
            if (rows.Count == 0) rows.Add(Kv("网络 / 音频", "未检测到"));
            return rows;
        }
        /// <summary>
        /// One row per monitor keyed by its name; manufacture year and week and the serial are
        /// appended only when present.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildLcdRows()
        {
            var rows = new List<KeyValuePair<string, string>>();
            foreach (var m in _r.Monitors)
            {
                string desc = string.Format("{0} x {1}", m.Width, m.Height);
                if (m.Year > 0) desc += string.Format("  ·  {0} 年第 {1} 周", m.Year, m.Week);
                if (m.Serial.Length > 0) desc += "  ·  SN " + m.Serial;
                rows.Add(Kv(m.Name, desc));
            }
            if (rows.Count == 0) rows.Add(Kv("显示器", "未检测到"));
            return rows;
        }
        /// <summary>
        /// Null or whitespace-only values become a dash, so every table and report line shows
        /// something; for example "  " turns into "—".
        /// </summary>
        private static KeyValuePair<string, string> Kv(string k, string v)
        {
            if (v == null) v = "—";
            if (v.Trim().Length == 0) v = "—";
            return new KeyValuePair<string, string>(k, v);
        }

        // ============================================================
        // UI 定时刷新
        // ============================================================
        private void UiTick()
        {
            // Runs every 100 ms on the UI thread. It repaints the status bar, then, once sensors
            // exist, takes one snapshot and refreshes only the selected page's live controls.
            if (_statusBar != null) _statusBar.Invalidate();
            if (_sensors == null) return;
            _snap = _sensors.Snapshot();

            string page = _nav.Selected;
            if (page == "cpu")
            {
                _gCpu.Set(_snap.CpuLoad);
                double f = _snap.CpuMHz;
                // With no measured clock the frequency is estimated from load: base 2000 MHz, max
                // 4000 MHz and 50% load give 2000 + 2000 x 0.5 = 3000 MHz. With no max clock or
                // zero load it uses the base clock.
                if (f <= 0) f = _r.Cpu.MaxMHz > 0 && _snap.CpuLoad > 0
                    ? _r.Cpu.BaseMHz + (_r.Cpu.MaxMHz - _r.Cpu.BaseMHz) * (_snap.CpuLoad / 100.0)
                    : _r.Cpu.BaseMHz;
                if (f > 0)
                {
                    // The gauge fill is the clock as a share of the max clock, capped at 100: 3000
                    // of 4000 gives 75. When the max is unknown the divisor becomes 1 and the cap
                    // yields 100.
                    _gFreq.Value = Math.Min(100, f / Math.Max(1, _r.Cpu.MaxMHz) * 100.0);
                    _gFreq.ValueText = Fmt.ClockMHz(f);
                }
                // The chart gets a point about once a second; at 100 ms ticks the 900 ms check
                // passes on roughly every tenth tick.
                if ((DateTime.Now - _lastSensorPaint).TotalMilliseconds > 900)
                {
                    _chartCpu.Push((float)_snap.CpuLoad);
                    _lastSensorPaint = DateTime.Now;
                }
            }
            else if (page == "gpu")
            {
                // A negative GPU load means the counter is unavailable, so the gauge shows N/A
                // instead of a value.
                if (_snap.GpuLoad >= 0) _gGpu.Set(_snap.GpuLoad);
                else _gGpu.ValueText = "N/A";
            }
            else if (page == "mem")
            {
                _gMem.Set(_snap.MemLoad);
                _gMem.ValueText = _snap.MemLoad.ToString("0") + "%";
            }
            else if (page == "overview")
            {
                // Reapplies the report to the cards, then replaces the memory card's free figure
                // with live data: 16 GiB total and 10 GiB used show 6 GiB free. When the snapshot
                // has no total, the report's figure is used.
                ApplyOverviewCards();
                // 概览页内存卡片实时刷新可用容量
                _cMem.Sub = string.Format("{0} {1}  ·  {2} 条  ·  可用 {3}",
                    _r.Mem.Type.Length > 0 ? _r.Mem.Type : "内存",
                    _r.Mem.Speed.Length > 0 ? _r.Mem.Speed + " MT/s" : "",
                    _r.Mem.Modules.Count,
                    Fmt.Bytes(_snap.MemTotal > 0 ? _snap.MemTotal - _snap.MemUsed : _r.Mem.Available));
                // 下方传感器条
                UpdateOverviewStrip();
                // Keeps the CPU card from appearing blank when the report had no CPU name.
                if (_cCpu.Value.Length == 0) _cCpu.Value = "—";
            }
            else if (page == "monitor")
            {
                UpdateMonitorPage();
            }
        }

        /// <summary>
        /// Copies the current snapshot into one set of five tiles; the overview strip and the
        /// monitor page share this code so both show the same values and colours.
        /// </summary>
        private void ApplyTiles(ReadoutTile tCpu, ReadoutTile tGpu, ReadoutTile tMem, ReadoutTile tDisk, ReadoutTile tNet)
        {
            tCpu.Value = _snap.CpuLoad.ToString("0"); tCpu.Unit = "%"; tCpu.Percent = _snap.CpuLoad;
            tCpu.Sub = _snap.CpuMHz > 0 ? Fmt.ClockMHz(_snap.CpuMHz) : "—";
            // CPU turns red above 85% and yellow above 60%.
            tCpu.Tint = _snap.CpuLoad > 85 ? Theme.Red : _snap.CpuLoad > 60 ? Theme.Yellow : Theme.Accent;
            if (_snap.GpuLoad >= 0)
            {
                tGpu.Value = _snap.GpuLoad.ToString("0"); tGpu.Unit = "%"; tGpu.Percent = _snap.GpuLoad;
                tGpu.Sub = "3D / 计算引擎";
            }
            else { tGpu.Value = "N/A"; tGpu.Unit = ""; tGpu.Percent = -1; tGpu.Sub = "计数器不可用"; }
            // An unavailable GPU counter, stored as a negative load, falls through to the green
            // tint.
            tGpu.Tint = _snap.GpuLoad > 85 ? Theme.Red : _snap.GpuLoad > 60 ? Theme.Yellow : Theme.Green;
            // Memory is red above 85% and yellow above 70%; the byte text has its space removed to
            // fit the tile.
            tMem.Value = Fmt.Bytes(_snap.MemUsed).Replace(" ", ""); tMem.Unit = ""; tMem.Percent = _snap.MemLoad;
            tMem.Sub = _snap.MemLoad.ToString("0") + "%";
            tMem.Tint = _snap.MemLoad > 85 ? Theme.Red : _snap.MemLoad > 70 ? Theme.Yellow : Theme.Purple;
            tDisk.Value = (_snap.DiskReadMBs + _snap.DiskWriteMBs).ToString("0.0"); tDisk.Unit = "MB/s";
            // The disk bar treats 500 MB/s as full: 250 MB/s combined read and write gives 50.
            tDisk.Percent = Math.Min(100, (_snap.DiskReadMBs + _snap.DiskWriteMBs) / 5.0);
            tDisk.Sub = string.Format("{0:0.0}/{1:0.0}", _snap.DiskReadMBs, _snap.DiskWriteMBs);
            tDisk.Tint = Theme.Blue;
            tNet.Value = (_snap.NetDownMBs + _snap.NetUpMBs).ToString("0.00"); tNet.Unit = "MB/s";
            // The network bar treats 125 MB/s as full: 10 MB/s gives 8.
            tNet.Percent = Math.Min(100, (_snap.NetDownMBs + _snap.NetUpMBs) / 1.25);
            tNet.Sub = string.Format("{0:0.00}/{1:0.00}", _snap.NetDownMBs, _snap.NetUpMBs);
            tNet.Tint = Theme.Yellow;
            foreach (var t in new[] { tCpu, tGpu, tMem, tDisk, tNet }) t.Invalidate();
        }

        private void UpdateOverviewStrip()
        {
            ApplyTiles(_ovCpu, _ovGpu, _ovMem, _ovDisk, _ovNet);
        }

        /// <summary>
        /// Refreshes the monitor tiles on every tick, but adds sparkline points only about every
        /// 700 ms, the first 100 ms tick past the 600 ms throttle.
        /// </summary>
        private void UpdateMonitorPage()
        {
            ApplyTiles(_roCpu, _roGpu, _roMem, _roDisk, _roNet);
            if ((DateTime.Now - _lastSensorPaint).TotalMilliseconds > 600)
            {
                _lastSensorPaint = DateTime.Now;
                _spCpu.Push(_snap.CpuLoad); _spCpu.CurrentText = _snap.CpuLoad.ToString("0");
                // The GPU line gets no point while the counter is unavailable, so its history
                // shows only real readings.
                if (_snap.GpuLoad >= 0) { _spGpu.Push(_snap.GpuLoad); _spGpu.CurrentText = _snap.GpuLoad.ToString("0"); }
                _spMem.Push(_snap.MemLoad); _spMem.CurrentText = _snap.MemLoad.ToString("0");
                double dt = _snap.DiskReadMBs + _snap.DiskWriteMBs;
                _spDisk.Push(dt); _spDisk.CurrentText = dt.ToString("0.0");
                double nt = _snap.NetDownMBs + _snap.NetUpMBs;
                _spNet.Push(nt); _spNet.CurrentText = nt.ToString("0.00");
            }
        }

        // ============================================================
        // 关闭
        // ============================================================
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stops the sensors and the UI timer before the form goes away, so no tick runs
            // against disposed controls; the collection and benchmark threads are background
            // threads and do not hold the process open.
            if (_sensors != null) _sensors.Stop();
            if (_uiTimer != null) _uiTimer.Stop();
            base.OnFormClosing(e);
        }
    }
}
