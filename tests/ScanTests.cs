/*
 * Runs the scan, the live monitor, the report export and hardware collection against a machine
 * written into a WMI repository file, so every asserted value traces back to a line of Machine or
 * of a repository a test writes itself. The repository reader re-reads its file on every query, so
 * rewriting the file mid-test changes the next readings, which the monitor test relies on. Dispose
 * closes any window, clears HWTEST_WMI_REPOSITORY so later queries fall back to wmi-repository.txt
 * beside the program, and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace HwTest.Tests
{
    /// <summary>The scan, the live monitor and the report, on a machine the test describes to the WMI stand-in.</summary>
    public class ScanTests : IDisposable
    {
        // No Win32_SoundDevice: that section is unavailable. Win32_Battery is declared with no
        // instances, as on a desktop: no error and no battery row.
        private const string Machine = @"
[root\cimv2:Win32_OperatingSystem]
Caption=Test Windows 11
BuildNumber=22631
OSArchitecture=64-bit
[root\cimv2:Win32_ComputerSystem]
Manufacturer=Acme
[root\cimv2:Win32_Processor]
Name=AMD Ryzen 7 5800X 8-Core Processor
Manufacturer=AuthenticAMD
NumberOfCores=8
NumberOfLogicalProcessors=16
MaxClockSpeed=3801
L3CacheSize=0
[root\cimv2:Win32_BaseBoard]
Product=B550 TEST
[root\cimv2:Win32_ComputerSystemProduct]
Vendor=Acme
[root\cimv2:Win32_BIOS]
SMBIOSBIOSVersion=F12
[root\cimv2:Win32_VideoController]
Name=Microsoft Remote Display Adapter
[root\cimv2:Win32_VideoController]
Name=NVIDIA GeForce RTX 3060
DriverVersion=31.0.15.5222
[root\wmi:WmiMonitorID]
UserFriendlyName=TEST MONITOR
YearOfManufacture=2022
[root\cimv2:Win32_PhysicalMemory]
DeviceLocator=DIMM1
Capacity=17179869184
ConfiguredClockSpeed=3600
SMBIOSMemoryType=34
[root\cimv2:Win32_DiskDrive]
Model=ACME NVME 1TB
InterfaceType=SCSI
[root\cimv2:Win32_LogicalDisk]
DeviceID=C:
DriveType=3
[root\cimv2:Win32_NetworkAdapter]
Name=Acme 2.5GbE
MACAddress=02:00:00:00:00:01
Speed=2500000000
NetEnabled=TRUE
[root\cimv2:Win32_NetworkAdapterConfiguration]
MACAddress=02:00:00:00:00:01
IPAddress={fe80::1,10.1.2.3}
[root\cimv2:Win32_Battery]
[root\cimv2:Win32_PerfFormattedData_Counters_ProcessorInformation]
Name=_Total
PercentProcessorPerformance=110
[root\cimv2:Win32_PerfFormattedData_GPUPerformanceCounters_GPUEngine]
Name=pid_1_eng_0_engtype_3D
UtilizationPercentage=30
[root\cimv2:Win32_PerfFormattedData_GPUPerformanceCounters_GPUEngine]
Name=pid_1_eng_1_engtype_VideoDecode
UtilizationPercentage=50
[root\cimv2:Win32_PerfFormattedData_PerfDisk_PhysicalDisk]
Name=_Total
DiskReadBytesPerSec=3145728
DiskWriteBytesPerSec=1048576
[root\cimv2:Win32_PerfFormattedData_Tcpip_NetworkInterface]
Name=eth
BytesReceivedPerSec=2097152
BytesSentPerSec=1048576
";
        /// <summary>
        /// _repo is the repository file path; tests that need a different machine write over it
        /// before anything reads it.
        /// </summary>
        private readonly string _repo = Ui.UseRepository(Machine);
        /// <summary>
        /// Stays null in tests that open no window, which Dispose checks before closing.
        /// </summary>
        private MainForm _f;

        public void Dispose()
        {
            if (_f != null) Ui.Do(() => { if (!_f.IsDisposed) _f.Close(); });
            Environment.SetEnvironmentVariable("HWTEST_WMI_REPOSITORY", null);
            File.Delete(_repo);
        }

        private static string Card(MainForm f, string field, bool sub = false)
        {
            return Ui.Run(() => { var c = Ui.Get<OverviewCard>(f, field); return sub ? c.Sub : c.Value; });
        }

        private static Dictionary<string, string> Rows(MainForm f, string card)
        {
            // A section can repeat a row label; GroupBy keeps the first value for each label, so
            // building the dictionary cannot fail on duplicates.
            return Ui.Run(() => Ui.Get<List<KeyValuePair<string, string>>>(Ui.Get<SectionCard>(f, card), "_rows"))
                .GroupBy(kv => kv.Key).ToDictionary(g => g.Key, g => g.First().Value);
        }

        private static string Tile(MainForm f, string field) { return Ui.Run(() => Ui.Get<ReadoutTile>(f, field).Value); }

        [Fact]
        public void Scan_FillsTheCardsFromTheRepository_AndCountsMissingSections()
        {
            _f = Ui.OpenMain();
            // Win32_SoundDevice is absent from Machine, so its query throws "Invalid class" and
            // the scan records one error for the sound section. Win32_Battery, declared with no
            // instances, answers an empty collection and adds none.
            Assert.Equal(new[] { "声卡" }, Ui.Run(() => Ui.Get<Report>(_f, "_r").Errors.Select(e => e.Split(':')[0]).ToArray()));
            Assert.EndsWith("1 个项目不可用", Ui.Run(() => Ui.Get<Label>(_f, "_lblScan").Text));

            Assert.Equal("AMD Ryzen 7 5800X 8-Core Processor", Card(_f, "_cCpu"));
            // SpecDb knows the model: base clock and codename come from it.
            Assert.Equal("8 核 16 线程  ·  3.80 GHz  ·  Zen 3", Card(_f, "_cCpu", true));
            // The Remote Display Adapter comes first in the file, yet the card names the RTX 3060.
            Assert.Equal("NVIDIA GeForce RTX 3060", Card(_f, "_cGpu"));
            // SMBIOSMemoryType 34 is named DDR5; ConfiguredClockSpeed gives 3600, and the file
            // lists one module.
            Assert.StartsWith("DDR5 3600 MT/s  ·  1 条", Card(_f, "_cMem", true));
            Assert.Equal("TEST MONITOR", Card(_f, "_cDisp"));
            Assert.Contains("2022 年", Card(_f, "_cDisp", true));
            Assert.Equal("ACME NVME 1TB", Card(_f, "_cDisk"));
            Assert.Equal("Test Windows 11", Card(_f, "_cOs"));

            var cpu = Rows(_f, "_cpuSpec");
            // Win32_Processor reports L3CacheSize=0, so the 32 MB, like the 7 nm process, cannot
            // come from WMI.
            Assert.Equal("32 MB", cpu["三级缓存"]);
            Assert.Equal("7 nm", cpu["制程工艺"]);
            Assert.Equal("GDDR6", Rows(_f, "_gpuSpec")["显存类型"]);
            // 17179869184 bytes is 16 × 1073741824, shown as 16.0 GB.
            Assert.Equal("16.0 GB DDR5  @ 3600 MT/s", Rows(_f, "_memMods")["DIMM1"]);
            var net = Rows(_f, "_sysNet");
            Assert.Equal("Acme 2.5GbE  2.5 Gbps  10.1.2.3", net["网卡"]);
            Assert.DoesNotContain("电池", net.Keys);
        }

        [Fact]
        public void Monitor_FollowsTheRepositorysCounters_AsTheyChange()
        {
            _f = Ui.OpenMain();
            // 3800 MHz × 110% = 4180 MHz, shown as 4.18 GHz; the 3D engine's 30 counts but the
            // video decode's 50 does not; disk shows read plus write, 3 MiB + 1 MiB = 4.0.
            Ui.Nav(_f, "monitor");
            // CPU MHz is the base clock (3800) times the performance percent; only 3D, compute
            // and copy engines count as GPU load.
            Ui.WaitFor(() => Ui.Get<ReadoutTile>(_f, "_roCpu").Sub == "4.18 GHz" && Ui.Get<ReadoutTile>(_f, "_roGpu").Value == "30"
                && Ui.Get<ReadoutTile>(_f, "_roDisk").Value == "4.0" && Ui.Get<ReadoutTile>(_f, "_roNet").Value != "0.00", 15);

            // Raising GPU use to 70 and disk reads to 7 MiB/s (7 + 1 = 8.0) must show on the next
            // polls, and 70 must also enter the GPU sparkline's history.
            File.WriteAllText(_repo, Machine.Replace("UtilizationPercentage=30", "UtilizationPercentage=70").Replace("DiskReadBytesPerSec=3145728", "DiskReadBytesPerSec=7340032"));
            Ui.WaitFor(() => Ui.Get<ReadoutTile>(_f, "_roGpu").Value == "70" && Ui.Get<ReadoutTile>(_f, "_roDisk").Value == "8.0"
                && Ui.Get<List<float>>(Ui.Get<SparklineView>(_f, "_spGpu"), "_data").Contains(70f), 15);
            Ui.Nav(_f, "overview");
            // The overview tiles follow the same readings.
            Ui.WaitFor(() => Ui.Get<ReadoutTile>(_f, "_ovGpu").Value == "70", 5);
        }

        [Fact]
        public void Sensors_WithoutTheGpuAndNetworkClasses_GiveNoReadingForThem()
        {
            // Renaming both classes makes their queries throw "Invalid class", as on a machine
            // without those counters.
            File.WriteAllText(_repo, Machine.Replace("GPUPerformanceCounters_GPUEngine", "Missing").Replace("Tcpip_NetworkInterface", "Missing2"));
            var sensors = new Sensors();
            // A base clock of 3800 with PercentProcessorPerformance 110 gives a CpuMHz of 4180.
            sensors.SetCpuBase(3800);
            sensors.Start();
            try
            {
                Sensors snap = null;
                // Polls up to 50 times at 100 ms intervals, about 5 s in all, until a snapshot
                // shows disk reads; 3145728 bytes/s is 3.0 MiB/s.
                for (int i = 0; i < 50 && (snap == null || snap.DiskReadMBs == 0); i++) { System.Threading.Thread.Sleep(100); snap = sensors.Snapshot(); }
                Assert.Equal(3.0, snap.DiskReadMBs, 3);
                Assert.Equal(4180, snap.CpuMHz, 3);
                // Without the GPU engine class the load is -1 and flagged unsupported, while the
                // missing network class just gives 0.
                Assert.Equal(-1, snap.GpuLoad);
                Assert.False(snap.GpuLoadSupported);
                Assert.Equal(0, snap.NetDownMBs);
            }
            finally { sensors.Stop(); }
        }

        [Fact]
        public void ExportReport_WritesEverySectionAndTheBenchmarkResults()
        {
            _f = Ui.OpenMain();
            Ui.Click(_f, "_btnCpuRun");
            Ui.WaitFor(() => !Ui.Get<bool>(_f, "_busy"), 120);
            Ui.Nav(_f, "sys");

            string file = Path.Combine(Path.GetTempPath(), "hwtest_report_" + Guid.NewGuid().ToString("N") + ".txt");
            var button = Ui.Run(() => Ui.Get<FlatButton>(_f, "_btnExport"));
            // BeginInvoke queues the click on the UI thread without waiting, since the save dialog
            // it opens is modal and would block a synchronous call until it closed.
            button.BeginInvoke((Action)(() => Ui.Call(button, "OnClick", EventArgs.Empty)));
            // Mono's save dialog: type the file name and press Save.
            Form dialog = null;
            Ui.WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(d => d.Text == "导出检测报告")) != null, 10);
            Ui.Do(() =>
            {
                // The file name box is found by its default name prefix and overwritten with the
                // full temp path before Save is pressed.
                dialog.Controls.OfType<ComboBox>().Single(c => c.Text.StartsWith("硬件检测报告_")).Text = file;
                dialog.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
            });
            try
            {
                // The status label confirms the export with the path that was written.
                Ui.WaitFor(() => Ui.Get<Label>(_f, "_lblExport").Text == "已导出：" + file, 10);
                string text = File.ReadAllText(file, Encoding.UTF8);
                foreach (string section in new[] { "[操作系统]", "[CPU 处理器]", "[显卡]", "[内存]", "[显示器]", "[主板 / BIOS]", "[存储]", "[网络 / 音频]", "[测试结果]" })
                    Assert.Contains(section, text);
                Assert.Contains("AMD Ryzen 7 5800X 8-Core Processor", text);
                Assert.Contains("CPU 单核: ", text);
                // The multi-core line must carry a speed-up with exactly two decimals, parsed with
                // the invariant culture so the decimal point reads the same in any locale.
                Match speedup = Regex.Match(text, @"CPU 多核: \d+ 分  加速比 (\d+\.\d\d)x");
                Assert.True(speedup.Success);
                Assert.True(double.Parse(speedup.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) > 0);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void Collect_NamesMemoryTypesAndDiskKinds_SkipsVirtualGpus_AndFallsBackForNetworks()
        {
            // A second machine made of edge cases: odd memory codes, disk models and interfaces, a
            // removable volume, a basic display adapter and two disabled network adapters.
            File.WriteAllText(_repo, @"
[root\cimv2:Win32_PhysicalMemory]
DeviceLocator=A
SMBIOSMemoryType=0
MemoryType=24
FormFactor=12
ConfiguredClockSpeed=1333
[root\cimv2:Win32_PhysicalMemory]
DeviceLocator=B
SMBIOSMemoryType=99
ConfiguredClockSpeed=1600
[root\cimv2:Win32_DiskDrive]
Model=Fast SSD 980 NVMe
InterfaceType=IDE
[root\cimv2:Win32_DiskDrive]
Model=Acme NVMe 2TB
[root\cimv2:Win32_DiskDrive]
Model=ST1000 HDD
[root\cimv2:Win32_DiskDrive]
Model=Generic Disk
[root\cimv2:Win32_LogicalDisk]
DeviceID=C:
DriveType=3
[root\cimv2:Win32_LogicalDisk]
DeviceID=E:
DriveType=2
[root\cimv2:Win32_VideoController]
Name=Microsoft Basic Display Adapter
[root\cimv2:Win32_VideoController]
Name=Acme Graphics
[root\cimv2:Win32_NetworkAdapter]
Name=Cable unplugged
MACAddress=02:00:00:00:00:02
NetEnabled=FALSE
[root\cimv2:Win32_NetworkAdapter]
Name=No address
NetEnabled=FALSE
");
            // With no adapter enabled, only the one with a MAC address makes the list, so "No
            // address" drops out.
            Report r = Hardware.Collect();
            // SMBIOSMemoryType 0 falls back to MemoryType; an unknown code is named by number.
            Assert.Equal(new[] { "DDR3", "类型 99" }, r.Mem.Modules.Select(m => m.Type).ToArray());
            // Form factor 12 is the laptop module.
            Assert.Equal(new[] { "SODIMM", "" }, r.Mem.Modules.Select(m => m.Form).ToArray());
            // The summary type follows the modules' DDR3, the speed is B's 1600 rather than A's
            // 1333, and both modules count as slots.
            Assert.Equal("DDR3", r.Mem.Type);
            Assert.Equal("1600", r.Mem.Speed);
            Assert.Equal(2, r.Mem.Slots);
            // Kinds follow model and interface: an NVMe model on IDE is a plain SSD with a SATA
            // interface, an NVMe model with no interface is an NVMe SSD, a model with HDD in its
            // name is a hard disk, and an unmarked model gets the generic name.
            Assert.Equal(new[] { "SSD", "NVMe SSD", "HDD", "硬盘" }, r.Disks.Select(d => d.Kind).ToArray());
            Assert.Equal("SATA", r.Disks[0].Interface);
            // Only DriveType 3, the local disk, is listed; E: with DriveType 2 (removable) is left
            // out.
            Assert.Equal(new[] { "C:" }, r.Volumes.Select(v => v.Id).ToArray());
            // The basic display adapter is kept but marked virtual and unavailable, and the main
            // GPU skips it.
            Assert.True(r.Gpus[0].Virtual && !r.Gpus[0].Available);
            Assert.Equal("Acme Graphics", r.MainGpu().Name);
            // No enabled adapter: every adapter with a MAC address is listed instead.
            Assert.Equal(new[] { "Cable unplugged" }, r.Nets.Select(n => n.Name).ToArray());
        }
    }
}
