/*
 * Checks the building blocks under the window directly: number formatting, the spec lookup, the
 * CPU grade table, and how the CPU, memory and disk benchmarks behave on cancellation and bad
 * input. The one exception is the LCD test, which shows a real LcdForm and feeds it key presses.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace HwTest.Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void Fmt_PicksUnitsAndDigitsByMagnitude()
        {
            // Negative sizes pass through as plain bytes. The examples show fewer digits as the
            // number grows: 1536 = 1.5 × 1024 gives 1.50 KB, 10 GiB gives 10.0 GB, and 300 MiB
            // shows none. 2048 PiB stays in PB, the largest unit.
            Assert.Equal("-5 B", Fmt.Bytes(-5));
            Assert.Equal("1.50 KB", Fmt.Bytes(1536));
            Assert.Equal("300 MB", Fmt.Bytes(300L << 20));
            Assert.Equal("10.0 GB", Fmt.Bytes(10L << 30));
            Assert.Equal("2048 PB", Fmt.Bytes(2048L << 50));
            // A zero clock shows a dash; below 1000 MHz the value stays in MHz, while 2400 becomes
            // 2.40 GHz.
            Assert.Equal("—", Fmt.Clock(0));
            Assert.Equal("800 MHz", Fmt.Clock(800));
            Assert.Equal("2.40 GHz", Fmt.Clock(2400));
            Assert.Equal("3.48 GHz", Fmt.ClockMHz(3480.4));
            // 1572864 bytes is 1.5 × 1048576, hence 1.5 MB.
            Assert.Equal("1.5 MB", Fmt.Cache(1572864));
            Assert.Equal("32 KB", Fmt.Cache(32768));
            // 90061 s = 86400 + 3600 + 60 + 1: one day, one hour and one minute, with the seconds
            // dropped. A negative uptime shows as zero.
            Assert.Equal("1 天 1 小时 1 分", Fmt.Uptime(90061));
            Assert.Equal("1 小时 0 分", Fmt.Uptime(3600));
            Assert.Equal("0 分 0 秒", Fmt.Uptime(-9));
            // 2500000000 bit/s is 2.5 Gbps, 100000000 stays in Mbps, and zero shows a dash.
            Assert.Equal("2.5 Gbps", Fmt.Speed(2500000000));
            Assert.Equal("100 Mbps", Fmt.Speed(100000000));
            Assert.Equal("—", Fmt.Speed(0));
            Assert.Equal("12.3 ms/帧", Fmt.Rate(12.345, "ms/帧"));
        }

        [Fact]
        public void SpecDb_MatchesBrandStringsToModels()
        {
            Assert.Equal("Coffee Lake Refresh", SpecDb.Cpu("Intel(R) Core(TM) i7-9700K CPU @ 3.60GHz").Codename);
            // The F model has no iGPU, unlike the plain i5-9400.
            Assert.Equal("无", SpecDb.Cpu("Intel(R) Core(TM) i5-9400F CPU @ 2.90GHz").Igpu);
            Assert.Equal("UHD 630", SpecDb.Cpu("Intel(R) Core(TM) i5-9400 CPU @ 2.90GHz").Igpu);
            Assert.Equal("R7 5800X", SpecDb.Cpu("AMD Ryzen 7 5800X 8-Core Processor").Name);
            Assert.Equal("Athlon 200GE", SpecDb.Cpu("AMD Athlon 200GE with Radeon Vega Graphics").Name);
            // Pentium and Celeron names carry a trademark mark and extra words before the model.
            Assert.Equal("G4560", SpecDb.Cpu("Intel(R) Pentium(R) CPU G4560 @ 3.50GHz").Name);
            Assert.Equal("G5400", SpecDb.Cpu("Intel(R) Pentium(R) Gold G5400 CPU @ 3.70GHz").Name);
            Assert.Equal("N5095", SpecDb.Cpu("Intel(R) Celeron(R) N5095 @ 2.00GHz").Name);
            Assert.Equal("Athlon X4 860K", SpecDb.Cpu("AMD Athlon(tm) X4 860K Quad Core Processor").Name);
            // Unknown or empty brand strings give null rather than a near match.
            Assert.Null(SpecDb.Cpu("Some Future CPU"));
            Assert.Null(SpecDb.Cpu(""));
            // The longest model name found in the adapter name wins.
            Assert.Equal("GTX 1660 SUPER", SpecDb.Gpu("NVIDIA GeForce GTX 1660 SUPER").Name);
            Assert.Equal("Ampere", SpecDb.Gpu("NVIDIA GeForce RTX 3060").Architecture);
            // A model not listed is not taken for a listed one whose name it starts with.
            Assert.Null(SpecDb.Gpu("AMD Radeon RX 5700"));
            // RTX 3060 Ti starts with the listed RTX 3060 but is its own model, so it gets no
            // match.
            Assert.Null(SpecDb.Gpu("NVIDIA GeForce RTX 3060 Ti"));
            // Intel names its integrated adapters with the word Graphics before the number.
            Assert.Equal("UHD 630", SpecDb.Gpu("Intel(R) UHD Graphics 630").Name);
            Assert.Null(SpecDb.Gpu("Microsoft Basic Display Adapter"));
        }

        [Fact]
        public void CpuBench_GradesMultiThreadScores_AndStopsWhenCancelled()
        {
            // A score of 900 at 8 threads reaches the top grade, and 899 falls one step lower. A
            // zero score, or any score at one thread, gets no grade.
            Assert.Equal("旗舰", CpuBench.GradeOf(900, 8));
            Assert.Equal("高端", CpuBench.GradeOf(899, 8));
            Assert.Equal("主流", CpuBench.GradeOf(380, 4));
            Assert.Equal("入门", CpuBench.GradeOf(230, 4));
            Assert.Equal("办公", CpuBench.GradeOf(1, 4));
            Assert.Equal("", CpuBench.GradeOf(0, 4));
            Assert.Equal("", CpuBench.GradeOf(5000, 1));

            // Cancel is set before the run, so nothing is scored.
            var r = new CpuBench { Cancel = true }.Run(2, 2000000, 1000000);
            Assert.Equal(0, r.Score);
            Assert.Equal(0, r.MultiMops);

            // A cancelled run gives up on a worker after about 5 s; the worker, ending some seconds
            // later, must not throw (which ends the program).
            Exception lost = null;
            // Exceptions from the abandoned worker thread never reach this test's thread, so they
            // are caught through the AppDomain handler; the handler is removed in finally so it
            // does not outlive the test.
            UnhandledExceptionEventHandler caught = (o, e) => lost = (Exception)e.ExceptionObject;
            AppDomain.CurrentDomain.UnhandledException += caught;
            try
            {
                var slow = new CpuBench();
                // Cancel is raised from inside the progress callback once progress reaches 52%,
                // while the run is still working.
                slow.Progress = (pct, text) => { if (pct >= 52) slow.Cancel = true; };
                Assert.True(slow.Run(1, 1000, int.MaxValue).Aborted);
                // The 10 s sleep outlasts the roughly 5 s the run waits before giving up, so the
                // late worker has ended before lost is checked.
                System.Threading.Thread.Sleep(10000);
                Assert.Null(lost);
            }
            finally { AppDomain.CurrentDomain.UnhandledException -= caught; }
        }

        [Fact]
        public void MemBench_Cancelled_ReportsAborted()
        {
            // 1 << 20 is 1 MiB; Cancel is already set, so the result is Aborted with a score of 0.
            var r = new MemBench { Cancel = true }.Bandwidth(1 << 20, 2, true, 1);
            Assert.True(r.Aborted);
            Assert.Equal(0, r.Score);
        }

        [Fact]
        public void DiskBench_ReportsErrors_AndCancelDeletesTheTestFile()
        {
            string missing = Path.Combine(Path.GetTempPath(), "hwtest_missing_" + Guid.NewGuid().ToString("N"));
            // A folder that does not exist cannot hold the test file; the failure comes back in
            // Error with a score of 0 rather than as an exception.
            var unwritable = new DiskBench().Run(missing, 1 << 20, false);
            Assert.NotEqual("", unwritable.Error);
            Assert.Equal(0, unwritable.Score);

            string dir = Directory.CreateDirectory(missing).FullName;
            try
            {
                // Asking for all of the drive's free space must be refused with the low-space
                // message.
                var full = new DiskBench().Run(dir, new DriveInfo(dir).AvailableFreeSpace, false);
                Assert.StartsWith("目标磁盘可用空间不足", full.Error);

                var bench = new DiskBench();
                // Cancel is raised once progress passes 10%; the 32 MiB run must then stop with no
                // sequential read figure and leave no file behind.
                bench.Progress = (pct, text) => { if (pct > 10) bench.Cancel = true; };
                var cancelled = bench.Run(dir, 32 << 20, true);
                Assert.True(cancelled.Aborted);
                Assert.Equal(0, cancelled.SeqReadMBs);
                Assert.Empty(Directory.GetFiles(dir));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void LcdForm_KeysStepJumpAutoPlayHideInfoAndClose()
        {
            // Monitor index 99 and an unknown pattern key exercise both fallbacks before the form
            // is shown.
            LcdForm f = Ui.Run(() => { var l = new LcdForm(99); l.StartAt("no-such-key"); l.Show(); return l; });
            Func<string> current = () => Ui.Run(() => (string)Ui.Call(f, "get_Current"));
            Action<Keys> press = k => Ui.Do(() => Ui.Call(f, "OnKeyDown", new KeyEventArgs(k)));

            // An index past the last monitor takes the last one; an unknown key starts at white.
            Assert.Equal(Screen.AllScreens[Screen.AllScreens.Length - 1].Bounds, Ui.Run(() => f.Bounds));
            Assert.Equal("white", current());
            press(Keys.Space); Assert.Equal("black", current());
            press(Keys.Right); Assert.Equal("red", current());
            press(Keys.Left); Assert.Equal("black", current());
            // Digit keys jump straight to a pattern: 3 to gradient, 0 to bleed, 1 back to white.
            press(Keys.D3); Assert.Equal("gradient", current());
            press(Keys.D0); Assert.Equal("bleed", current());
            press(Keys.D1); Assert.Equal("white", current());
            // Left from the first pattern wraps to the last one, dpi.
            press(Keys.Left); Assert.Equal("dpi", current());
            // A toggles auto-play on and off, F1 hides the info text, and Escape closes the form.
            press(Keys.A); Assert.True(Ui.Run(() => Ui.Get<bool>(f, "_auto")));
            press(Keys.A); Assert.False(Ui.Run(() => Ui.Get<bool>(f, "_auto")));
            press(Keys.F1); Assert.False(Ui.Run(() => Ui.Get<bool>(f, "_showInfo")));
            press(Keys.Escape);
            Ui.WaitFor(() => f.IsDisposed, 10);
        }
    }
}
