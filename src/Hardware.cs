using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Windows.Forms;

namespace HwTest
{
    /// <summary>
    /// 硬件信息采集 —— 主要使用 WMI（System.Management.ManagementObjectSearcher），辅以注册表
    /// 能读到的每一项都读出来，读不到的记下原因。
    /// </summary>
    public static class Hardware
    {
        /// <summary>
        /// Static state shared across calls; Collect resets it to false at the start of every run.
        /// </summary>
        private static bool _wmiFailed;

        /// <summary>
        /// Runs the sections in a fixed order against one fresh Report and returns it even when
        /// some sections failed. The caller reads failures from r.Errors, not from an exception.
        /// </summary>
        public static Report Collect()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var r = new Report();
            _wmiFailed = false;

            // Each section writes only its own part of r. ReadGpu's fallback checks r.Gpus.Count
            // == 0, so it depends on getting a fresh Report as created here.
            Safe(r, "操作系统", () => ReadOs(r));
            Safe(r, "CPU", () => ReadCpu(r));
            Safe(r, "主板/BIOS", () => ReadBoard(r));
            Safe(r, "显卡", () => ReadGpu(r));
            Safe(r, "显示器", () => ReadMonitors(r));
            Safe(r, "内存", () => ReadMemory(r));
            Safe(r, "磁盘", () => ReadDisks(r));
            Safe(r, "网络", () => ReadNet(r));
            Safe(r, "声卡", () => ReadSound(r));
            Safe(r, "电池", () => ReadBattery(r));

            // The elapsed time includes any WMI query that waited up to its timeout, so slow or
            // hung providers show up here.
            r.CollectSeconds = sw.Elapsed.TotalSeconds;
            Log.Write($"collect ok in {r.CollectSeconds:0.00}s, errors={r.Errors.Count}");
            return r;
        }

        /// <summary>
        /// Catches any exception from a section and records it in two forms: a short "name:
        /// message" entry in r.Errors, and the full exception text in the log. Data the section
        /// wrote to r before it threw is kept. For example, a CPU name read from the registry
        /// survives a failing Win32_Processor query.
        /// </summary>
        private static void Safe(Report r, string name, Action a)
        {
            try { a(); }
            catch (Exception ex)
            {
                r.Errors.Add(name + ": " + ex.Message);
                Log.Write("collect " + name + " failed: " + ex);
            }
        }

        // -------------------- WMI 封装 --------------------

        /// <summary>一次 WMI 查询</summary>
        private static ManagementObjectCollection Query(string wql)
        {
            var scope = new ManagementScope(@"\\.\root\cimv2");
            scope.Connect();
            var q = new ObjectQuery(wql);
            // The 20-second timeout bounds how long one query can block the whole sequential
            // collection.
            var s = new ManagementObjectSearcher(scope, q) { Options = { Timeout = TimeSpan.FromSeconds(20) } };
            return s.Get();
        }

        /// <summary>
        /// Same pattern as Query but for any namespace under the local machine, with a shorter
        /// 15-second timeout. ReadMonitors uses it for root\wmi.
        /// </summary>
        private static ManagementObjectCollection QueryNs(string ns, string wql)
        {
            var scope = new ManagementScope(@"\\.\" + ns);
            scope.Connect();
            var s = new ManagementObjectSearcher(scope, new ObjectQuery(wql)) { Options = { Timeout = TimeSpan.FromSeconds(15) } };
            return s.Get();
        }

        /// <summary>
        /// Returns "" for null values and for any exception, such as a property the class does not
        /// have. String arrays are joined with commas. Other values use invariant culture, then
        /// whitespace, NULs and whitespace again are trimmed, so "  ABC\0\0 " becomes "ABC".
        /// </summary>
        private static string S(ManagementBaseObject o, string prop)
        {
            try
            {
                var v = o[prop];
                if (v == null) return "";
                if (v is string[]) return string.Join(",", (string[])v);
                return Convert.ToString(v, CultureInfo.InvariantCulture).Trim().Trim('\0').Trim();
            }
            catch { return ""; }
        }
        /// <summary>
        /// Returns 0 for null or unconvertible values. Invariant culture keeps numeric strings from
        /// depending on the user's locale.
        /// </summary>
        private static long L(ManagementBaseObject o, string prop)
        {
            try { var v = o[prop]; if (v == null) return 0; return Convert.ToInt64(v, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }
        /// <summary>
        /// Only the upper end is clamped: a value of 3,000,000,000 becomes int.MaxValue, while
        /// negative values pass through unchanged.
        /// </summary>
        private static int I(ManagementBaseObject o, string prop)
        {
            try { return (int)Math.Min(int.MaxValue, L(o, prop)); } catch { return 0; }
        }

        // -------------------- 注册表辅助 --------------------

        private static string RegStr(string path, string name)
        {
            // Reads one HKLM value as text. A missing key, a missing value or any access error
            // gives "", and whitespace and trailing NULs are trimmed.
            try
            {
                using (var k = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (k == null) return "";
                    var v = k.GetValue(name);
                    return v == null ? "" : v.ToString().Trim().Trim('\0');
                }
            }
            catch { return ""; }
        }
        private static object RegVal(string path, string name)
        {
            // Returns the raw registry object, so callers can tell a QWORD from a binary value. A
            // missing key or a failure gives null.
            try
            {
                using (var k = Registry.LocalMachine.OpenSubKey(path))
                {
                    return k == null ? null : k.GetValue(name);
                }
            }
            catch { return null; }
        }
        private static string[] RegSubKeys(string path)
        {
            // Returns an empty array instead of null on a missing key or an error, so callers can
            // loop over the result without a check.
            try
            {
                using (var k = Registry.LocalMachine.OpenSubKey(path))
                {
                    return k == null ? new string[0] : k.GetSubKeyNames();
                }
            }
            catch { return new string[0]; }
        }

        // -------------------- 操作系统 --------------------

        private static string FmtDate(string cim)
        {
            // Turns a CIM datetime of the form YYYYMMDDhhmmss... into YYYY-MM-DD using its first
            // eight characters. Input shorter than 8 characters gives "". Text that does not start
            // with a digit is returned unchanged.
            if (string.IsNullOrEmpty(cim) || cim.Length < 8) return "";
            if (!char.IsDigit(cim[0])) return cim;
            return cim.Substring(0, 4) + "-" + cim.Substring(4, 2) + "-" + cim.Substring(6, 2);
        }

        /// <summary>
        /// Fills r.Os from Environment first, then overwrites fields with the first
        /// Win32_OperatingSystem and Win32_ComputerSystem instances.
        /// </summary>
        private static void ReadOs(Report r)
        {
            var os = r.Os;
            os.Host = Environment.MachineName;
            os.User = Environment.UserName;
            os.Arch = Environment.Is64BitOperatingSystem ? "64 位" : "32 位";
            os.Language = CultureInfo.CurrentCulture.DisplayName;
            os.Machine = Environment.MachineName;

            foreach (ManagementObject mo in Query("SELECT * FROM Win32_OperatingSystem"))
            {
                os.Caption = S(mo, "Caption");
                os.Version = S(mo, "Version");
                os.Build = S(mo, "BuildNumber");
                os.InstallDate = FmtDate(S(mo, "InstallDate"));
                os.BootDate = FmtDate(S(mo, "LastBootUpTime"));
                os.ProductType = S(mo, "ProductType");
                // The WMI OSArchitecture value overrides the Environment-based label only when it
                // is non-empty. Any text containing "64" gives the 64-bit label; any other
                // non-empty text gives the 32-bit label.
                if (S(mo, "OSArchitecture").IndexOf("64") >= 0) os.Arch = "64 位";
                else if (S(mo, "OSArchitecture").Length > 0) os.Arch = "32 位";
                // Only the first instance is used; the break stops after it.
                break;
            }
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_ComputerSystem"))
            {
                os.Manufacturer = S(mo, "Manufacturer");
                os.Model = S(mo, "Model");
                break;
            }
            // 运行时间：TickCount64（Vista+），老系统退化到 TickCount（会回卷）
            os.Uptime = (long)(Environment.TickCount >= 0 ? (uint)Environment.TickCount / 1000 : (ulong)Environment.TickCount / 1000);
            try { os.Uptime = (long)(Native.GetTickCount64() / 1000); } catch { }
        }

        // -------------------- CPU --------------------

        private static void ReadCpu(Report r)
        {
            // All three registry reads come from processor key 0 only. The registry name is read
            // before WMI so that it takes priority; the WMI Name is used only when the registry
            // gave "".
            var c = r.Cpu;
            // 处理器商标字符串（注册表里最准）
            // 名称
            c.Name = RegStr(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString");
            c.Identifier = RegStr(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "Identifier");
            var mhz = RegStr(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", "~MHz");

            foreach (ManagementObject mo in Query("SELECT * FROM Win32_Processor"))
            {
                if (c.Name.Length == 0) c.Name = S(mo, "Name");
                c.Vendor = S(mo, "Manufacturer");
                c.Cores = I(mo, "NumberOfCores");
                c.Threads = I(mo, "NumberOfLogicalProcessors");
                c.MaxMHz = I(mo, "MaxClockSpeed");
                // Base and max frequency both start from MaxClockSpeed. SpecDb values, when
                // present, overwrite them further down.
                c.BaseMHz = I(mo, "MaxClockSpeed");
                // WMI reports cache sizes in KB, so multiplying by 1024 stores bytes: 512 becomes
                // 524,288.
                c.L2 = L(mo, "L2CacheSize") * 1024;
                c.L3 = L(mo, "L3CacheSize") * 1024;
                c.Socket = S(mo, "SocketDesignation");
                c.Family = S(mo, "Family");
                c.CurrentMHz = I(mo, "CurrentClockSpeed");
                // Only the first processor instance is read, so multi-socket systems report one
                // package's values.
                break;
            }

            // Fallbacks apply only to values of zero or below. Cores and threads fall back to the
            // logical processor count. MaxMHz falls back to parsing the registry ~MHz string, so
            // "2904" gives 2904, and a failed parse leaves 0.
            if (c.Cores <= 0) c.Cores = Environment.ProcessorCount;
            if (c.Threads <= 0) c.Threads = Environment.ProcessorCount;
            if (c.MaxMHz <= 0 && mhz.Length > 0) int.TryParse(mhz, out c.MaxMHz);
            // Copying MaxMHz keeps BaseMHz from staying 0 when WMI gave only the registry-derived
            // value.
            if (c.BaseMHz <= 0) c.BaseMHz = c.MaxMHz;

            // 用规格库补全
            c.Spec = SpecDb.Cpu(c.Name);
            // SpecDb.Cpu can return null; in that case the codename comes from the CPUID
            // identifier text instead.
            if (c.Spec != null)
            {
                c.Codename = c.Spec.Codename;
                // 规格库值只在 WMI 没给出时才用；规格库里 L2/L3 以 KB 存储，换算成字节
                if (c.L2 <= 0 && c.Spec.L2KB > 0) c.L2 = c.Spec.L2KB * 1024L;
                if (c.L3 <= 0 && c.Spec.L3KB > 0) c.L3 = c.Spec.L3KB * 1024L;
                if (c.Spec.Socket.Length > 0 && c.Socket.Length == 0) c.Socket = c.Spec.Socket;
                c.Process = c.Spec.Process;
                c.Tdp = c.Spec.Tdp;
                c.Igpu = c.Spec.Igpu;
                // Spec clock values override WMI whenever they are positive, converting GHz to
                // MHz: 3.6 becomes 3600.
                if (c.Spec.BaseGHz > 0) c.BaseMHz = (int)Math.Round(c.Spec.BaseGHz * 1000);
                if (c.Spec.BoostGHz > 0) c.MaxMHz = (int)Math.Round(c.Spec.BoostGHz * 1000);
            }
            else
            {
                // 架构代号靠 CPUID 猜
                c.Codename = GuessCodename(c.Identifier, c.Vendor);
            }

            // Feature flags are inferred from codename text, not read from the processor.
            c.Features = GuessFeatures(c.Codename, c.Name);

            // 没读到当前频率就用基础频率
            if (c.CurrentMHz <= 0) c.CurrentMHz = c.BaseMHz;
        }

        /// <summary>
        /// Parses decimal family and model numbers from the identifier, then compares the model
        /// against hex case labels. For example, "Family 6 Model 158 Stepping 10" gives model 158,
        /// which is 0x9E.
        /// </summary>
        private static string GuessCodename(string ident, string vendor)
        {
            // Family X Model Y
            var m = Regex.Match(ident ?? "", @"Family (\d+) Model (\d+) Stepping (\d+)");
            // An identifier without the Family/Model/Stepping pattern, including null, gives "".
            if (!m.Success) return "";
            int fam = int.Parse(m.Groups[1].Value), mod = int.Parse(m.Groups[2].Value);

            // The first vendor branch matches case-insensitively. Only family 6 models are looked
            // up; anything else falls through to a generic "… Family f Model m" text with decimal
            // numbers.
            if ((vendor ?? "").IndexOf("Intel", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (fam == 6)
                {
                    switch (mod)
                    {
                        case 0x2A: case 0x2D: return "Sandy Bridge";
                        case 0x3A: case 0x3E: return "Ivy Bridge";
                        case 0x37: return "Braswell";
                        case 0x3C: case 0x45: case 0x46: return "Haswell";
                        case 0x3D: case 0x47: case 0x56: return "Broadwell";
                        case 0x4E: case 0x5E: return "Skylake";
                        case 0x55: return "Skylake-SP";
                        case 0x4C: return "Apollo Lake";
                        case 0x7A: return "Goldmont";
                        case 0x5C: return "Gemini Lake";
                        case 0x8E: return "Kaby Lake";
                        case 0x9E: return "Coffee Lake";
                        case 0x6A: case 0x6C: case 0x7E: return "Ice Lake";
                        case 0x8C: case 0x8D: return "Tiger Lake";
                        case 0x97: case 0x9A: return "Alder Lake";
                        case 0xA5: case 0xA6: return "Comet Lake";
                        case 0xB7: case 0xBA: return "Raptor Lake";
                        case 0xA7: return "Rocket Lake";
                    }
                }
                return "Intel Family " + fam + " Model " + mod;
            }
            // The second vendor branch decides by family alone; model is not used. A vendor
            // matching neither branch gives "".
            if ((vendor ?? "").IndexOf("AMD", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                switch (fam)
                {
                    case 23: return "Zen / Zen+ / Zen 2";
                    case 25: return "Zen 3 / Zen 4";
                    case 26: return "Zen 5";
                    case 21: return "Bulldozer / Piledriver";
                    case 22: return "Jaguar / Puma";
                    default: return "AMD Family " + fam;
                }
            }
            return "";
        }

        /// <summary>
        /// Works by substring tests on the lowercased codename and returns a fixed, ordered list of
        /// 15 name/flag pairs. Eight of the entries are always true.
        /// </summary>
        private static List<KeyValuePair<string, bool>> GuessFeatures(string codename, string name)
        {
            var cn = (codename ?? "").ToLowerInvariant();
            var nm = (name ?? "").ToLowerInvariant();
            bool zen = cn.Contains("zen");
            // Substring matching means "skylake" also matches "Skylake-SP". Codenames produced by
            // the generic fallback texts match none of these words, so AVX2 and FMA3 come out
            // false for them.
            bool modern = cn.Contains("coffee") || cn.Contains("kaby") || cn.Contains("skylake")
                || cn.Contains("comet") || cn.Contains("alder") || cn.Contains("raptor")
                || cn.Contains("rocket") || cn.Contains("tiger") || cn.Contains("ice")
                || zen || cn.Contains("haswell") || cn.Contains("broadwell");
            // For example, "Coffee Lake" gives modern true and avx512 false, so SHA is false.
            // "Tiger Lake" gives all three true.
            bool avx512 = cn.Contains("skylake-sp") || cn.Contains("ice") || cn.Contains("tiger")
                || cn.Contains("rocket");
            return new List<KeyValuePair<string, bool>>
            {
                new KeyValuePair<string, bool>("MMX", true),
                new KeyValuePair<string, bool>("SSE", true),
                new KeyValuePair<string, bool>("SSE2", true),
                new KeyValuePair<string, bool>("SSE3", true),
                new KeyValuePair<string, bool>("SSSE3", true),
                new KeyValuePair<string, bool>("SSE4.1", true),
                new KeyValuePair<string, bool>("SSE4.2", true),
                new KeyValuePair<string, bool>("AVX", true),
                new KeyValuePair<string, bool>("AVX2", modern),
                new KeyValuePair<string, bool>("AVX-512", avx512),
                new KeyValuePair<string, bool>("FMA3", modern),
                new KeyValuePair<string, bool>("AES-NI", true),
                new KeyValuePair<string, bool>("VT-x/AMD-V", true),
                new KeyValuePair<string, bool>("AVX-VNNI", cn.Contains("alder") || cn.Contains("raptor")),
                new KeyValuePair<string, bool>("SHA", zen || avx512),
            };
        }

        // -------------------- 主板 / BIOS --------------------

        private static void ReadBoard(Report r)
        {
            // Reads the first instance of each of three WMI classes. A class that returns no rows
            // leaves the matching fields at their defaults.
            var b = r.Board;
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_BaseBoard"))
            {
                b.Manufacturer = S(mo, "Manufacturer");
                b.Product = S(mo, "Product");
                b.Version = S(mo, "Version");
                b.Serial = S(mo, "SerialNumber");
                break;
            }
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_ComputerSystemProduct"))
            {
                b.SystemVendor = S(mo, "Vendor");
                b.SystemModel = S(mo, "Name");
                b.SystemSerial = S(mo, "IdentifyingNumber");
                b.Uuid = S(mo, "UUID");
                break;
            }
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_BIOS"))
            {
                b.BiosVendor = S(mo, "Manufacturer");
                b.BiosVersion = S(mo, "SMBIOSBIOSVersion");
                // When SMBIOSBIOSVersion is empty, the BIOS Name property is used as the version
                // text instead.
                if (b.BiosVersion.Length == 0) b.BiosVersion = S(mo, "Name");
                b.BiosDate = FmtDate(S(mo, "ReleaseDate"));
                var mj = I(mo, "SMBIOSMajorVersion"); var mi = I(mo, "SMBIOSMinorVersion");
                // The SMBIOS version is set only when a major version was read: major 2 and minor
                // 7 give "2.7".
                if (mj > 0) b.Smbios = mj + "." + mi;
                break;
            }
        }

        // -------------------- 显卡 --------------------

        private static void ReadGpu(Report r)
        {
            // Produces one GpuInfo per Win32_VideoController row that has a non-empty name;
            // nameless rows are skipped entirely.
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_VideoController"))
            {
                var g = new GpuInfo();
                g.Name = S(mo, "Name");
                if (g.Name.Length == 0) continue;
                g.Vendor = S(mo, "AdapterCompatibility");
                // 8GB 会溢出 int，只有 4GB 以内的显存 Win32_VideoController 才可信；
                // 更大的显存要走注册表的 64 位值
                g.Vram = L(mo, "AdapterRAM");
                g.DriverVersion = S(mo, "DriverVersion");
                g.DriverDate = FmtDate(S(mo, "DriverDate"));
                g.VideoProcessor = S(mo, "VideoProcessor");
                g.Status = S(mo, "Status");
                g.Width = I(mo, "CurrentHorizontalResolution");
                g.Height = I(mo, "CurrentVerticalResolution");
                g.Refresh = I(mo, "CurrentRefreshRate");
                g.Bpp = I(mo, "CurrentBitsPerPixel");

                // 设备 ID
                var pnp = S(mo, "PNPDeviceID");
                // Pulls the 4-hex-digit vendor and device IDs from the PnP ID and uppercases them.
                // A PnP ID without both parts leaves the IDs unset.
                var mm = Regex.Match(pnp ?? "", @"VEN_([0-9A-Fa-f]{4})&DEV_([0-9A-Fa-f]{4})");
                if (mm.Success) { g.VendorId = mm.Groups[1].Value.ToUpperInvariant(); g.DeviceId = mm.Groups[2].Value.ToUpperInvariant(); }

                // 虚假/远程显示设备：不参与性能评估
                var nm = g.Name.ToLowerInvariant();
                // Virtual is decided by a fixed list of name substrings, checked after lowercasing
                // the name.
                g.Virtual = nm.Contains("oray") || nm.Contains("idd") || nm.Contains("virtual")
                        || nm.Contains("basic display") || nm.Contains("basic render")
                        || nm.Contains("mirror") || nm.Contains("remote display");
                g.Available = !g.Virtual;

                // 显存更准的值在注册表显卡类里
                // 按 DriverDesc 匹配（某些机器 0001 是可见显卡）
                string vramPath = null;
                // The display class key is enumerated again for every controller, and the first
                // matching subkey wins.
                var subKeys = RegSubKeys(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
                foreach (var sub in subKeys)
                {
                    // Only subkeys whose names start with a digit are treated as adapter
                    // instances.
                    if (!char.IsDigit(sub[0])) continue;
                    var p = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\" + sub;
                    var desc = RegStr(p, "DriverDesc");
                    if (desc.Length == 0) continue;
                    // A match needs either side's first 12 characters to appear in the other,
                    // case-insensitively. For example, a WMI name "Abc Graphics 630" has the
                    // prefix "Abc Graphics", which matches a DriverDesc of "Abc Graphics 630 Rev".
                    if (desc.IndexOf(g.Name.Substring(0, Math.Min(12, g.Name.Length)), StringComparison.OrdinalIgnoreCase) >= 0
                        || g.Name.IndexOf(desc.Substring(0, Math.Min(12, desc.Length)), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        vramPath = p;
                        break;
                    }
                }
                if (vramPath != null)
                {
                    // The 64-bit value is used only when it converts and is positive. Otherwise a
                    // binary MemorySize of at least 4 bytes is read as an unsigned 32-bit integer.
                    var v = RegVal(vramPath, "HardwareInformation.qwMemorySize");
                    if (v != null) { try { var lv = Convert.ToInt64(v); if (lv > 0) g.Vram = lv; } catch { } }
                    if (g.Vram <= 0)
                    {
                        var v32 = RegVal(vramPath, "HardwareInformation.MemorySize");
                        if (v32 is byte[] b && b.Length >= 4) g.Vram = BitConverter.ToUInt32(b, 0);
                    }
                    // A non-empty registry driver version replaces the one from WMI.
                    var drv = RegStr(vramPath, "DriverVersion");
                    if (drv.Length > 0) g.DriverVersion = drv;
                }

                g.Spec = SpecDb.Gpu(g.Name);
                // Memory type has no WMI source; it is set only from a spec entry with a non-empty
                // value.
                if (g.Spec != null && g.Spec.MemoryType.Length > 0) g.MemoryType = g.Spec.MemoryType;

                r.Gpus.Add(g);
            }

            // 某些机器上 Win32_VideoController 为空：退回注册表显卡类
            if (r.Gpus.Count == 0)
            {
                // Fallback path: every numbered subkey with a DriverDesc becomes a GPU. These
                // entries get no virtual-name check and no PnP IDs, and Vram is taken from the
                // QWORD value whenever it converts.
                foreach (var sub in RegSubKeys(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}"))
                {
                    if (!char.IsDigit(sub[0])) continue;
                    var p = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\" + sub;
                    var desc = RegStr(p, "DriverDesc");
                    if (desc.Length == 0) continue;
                    var g = new GpuInfo();
                    g.Name = desc;
                    g.Vendor = RegStr(p, "ProviderName");
                    g.DriverVersion = RegStr(p, "DriverVersion");
                    var v = RegVal(p, "HardwareInformation.qwMemorySize");
                    if (v != null) { try { g.Vram = Convert.ToInt64(v); } catch { } }
                    g.Spec = SpecDb.Gpu(g.Name);
                    r.Gpus.Add(g);
                }
            }
        }

        // -------------------- 显示器 --------------------

        private static void ReadMonitors(Report r)
        {
            // 1) 系统屏幕（多屏）
            var screens = Screen.AllScreens;
            // Screens come from the desktop's view, one MonitorInfo each, in Screen.AllScreens
            // order.
            foreach (var s in screens)
            {
                var m = new MonitorInfo();
                m.Bounds = s.Bounds;
                m.Width = s.Bounds.Width;
                m.Height = s.Bounds.Height;
                m.Primary = s.Primary;
                m.DeviceName = s.DeviceName;
                r.Monitors.Add(m);
            }

            // 2) WmiMonitorID：制造商 / 型号 / 序列号 / 出厂周数
            var names = new List<MonitorInfo>();
            try
            {
                // WmiMonitorID rows are gathered separately. If the query fails, the failure is
                // only logged: nothing is added to r.Errors, and the screen entries remain.
                foreach (ManagementObject mo in QueryNs(@"root\wmi", "SELECT * FROM WmiMonitorID"))
                {
                    var mi = new MonitorInfo();
                    mi.Instance = S(mo, "InstanceName");
                    mi.Name = DecodeId(mo, "UserFriendlyName");
                    mi.Manufacturer = DecodeId(mo, "ManufacturerName");
                    mi.Serial = DecodeId(mo, "SerialNumberID");
                    mi.Year = I(mo, "YearOfManufacture");
                    mi.Week = I(mo, "WeekOfManufacture");
                    mi.Active = true;
                    // 从实例名解析 3 字母 PnP 厂商码 + 产品码
                    var mm = Regex.Match(mi.Instance ?? "", @"DISPLAY\\([^\\&]+)");
                    if (mm.Success) mi.Code = mm.Groups[1].Value.ToUpperInvariant();
                    names.Add(mi);
                }
            }
            catch (Exception ex)
            {
                Log.Write("WmiMonitorID failed: " + ex.Message);
            }

            // 把制造商/型号按顺序对到屏幕
            for (int i = 0; i < r.Monitors.Count; i++)
            {
                // Pairing is purely by position, so the i-th screen gets the i-th WMI row. When
                // there are more screens than rows, the last row is reused; extra rows are
                // ignored.
                var mo = r.Monitors[i];
                if (names.Count > 0)
                {
                    var n = names[Math.Min(i, names.Count - 1)];
                    // The name is overwritten only when the WMI name is non-empty. The other
                    // fields are copied even when empty.
                    mo.Name = n.Name.Length > 0 ? n.Name : mo.Name;
                    mo.Manufacturer = n.Manufacturer;
                    mo.Serial = n.Serial;
                    mo.Year = n.Year;
                    mo.Week = n.Week;
                    mo.Code = n.Code;
                }
            }
            foreach (var mo in r.Monitors)
            {
                // Screens still without a name get a fallback label: the primary screen gets its
                // own label, and the others get "显示器 " plus their 1-based position.
                if (mo.Name.Length == 0) mo.Name = mo.Primary ? "主显示器" : "显示器 " + (r.Monitors.IndexOf(mo) + 1);
            }
        }

        /// <summary>
        /// WmiMonitorID 里的字符串是以 0 结尾的 ushort[]，逐个转成字符。
        /// </summary>
        private static string DecodeId(ManagementBaseObject mo, string prop)
        {
            // A null value gives "", and a value that is not a ushort array is converted as-is.
            // Each ushort is cast to one UTF-16 char up to the first zero, and the result is
            // trimmed.
            try
            {
                var v = mo[prop];
                if (v == null) return "";
                var uA = v as ushort[];
                if (uA == null) return Convert.ToString(v);
                var sb = new StringBuilder();
                foreach (var u in uA) { if (u == 0) break; sb.Append((char)u); }
                return sb.ToString().Trim();
            }
            catch { return ""; }
        }

        // -------------------- 内存 --------------------

        private static void ReadMemory(Report r)
        {
            // Slot count and maximum capacity come from the memory array. A failure there is
            // swallowed without an entry in r.Errors, and the module loop still runs.
            var m = r.Mem;
            // 插槽数来自主板
            try
            {
                foreach (ManagementObject mo in Query("SELECT * FROM Win32_PhysicalMemoryArray"))
                {
                    m.Slots = I(mo, "MemoryDevices");
                    // MaxCapacity is reported in KB, so it is multiplied by 1024 to get bytes.
                    m.MaxCapacity = L(mo, "MaxCapacity") * 1024;
                    break;
                }
            }
            catch { }

            foreach (ManagementObject mo in Query("SELECT * FROM Win32_PhysicalMemory"))
            {
                var mod = new MemModule();
                mod.Slot = S(mo, "DeviceLocator");
                // When the DeviceLocator slot label is empty, BankLabel is used instead.
                if (mod.Slot.Length == 0) mod.Slot = S(mo, "BankLabel");
                mod.Capacity = L(mo, "Capacity");
                mod.Speed = I(mo, "Speed");
                mod.ConfiguredSpeed = I(mo, "ConfiguredClockSpeed");
                mod.Manufacturer = S(mo, "Manufacturer");
                mod.Part = S(mo, "PartNumber");
                mod.Serial = S(mo, "SerialNumber");
                // The SMBIOS type code is preferred, and MemoryType is used only when it is 0.
                var t = I(mo, "SMBIOSMemoryType");
                if (t == 0) t = I(mo, "MemoryType");
                mod.Type = MemoryTypeName(t);
                mod.Form = FormFactorName(I(mo, "FormFactor"));
                m.Modules.Add(mod);
                m.Installed += mod.Capacity;
                // m.Speed holds the highest configured speed seen so far as text. With modules at
                // 2666 and 3200 it ends as "3200"; ParseSpeed treats the initial empty string as
                // 0.
                if (mod.ConfiguredSpeed > 0 && mod.ConfiguredSpeed > ParseSpeed(m.Speed)) m.Speed = mod.ConfiguredSpeed.ToString();
            }

            // 可用物理内存
            var ms = Native.MemStatus();
            // The OS-visible physical memory comes from Native.MemStatus. The sum of module
            // capacities is used only if that is zero or below.
            m.Total = (long)ms.ullTotalPhys;
            if (m.Total <= 0) m.Total = m.Installed;
            m.Available = (long)ms.ullAvailPhys;

            // When the array query gave no slot count, the number of modules found stands in for
            // it.
            if (m.Slots <= 0) m.Slots = m.Modules.Count;
            if (m.Modules.Count > 0)
            {
                // Type and the speed fallback come from the first module only. The speed fallback
                // uses its rated Speed when no configured speed was recorded.
                m.Type = m.Modules[0].Type;
                if (m.Speed.Length == 0 || m.Speed == "0") m.Speed = m.Modules[0].Speed.ToString();
            }
        }

        private static int ParseSpeed(string s)
        {
            // Any text that is not an integer, including "", gives 0.
            int v; return int.TryParse(s, out v) ? v : 0;
        }

        private static string MemoryTypeName(int t)
        {
            // Known SMBIOS type codes map to names. An unknown positive code gives "类型 " plus the
            // number, and 0 or a negative value gives "".
            switch (t)
            {
                case 20: return "DDR";
                case 21: return "DDR2";
                case 22: return "DDR2 FB-DIMM";
                case 24: return "DDR3";
                case 26: return "DDR4";
                case 27: return "LPDDR";
                case 28: return "LPDDR2";
                case 29: return "LPDDR3";
                case 30: return "LPDDR4";
                case 34: return "DDR5";
                case 35: return "LPDDR5";
                default: return t <= 0 ? "" : ("类型 " + t);
            }
        }

        private static string FormFactorName(int f)
        {
            // Only four form-factor codes are named; any other code gives "".
            switch (f)
            {
                case 8: return "DIMM";
                case 12: return "SODIMM";
                case 13: return "SRIMM";
                case 14: return "SMD";
                default: return "";
            }
        }

        // -------------------- 磁盘 --------------------

        private static void ReadDisks(Report r)
        {
            // One DiskInfo per physical drive. The interface text is relabelled only when it is
            // exactly "SCSI" or "IDE".
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_DiskDrive"))
            {
                var d = new DiskInfo();
                d.Model = S(mo, "Model");
                d.Size = L(mo, "Size");
                d.Interface = S(mo, "InterfaceType");
                d.Serial = S(mo, "SerialNumber");
                d.Firmware = S(mo, "FirmwareRevision");
                d.Partitions = I(mo, "Partitions");
                if (d.Interface == "SCSI") d.Interface = "SATA/NVMe";
                if (d.Interface == "IDE") d.Interface = "SATA";
                var mu = (d.Model ?? "").ToUpperInvariant();
                // The drive kind comes from the model text alone. "SSD" is checked before "NVME",
                // so a model containing both is labelled "SSD"; "XYZ NVMe 1TB" gives "NVMe SSD".
                if (mu.IndexOf("SSD", StringComparison.Ordinal) >= 0) d.Kind = "SSD";
                else if (mu.IndexOf("NVME", StringComparison.Ordinal) >= 0) d.Kind = "NVMe SSD";
                else if (mu.IndexOf("HDD", StringComparison.Ordinal) >= 0) d.Kind = "HDD";
                else d.Kind = "硬盘";
                r.Disks.Add(d);
            }

            // DriveType=3 limits the volume list to local fixed disks. Size and FreeSpace are in
            // bytes.
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_LogicalDisk WHERE DriveType=3"))
            {
                var v = new VolumeInfo();
                v.Id = S(mo, "DeviceID");
                v.Label = S(mo, "VolumeName");
                v.Fs = S(mo, "FileSystem");
                v.Size = L(mo, "Size");
                v.Free = L(mo, "FreeSpace");
                r.Volumes.Add(v);
            }
        }

        // -------------------- 网络 --------------------

        private static void ReadNet(Report r)
        {
            // Only enabled adapters are queried, and only those with a non-empty MAC are added to
            // r.Nets.
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_NetworkAdapter WHERE NetEnabled=TRUE"))
            {
                var n = new NetInfo();
                n.Name = S(mo, "Name");
                n.Mac = S(mo, "MACAddress");
                n.Conn = S(mo, "NetConnectionID");
                n.Type = S(mo, "AdapterType");
                n.Speed = L(mo, "Speed");
                if (n.Mac.Length > 0)
                {
                    // IP 从 Configuration 取
                    try
                    {
                        string ip = "";
                        // Backslashes and single quotes are escaped so the MAC can sit inside the
                        // quoted WQL literal.
                        var mac = n.Mac.Replace("\\", "\\\\").Replace("'", "\\'");
                        // This runs one extra configuration query per adapter, and only its first
                        // row is read.
                        foreach (ManagementObject c in Query("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE MACAddress='" + mac + "'"))
                        {
                            var ips = c["IPAddress"] as string[];
                            // The first address without ':' is kept, which skips IPv6 entries. If
                            // there is none, Ip stays "".
                            if (ips != null) foreach (var x in ips) { if (x.IndexOf(':') < 0) { ip = x; break; } }
                            break;
                        }
                        // Any failure in the IP lookup is swallowed, and the adapter is still
                        // added, just without an IP.
                        n.Ip = ip;
                    }
                    catch { }
                    r.Nets.Add(n);
                }
            }
            // 没有启用的网卡时，退回所有带 MAC 的网卡
            if (r.Nets.Count == 0)
            {
                // Fallback when no enabled adapter had a MAC. Entries here get only name, MAC and
                // speed; connection, type and IP stay unset.
                foreach (ManagementObject mo in Query("SELECT * FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL"))
                {
                    var n = new NetInfo();
                    n.Name = S(mo, "Name");
                    n.Mac = S(mo, "MACAddress");
                    n.Speed = L(mo, "Speed");
                    if (n.Mac.Length > 0) r.Nets.Add(n);
                }
            }
        }

        // -------------------- 声卡 --------------------

        private static void ReadSound(Report r)
        {
            // Only device names are kept; empty names are skipped.
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_SoundDevice"))
            {
                var n = S(mo, "Name");
                if (n.Length > 0) r.Sound.Add(n);
            }
        }

        // -------------------- 电池 --------------------

        private static void ReadBattery(Report r)
        {
            // Win32_Battery 只有笔记本有
            foreach (ManagementObject mo in Query("SELECT * FROM Win32_Battery"))
            {
                // Only the first battery is read. With no Win32_Battery rows, the battery fields
                // stay at their defaults.
                r.BatteryName = S(mo, "Name");
                r.BatteryPercent = I(mo, "EstimatedChargeRemaining");
                break;
            }
        }

        // -------------------- 格式化助手 --------------------

        public static string SizeStr(long bytes) { return Fmt.Bytes(bytes); }

        /// <summary>
        /// 显示器物理尺寸提示，目前总是返回空
        /// </summary>
        public static string MonitorSizeHint(string code)
        {
            // 这里没有 EDID 物理尺寸（需要读 EDID/DDC 扩展），跳过
            return "";
        }
    }
}
