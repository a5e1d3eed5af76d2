/*
 * Shared helpers turn byte counts, clock rates, cache sizes, uptimes and link speeds into display
 * strings, with an em dash as the placeholder for non-positive or missing values. Native wraps
 * kernel32/user32 calls for memory status, time since boot and console windows. Chart paints a
 * filled area-plus-line series and horizontal grid lines onto a Graphics. Log appends timestamped
 * lines to a file and swallows every error. AppIcon draws a chip glyph with Draw helpers and Theme
 * colours and returns it as an Icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace HwTest
{
    // ---------- formatting ----------
    public static class Fmt
    {
        /// <summary>
        /// Divides by 1024 until the value drops below 1024 or the unit list runs out, so 1536
        /// gives d=1.5 and i=0, which prints "1.50 KB". Anything under 1024, negatives included,
        /// prints as whole bytes, and values past PB stay in PB with a larger number.
        /// </summary>
        public static string Bytes(long n)
        {
            double d = n;
            if (d < 1024) return n + " B";
            string[] u = { "KB", "MB", "GB", "TB", "PB" };
            int i = -1;
            while (d >= 1024 && i < u.Length - 1) { d /= 1024; i++; }
            // The decimals shrink as the value grows, so about three significant digits show:
            // 157286400 becomes "150 MB" and 10.5 KB becomes "10.5 KB".
            return d.ToString(d >= 100 ? "0" : d >= 10 ? "0.0" : "0.00", CultureInfo.InvariantCulture) + " " + u[i];
        }
        /// <summary>
        /// Same output as Bytes.
        /// </summary>
        public static string BytesF(long n) { return Bytes(n); }
        public static string Clock(int mhz)
        {
            if (mhz <= 0) return "—";
            // 3600 prints as "3.60 GHz" and 800 as "800 MHz". Zero or negative input is already
            // caught above and shows the placeholder.
            if (mhz >= 1000) return (mhz / 1000.0).ToString("0.00", CultureInfo.InvariantCulture) + " GHz";
            return mhz + " MHz";
        }
        /// <summary>
        /// The 1000 threshold is checked before rounding, so 999.6 prints as "1000 MHz" rather than
        /// switching to GHz.
        /// </summary>
        public static string ClockMHz(double mhz)
        {
            if (mhz <= 0) return "—";
            if (mhz >= 1000) return (mhz / 1000.0).ToString("0.00", CultureInfo.InvariantCulture) + " GHz";
            return mhz.ToString("0", CultureInfo.InvariantCulture) + " MHz";
        }
        public static string Cache(long bytes)
        {
            if (bytes <= 0) return "—";
            // Uses binary units: 1572864 prints as "1.5 MB", and 8 MiB as "8 MB" because "0.#"
            // drops a trailing zero. 1048575 stays below the MB branch and rounds to "1024 KB".
            if (bytes >= 1L << 20) return (bytes / (double)(1 << 20)).ToString("0.#", CultureInfo.InvariantCulture) + " MB";
            if (bytes >= 1024) return (bytes / 1024.0).ToString("0", CultureInfo.InvariantCulture) + " KB";
            return bytes + " B";
        }
        public static string Uptime(long sec)
        {
            if (sec < 0) sec = 0;
            // Worked example: 90061 s gives d=1, h=1, m=1, so the day form prints. Seconds appear
            // only when the uptime is under one hour.
            long d = sec / 86400, h = (sec % 86400) / 3600, m = (sec % 3600) / 60;
            if (d > 0) return string.Format("{0} 天 {1} 小时 {2} 分", d, h, m);
            if (h > 0) return string.Format("{0} 小时 {1} 分", h, m);
            return string.Format("{0} 分 {1} 秒", m, sec % 60);
        }
        public static string Speed(long bps)
        {
            if (bps <= 0) return "—";
            // Unlike Bytes, this uses decimal 1000-based steps: 2500000000 prints as "2.5 Gbps".
            // 999999 falls to the Kbps branch and prints "1000 Kbps".
            if (bps >= 1000000000L) return (bps / 1e9).ToString("0.##", CultureInfo.InvariantCulture) + " Gbps";
            if (bps >= 1000000L) return (bps / 1e6).ToString("0", CultureInfo.InvariantCulture) + " Mbps";
            return (bps / 1000.0).ToString("0", CultureInfo.InvariantCulture) + " Kbps";
        }
        public static string Rate(double v, string unit)
        {
            // Uses the same three precision tiers as Bytes, with the caller supplying the unit.
            return v.ToString(v >= 100 ? "0" : v >= 10 ? "0.0" : "0.00", CultureInfo.InvariantCulture) + " " + unit;
        }
        public static string Date(string s)
        {
            // Returns the input unchanged; only null or empty becomes the placeholder.
            if (string.IsNullOrEmpty(s)) return "—";
            return s;
        }
    }

    // ---------- native ----------
    public static class Native
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);

        [DllImport("kernel32.dll")]
        public static extern ulong GetTickCount64();

        [DllImport("kernel32.dll")]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Declared as a class so it goes to the API by reference. With the [In, Out] attribute,
        /// the fields the API fills are copied back. Sequential layout keeps the field order of the
        /// Win32 structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;

            public MEMORYSTATUSEX()
            {
                // The API reads dwLength to check the structure size, so it must be set before
                // every call.
                dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            }
        }

        public static MEMORYSTATUSEX MemStatus()
        {
            var m = new MEMORYSTATUSEX();
            // On failure, total and available physical memory are forced to zero, so callers can
            // detect the failure by a zero total.
            if (!GlobalMemoryStatusEx(m)) { m.ullTotalPhys = 0; m.ullAvailPhys = 0; }
            return m;
        }

        public static long UptimeSeconds()
        {
            // Divides milliseconds since boot into whole seconds. If the 64-bit call throws, it
            // falls back to the 32-bit Environment.TickCount millisecond counter.
            try { return (long)(GetTickCount64() / 1000UL); }
            catch { return Environment.TickCount / 1000; }
        }
    }

    // ---------- chart ----------
    public static class Chart
    {
        // Draw an area+line series given max value
        public static void Line(Graphics g, Rectangle r, List<float> data, float max, Color c)
        {
            // At least two points are needed to form a line. step places the first point at the
            // left edge and the last at the right, so width 100 with 11 points gives step 10.
            if (data == null || data.Count < 2) return;
            int n = data.Count;
            float step = (float)r.Width / (n - 1);
            var pts = new PointF[n];
            for (int i = 0; i < n; i++)
            {
                // Clamps each value to the range 0 to max before scaling, so the drawn y stays
                // inside r. The value max maps to r.Y and 0 maps to r.Bottom.
                float v = Math.Max(0, Math.Min(max, data[i]));
                pts[i] = new PointF(r.X + i * step, r.Bottom - (v / max) * r.Height);
            }
            // Keeps the brush rectangle at least 1 by 1 so a collapsed area still yields a valid
            // brush. The fill fades from alpha 90 at the top to 4 at the bottom.
            using (var lg = new LinearGradientBrush(new Rectangle(r.X, r.Y, Math.Max(1, r.Width), Math.Max(1, r.Height)),
                Draw.Alpha(c, 90), Draw.Alpha(c, 4), LinearGradientMode.Vertical))
            {
                using (var path = new GraphicsPath())
                {
                    path.AddLines(pts);
                    // Runs back along the baseline from right to left so the closed figure covers
                    // exactly the area under the curve.
                    path.AddLine(r.Right, r.Bottom, r.X, r.Bottom);
                    path.CloseFigure();
                    g.FillPath(lg, path);
                }
            }
            // Drawn after the fill so the line sits on top of the shaded area.
            using (var pen = new Pen(c, 1.4f) { LineJoin = LineJoin.Round })
                g.DrawLines(pen, pts);
        }

        public static void Grid(Graphics g, Rectangle r, int lines, Color c)
        {
            using (var p = new Pen(c, 1f))
            {
                // Draws only the lines-1 inner lines, leaving out the edges: lines=4 with height
                // 100 puts lines at y offsets 25, 50 and 75. lines of 1 or less draws nothing.
                for (int i = 1; i < lines; i++)
                {
                    int y = r.Y + r.Height * i / lines;
                    g.DrawLine(p, r.X, y, r.Right, y);
                }
            }
        }
    }

    // ---------- logger ----------
    public static class Log
    {
        /// <summary>
        /// Public and assignable, so callers may redirect the log. The default is HwProbe\app.log
        /// under roaming AppData.
        /// </summary>
        public static string Path = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HwProbe", "app.log");
        /// <summary>
        /// Serializes appends from threads in this process so lines do not interleave.
        /// </summary>
        private static readonly object _lock = new object();

        public static void Write(string msg)
        {
            try
            {
                lock (_lock)
                {
                    var dir = System.IO.Path.GetDirectoryName(Path);
                    // Checked on every write, so a log folder deleted while the app runs is
                    // recreated.
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                    // Each entry is one CRLF-terminated UTF-8 line stamped with local time. Any
                    // I/O failure is dropped by the empty catch, so Write never throws.
                    File.AppendAllText(Path, string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}\r\n", DateTime.Now, msg), Encoding.UTF8);
                }
            }
            catch { }
        }
    }

    // ---------- icon ----------
    public static class AppIcon
    {
        public static Icon Create(int size)
        {
            var bmp = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Draw.SetupQuality(g);
                g.Clear(Color.Transparent);
                var rect = new Rectangle(0, 0, size, size);
                using (GraphicsPath gp = Draw.RoundRect(rect, size / 5))
                {
                    using (var b = new LinearGradientBrush(rect,
                        Color.FromArgb(24, 32, 48), Color.FromArgb(10, 14, 22), LinearGradientMode.ForwardDiagonal))
                    {
                        g.FillPath(b, gp);
                    }
                }
                // For size 32, pad is 6, giving a 20 by 20 chip at (6,6) inside the rounded tile.
                int pad = size / 5;
                // chip with pins + a small glyph
                var chipRect = new Rectangle(pad, pad, size - pad * 2, size - pad * 2);
                // The stroke width scales with the icon size but never drops below 1.2 px, so
                // small icons stay visible.
                using (var pen = new Pen(Theme.Accent, Math.Max(1.2f, size / 24f)))
                {
                    pen.LineJoin = LineJoin.Round;
                    // outer body
                    g.DrawRectangle(pen, chipRect);
                    // metal lid
                    int lid = size / 7;
                    g.DrawRectangle(pen, chipRect.X + lid, chipRect.Y + lid,
                        chipRect.Width - lid * 2, chipRect.Height - lid * 2);
                    // pins
                    for (int i = 0; i < 3; i++)
                    {
                        // Pins sit at the quarter points shifted 2 px: with chip width 20 at x 6,
                        // they land at x = 9, 14 and 19. Each pin sticks out size/14 px.
                        int x = chipRect.X + chipRect.Width / 4 * (i + 1) - 2;
                        // top
                        g.DrawLine(pen, x, chipRect.Y - size / 14, x, chipRect.Y);
                        // bottom
                        g.DrawLine(pen, x, chipRect.Bottom, x, chipRect.Bottom + size / 14);
                        int y = chipRect.Y + chipRect.Height / 4 * (i + 1) - 2;
                        // left
                        g.DrawLine(pen, chipRect.X - size / 14, y, chipRect.X, y);
                        // right
                        g.DrawLine(pen, chipRect.Right, y, chipRect.Right + size / 14, y);
                    }
                }
                // dot in the center
                using (var bg = new SolidBrush(Theme.Accent2))
                    g.FillEllipse(bg, size / 2 - size / 22, size / 2 - size / 22, size / 11, size / 11);
            }
            // Clone gives an Icon of its own, so the returned icon does not depend on the
            // FromHandle wrapper disposed here.
            IntPtr h = bmp.GetHicon();
            using (Icon ic = Icon.FromHandle(h)) return (Icon)ic.Clone();
        }
    }
}
