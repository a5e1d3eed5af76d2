/*
 * Plain data records for one hardware report. Report owns a single OS, CPU, memory and board
 * record, plus lists of GPUs, monitors, disks, volumes, network adapters and sound device names.
 * String fields start empty or at a dash, and lists start empty, so a new Report can be read
 * without null checks. The one exception is the Spec references on CpuInfo and GpuInfo, which stay
 * null until assigned; the SpecDb lookups that produce those types also return null when nothing
 * matches. MainGpu is the only behaviour in these records.
 */
using System.Collections.Generic;
using System.Drawing;

namespace HwTest {
    public class OsInfo {
        public string Caption = "", Version = "", Build = "", Arch = "";
        public string InstallDate = "", BootDate = "";
        public string Host = "", User = "", Machine = "";
        public long Uptime;
        public string ProductType = "";
        public string RegisteredUser = "", Language = "";
        public string Manufacturer = "", Model = "";
    }

    public class CpuInfo {
        public string Name = "", Vendor = "";
        public int Cores, Threads;
        public int BaseMHz, MaxMHz;
        public double CurrentMHz;
        public long L2, L3;
        public int Tdp;                 // 若有
        public string Codename = "";    // 架构代号（库补充）
        public string Socket = "";
        public string Identifier = "";
        public string Process = "";
        public string Igpu = "";
        public string Family = "";
        /// <summary>
        /// Starts true, so it reads as supported unless the collecting code clears it.
        /// </summary>
        public bool SupportsVT = true;
        /// <summary>
        /// Ordered name and flag pairs. A list rather than a dictionary keeps insertion order and
        /// permits a repeated name.
        /// </summary>
        public List<KeyValuePair<string, bool>> Features = new List<KeyValuePair<string, bool>>();
        /// <summary>
        /// Null until assigned. SpecDb.Cpu returns null for unknown names, so readers must check
        /// before use.
        /// </summary>
        public CpuSpec Spec;
    }

    public class GpuInfo {
        public string Name = "", Vendor = "", VendorId = "", DeviceId = "";
        public string DriverVersion = "", DriverDate = "";
        public string VideoProcessor = "";
        public long Vram;           // 字节
        public int Width, Height, Refresh, Bpp;
        public string Status = "";
        public bool Available = true;
        /// <summary>
        /// Virtual adapters are passed over by Report.MainGpu whenever a non-virtual one exists.
        /// </summary>
        public bool Virtual;
        public string MemoryType = "";   // 库补充：GDDR5 / GDDR6...
        /// <summary>
        /// Null until assigned, like CpuInfo.Spec; SpecDb.Gpu also yields null on no match.
        /// </summary>
        public GpuSpec Spec;
    }

    public class MonitorInfo {
        public string Name = "";
        public string Manufacturer = "";
        public string Serial = "";
        public string Instance = "";      // PNP 实例路径（定位物理显示器）
        public string Code = "";          // 厂商代码 (如 GSM)
        public int Year, Week;            // 制造周
        public int Width, Height;
        public bool Primary;
        public bool Active = true;
        /// <summary>
        /// Rectangle.Empty until filled, so untouched bounds read as zero size at the origin.
        /// </summary>
        public Rectangle Bounds = Rectangle.Empty;
        public string DeviceName = "";
    }

    public class MemModule {
        public string Slot = "";
        public long Capacity;
        public int Speed, ConfiguredSpeed, Rank;
        public string Manufacturer = "—", Part = "—", Serial = "";
        public string Type = "", Form = "";
    }

    public class MemInfo {
        public long Total;
        public long Installed;      // 已安装
        public long MaxCapacity;    // 主板最大
        public int Slots;
        public long Available;
        public List<MemModule> Modules = new List<MemModule>();
        public string Type = "";
        public string Speed = "";
    }

    public class DiskInfo {
        public string Model = "", Interface = "", Serial = "", Firmware = "";
        public long Size;
        public int Partitions;
        public string Kind = "";     // SSD/HDD/NVMe
    }

    public class VolumeInfo {
        public string Id = ""; public string Label = ""; public string Fs = "";
        public long Size, Free;
    }

    public class NetInfo {
        public string Name = ""; public string Mac = ""; public string Ip = "";
        public string Conn = ""; public long Speed; public string Type = "";
    }

    public class BoardInfo {
        public string Manufacturer = "—", Product = "—", Version = "";
        public string Serial = "";
        public string SystemVendor = "", SystemModel = "", SystemSerial = "", Uuid = "";
        public string BiosVendor = "—", BiosVersion = "", BiosDate = "", Smbios = "";
    }

    public class Report {
        /// <summary>
        /// Single-valued sections are created up front, so a Report can be read before any
        /// collection step has filled it.
        /// </summary>
        public OsInfo Os = new OsInfo();
        public CpuInfo Cpu = new CpuInfo();
        public List<GpuInfo> Gpus = new List<GpuInfo>();
        public List<MonitorInfo> Monitors = new List<MonitorInfo>();
        public MemInfo Mem = new MemInfo();
        public BoardInfo Board = new BoardInfo();
        public List<DiskInfo> Disks = new List<DiskInfo>();
        public List<VolumeInfo> Volumes = new List<VolumeInfo>();
        public List<NetInfo> Nets = new List<NetInfo>();
        public List<string> Sound = new List<string>();
        /// <summary>
        /// Starts at -1, outside any percentage, so readers can tell that no battery value was ever
        /// written.
        /// </summary>
        public int BatteryPercent = -1;
        public string BatteryName = "";
        /// <summary>
        /// Collected messages, in the order they were added.
        /// </summary>
        public List<string> Errors = new List<string>();
        // 主显卡：首个非虚拟显卡，没有才回退首个
        public GpuInfo MainGpu() {
            // Returns the first non-virtual adapter in list order, so the order in which Gpus was
            // filled decides between several real cards.
            foreach (var g in Gpus) if (!g.Virtual) return g;
            // With only virtual adapters, the first one is returned. With an empty list, a fresh
            // empty GpuInfo is returned so callers never get null; that object is not added to
            // Gpus.
            return Gpus.Count > 0 ? Gpus[0] : new GpuInfo();
        }
        public double CollectSeconds;
    }
}
