/*
 * Three owner-drawn WinForms controls share one pattern: double-buffered user painting and public
 * fields that callers set before calling Invalidate. SparklineView keeps a bounded, lock-protected
 * list of samples fed by Push, and OnPaint draws a snapshot of it under a current-value readout.
 * ReadoutTile paints a single value card with an optional icon, side note and progress bar.
 * HeaderBar is a borderless-window title bar: it paints the title, status text and three window
 * buttons, raises events for those buttons, and drags the parent form while the left button is
 * held.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HwTest
{
    /// <summary>
    /// 实时曲线控件：顶部 HUD + 下方折线。按时间推序列。
    /// </summary>
    public class SparklineView : Control
    {
        public string Title = "";
        public string Unit = "";
        public Color Tint = Theme.Accent;
        public float Max = 100f;
        public double Current = -1;
        public string CurrentText = "";
        public int Capacity = 120;

        /// <summary>
        /// Holds at most Capacity samples, oldest first; every access to it goes through _lock.
        /// </summary>
        private readonly List<float> _data = new List<float>();
        private readonly object _lock = new object();

        public SparklineView()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Panel;
        }

        /// <summary>
        /// Appends a sample and drops the oldest ones until Count is at most Capacity. Current and
        /// Max are written outside the lock. If v exceeds Max, Max becomes 1.2·v (Max 100, push 150
        /// → Max 180). Max never shrinks here, and ClearData does not reset it.
        /// </summary>
        public void Push(double v)
        {
            lock (_lock)
            {
                _data.Add((float)v);
                while (_data.Count > Capacity) _data.RemoveAt(0);
            }
            Current = v;
            if (v > Max) Max = (float)(v * 1.2);
            Invalidate();
        }

        /// <summary>
        /// Current = -1 is the "no value" marker that OnPaint renders as "—".
        /// </summary>
        public void ClearData()
        {
            lock (_lock) { _data.Clear(); }
            Current = -1; CurrentText = "";
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);

            Rectangle card = new Rectangle(0, 0, Width - 1, Height - 1);
            Draw.CardBg(g, card, Theme.Panel, Theme.Border, false);

            // 标题与当前值
            Draw.Text(g, Title, Theme.Tiny, Theme.TextDim, 12, 8);
            // CurrentText overrides the numeric value; negative Current, including the -1 marker,
            // shows "—", and the unit is then omitted.
            string cur = CurrentText.Length > 0 ? CurrentText : (Current >= 0 ? FormatValue(Current) : "—");
            if (Unit.Length > 0 && cur != "—") cur += " " + Unit;
            Draw.Text(g, cur, Theme.NumMid, Tint, 10, 22);

            // 曲线区
            Rectangle plot = new Rectangle(12, 54, Width - 24, Height - 64);
            // Plot height is Height - 64, so controls shorter than 72 px draw only the header
            // text.
            if (plot.Height < 8) return;
            Chart.Grid(g, plot, 3, Draw.Alpha(Color.White, 7));

            float[] arr;
            // Copies the samples under the lock so drawing happens on a private array while Push
            // may keep adding.
            lock (_lock) { arr = _data.ToArray(); }
            if (arr.Length >= 2)
            {
                float ymax = Max;
                // Push keeps every sample at or below Max, so this only raises the scale when Max
                // was assigned lower after samples were pushed; the new ceiling is 1.1 times the
                // sample.
                foreach (float v in arr) if (v > ymax) ymax = v * 1.1f;
                Chart.Line(g, plot, new List<float>(arr), ymax, Tint);
            }
            else
            {
                // With fewer than two samples there is no segment to draw, so a placeholder
                // message is shown instead.
                Draw.TextCenter(g, "采集数据中…", Theme.Tiny, Theme.TextMute, plot);
            }
        }

        /// <summary>
        /// Fewer decimals for larger values: 123.4 → "123", 12.34 → "12.3", 1.234 → "1.23"; uses
        /// the current culture's formatting.
        /// </summary>
        private static string FormatValue(double v)
        {
            if (v >= 100) return v.ToString("0");
            if (v >= 10) return v.ToString("0.0");
            return v.ToString("0.00");
        }
    }

    /// <summary>数值卡片。</summary>
    public class ReadoutTile : Control
    {
        public string Title = "";
        public string Value = "—";
        public string Unit = "";
        public string Sub = "";
        public Color Tint = Theme.Accent;
        /// <summary>
        /// A negative value hides the progress bar.
        /// </summary>
        public double Percent = -1;
        public string IconName = "";

        public ReadoutTile()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Panel;
            Height = 76;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            Rectangle card = new Rectangle(0, 0, Width - 1, Height - 1);
            Draw.CardBg(g, card, Theme.Panel, Theme.Border, false);

            if (IconName.Length > 0)
                Draw.Icon(g, IconName, new Rectangle(12, 10, 14, 14), Draw.Alpha(Tint, 220));

            // The 14 px icon at x = 12 ends at 26, so the title moves to x = 33 to clear it.
            Draw.Text(g, Title, Theme.Tiny, Theme.TextDim, IconName.Length > 0 ? 33 : 12, 8);
            // No unit is appended to the placeholder values "N/A" and "—".
            string v = Unit.Length > 0 && Value != "N/A" && Value != "—" ? Value + " " + Unit : Value;
            SizeF ts = g.MeasureString(v, Theme.NumMid);
            Draw.Text(g, v, Theme.NumMid, Tint, 10, 22);
            if (Sub.Length > 0)
            {
                // The side note starts 8 px after the measured width of the value text, and is
                // drawn only if more than 24 px of width remain.
                int sx = 10 + (int)ts.Width + 8;
                int max = Width - sx - 10;
                if (max > 24) Draw.Ellipsis(g, Sub, Theme.Tiny, Theme.TextMute, new Rectangle(sx, 32, max, 18));
            }
            if (Percent >= 0)
            {
                Draw.Progress(g, new Rectangle(12, Height - 7, Width - 24, 3), Percent, Tint);
            }
        }
    }

    /// <summary>顶部标题栏：自绘深色 + 窗口控制按钮 + 拖动。</summary>
    public class HeaderBar : Control
    {
        public string Brand = "硬件检测";
        public string BrandSub = "HARDWARE PROBE";
        public string Title = "";
        public string Subtitle = "";
        public string RightText = "";
        public Color RightColor = Theme.TextMute;
        public string ProductLine = "";

        /// <summary>
        /// Index matches the loop index in OnPaint and the hit-test order in OnMouseMove.
        /// </summary>
        private int _hover = -1; // 0=min 1=max 2=close
        private Rectangle _btnMin, _btnMax, _btnClose;
        private bool _drag;
        private Point _dragStart;

        public event EventHandler MinimizeClicked;
        public event EventHandler MaximizeClicked;
        public event EventHandler CloseClicked;

        public HeaderBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Sidebar;
            Height = 68;
            // Width is still the default here; OnResize repeats the layout once the real width is
            // known.
            LayoutButtons();
        }

        /// <summary>
        /// Buttons are anchored to the right edge: each is 34 px wide with a 4 px gap (close at
        /// Width-42, maximize at Width-80, minimize at Width-118).
        /// </summary>
        private void LayoutButtons()
        {
            _btnClose = new Rectangle(Width - 42, 6, 34, 26);
            _btnMax = new Rectangle(Width - 80, 6, 34, 26);
            _btnMin = new Rectangle(Width - 118, 6, 34, 26);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutButtons();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int h = -1;
            if (_btnClose.Contains(e.Location)) h = 2;
            else if (_btnMax.Contains(e.Location)) h = 1;
            else if (_btnMin.Contains(e.Location)) h = 0;
            // Repaints only when the hovered button changes, not on every mouse move.
            if (h != _hover) { _hover = h; Invalidate(); }
            Cursor = h >= 0 ? Cursors.Hand : Cursors.Default;

            // Keeps the cursor-to-form offset recorded in OnMouseDown: form at (100,100), press at
            // screen (130,110) gives offset (30,10); moving to (200,150) puts the form at
            // (170,140).
            if (_drag && e.Button == MouseButtons.Left)
            {
                Point p = Control.MousePosition;
                Form f = FindForm();
                if (f != null) f.Location = new Point(p.X - _dragStart.X, p.Y - _dragStart.Y);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Button events fire on press, not release, and return before a drag can start; a
            // press anywhere else starts dragging the form.
            if (e.Button != MouseButtons.Left) return;
            if (_btnClose.Contains(e.Location)) { if (CloseClicked != null) CloseClicked(this, EventArgs.Empty); return; }
            if (_btnMax.Contains(e.Location)) { if (MaximizeClicked != null) MaximizeClicked(this, EventArgs.Empty); return; }
            if (_btnMin.Contains(e.Location)) { if (MinimizeClicked != null) MinimizeClicked(this, EventArgs.Empty); return; }
            Form f = FindForm();
            if (f != null)
            {
                _drag = true;
                _dragStart = new Point(Control.MousePosition.X - f.Location.X,
                                       Control.MousePosition.Y - f.Location.Y);
            }
        }

        /// <summary>
        /// Ends any drag; moves without a press in progress no longer move the form.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            _drag = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _hover = -1; Cursor = Cursors.Default; Invalidate();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// A double click anywhere on the bar raises the same event as the maximize button.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (MaximizeClicked != null) MaximizeClicked(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);

            // Clamped to at least 1×1 because LinearGradientBrush throws on an empty rectangle
            // when the control has no size yet.
            using (LinearGradientBrush bgb = new LinearGradientBrush(
                new Rectangle(0, 0, Math.Max(1, Width), Math.Max(1, Height)),
                Color.FromArgb(20, 27, 40), Color.FromArgb(14, 18, 26), LinearGradientMode.Vertical))
            {
                g.FillRectangle(bgb, 0, 0, Width, Height);
            }
            using (Pen bp = new Pen(Theme.Border)) g.DrawLine(bp, 0, Height - 1, Width, Height - 1);

            int x = 22;

            // 标题
            if (Title.Length > 0) Draw.Text(g, Title, Theme.H2, Theme.Text, x, 6);
            if (Subtitle.Length > 0) Draw.Text(g, Subtitle, Theme.Tiny, Theme.TextDim, x + 2, 34);

            // 成品系列名（右上角醒目水印）
            if (ProductLine.Length > 0)
                Draw.TextRight(g, ProductLine, Theme.Tiny, Theme.Accent, new Rectangle(_btnMin.X - 620, 12, 610, 20));

            // 右侧状态
            if (RightText.Length > 0)
                Draw.TextRight(g, RightText, Theme.Tiny, RightColor, new Rectangle(_btnMin.X - 210, 38, 200, 16));

            // 窗口控制按钮
            for (int i = 0; i < 3; i++)
            {
                Rectangle r = i == 2 ? _btnClose : (i == 1 ? _btnMax : _btnMin);
                bool hover = _hover == i;
                // Only the hovered button gets a rounded fill; close uses red and also switches
                // its glyph to white.
                if (hover) Draw.FillRound(g, r, 5, i == 2 ? Color.FromArgb(196, 48, 56) : Color.FromArgb(44, 54, 72));
                Color c = (i == 2 && hover) ? Color.White : Theme.TextDim;
                using (Pen p = new Pen(c, 1.2f))
                {
                    // Glyphs are drawn as 10 px shapes centred in each button rectangle.
                    int mx = r.X + r.Width / 2, my = r.Y + r.Height / 2;
                    switch (i)
                    {
                        case 0: // 最小化
                            g.DrawLine(p, mx - 5, my, mx + 5, my); break;
                        case 1: // 最大化
                            g.DrawRectangle(p, mx - 5, my - 5, 10, 10); break;
                        default: // 关闭 X
                            g.DrawLine(p, mx - 5, my - 5, mx + 5, my + 5);
                            g.DrawLine(p, mx + 5, my - 5, mx - 5, my + 5); break;
                    }
                }
            }
        }
    }
}
