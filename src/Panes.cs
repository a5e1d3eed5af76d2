/*
 * Two controls for the screen and GPU test pages. PatternThumb paints a clickable card whose small
 * preview, chosen by its Key string, is drawn inside a rounded clip, followed by a border, title,
 * description and a "run full screen" hint. RenderSurface hands all drawing to GpuBench.Render,
 * using a time value taken from Tag or from the system tick count. Its WinForms timer invalidates
 * the control every 40 ms between StartIdleAnimation and StopIdleAnimation.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace HwTest
{
    // 屏幕检测：色块显示与全屏运行
    public class PatternThumb : Control
    {
        /// <summary>
        /// Set and cleared by mouse enter and leave. It changes the card background, title color
        /// and hint opacity.
        /// </summary>
        private bool _hover;
        public string Title = "";
        /// <summary>
        /// Chooses the preview drawn in PaintPreview. Any key not listed there gets a plain dark
        /// gray fill.
        /// </summary>
        public string Key = "";
        public string Desc = "";

        public PatternThumb()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
            Cursor = Cursors.Hand;
        }
        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Draw.CardBg(g, r, Theme.Card, Theme.Border, _hover);

            // 预览缩略
            Rectangle pr = new Rectangle(14, 14, 46, 34);
            // The rounded path is only needed to set the clip, so it is disposed at once. The clip
            // stays in force until ResetClip.
            using (GraphicsPath gp = Draw.RoundRect(pr, 5)) g.SetClip(gp);
            PaintPreview(g, pr);
            // The clip is reset before the border and text are drawn, so they are not confined to
            // the preview box.
            g.ResetClip();
            using (Pen pen = new Pen(Theme.BorderHi))
            using (GraphicsPath gp2 = Draw.RoundRect(pr, 5))
                g.DrawPath(pen, gp2);

            Draw.Text(g, Title, Theme.H3, _hover ? Theme.Accent2 : Theme.Text, 72, 14);
            Draw.Text(g, Desc, Theme.Tiny, Theme.TextMute, 72, 38);
            // The hint is fully opaque on hover and drawn at alpha 160 otherwise.
            Draw.Text(g, "全屏运行", Theme.Tiny, Draw.Alpha(Theme.Accent, _hover ? 255 : 160), 72, 58);
            Draw.Chevron(g, new Rectangle(Width - 22, Height / 2 - 6, 8, 12), Theme.TextMute, true);
        }

        private void PaintPreview(Graphics g, Rectangle r)
        {
            switch (Key)
            {
                case "white": g.Clear(Color.White); break;
                case "black": g.Clear(Color.Black); break;
                case "gray32":
                    // Eight gray bands at levels 0, 32, ... 224. Each band starts at i*Width/8,
                    // and the +1 width covers gaps left by integer division. With Width 46, band 7
                    // starts at 322/8 = 40 and is 6 wide, ending at 46.
                    for (int i = 0; i < 8; i++)
                        using (SolidBrush b = new SolidBrush(Color.FromArgb(i * 32, i * 32, i * 32)))
                            g.FillRectangle(b, r.X + i * r.Width / 8, r.Y, r.Width / 8 + 1, r.Height);
                    break;
                case "gradient":
                    using (LinearGradientBrush gb = new LinearGradientBrush(r, Color.Red, Color.Blue, LinearGradientMode.Horizontal))
                        g.FillRectangle(gb, r);
                    break;
                case "checker":
                    // Uses 4 px cells and fills a cell white only when (xx+yy)/4 is odd. The other
                    // cells are left unpainted, so whatever is underneath shows through.
                    for (int yy = 0; yy < r.Height; yy += 4)
                        for (int xx = 0; xx < r.Width; xx += 4)
                            if (((xx + yy) / 4) % 2 != 0) g.FillRectangle(Brushes.White, r.X + xx, r.Y + yy, 4, 4);
                    break;
                case "grid":
                    g.Clear(Color.Black);
                    using (Pen pen = new Pen(Theme.Accent, 1))
                    {
                        // Draws accent lines every 8 px, both vertically and horizontally.
                        for (int xx = 0; xx < r.Width; xx += 8) g.DrawLine(pen, r.X + xx, r.Y, r.X + xx, r.Bottom);
                        for (int yy = 0; yy < r.Height; yy += 8) g.DrawLine(pen, r.X, r.Y + yy, r.Right, r.Y + yy);
                    }
                    break;
                case "text":
                    g.Clear(Color.White);
                    // The font is created and disposed on every paint of this preview.
                    using (Font f = new Font(Theme.PickFont("Arial"), 9, FontStyle.Bold))
                        Draw.Text(g, "Aa 汉", f, Color.Black, r.X + 4, r.Y + 9);
                    break;
                case "move":
                    g.Clear(Color.Black);
                    // A white square with a dark gray square directly to its right.
                    g.FillRectangle(Brushes.White, r.X + 10, r.Y + 10, 12, 12);
                    using (var gb = new SolidBrush(Color.FromArgb(70, 70, 70))) g.FillRectangle(gb, r.X + 22, r.Y + 10, 12, 12);
                    break;
                case "shift":
                    g.Clear(Color.FromArgb(30, 30, 30));
                    g.DrawLine(Pens.White, r.X + 16, r.Y, r.X + 16, r.Bottom);
                    break;
                case "probe":
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, r.X + 14, r.Y + 9, 16, 16);
                    break;
                case "bleed":
                    g.Clear(Color.Black);
                    g.FillRectangle(Brushes.White, r.X + 16, r.Y + 11, 14, 12);
                    break;
                case "dpi":
                    g.Clear(Color.Black);
                    using (Font f = new Font(Theme.PickFont("Arial"), 8, FontStyle.Bold))
                        Draw.Text(g, "1:1", f, Theme.Accent, r.X + 12, r.Y + 9);
                    break;
                case "auto":
                    g.Clear(Color.Black);
                    using (SolidBrush b = new SolidBrush(Theme.Green))
                        g.FillPolygon(b, new Point[] { new Point(r.X + 16, r.Y + 8), new Point(r.X + 34, r.Y + 17), new Point(r.X + 16, r.Y + 26) });
                    break;
                // The fallback for unknown or empty keys.
                default: g.Clear(Color.FromArgb(40, 40, 40)); break;
            }
        }
    }

    // GPU 简易渲染表面（GDI 绘制并显示）
    public class RenderSurface : Control
    {
        private System.Windows.Forms.Timer _idle;
        private double _t0;
        private bool _running;
        public System.Drawing.Color Accent = Theme.Accent;

        public RenderSurface()
        {
            // Opaque means no background is erased before OnPaint. Each frame comes entirely from
            // GpuBench.Render plus the border.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Black;
            _idle = new System.Windows.Forms.Timer();
            // A 40 ms interval gives about 25 repaints per second while the animation is running.
            _idle.Interval = 40;
            _idle.Tick += delegate {
                // The _running check keeps ticks that are already queued after a stop from
                // repainting.
                if (_running) { _t0 = Environment.TickCount % 100000 / 1000.0; Invalidate(); }
            };
        }
        public void StartIdleAnimation() { _running = true; _idle.Start(); }
        public void StopIdleAnimation() { _running = false; _idle.Stop(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            double t;
            // A double stored in Tag supplies the time. Otherwise the time is the tick count
            // modulo 100 s, in seconds; for example, TickCount 123456789 gives 56789 ms, or 56.789
            // s.
            if (Tag is double) t = (double)Tag;
            else t = Environment.TickCount % 100000 / 1000.0;
            // A Tag value of zero or less also falls back to the tick-count time.
            if (t <= 0) t = Environment.TickCount % 100000 / 1000.0;
            // Renders at the control's client size with a fixed level of 2 and the Accent color. A
            // border is then drawn over the frame.
            GpuBench.Render(g, ClientSize, t, 2, Accent);
            using (Pen pen = new Pen(Theme.Border))
                g.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }
}
