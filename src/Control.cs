/*
 * Owner-drawn WinForms controls for dashboard cards and for the CPU, GPU and memory result panels,
 * all painted through the shared Draw helpers with Theme colors and fonts. Each control turns on
 * user-painted, double-buffered styles, keeps its data in fields, and calls Invalidate when that
 * data changes, so OnPaint rebuilds the whole picture each time. The cards take text through
 * Value/Sub properties. The result boxes take score objects through Set/Clear methods and show a
 * centered placeholder while nothing is set. Every OnPaint draws the card background first, then
 * the header, then the content, so later drawing lands on top.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HwTest
{
    // 概览小卡（可点击导航）
    public class OverviewCard : Control
    {
        /// <summary>
        /// Starts as an empty string rather than null, so a fresh card paints blank text.
        /// </summary>
        private string _value = "";
        private string _sub = "";
        private bool _hover;
        /// <summary>
        /// Compares before assigning, so setting the same text again causes no repaint.
        /// </summary>
        public string Value { get { return _value; } set { if (_value != value) { _value = value; Invalidate(); } } }
        public string Sub { get { return _sub; } set { if (_sub != value) { _sub = value; Invalidate(); } } }
        /// <summary>
        /// Title, Icon and Tint are plain fields with no Invalidate. A change made after the card
        /// is shown appears only on the next repaint triggered by something else.
        /// </summary>
        public string Title = "";
        public string Icon = "cpu";
        public System.Drawing.Color Tint = Theme.Accent;

        public OverviewCard()
        {
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer puts all drawing in
            // OnPaint on an off-screen buffer. ResizeRedraw is needed because the layout depends
            // on Width and Height.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// The hover flag is read only in OnPaint, where it switches CardBg's highlight. The
        /// Invalidate call makes the change show at once.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            // One pixel smaller than the control, so a border stroked on the right and bottom
            // edges stays inside the client area.
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            // Next, a 4 px accent bar gets a vertical gradient from Tint to a faint Tint. Its
            // brush height is clamped to at least 1 because LinearGradientBrush rejects a
            // zero-height rectangle.
            Draw.CardBg(g, r, Theme.Card, Theme.Border, _hover);

            // 左侧色条
            using (GraphicsPath bar = Draw.RoundRect(new Rectangle(0, 0, 4, Height - 1), 4))
            using (LinearGradientBrush lb = new LinearGradientBrush(new Rectangle(0, 0, 4, Math.Max(1, Height)), Tint, Draw.Alpha(Tint, 40), LinearGradientMode.Vertical))
                g.FillPath(lb, bar);

            // 图标
            Rectangle ic = new Rectangle(16, 13, 26, 26);
            // The icon tile is a 26x26 rounded square at (16,13), filled with a translucent Tint.
            using (GraphicsPath p = Draw.RoundRect(ic, 6))
            using (SolidBrush b = new SolidBrush(Draw.Alpha(Tint, 30)))
                g.FillPath(b, p);
            // The glyph is inset 6 px on every side, giving a 14x14 box centered in the 26x26
            // tile.
            Draw.Icon(g, Icon, new Rectangle(ic.X + 6, ic.Y + 6, 14, 14), Tint);

            // The title sits at x=50, just right of the icon tile, which ends at x=42.
            Draw.Text(g, Title, Theme.Tiny, Theme.TextDim, 50, 16);
            // Value and Sub get 16 px margins on both sides (Width-32) and are cut with an
            // ellipsis when too long. Sub is anchored 23 px above the bottom edge, so it follows
            // the card height.
            Draw.Ellipsis(g, Value, Theme.H3, Theme.Text, new Rectangle(16, 44, Width - 32, 24));
            Draw.Ellipsis(g, Sub, Theme.Tiny, Theme.TextMute, new Rectangle(16, Height - 23, Width - 32, 16));
        }
    }

    // 性能测试卡（点击进入）
    public class ResCard : Control
    {
        /// <summary>
        /// "—" is the untested placeholder; OnPaint compares against this exact string.
        /// </summary>
        private string _value = "—";
        /// <summary>
        /// The default sub-label means "not yet tested" and stays until a caller replaces it.
        /// </summary>
        private string _sub = "尚未测试";
        public string Value { get { return _value; } set { if (_value != value) { _value = value; Invalidate(); } } }
        public string Sub { get { return _sub; } set { if (_sub != value) { _sub = value; Invalidate(); } } }
        public string Title = "";
        /// <summary>
        /// An empty Unit hides the unit label altogether.
        /// </summary>
        public string Unit = "";
        public System.Drawing.Color Tint = Theme.Accent;

        public ResCard()
        {
            // Unlike OverviewCard, this card sets no hand cursor and keeps no hover state, so
            // CardBg is always drawn without the highlight.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Draw.CardBg(g, r, Theme.Card, Theme.Border, false);

            Draw.Text(g, Title, Theme.Tiny, Theme.TextDim, 14, 9);
            // Values longer than three characters are colored with Tint, and shorter ones use the
            // normal text color. For example, "—" or "85" stays plain, while "1234" is tinted.
            Draw.Text(g, Value, Theme.NumMid, Value.Length > 3 ? Tint : Theme.Text, 12, 24);
            // 单位贴在数值后面
            if (Unit.Length > 0 && Value != "—")
            {
                // The unit follows the value by measuring the value in the same font. For a
                // measured width of 40.6, the x is (int)(12+40.6)+4 = 52+4 = 56.
                SizeF vs = g.MeasureString(Value, Theme.NumMid);
                Draw.Text(g, Unit, Theme.Tiny, Theme.TextMute, (int)(12 + vs.Width) + 4, 34);
            }
            Draw.Text(g, Sub, Theme.Tiny, Theme.TextMute, 14, 60);
            // The chevron is 8x12, sits 22 px from the right edge, and is centered vertically by
            // Height/2 - 6.
            Draw.Chevron(g, new Rectangle(Width - 22, Height / 2 - 6, 8, 12), Theme.TextMute, true);
        }
    }

    // 简单进度条
    public class ProgressBarEx : Control
    {
        /// <summary>
        /// Holds a percentage that the setter always keeps within 0..100.
        /// </summary>
        private double _v; // 0..100
        /// <summary>
        /// Clamps the input, so 130 becomes 100 and -5 becomes 0. It repaints on every set, even
        /// when the value is unchanged.
        /// </summary>
        public double Value { get { return _v; } set { _v = Math.Max(0, Math.Min(100, value)); Invalidate(); } }

        public ProgressBarEx()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
            // Defaults to a 6 px tall bar. Callers can still change Height afterwards.
            Height = 6;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Uses the full client rectangle with no one-pixel inset and no quality setup, unlike
            // the card controls.
            Draw.Progress(g, new Rectangle(0, 0, Width, Height), _v, Theme.Accent);
        }
    }

    // CPU 结果展示
    public class CpuResultBox : Control
    {
        /// <summary>
        /// Either score may be null. OnPaint draws a row only for each one that is present.
        /// </summary>
        private CpuScore _single, _multi;
        public CpuResultBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
        }
        /// <summary>
        /// Clearing both scores brings back the "not yet run" placeholder.
        /// </summary>
        public void Clear() { _single = null; _multi = null; Invalidate(); }
        public void SetSingle(CpuScore s) { _single = s; Invalidate(); }
        /// <summary>
        /// Also replaces the single-core score, so the speedup is computed against the single
        /// result supplied with this multi-core result. Passing null for single removes the
        /// single-core row and shows a speedup of 0.
        /// </summary>
        public void SetMulti(CpuScore m, CpuScore single) { _multi = m; _single = single; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Draw.CardBg(g, r, Theme.Panel, Theme.Border, false);
            Draw.Text(g, "跑分结果", Theme.H3, Theme.Text, 16, 14);
            Draw.Separator(g, 16, Width - 16, 38, Theme.Border);

            if (_single == null && _multi == null)
            {
                Draw.TextCenter(g, "尚未运行测试", Theme.Small, Theme.TextMute, new Rectangle(0, 50, Width, Height - 60));
                return;
            }
            // A vertical cursor that each present section moves down 54 px. With only a multi-core
            // score, that row starts at y=50.
            int y = 50;
            if (_single != null)
            {
                Draw.Text(g, "单核", Theme.Small, Theme.TextDim, 18, y + 4);
                Draw.Text(g, _single.Score + " 分", Theme.H2, Theme.Accent, 74, y);
                Draw.Text(g, string.Format("整数 {0:0} / 浮点 {1:0} Mops · {2:0.00}s", _single.IntMops, _single.FloatMops, _single.Seconds), Theme.Tiny, Theme.TextMute, 74, y + 26);
                y += 54;
            }
            if (_multi != null)
            {
                Draw.Text(g, "多核", Theme.Small, Theme.TextDim, 18, y + 4);
                Draw.Text(g, _multi.Score + " 分", Theme.H2, Theme.Green, 74, y);
                double speedup = 0;
                // The speedup is the multi-core MultiMops divided by the single-core SingleMops,
                // guarded against zero or negative values. For example, 8000/1000 shows 8.00x, and
                // with no single result it shows 0.00x.
                if (_single != null && _single.SingleMops > 0 && _multi.MultiMops > 0)
                    speedup = _multi.MultiMops / _single.SingleMops;
                string sp = string.Format("{0} 线程 · 加速比 {1:0.00}x · {2:0.00}s", _multi.Threads, speedup, _multi.Seconds);
                Draw.Text(g, sp, Theme.Tiny, Theme.TextMute, 74, y + 26);
                y += 54;
                // 性能等级进度
                int bw = Width - 100;
                // The grade bar runs from x=76 and is Width-100 wide. The grade text is drawn
                // below it.
                Draw.Text(g, "性能等级", Theme.Tiny, Theme.TextDim, 18, y + 2);
                // A score of 1000 or more fills the bar. For example, 650 gives 65% and 1500 is
                // capped at 100.
                double pct = Math.Min(100, _multi.Score / 10.0);
                Draw.Progress(g, new Rectangle(76, y + 6, bw, 6), pct, Theme.Green);
                Draw.Text(g, _multi.Grade, Theme.Tiny, Theme.Green, 18, y + 18);
            }
        }
    }

    public static class CpuScoreExt
    {
        /// <summary>
        /// Applies the same guard as CpuResultBox's inline speedup. Because it is an extension
        /// method it can be called on a null score, and it returns 0 for null arguments or
        /// non-positive Mops.
        /// </summary>
        public static double MopsSpeedupSafe(this CpuScore m, CpuScore single)
        {
            if (m == null || single == null || single.SingleMops <= 0 || m.MultiMops <= 0) return 0;
            return m.MultiMops / single.SingleMops;
        }
    }

    // 显卡结果展示
    public class GpuResultBox : Control
    {
        private GpuFrame _f;
        /// <summary>
        /// Width, height and load level are only displayed. Clear leaves them as they are, but they
        /// are ignored while _f is null.
        /// </summary>
        private int _w, _h, _level;
        public GpuResultBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
        }
        public void Clear() { _f = null; Invalidate(); }
        public void Set(GpuFrame f, int w, int h, int level) { _f = f; _w = w; _h = h; _level = level; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Draw.CardBg(g, r, Theme.Panel, Theme.Border, false);
            Draw.Text(g, "测试结果", Theme.H3, Theme.Text, 16, 14);
            Draw.Separator(g, 16, Width - 16, 38, Theme.Border);

            if (_f == null)
            {
                Draw.TextCenter(g, "选择负载等级后点击「开始显卡测试」", Theme.Small, Theme.TextMute, new Rectangle(0, 45, Width, Height - 55));
                return;
            }
            int y = 50;
            Draw.Text(g, "平均帧率", Theme.Small, Theme.TextDim, 18, y);
            // The "FPS" label is placed by measuring the same "0.0"-formatted string in the same
            // font, plus a 6 px gap.
            Draw.Text(g, _f.Fps.ToString("0.0"), Theme.NumMid, Theme.Green, 110, y - 8);
            Draw.Text(g, "FPS", Theme.Small, Theme.TextMute, 110 + (int)g.MeasureString(_f.Fps.ToString("0.0"), Theme.NumMid).Width + 6, y + 6);
            y += 36;
            Draw.Text(g, string.Format("帧时间 {0:0.00} ms · 填充率 {1:0.0} MB/s · 渲染对象 {2} 个", _f.FrameMs, _f.FillMBs, _f.Objects), Theme.Tiny, Theme.TextMute, 18, y);
            y += 22;
            Draw.Text(g, string.Format("渲染区域 {0} x {1} · 负载等级 {2}/5", _w, _h, _level), Theme.Tiny, Theme.TextMute, 18, y);
            y += 24;
            // 平滑度进度条（以 60fps 为满）
            Draw.Text(g, "流畅度", Theme.Tiny, Theme.TextDim, 18, y + 2);
            // 60 fps counts as full. For example, 45 fps gives 75%, and anything above 60 is
            // capped at 100.
            double pct = Math.Min(100, _f.Fps / 60.0 * 100);
            Draw.Progress(g, new Rectangle(66, y + 5, Width - 140, 6), pct, Theme.Green);
            // The fps is checked from the top down: 55 and above gets the first label, 30 to under
            // 55 the second, and below 30 the third. For example, 42 fps gets the middle label.
            // All three are drawn in green.
            string q = _f.Fps >= 55 ? "流畅" : (_f.Fps >= 30 ? "可用" : "受限");
            Draw.Text(g, q, Theme.Tiny, Theme.Green, Width - 66, y);
        }
    }

    // 内存结果展示
    public class MemResultBox : Control
    {
        private MemScore _s;
        public MemResultBox()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
        }
        public void Clear() { _s = null; Invalidate(); }
        public void Set(MemScore s) { _s = s; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Draw.CardBg(g, r, Theme.Panel, Theme.Border, false);
            Draw.Text(g, "测试结果", Theme.H3, Theme.Text, 16, 14);
            Draw.Separator(g, 16, Width - 16, 38, Theme.Border);

            if (_s == null)
            {
                Draw.TextCenter(g, "尚未运行测试", Theme.Small, Theme.TextMute, new Rectangle(0, 45, Width, Height - 55));
                return;
            }
            int y = 50;
            // A two-column grid with fixed x positions: label 18/210, number 92/284, unit 150/340.
            // Unit positions are fixed offsets and are not measured against the number's width.
            Draw.Text(g, "读取带宽", Theme.Tiny, Theme.TextDim, 18, y);
            Draw.Text(g, _s.ReadGBs.ToString("0.00"), Theme.H2, Theme.Purple, 92, y - 6);
            Draw.Text(g, "GB/s", Theme.Tiny, Theme.TextMute, 150, y + 6);
            Draw.Text(g, "拷贝带宽", Theme.Tiny, Theme.TextDim, 210, y);
            Draw.Text(g, _s.CopyGBs.ToString("0.00"), Theme.H2, Theme.Text, 284, y - 6);
            Draw.Text(g, "GB/s", Theme.Tiny, Theme.TextMute, 340, y + 6);
            y += 44;
            Draw.Text(g, "写入带宽", Theme.Tiny, Theme.TextDim, 18, y);
            Draw.Text(g, _s.FillGBs.ToString("0.00"), Theme.H2, Theme.Text, 92, y - 6);
            Draw.Text(g, "GB/s", Theme.Tiny, Theme.TextMute, 150, y + 6);
            Draw.Text(g, "访问延迟", Theme.Tiny, Theme.TextDim, 210, y);
            Draw.Text(g, _s.LatencyNs.ToString("0.0"), Theme.H2, Theme.Yellow, 284, y - 6);
            Draw.Text(g, "ns", Theme.Tiny, Theme.TextMute, 320, y + 6);
            y += 48;
            // Zero errors picks green and a "passed" message that includes the seconds of
            // write/verify. Any nonzero count picks red and a message with the error count.
            Color stab = _s.StabilityErrors == 0 ? Theme.Green : Theme.Red;
            Draw.Dot(g, 24, y + 8, 4, stab);
            string stxt = _s.StabilityErrors == 0 ? string.Format("稳定性校验通过 · 连续 {0:0.0} 秒写入/校验无错误", _s.StabilitySeconds) : string.Format("稳定性校验发现 {0} 个错误，建议检查内存或降低频率", _s.StabilityErrors);
            Draw.Text(g, stxt, Theme.Small, stab, 38, y);
            y += 26;
            // The buffer size is formatted by Fmt.Bytes. The thread count and total time come
            // straight from the score.
            Draw.Text(g, string.Format("缓冲 {0} · {1} 线程 · 总耗时 {2:0.0} 秒", Fmt.Bytes(_s.BufferBytes), _s.Threads, _s.Seconds), Theme.Tiny, Theme.TextMute, 18, y);
        }
    }
}
