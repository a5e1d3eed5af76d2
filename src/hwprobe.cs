/*
 * Measures graphics and disk throughput and shows the disk result. GpuBench paints animated frames
 * with its static Render and RenderFill methods and times them in Run and RunFill. Both drive a 1
 * ms WinForms timer, hand the elapsed time to the target control through Tag, and pump messages
 * until a time limit or Cancel stops them, then return a GpuFrame. DiskBench writes, reads and
 * randomly accesses one temporary file, reports progress through a callback, and folds the timings
 * into a DiskScore, which DiskResultBox paints as a card. CandidateDirs offers fixed-drive roots
 * as test locations.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

namespace HwTest
{
    public class GpuBench
    {
        /// <summary>
        /// Polled by every tick handler and by the wait loops of Run and RunFill; volatile so that
        /// a write from another thread is seen without a lock.
        /// </summary>
        public volatile bool Cancel;
        /// <summary>
        /// Draws one frame for time t in seconds: a dark gradient, 160 stars and LevelCount(level)
        /// wireframe shapes. Positions depend only on t, level and size, so the same arguments give
        /// the same picture.
        /// </summary>
        public static void Render(System.Drawing.Graphics g, System.Drawing.Size size, double t, int level, System.Drawing.Color accent)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            int w = size.Width, h = size.Height;
            using (var bg = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(0, 0, w, h), System.Drawing.Color.FromArgb(8, 11, 18), System.Drawing.Color.FromArgb(3, 5, 9), System.Drawing.Drawing2D.LinearGradientMode.Vertical))
            {
                g.FillRectangle(bg, 0, 0, w, h);
            }
            int objs = LevelCount(level);
            float cx = w / 2f, cy = h / 2f;
            float R = Math.Min(w, h) * 0.38f;
            // The fixed seed gives the same 160 stars on every call, so only t moves them between
            // frames.
            var rnd = new Random(7);

            // star field drifting towards the viewer
            using (var star = new System.Drawing.SolidBrush(Draw.Alpha(accent, 90)))
            {
                for (int i = 0; i < 160; i++)
                {
                    double ang = rnd.NextDouble() * Math.PI * 2;
                    double dist = 0.3 + rnd.NextDouble() * 1.2;
                    // The random fraction plus 0.15·t wraps modulo 1, so depth sweeps from 1.2 to
                    // 3.6 about every 6.7 seconds. As depth grows, the star's offset from the
                    // centre shrinks, and at the wrap it jumps back outward.
                    double depth = 1.2 + 2.4 * ((rnd.NextDouble() + t * 0.15) % 1);
                    float x = (float)(cx + Math.Cos(ang) * dist * R / depth);
                    float y = (float)(cy + Math.Sin(ang) * dist * R / depth);
                    // Stars nearer than depth 1.25 are 2 px squares, and all others are 1 px.
                    int s = Math.Max(1, (int)(2.5 / depth));
                    g.FillRectangle(star, x, y, s, s);
                }
            }

            // rotating wireframe cubes laid out on a grid
            int grid = (int)Math.Ceiling(Math.Sqrt(objs));
            for (int i = 0; i < objs; i++)
            {
                // grid is the side of the smallest square that holds every object, and subtracting
                // grid/2 centres it. For example, 12 objects give grid 4 and three filled rows, so
                // gx runs from -2 to 1 and gy from -2 to 0.
                int gx = i % grid - grid / 2;
                int gy = i / grid - grid / 2;
                // The index-based offsets give each object its own phase, so the shapes do not
                // turn in lockstep.
                double rx = t * 0.8 + i * 0.13;
                double ry = t * 1.1 + i * 0.07;
                double rz = t * 0.5 + i * 0.21;
                double px = gx * 0.42, py = gy * 0.42, pz = 0;
                double camDist = 3.2;

                // Rotates only the shape's centre, about Y, then X, then Z. The drawn shape itself
                // stays aligned to the screen.
                double x1 = px * Math.Cos(ry) - pz * Math.Sin(ry);
                double z1 = px * Math.Sin(ry) + pz * Math.Cos(ry);
                double y2 = py * Math.Cos(rx) - z1 * Math.Sin(rx);
                double z2 = py * Math.Sin(rx) + z1 * Math.Cos(rx);
                double x3 = x1 * Math.Cos(rz) - y2 * Math.Sin(rz);
                double y3 = x1 * Math.Sin(rz) + y2 * Math.Cos(rz);
                // Places the scene 3.2 units in front of the eye. At level 5 the grid reaches
                // about 4.2 units from the origin on each axis, so rotated centres can fall behind
                // the eye; dropping z under 0.2 removes them and keeps the divisions below away
                // from zero.
                double z = z2 + camDist;
                if (z < 0.2) continue;

                float sx = (float)(cx + x3 / z * R);
                float sy = (float)(cy + y3 / z * R);
                // The half-size is 0.6·R/z and never goes under 1.5 px.
                float half = (float)(0.3 / z * R * 2);
                if (half < 1.5f) half = 1.5f;
                // Opacity falls with depth. At z = 3.2 it is 30 + 225·(1 − 0.533) ≈ 135, and from
                // z = 6 on it stays at 30.
                var col = System.Drawing.Color.FromArgb((int)Math.Max(0, Math.Min(255, 30 + 225 * (1 - Math.Min(1, z / 6)))), accent);
                using (var pen = new System.Drawing.Pen(col, Math.Max(1f, 1.6f / (float)z)))
                {
                    // A square, a second square at 60% of its size and four lines joining their
                    // corners read as a box seen head-on.
                    var outer = new System.Drawing.RectangleF(sx - half, sy - half, half * 2f, half * 2f);
                    var inner = new System.Drawing.RectangleF(sx - half * 0.6f, sy - half * 0.6f, half * 1.2f, half * 1.2f);
                    g.DrawRectangle(pen, outer.X, outer.Y, outer.Width, outer.Height);
                    g.DrawRectangle(pen, inner.X, inner.Y, inner.Width, inner.Height);
                    g.DrawLine(pen, outer.X, outer.Y, inner.X, inner.Y);
                    g.DrawLine(pen, outer.Right, outer.Y, inner.Right, inner.Y);
                    g.DrawLine(pen, outer.X, outer.Bottom, inner.X, inner.Bottom);
                    g.DrawLine(pen, outer.Right, outer.Bottom, inner.Right, inner.Bottom);
                }
            }
        }

        /// <summary>
        /// Fill-rate frame: a darkened two-colour gradient whose angle turns 20 degrees per second,
        /// covered with 90 + 40·level circles that alternate between two brushes. For example,
        /// level 3 draws 210 circles.
        /// </summary>
        public static void RenderFill(System.Drawing.Graphics g, System.Drawing.Size size, double t, int level,
                                      System.Drawing.Color c1, System.Drawing.Color c2)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            using (var bg = new System.Drawing.Drawing2D.LinearGradientBrush(
                new System.Drawing.Rectangle(0, 0, size.Width, size.Height),
                Draw.Darken(c1, 180), Draw.Darken(c2, 180), (float)(t * 20 % 360)))
                g.FillRectangle(bg, 0, 0, size.Width, size.Height);

            int count = 90 + level * 40;
            // Circle size is a ninth of the shorter side, at least 16 px; an 800×600 surface gives
            // 66.
            int blk = Math.Max(16, Math.Min(size.Width, size.Height) / 9);
            // The seed comes from t in tenths of a second, so the pattern changes ten times a
            // second and repeats exactly within each tenth.
            var rnd = new Random((int)(t * 10) + 3);
            using (var b1 = new System.Drawing.SolidBrush(Draw.Alpha(c1, 150)))
            using (var b2 = new System.Drawing.SolidBrush(Draw.Alpha(c2, 120)))
            {
                for (int i = 0; i < count; i++)
                {
                    // Starting the range at -blk lets circles hang off the left and top edges. The
                    // upper bound is exclusive.
                    int x = rnd.Next(-blk, size.Width);
                    int y = rnd.Next(-blk, size.Height);
                    g.FillEllipse(i % 2 == 0 ? b1 : b2, x, y, blk, blk);
                }
            }
        }

        /// <summary>
        /// Levels 1 to 4 map to 12, 48, 120 and 240 objects. Any other value, including 0 and
        /// negatives, gives 400.
        /// </summary>
        static int LevelCount(int level)
        {
            switch (level)
            {
                case 1: return 12;
                case 2: return 48;
                case 3: return 120;
                case 4: return 240;
                default: return 400;
            }
        }
        /// <summary>
        /// Blocks the caller for about the given number of seconds. Each tick counts as one frame,
        /// and each gap of 0.1 s or more turns the count into an FPS sample. The returned Fps is
        /// the mean of the kept samples, not total frames over total time.
        /// </summary>
        public GpuFrame Run(System.Windows.Forms.Control surface, int seconds, int level,
                            System.Drawing.Color accent, Action<double, double> onTick)
        {
            var f = new GpuFrame();
            f.Objects = LevelCount(level);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            double t = 0;

            // Only 1 ms is requested; the real tick rate is whatever the timer and the synchronous
            // repaint allow.
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = 1;

            var lastT = 0.0;
            int frames = 0;
            // The lock guards running and the fields of f that both the tick handler and the wait
            // loop touch.
            object sync = new object();
            bool running = true;

            timer.Tick += (s2, e2) =>
            {
                // running is cleared under the lock, so the wait loop exits on its next pass.
                if (Cancel || sw.Elapsed.TotalSeconds >= seconds)
                {
                    timer.Stop();
                    lock (sync) running = false;
                    return;
                }
                t = sw.Elapsed.TotalSeconds;

                frames++;
                double now = sw.Elapsed.TotalSeconds;
                if (now - lastT >= 0.1)
                {
                    // For example, 6 ticks in 0.1 s give 60 fps and a FrameMs of 16.7. lastT
                    // starts at 0, so the first sample is measured from the stopwatch start.
                    double fps = frames / (now - lastT);
                    lock (sync)
                    {
                        f.FpsHistory.Add((float)fps);
                        // Keeps the newest 240 samples, about 24 s at one sample per 0.1 s. Longer
                        // runs therefore average only the tail.
                        if (f.FpsHistory.Count > 240) f.FpsHistory.RemoveAt(0);
                        f.Fps = fps;
                        // Max(1, fps) keeps FrameMs finite; any rate under 1 fps reports 1000 ms.
                        f.FrameMs = 1000.0 / Math.Max(1, fps);
                    }
                    // onTick runs outside the lock and receives the elapsed seconds and the new
                    // sample.
                    if (onTick != null) onTick(now, fps);
                    frames = 0;
                    lastT = now;
                }

                // The frame time reaches the surface through Tag. Invalidate followed by Update
                // repaints synchronously, so each counted tick is one drawn frame. This runs on the
                // surface's own thread, because Mono's controls break when touched from another.
                surface.Invoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    surface.Tag = t;
                    surface.Invalidate();
                    surface.Update();
                });
            };

            surface.Tag = 0.0;
            // Mono attaches a timer only to a thread whose message queue already exists, and one
            // pump creates it.
            System.Windows.Forms.Application.DoEvents();
            timer.Start();

            // Pumps messages on the calling thread so that ticks and paints still happen while Run
            // blocks. Sleep(1) keeps the loop from spinning, and Cancel ends it even before a tick
            // has seen it.
            while (true)
            {
                lock (sync) { if (!running) break; }
                if (Cancel) break;
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(1);
            }
            // The tick handler only stops the timer on its own exit path, so a loop left through
            // Cancel needs this Stop.
            timer.Stop();
            timer.Dispose();

            double tFps = 0; int tCnt = 0;
            // Averages the samples: 58, 60 and 62 give 60 fps and 16.7 ms. A run shorter than 0.1
            // s has no samples and reports 0 for both.
            foreach (float h in f.FpsHistory) { tFps += h; tCnt++; }
            f.Fps = tCnt > 0 ? tFps / tCnt : 0;
            f.FrameMs = f.Fps > 0 ? 1000.0 / f.Fps : 0;
            // FillMBs is the frame area in pixels times fps, divided by 2^20. For example, 60 fps
            // on 1024×768 gives 45.
            f.FillMBs = f.Fps * surface.Width * surface.Height / 1048576.0;
            // Aborted reflects Cancel as read at return.
            f.Aborted = Cancel;
            return f;
        }

        /// <summary>
        /// Uses the same timing scheme as Run, but repaints directly inside the tick handler. It
        /// keeps every FPS sample with no cap, and leaves Objects unset.
        /// </summary>
        public GpuFrame RunFill(System.Windows.Forms.Control surface, int seconds, int level,
                                System.Drawing.Color c1, System.Drawing.Color c2, Action<double, double> onTick)
        {
            var f = new GpuFrame();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = 1;
            int frames = 0;
            double lastT = 0;
            object sync = new object();
            bool running = true;
            double t = 0;

            timer.Tick += (s2, e2) =>
            {
                if (Cancel || sw.Elapsed.TotalSeconds >= seconds)
                {
                    timer.Stop();
                    lock (sync) running = false;
                    return;
                }
                t = sw.Elapsed.TotalSeconds;
                frames++;
                if (t - lastT >= 0.1)
                {
                    double fps = frames / (t - lastT);
                    lock (sync) { f.FpsHistory.Add((float)fps); f.Fps = fps; }
                    if (onTick != null) onTick(t, fps);
                    frames = 0; lastT = t;
                }
                surface.Tag = t;
                surface.Invalidate();
                surface.Update();
            };

            surface.Tag = 0.0;
            timer.Start();
            while (true)
            {
                lock (sync) { if (!running) break; }
                if (Cancel) break;
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(1);
            }
            timer.Stop();
            timer.Dispose();

            double tFps = 0; int tCnt = 0;
            foreach (float h in f.FpsHistory) { tFps += h; tCnt++; }
            f.Fps = tCnt > 0 ? tFps / tCnt : 0;
            f.FrameMs = f.Fps > 0 ? 1000.0 / f.Fps : 0;
            f.FillMBs = f.Fps * surface.Width * surface.Height / 1048576.0;
            f.Aborted = Cancel;
            return f;
        }
    }

    /// <summary>
    /// Result of one DiskBench.Run. Rates are bytes per second divided by 1048576, or operations
    /// per second. A stage that did not run leaves its fields at zero. Path, Error and Target start
    /// empty rather than null, which DiskResultBox relies on when it reads Error.Length.
    /// </summary>
    public class DiskScore
    {
        public double SeqWriteMBs;
        public double SeqReadMBs;
        public double RndReadIOPS;
        public double RndWriteIOPS;
        public double RndReadMBs;
        public double RndWriteMBs;
        public int Score;
        public long TestBytes;
        public double Seconds;
        public bool Aborted;
        public string Path = "";
        public string Error = "";
        public string Target = "";
    }

    /// <summary>
    /// Card that paints a DiskScore, or a placeholder when none is set. Clear and Set swap the
    /// score and request a repaint.
    /// </summary>
    public class DiskResultBox : System.Windows.Forms.Control
    {
        DiskScore _s;

        public DiskResultBox()
        {
            // Painting is done by the control, double-buffered, and repeated on resize, so the
            // columns derived from Width are recomputed.
            SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
                     System.Windows.Forms.ControlStyles.ResizeRedraw |
                     System.Windows.Forms.ControlStyles.SupportsTransparentBackColor |
                     System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
                     System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Theme.Bg;
        }

        public void Clear() { _s = null; Invalidate(); }
        public void Set(DiskScore s) { _s = s; Invalidate(); }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            var g = e.Graphics;
            Draw.SetupQuality(g);
            var cardRc = new System.Drawing.Rectangle(0, 0, Width - 1, Height - 1);
            Draw.CardBg(g, cardRc, Theme.Panel, Theme.Border);
            Draw.Text(g, "测试结果", Theme.H3, Theme.Text, 16, 12);
            Draw.TextRight(g, "WriteThrough 直写 · 顺序 + 4K 随机", Theme.Tiny, Theme.TextMute,
                new System.Drawing.Rectangle(0, 14, Width - 16, 16));
            Draw.Separator(g, 16, Width - 16, 38, Theme.Border);

            if (_s == null)
            {
                Draw.TextCenter(g, "选择测试位置与数据量后点击「开始硬盘测试」",
                    Theme.Small, Theme.TextMute, new System.Drawing.Rectangle(0, 50, Width, Height - 60));
                return;
            }

            int y0 = 52;
            // Splits the card into four equal columns, each starting 18 px into its quarter.
            int colW = Width / 4;
            string[] names = { "顺序读取", "顺序写入", "4K 随机读", "4K 随机写" };
            string[] vals = { _s.SeqReadMBs.ToString("0.0"), _s.SeqWriteMBs.ToString("0.0"),
                              _s.RndReadIOPS.ToString("0"), _s.RndWriteIOPS.ToString("0") };
            string[] units = { "MB/s", "MB/s", "IOPS", "IOPS" };
            System.Drawing.Color[] cols = { Theme.Green, Theme.Blue, Theme.Yellow, Theme.Purple };
            for (int i = 0; i < 4; i++)
            {
                int x = 18 + i * colW;
                Draw.Text(g, names[i], Theme.Tiny, Theme.TextDim, x, y0);
                Draw.Text(g, vals[i], Theme.NumMid, cols[i], x, y0 + 18);
                // Measures the value in the font it was drawn with, so the unit sits 5 px after
                // the number whatever its length.
                var sz = g.MeasureString(vals[i], Theme.NumMid);
                Draw.Text(g, units[i], Theme.Tiny, Theme.TextMute, x + (int)sz.Width + 5, y0 + 32);
            }
            int y1 = y0 + 66;
            Draw.Text(g, string.Format("综合得分  {0} 分", _s.Score), Theme.H3, Theme.Text, 18, y1);
            Draw.Text(g, string.Format("测试目录  {0}", _s.Target), Theme.Tiny, Theme.TextMute, 18, y1 + 24);
            Draw.Text(g, string.Format("数据量  {0} · 总耗时 {1:0.0} 秒",
                Fmt.Bytes(_s.TestBytes), _s.Seconds), Theme.Tiny, Theme.TextMute, 18, y1 + 42);
            // The error line appears only when Error is non-empty.
            if (_s.Error.Length > 0)
                Draw.Text(g, "错误：" + _s.Error, Theme.Tiny, Theme.Red, 18, y1 + 62);
        }
    }

    /// <summary>
    /// Runs the disk test on one temporary file and reports progress as a percentage with status
    /// text.
    /// </summary>
    public class DiskBench
    {
        const int BLOCK = 1048576; // 1 MiB
        /// <summary>
        /// Size of each random access, and also the FileStream buffer size for every stream here.
        /// </summary>
        const int R4K = 4096;

        public volatile bool Cancel;
        /// <summary>
        /// Receives a percentage from 0 to 100 and a status line, called on the thread that runs
        /// Run.
        /// </summary>
        public Action<double, string> Progress;

        void Report(double pct, string text)
        {
            // Copying the delegate first means a concurrent reset to null between the check and
            // the call cannot throw.
            var p = Progress;
            if (p != null) p(pct, text);
        }

        /// <summary>
        /// Progress stages: sequential write covers 4 to 34 %, read 36 to 66 %, random read 68 to
        /// 78 % and random write 80 to 92 %. The random stages run only when doRandom is true.
        /// </summary>
        public DiskScore Run(string dir, long testBytes, bool doRandom)
        {
            var score = new DiskScore();
            score.TestBytes = testBytes;
            var sw = Stopwatch.StartNew();
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(dir)));
                // Requires testBytes plus 200 MiB of headroom, so a 1 GiB test needs 1.2 GiB free.
                // On failure only Error and TestBytes are set. Exceptions from the drive lookup
                // are swallowed and the test goes on without the check.
                if (drive.AvailableFreeSpace < testBytes + 200L * 1024 * 1024)
                {
                    score.Error = string.Format("目标磁盘可用空间不足（需要约 {0}）", Fmt.Bytes(testBytes + 200L * 1024 * 1024));
                    return score;
                }
            }
            catch { }

            // The GUID gives each run its own file name.
            string file = score.Path = Path.Combine(dir, "_hwprobe_bench_" + Guid.NewGuid().ToString("N") + ".tmp");
            score.Target = dir;
            var block = new byte[BLOCK];
            // The fixed seed makes the write payload the same on every run. The same generator
            // later fills the random-write buffers.
            var rnd = new Random(1234);
            rnd.NextBytes(block);

            try
            {
                Report(4, "准备测试文件…");
                // ---- Sequential write (WriteThrough) ----
                long written = 0;
                var swW = Stopwatch.StartNew();
                // WriteThrough asks the system to pass each write to the device instead of leaving
                // it in cache.
                using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None, R4K, FileOptions.WriteThrough))
                {
                    // Writes whole blocks, so written rounds up: a 1.5 MiB request writes 2 MiB.
                    while (written < testBytes && !Cancel)
                    {
                        fs.Write(block, 0, BLOCK);
                        written += BLOCK;
                        Report(4 + 30.0 * written / testBytes, string.Format("顺序写入… {0:0.0} MB", written / 1048576.0));
                    }
                    // Flush(true) pushes OS buffers to the disk before the stopwatch stops, so the
                    // time includes it.
                    fs.Flush(true);
                }
                swW.Stop();
                if (Cancel) { score.Aborted = true; return score; }
                // The 1 ms floor on elapsed time avoids dividing by zero.
                score.SeqWriteMBs = (written / 1048576.0) / Math.Max(0.001, swW.Elapsed.TotalSeconds);

                // ---- Sequential read ----
                Report(36, "顺序读取…");
                long read = 0;
                var swR = Stopwatch.StartNew();
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, R4K, FileOptions.SequentialScan))
                {
                    // Reads back exactly the bytes written, stopping early if Read reports end of
                    // file.
                    while (read < written && !Cancel)
                    {
                        int n = fs.Read(block, 0, BLOCK);
                        if (n <= 0) break;
                        read += n;
                        Report(36 + 30.0 * read / written, string.Format("顺序读取… {0:0.0} MB", read / 1048576.0));
                    }
                }
                swR.Stop();
                if (Cancel) { score.Aborted = true; return score; }
                score.SeqReadMBs = (read / 1048576.0) / Math.Max(0.001, swR.Elapsed.TotalSeconds);

                // ---- Random 4K ----
                if (doRandom)
                {
                    long fileSize = written; // same file as sequential (QD1 random)
                    // One access per 8 blocks of the file, from 2000 to 60000 accesses. A 1 GiB
                    // file gives 32768 and a 16 MiB file gives 2000; the cap applies from about
                    // 1.83 GiB.
                    long maxBlocks = Math.Max(2000, fileSize / R4K / 8);
                    int iters = (int)Math.Min(60000, maxBlocks);
                    // Both random stages draw from this one generator, so the write offsets
                    // continue the sequence after the reads. Equal file sizes give equal offsets.
                    var rnd2 = new Random(99);

                    Report(68, "4K 随机读取…");
                    long randRead = 0;
                    var swRr = Stopwatch.StartNew();
                    using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, R4K, FileOptions.RandomAccess))
                    {
                        var buf = new byte[R4K];
                        for (int i = 0; i < iters; i++)
                        {
                            if (Cancel) break;
                            // Picks a point in [0, fileSize − 4096) and rounds it down to a
                            // multiple of 4096, so each access is aligned and lies inside the
                            // file; 10000 becomes 8192. Max(1, …) keeps the range positive for
                            // files under 4 KiB.
                            long off = (long)(rnd2.NextDouble() * Math.Max(1, fileSize - R4K));
                            off = off / R4K * R4K;
                            fs.Position = off;
                            fs.Read(buf, 0, R4K);
                            randRead++;
                            // Reports only every 200 operations.
                            if (i % 200 == 0) Report(68 + 10.0 * i / iters, string.Format("4K 随机读取… {0:0} 次", randRead));
                        }
                    }
                    swRr.Stop();
                    if (Cancel) { score.Aborted = true; return score; }
                    // Divides the planned count by the time. A cancelled loop has already returned
                    // above, so the full count was done.
                    score.RndReadIOPS = iters / Math.Max(0.001, swRr.Elapsed.TotalSeconds);
                    score.RndReadMBs = score.RndReadIOPS * R4K / 1048576.0;

                    Report(80, "4K 随机写入…");
                    var swRw = Stopwatch.StartNew();
                    using (var fs = new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.None, R4K, FileOptions.WriteThrough | FileOptions.RandomAccess))
                    {
                        var buf = new byte[R4K];
                        // Writes a third as many blocks as were read, with at least 1000.
                        int iw = Math.Max(1000, iters / 3);
                        for (int i = 0; i < iw; i++)
                        {
                            if (Cancel) break;
                            long off = (long)(rnd2.NextDouble() * Math.Max(1, fileSize - R4K));
                            off = off / R4K * R4K;
                            // Each write gets fresh random data.
                            rnd.NextBytes(buf);
                            fs.Position = off;
                            fs.Write(buf, 0, R4K);
                            if (i % 200 == 0) Report(80 + 12.0 * i / iw, string.Format("4K 随机写入… {0:0} 次", i));
                        }
                        fs.Flush(true);
                    }
                    swRw.Stop();
                    if (Cancel) { score.Aborted = true; return score; }
                    // Recomputes the same count as iw, so the rate matches the writes performed.
                    score.RndWriteIOPS = Math.Max(1000, iters / 3) / Math.Max(0.001, swRw.Elapsed.TotalSeconds);
                    score.RndWriteMBs = score.RndWriteIOPS * R4K / 1048576.0;
                }

                Report(96, "计算得分…");
                // Takes the geometric mean of read and write, each floored at 1. Read 400 and
                // write 100 give 200, doubled to 400; 10000 random-read IOPS add 100, for a score
                // of 500. The bonus is capped at 400, reached from 40000 IOPS, and is 0 without
                // the random stage.
                double seq = Math.Sqrt(Math.Max(1, score.SeqReadMBs) * Math.Max(1, score.SeqWriteMBs));
                double randomBonus = (score.RndReadIOPS > 0) ? Math.Min(400, score.RndReadIOPS / 100.0) : 0;
                double raw = seq * 2 + randomBonus;
                score.Score = (int)Math.Round(raw);
                // Total time, including the free-space check.
                score.Seconds = sw.Elapsed.TotalSeconds;
                Report(100, "完成");
                return score;
            }
            catch (Exception ex)
            {
                // Keeps whatever fields earlier stages filled and adds the message and a log
                // entry.
                score.Error = ex.Message;
                Log.Write("disk bench: " + ex);
                return score;
            }
            finally
            {
                // Runs on every exit once the file name exists, including cancel and errors. A
                // failed delete is ignored.
                try { if (File.Exists(file)) File.Delete(file); } catch { }
            }
        }

        /// <summary>
        /// Lists the roots of ready fixed drives. A drive that throws is skipped, and any drive not
        /// on the system drive comes before it.
        /// </summary>
        public static List<string> CandidateDirs()
        {
            var list = new List<string>();
            try
            {
                foreach (var d in DriveInfo.GetDrives())
                {
                    if (!d.IsReady) continue;
                    if (d.DriveType != DriveType.Fixed) continue;
                    try
                    {
                        list.Add(d.RootDirectory.FullName);
                    }
                    catch { }
                }
            }
            catch { }
            list.Sort(delegate(string a, string b)
            {
                // Uses the SystemDrive variable, or "C:" when it is unset, matched as a
                // case-insensitive prefix. When no root matches, the order is plain string order.
                bool aSys = a.StartsWith(Environment.GetEnvironmentVariable("SystemDrive") ?? "C:", StringComparison.OrdinalIgnoreCase);
                bool bSys = b.StartsWith(Environment.GetEnvironmentVariable("SystemDrive") ?? "C:", StringComparison.OrdinalIgnoreCase);
                // Returning 1 for the system drive sorts it after the others.
                if (aSys != bSys) return aSys ? 1 : -1;
                return string.Compare(a, b);
            });
            return list;
        }
    }
}
