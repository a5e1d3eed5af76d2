/*
 * Drives the main window the way a user would. Each test gets a fresh MainForm, switches pages and
 * presses buttons, waits for the busy flag to clear, and then reads the private fields the job
 * filled, such as result boxes, overview cards and stage labels. No HWTEST_WMI_REPOSITORY is set
 * here, so hardware answers come from wmi-repository.txt beside the program, and the LCD test's
 * 144 Hz comes from that file. The self-test case instead launches the built HwTest.exe under mono
 * as its own process and checks the screenshots it leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HwTest.Tests
{
    /// <summary>The jobs as a person runs them: the main window, its pages and buttons.</summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new JobTests for each [Fact], so every test starts with its own window.
        /// </summary>
        private readonly MainForm _f = Ui.OpenMain();

        /// <summary>
        /// Closing an already disposed form would throw, so the IsDisposed check covers tests that
        /// end the window themselves, as the navigation test does.
        /// </summary>
        public void Dispose() { Ui.Do(() => { if (!_f.IsDisposed) _f.Close(); }); }

        private string Title() { return Ui.Run(() => Ui.Get<HeaderBar>(_f, "_header").Title); }
        private string Stage(string field) { return Ui.Run(() => Ui.Get<Label>(_f, field).Text); }

        [Fact]
        public void Navigation_OpensEachPageWithItsTitle_ScrollsTallPages_AndCloseEndsTheWindow()
        {
            // Maps each page key to the header title it must show; after every switch, exactly one
            // page in _pages may be visible, and it must be the one just chosen.
            var titles = new Dictionary<string, string> {
                { "monitor", "实时监控" }, { "cpu", "CPU 处理器检测" }, { "gpu", "显卡检测与测试" }, { "mem", "内存检测与测试" },
                { "disk", "硬盘基准测试" }, { "lcd", "液晶面板测试" }, { "sys", "系统信息" }, { "overview", "硬件概览" } };
            var pages = Ui.Run(() => Ui.Get<Dictionary<string, ScrollPage>>(_f, "_pages"));
            foreach (var kv in titles)
            {
                Ui.Nav(_f, kv.Key);
                Assert.Equal(kv.Value, Title());
                Assert.Equal(new[] { kv.Key }, Ui.Run(() => pages.Where(p => p.Value.Visible).Select(p => p.Key).ToArray()));
            }

            // The CPU page is 660 px tall, more than the content area of the smallest window.
            Ui.Do(() => _f.ClientSize = _f.MinimumSize);
            Ui.Nav(_f, "cpu");
            // A display rectangle taller than the visible client area is what proves the page
            // scrolls rather than clips.
            Assert.True(Ui.Run(() => pages["cpu"].DisplayRectangle.Height > pages["cpu"].ClientSize.Height));

            // Overview cards double as shortcuts: the GPU result card leads to the GPU page and
            // the network tile to the monitor page.
            Ui.Nav(_f, "overview");
            Ui.Click(_f, "_rGpu");
            Assert.Equal("显卡检测与测试", Title());
            Ui.Nav(_f, "overview");
            Ui.Click(_f, "_ovNet");
            Assert.Equal("实时监控", Title());

            Ui.Do(() =>
            {
                var header = Ui.Get<HeaderBar>(_f, "_header");
                // A left press 25 px in from the header's right edge and 18 px down must end the
                // window; the wait allows up to 10 s for disposal.
                Ui.Call(header, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, header.Width - 25, 18, 0));
            });
            Ui.WaitFor(() => _f.IsDisposed, 10);
        }

        [Fact]
        public void CpuBenchmark_RunsSingleThenMulti_AndFillsResultBoxAndOverviewCard()
        {
            Ui.Nav(_f, "cpu");
            Ui.Click(_f, "_btnCpuRun");
            // The 120 s ceiling covers both the single-thread and multi-thread passes; the run is
            // over once _busy drops.
            Ui.WaitFor(() => !Ui.Get<bool>(_f, "_busy"), 120);
            var box = Ui.Run(() => Ui.Get<CpuResultBox>(_f, "_cpuResult"));
            var single = Ui.Get<CpuScore>(box, "_single");
            var multi = Ui.Get<CpuScore>(box, "_multi");
            Assert.True(single.Score > 0 && single.SingleMops > 0);
            // The multi pass must have run as many threads as the scanned report gives for the
            // CPU.
            Assert.True(multi.Score > 0 && multi.Threads == Ui.Run(() => Ui.Get<Report>(_f, "_r").Cpu.Threads));
            // The overview card carries the multi-thread score as its value and the grade as its
            // subtitle.
            Assert.Equal(multi.Score.ToString(), Ui.Run(() => Ui.Get<ResCard>(_f, "_rCpu").Value));
            Assert.Equal(multi.Grade, Ui.Run(() => Ui.Get<ResCard>(_f, "_rCpu").Sub));
            Assert.Equal("测试完成", Stage("_lblCpuStage"));
        }

        [Fact]
        public void CpuBenchmark_StopSkipsTheMultiRun()
        {
            Ui.Nav(_f, "cpu");
            Ui.Click(_f, "_btnCpuRun");
            // Stop comes straight after Run, so the multi pass never starts and _multi stays null.
            Ui.Click(_f, "_btnCpuStop");
            Ui.WaitFor(() => !Ui.Get<bool>(_f, "_busy"), 60);
            Assert.Null(Ui.Run(() => Ui.Get<CpuScore>(Ui.Get<CpuResultBox>(_f, "_cpuResult"), "_multi")));
            Assert.Equal("已取消", Stage("_lblCpuStage"));
        }

        [Fact]
        public void GpuPage_AnimatesWhileShown_AndBenchmarkDrawsFramesAtTheChosenLevel()
        {
            // The surface is fetched before navigating, so its animation flag can be seen turning
            // on when the GPU page opens and off when another page replaces it.
            var surface = Ui.Run(() => Ui.Get<RenderSurface>(_f, "_surface"));
            Ui.Nav(_f, "gpu");
            Assert.True(Ui.Run(() => Ui.Get<bool>(surface, "_running")));
            // Combo index 0 is recorded as _level 1, and at that level each frame holds 12
            // objects.
            Ui.Do(() => Ui.Get<ComboBox>(_f, "_cbGpuLevel").SelectedIndex = 0);
            Ui.Click(_f, "_btnGpuRun");
            Ui.WaitFor(() => !Ui.Get<bool>(_f, "_busy"), 40);

            var box = Ui.Run(() => Ui.Get<GpuResultBox>(_f, "_gpuResult"));
            var frame = Ui.Get<GpuFrame>(box, "_f");
            Assert.False(frame.Aborted);
            Assert.True(frame.Fps > 0 && frame.FrameMs > 0 && frame.FillMBs > 0);
            Assert.Equal(12, frame.Objects);
            Assert.Equal(1, Ui.Get<int>(box, "_level"));
            // The GPU chart must have received samples during the run.
            Assert.NotEmpty(Ui.Run(() => Ui.Get<List<float>>(Ui.Get<ChartPanel>(_f, "_chartGpu"), "_data")));
            // The overview card shows FPS rounded to a whole number, in the same format as
            // Fps.ToString("0").
            Assert.Equal(frame.Fps.ToString("0"), Ui.Run(() => Ui.Get<ResCard>(_f, "_rGpu").Value));

            Ui.Nav(_f, "overview");
            Assert.False(Ui.Run(() => Ui.Get<bool>(surface, "_running")));
        }

        [Fact]
        public void GpuBenchmark_StopEndsTheRunEarly()
        {
            Ui.Nav(_f, "gpu");
            var watch = Stopwatch.StartNew();
            Ui.Click(_f, "_btnGpuRun");
            // The 1.5 s pause lets the run get under way before Stop, so the test checks an
            // interrupted run rather than one that never began; the whole sequence must finish in
            // under 8 s and leave the frame marked Aborted.
            System.Threading.Thread.Sleep(1500);
            Ui.Click(_f, "_btnGpuStop");
            Ui.WaitFor(() => !Ui.Get<bool>(_f, "_busy"), 20);
            Assert.True(watch.Elapsed.TotalSeconds < 8);
            Assert.True(Ui.Run(() => Ui.Get<GpuFrame>(Ui.Get<GpuResultBox>(_f, "_gpuResult"), "_f")).Aborted);
            Assert.Equal("已取消", Stage("_lblGpuStage"));
        }

        [Fact]
        public void MemoryBenchmark_ShowsBandwidthLatencyAndStability()
        {
            Ui.Set(_f, "_memSeconds", 1);
            Ui.Nav(_f, "mem");
            Ui.Click(_f, "_btnMemRun");
            Ui.WaitFor(() => !Ui.Get<bool>(_f, "_busy"), 120);
            var s = Ui.Run(() => Ui.Get<MemScore>(Ui.Get<MemResultBox>(_f, "_memResult"), "_s"));
            Assert.False(s.Aborted);
            Assert.True(s.FillGBs > 0 && s.CopyGBs > 0 && s.ReadGBs > 0);
            // The chase runs through the whole 16 MiB table, not a few cached lines (about 8 ns).
            Assert.True(s.LatencyNs > 30, s.LatencyNs + " ns");
            // The stability phase must complete at least one pass and find no errors.
            Assert.True(s.StabilityPasses > 0);
            Assert.Equal(0, s.StabilityErrors);
            // The overview memory card shows the same score as the result box.
            Assert.Equal(s.Score.ToString(), Ui.Run(() => Ui.Get<ResCard>(_f, "_rMem").Value));
        }

        [Fact]
        public void MemoryBenchmark_StopCancels()
        {
            Ui.Nav(_f, "mem");
            Ui.Click(_f, "_btnMemRun");
            // Stop straight after Run must leave the score marked Aborted and the stage label on
            // the cancelled text.
            Ui.Click(_f, "_btnMemStop");
            Ui.WaitFor(() => !Ui.Get<bool>(_f, "_busy"), 60);
            Assert.True(Ui.Run(() => Ui.Get<MemScore>(Ui.Get<MemResultBox>(_f, "_memResult"), "_s")).Aborted);
            Assert.Equal("已取消", Stage("_lblMemStage"));
        }

        [Fact]
        public void DiskBenchmark_MeasuresTheChosenFolder_AndDeletesItsFile()
        {
            // A fresh folder under the temp path means the file count afterwards reflects only
            // this run, and the finally block removes it even if an assertion fails.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hwtest_disk_" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                Ui.Nav(_f, "disk");
                Ui.Do(() =>
                {
                    var target = Ui.Get<ComboBox>(_f, "_cbDiskTarget");
                    // The folder becomes the first target and size index 0 is chosen, which the
                    // run reports as 128 MiB (128L << 20 bytes).
                    target.Items.Insert(0, dir);
                    target.SelectedIndex = 0;
                    Ui.Get<ComboBox>(_f, "_cbDiskSize").SelectedIndex = 0;
                });
                Ui.Click(_f, "_btnDiskRun");
                // The 300 s ceiling covers sequential and random passes on a slow disk.
                Ui.WaitFor(() => !Ui.Get<bool>(_f, "_busy"), 300);
                var s = Ui.Run(() => Ui.Get<DiskScore>(Ui.Get<DiskResultBox>(_f, "_diskResult"), "_s"));
                Assert.Equal("", s.Error);
                Assert.Equal(dir, s.Target);
                Assert.Equal(128L << 20, s.TestBytes);
                Assert.True(s.SeqReadMBs > 0 && s.SeqWriteMBs > 0 && s.RndReadIOPS > 0 && s.RndWriteIOPS > 0 && s.Score > 0);
                Assert.Equal(s.Score.ToString(), Ui.Run(() => Ui.Get<ResCard>(_f, "_rDisk").Value));
                // The benchmark must delete its test file, leaving the folder empty.
                Assert.Empty(Directory.GetFiles(dir));
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>
        /// Single() fails if no LcdForm or more than one is open, so a form left over from an
        /// earlier step shows up here.
        /// </summary>
        private static LcdForm OpenLcd() { return Ui.Run(() => Application.OpenForms.OfType<LcdForm>().Single()); }
        /// <summary>
        /// get_Current is the getter of the form's Current property, called by name.
        /// </summary>
        private static string Pattern(LcdForm l) { return Ui.Run(() => (string)Ui.Call(l, "get_Current")); }

        [Fact]
        public void LcdCard_OpensTheFullScreenPatternOnTheChosenMonitor_AndEscCloses()
        {
            Ui.Nav(_f, "lcd");
            // The monitor list holds one entry per attached screen.
            Assert.Equal(Screen.AllScreens.Length, Ui.Run(() => Ui.Get<ComboBox>(_f, "_cbMonitor").Items.Count));
            Ui.Do(() => Ui.Call(Ui.Get<List<PatternThumb>>(_f, "_thumbs").Single(t => t.Key == "grid"), "OnClick", EventArgs.Empty));
            LcdForm lcd = OpenLcd();
            Assert.Equal("grid", Pattern(lcd));
            // The first screen is chosen, and the borderless form covers its full bounds.
            Assert.Equal(Screen.AllScreens[0].Bounds, Ui.Run(() => lcd.Bounds));
            Assert.Equal(FormBorderStyle.None, Ui.Run(() => lcd.FormBorderStyle));
            // The refresh rate shown in its info text is the main GPU's (the sample repository's).
            Assert.Equal(144, Ui.Run(() => lcd.RefreshHz));
            Ui.Do(() => Ui.Call(lcd, "OnKeyDown", new KeyEventArgs(Keys.Escape)));
            Ui.WaitFor(() => lcd.IsDisposed, 10);
        }

        [Fact]
        public void LcdAutoTourCard_PlaysEveryPatternInOrder()
        {
            Ui.Nav(_f, "lcd");
            Ui.Do(() => Ui.Call(Ui.Get<List<PatternThumb>>(_f, "_thumbs").Single(t => t.Key == "auto"), "OnClick", EventArgs.Empty));
            LcdForm lcd = OpenLcd();
            // 100 timer ticks make one step; the tour stops on the last pattern.
            List<string> seen = Ui.Run(() =>
            {
                // Starting from the first pattern, each change of Current after a tick is recorded
                // once, so the list is the order the tour visits.
                var keys = new List<string> { (string)Ui.Call(lcd, "get_Current") };
                // Fifteen patterns need 14 steps, which is 1400 ticks at 100 per step; 1600 ticks
                // leave room, and because the tour stops on the last pattern the extra ticks add
                // nothing to the list.
                for (int i = 0; i < 16 * 100; i++)
                {
                    Ui.Call(lcd, "Tick");
                    string k = (string)Ui.Call(lcd, "get_Current");
                    if (k != keys[keys.Count - 1]) keys.Add(k);
                }
                return keys;
            });
            Assert.Equal(new[] { "white", "black", "red", "green", "blue", "gray32", "gradient", "checker", "grid", "text", "move", "shift", "probe", "bleed", "dpi" }, seen);
            // With the tour finished, auto-play has switched itself off.
            Assert.False(Ui.Run(() => Ui.Get<bool>(lcd, "_auto")));
            Ui.Do(() => lcd.Close());
        }

        [Fact]
        public void SelfTest_WalksEveryPage_SavesAScreenshotOfEachStep_AndCloses()
        {
            string tmp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hwtest_self_" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                // Runs the built program under mono with --selftest, redirecting standard error so
                // a crash report ends up in the failure message.
                var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HwTest.exe") + "\" --selftest") { UseShellExecute = false, RedirectStandardError = true };
                // On Unix the temp path follows TMPDIR, so the child writes its hwprobe_shots
                // folder into this fresh directory.
                psi.EnvironmentVariables["TMPDIR"] = tmp;
                using (var p = Process.Start(psi))
                {
                    // Standard error is read to its end before waiting, so the child cannot stall
                    // on a full pipe.
                    string err = p.StandardError.ReadToEndAsync().Result;
                    // 240000 ms is four minutes for the whole walk through the pages.
                    Assert.True(p.WaitForExit(240000), "the self-test did not close by itself");
                    Assert.True(p.ExitCode == 0, err);
                }
                string shots = Path.Combine(tmp, "hwprobe_shots");
                // Every named step must have left its PNG; a missing file makes the Bitmap
                // constructor throw.
                foreach (string name in new[] { "01_overview", "02_monitor", "04_cpu_result", "05_gpu_idle", "06_gpu_running", "07_gpu_running2",
                    "08_gpu_result", "09_mem_result", "10_disk_result", "10b_lcd_fullscreen", "11_lcd", "12_sys" })
                    using (var bmp = new Bitmap(Path.Combine(shots, name + ".png")))
                    {
                        // A real window has many colours; a failed capture stays one flat colour.
                        var colours = new HashSet<int>();
                        // Sampling every 7th pixel in both directions keeps the check fast: a 700
                        // × 700 shot gives 100 × 100 = 10,000 samples.
                        for (int y = 0; y < bmp.Height; y += 7)
                            for (int x = 0; x < bmp.Width; x += 7) colours.Add(bmp.GetPixel(x, y).ToArgb());
                        Assert.True(colours.Count > 20, name + " holds " + colours.Count + " colours");
                    }
            }
            finally { Directory.Delete(tmp, true); }
        }
    }
}
