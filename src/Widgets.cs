using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace HwTest
{
    // 侧边导航
    public class SideNav : Control
    {
        public class Item { public string Key = "", Text = "", Icon = ""; }

        public List<Item> Items = new List<Item>();
        public Image Logo;
        private string _selected = "";
        private int _hover = -1;
        private const int Top0 = 84, ItemH = 44;

        /// <summary>Setting it from code only repaints; SelectionChanged is raised for user clicks.</summary>
        public string Selected { get { return _selected; } set { _selected = value ?? ""; Invalidate(); } }
        public event EventHandler SelectionChanged;

        public SideNav()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Sidebar;
            Cursor = Cursors.Hand;
        }

        private int IndexAt(int y)
        {
            int i = (y - Top0) / ItemH;
            return y >= Top0 && i < Items.Count ? i : -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int h = IndexAt(e.Y);
            if (h != _hover) { _hover = h; Invalidate(); }
        }

        protected override void OnMouseLeave(EventArgs e) { _hover = -1; Invalidate(); base.OnMouseLeave(e); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int i = IndexAt(e.Y);
            if (e.Button != MouseButtons.Left || i < 0) return;
            Selected = Items[i].Key;
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            using (var b = new SolidBrush(Theme.Sidebar)) g.FillRectangle(b, ClientRectangle);
            using (var pen = new Pen(Theme.Border)) g.DrawLine(pen, Width - 1, 0, Width - 1, Height);

            if (Logo != null) g.DrawImage(Logo, new Rectangle(20, 18, 32, 32));
            else Draw.Icon(g, "cpu", new Rectangle(22, 22, 26, 26), Theme.Accent);
            Draw.Text(g, "硬件检测", Theme.H3, Theme.Text, 60, 18);
            Draw.Text(g, "HARDWARE PROBE", Theme.Tiny, Theme.TextMute, 61, 38);

            for (int i = 0; i < Items.Count; i++)
            {
                var it = Items[i];
                var r = new Rectangle(10, Top0 + i * ItemH, Width - 20, ItemH - 6);
                bool sel = it.Key == _selected;
                if (sel) Draw.FillRound(g, r, 6, Draw.Alpha(Theme.Accent, 40));
                else if (i == _hover) Draw.FillRound(g, r, 6, Theme.PanelAlt);
                if (sel) Draw.FillRound(g, new Rectangle(r.X, r.Y + 8, 3, r.Height - 16), 1, Theme.Accent);
                Color c = sel ? Theme.Text : Theme.TextDim;
                Draw.Icon(g, it.Icon, new Rectangle(r.X + 14, r.Y + (r.Height - 16) / 2, 16, 16), sel ? Theme.Accent : Theme.TextDim);
                Draw.Ellipsis(g, it.Text, Theme.Small, c, new Rectangle(r.X + 40, r.Y, r.Width - 44, r.Height));
            }
        }
    }

    // 可纵向滚动的页面：控件放在 Inner 里，布局设置 Inner.Height
    public class ScrollPage : Panel
    {
        public Panel Inner = new InnerPanel();

        /// <summary>Never shorter than the page, so a layout's height only decides when it scrolls.</summary>
        private class InnerPanel : Panel
        {
            protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
            {
                if (Parent != null) height = Math.Max(height, Parent.ClientSize.Height);
                base.SetBoundsCore(x, y, width, height, specified);
            }
        }

        public ScrollPage()
        {
            AutoScroll = true;
            BackColor = Theme.Bg;
            Inner.BackColor = Theme.Bg;
            Inner.Location = new Point(0, 0);
            Controls.Add(Inner);
        }

        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);
            Inner.Width = ClientSize.Width;
        }
    }

    // 标题 + 键值行的信息卡
    public class SectionCard : Control
    {
        public string Title = "";
        public Color AccentColor = Theme.Accent;
        private List<KeyValuePair<string, string>> _rows = new List<KeyValuePair<string, string>>();

        public SectionCard()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
        }

        public void SetRows(List<KeyValuePair<string, string>> rows) { _rows = rows; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            Draw.CardBg(g, new Rectangle(0, 0, Width - 1, Height - 1), Theme.Panel, Theme.Border);
            Draw.FillRound(g, new Rectangle(16, 15, 4, 16), 2, AccentColor);
            Draw.Text(g, Title, Theme.H3, Theme.Text, 26, 13);
            Draw.Separator(g, 16, Width - 16, 40, Theme.Border);
            if (_rows.Count == 0) return;
            // Rows share the card's height, 26 px each at most, so long lists still fit.
            int rowH = Math.Max(18, Math.Min(26, (Height - 52) / _rows.Count));
            int y = 48;
            foreach (var kv in _rows)
            {
                Draw.Ellipsis(g, kv.Key, Theme.Small, Theme.TextDim, new Rectangle(18, y, 104, rowH));
                Draw.Ellipsis(g, kv.Value, Theme.Small, Theme.Text, new Rectangle(126, y, Width - 142, rowH));
                y += rowH;
            }
        }
    }

    // 环形仪表
    public class Gauge : Control
    {
        public string Label = "";
        public Color RingColor = Theme.Accent;
        public bool ShowPercent = true;
        private double _value;
        private string _text = "";

        public double Value { get { return _value; } set { _value = Math.Max(0, Math.Min(100, value)); Invalidate(); } }
        /// <summary>Shown in the ring instead of the percentage when not empty.</summary>
        public string ValueText { get { return _text; } set { _text = value ?? ""; Invalidate(); } }

        public Gauge()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
        }

        /// <summary>A new reading: the percentage shows again in place of any ValueText.</summary>
        public void Set(double v) { _text = ""; Value = v; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            Draw.CardBg(g, new Rectangle(0, 0, Width - 1, Height - 1), Theme.Panel, Theme.Border);
            int d = Math.Max(10, Math.Min(Width - 24, Height - 34));
            var ring = new Rectangle((Width - d) / 2, 8, d, d);
            using (var track = new Pen(Draw.Alpha(RingColor, 40), 7f)) g.DrawEllipse(track, ring);
            using (var arc = new Pen(RingColor, 7f) { StartCap = System.Drawing.Drawing2D.LineCap.Round, EndCap = System.Drawing.Drawing2D.LineCap.Round })
                if (_value > 0) g.DrawArc(arc, ring, -90, (float)(360 * _value / 100.0));
            string txt = _text.Length > 0 ? _text : ShowPercent ? _value.ToString("0") + "%" : "—";
            Draw.TextCenter(g, txt, d >= 70 ? Theme.H3 : Theme.Small, Theme.Text, ring);
            Draw.TextCenter(g, Label, Theme.Tiny, Theme.TextDim, new Rectangle(0, Height - 24, Width, 18));
        }
    }

    // 折线图卡
    public class ChartPanel : Control
    {
        public string Title = "";
        public string Unit = "";
        public Color LineColor = Theme.Accent;
        public float Max = 100f;
        private readonly List<float> _data = new List<float>();
        private const int Capacity = 90;

        public ChartPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
        }

        /// <summary>Keeps the newest Capacity samples.</summary>
        public void Push(float v)
        {
            _data.Add(v);
            if (_data.Count > Capacity) _data.RemoveAt(0);
            Invalidate();
        }

        public void Clear() { _data.Clear(); Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            Draw.CardBg(g, new Rectangle(0, 0, Width - 1, Height - 1), Theme.Panel, Theme.Border);
            Draw.Text(g, Title, Theme.Tiny, Theme.TextDim, 12, 7);
            Draw.TextRight(g, Unit, Theme.Tiny, Theme.TextMute, new Rectangle(0, 7, Width - 12, 14));
            var plot = new Rectangle(12, 28, Width - 24, Height - 36);
            if (plot.Height < 8) return;
            Chart.Grid(g, plot, 4, Draw.Alpha(Color.White, 8));
            Chart.Line(g, plot, _data, Max, LineColor);
        }
    }

    // 扁平按钮
    public class FlatButton : Control
    {
        public enum Style { Primary, Danger, Ghost }
        public Style Kind = Style.Primary;
        public string IconName = "";
        private bool _hover;

        public FlatButton()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
            Cursor = Cursors.Hand;
            Height = 34;
        }

        protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnTextChanged(EventArgs e) { Invalidate(); base.OnTextChanged(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }

        /// <summary>A disabled button takes no click.</summary>
        protected override void OnClick(EventArgs e) { if (Enabled) base.OnClick(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Draw.SetupQuality(g);
            var r = new Rectangle(0, 0, Width - 1, Height - 1);
            Color c = Kind == Style.Danger ? Theme.Red : Theme.Accent;
            int a = !Enabled ? 70 : _hover ? 255 : 220;
            if (Kind == Style.Ghost)
            {
                Draw.FillRound(g, r, 6, _hover && Enabled ? Theme.PanelAlt : Theme.Panel);
                using (var path = Draw.RoundRect(r, 6))
                using (var pen = new Pen(Draw.Alpha(Theme.BorderHi, a))) g.DrawPath(pen, path);
            }
            else Draw.FillRound(g, r, 6, Draw.Alpha(c, a));
            Color fg = Draw.Alpha(Kind == Style.Ghost ? Theme.Text : Color.White, Enabled ? 255 : 110);
            SizeF ts = g.MeasureString(Text, Theme.Small);
            int iw = IconName.Length > 0 ? 20 : 0;
            int x = (Width - (int)ts.Width - iw) / 2;
            if (iw > 0) Draw.Icon(g, IconName, new Rectangle(x, Height / 2 - 6, 12, 12), fg);
            Draw.Text(g, Text, Theme.Small, fg, x + iw, (Height - (int)ts.Height) / 2);
        }
    }
}
