/*
 * Offline lookup of static CPU and GPU specifications, plus a monitor maker code table. The static
 * constructor fills two dictionaries through Add and AddG, each keyed by Norm of the entry name.
 * Every lookup therefore runs its input through Norm, directly or via KeyOf, which normalizes its
 * match, so that input and keys line up. Cpu tries an exact normalized hit, then a model key
 * extracted by KeyOf, then a substring scan over keys. Gpu tries an exact hit, then the longest
 * whole-word key inside the name. GuessGpuMemory reads through Gpu, and MonitorVendor maps a
 * three-character prefix.
 */
using System.Collections.Generic;

namespace HwTest {
    // 硬件规格补全库（离线）：已知 CPU/GPU 的架构、工艺、缓存等静态规格，以及显示器厂商代码
    // 用途：WMI 给出了型号后，补出 WMI 没有的工艺、L2/L3、显存类型等信息
    public static class SpecDb {
        /// <summary>
        /// Filled once in the static constructor before any member can run, and only read
        /// afterwards.
        /// </summary>
        private static Dictionary<string, CpuSpec> _cpu;
        private static Dictionary<string, GpuSpec> _gpu;

        public static CpuSpec Cpu(string name) {
            // A null or empty name returns null without touching the table.
            if (string.IsNullOrEmpty(name)) return null;
            CpuSpec r;
            // Fast path: the whole name, normalized the way keys were stored, equals a key.
            if (_cpu.TryGetValue(Norm(name), out r)) return r;
            // 退化：剔除厂商/频率等只保留型号关键段后再匹配
            string key = KeyOf(name);
            // KeyOf's long family match comes back upper-cased by Norm. It is shortened to R plus
            // the tier digit, the short form the table stores, so "RYZEN 7 1234X" becomes "R7
            // 1234X". Other keys pass through unchanged.
            key = System.Text.RegularExpressions.Regex.Replace(key, @"^RYZEN\s+([3579])", "R$1");
            // KeyOf returns an empty string when no pattern matched. The length test matters most
            // on the next line, where an empty key would be found at index 0 of every key and
            // return whichever entry enumerates first.
            if (key.Length > 0 && _cpu.TryGetValue(key, out r)) return r;
            // Last resort: returns the first stored key that contains the extracted key, ignoring
            // case. When several keys contain it, dictionary enumeration order decides; for
            // example, a key "I5-1040" would hit any stored key beginning "I5-10400".
            if (key.Length > 0) foreach (var kv in _cpu) if (kv.Key.IndexOf(key, System.StringComparison.OrdinalIgnoreCase) >= 0) return kv.Value;
            // Reached only when all three stages miss.
            return null;
        }
        /// <summary>
        /// Returns the entry with the longest stored name found as whole words inside the normalized
        /// adapter name and not followed by a variant suffix (TI, SUPER, XT, XTX), or null when none
        /// is found: "RX 570" is not found in "RX 5700", nor "RTX 3060" in "RTX 3060 TI".
        /// </summary>
        public static GpuSpec Gpu(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            GpuSpec r; if (_gpu.TryGetValue(Norm(name), out r)) return r;
            // best and bestLen hold the longest key matched so far. n is the normalized name the
            // keys are searched in.
            GpuSpec best = null; int bestLen = 0; string n = Norm(name);
            // Each key is escaped and wrapped in lookarounds. No letter or digit may sit directly
            // before it. After it may come neither a letter or digit, nor a space plus one of the
            // variant words. The strict greater-than on length means a tie keeps the key met
            // first. The pattern has no IgnoreCase; it works because Norm upper-cased both n and
            // every stored key.
            foreach (var kv in _gpu)
                if (kv.Key.Length > bestLen && System.Text.RegularExpressions.Regex.IsMatch(n, @"(?<![A-Z0-9])" + System.Text.RegularExpressions.Regex.Escape(kv.Key) + @"(?![A-Z0-9]| (TI|SUPER|XT|XTX)\b)")) { best = kv.Value; bestLen = kv.Key.Length; }
            // Null when no key occurs in the name.
            return best;
        }
        /// <summary>
        /// Uppercases first so that "(tm)" and "(TM)" are both removed. It then collapses runs of
        /// whitespace and trims. "Intel(R) Core(TM) i5-9400F" becomes "INTEL CORE I5-9400F". The
        /// word GRAPHICS before a model number goes, so "Intel(R) UHD Graphics 630" becomes
        /// "INTEL UHD 630".
        /// </summary>
        private static string Norm(string s) {
            // Upper-casing first lets the uppercase literals below remove marks written in any
            // case, and makes the GRAPHICS pattern case-blind.
            s = s.ToUpperInvariant();
            s = s.Replace("(R)", "").Replace("(TM)", "").Replace("®", "").Replace("™", "");
            // Removes the word only when digits follow. A name ending in GRAPHICS keeps the word,
            // both in stored keys and in adapter names, so entries stored that way still match
            // each other.
            s = System.Text.RegularExpressions.Regex.Replace(s, @"\bGRAPHICS\s+(?=\d)", "");
            // Removing marks can leave doubled spaces or tabs. This folds them to single spaces,
            // so "A(R)  B" and "A B" both end as "A B".
            s = System.Text.RegularExpressions.Regex.Replace(s, @"\s+", " ");
            return s.Trim();
        }
        // 提取型号主体：i7-10700K / Ryzen 7 5800X / Athlon 200GE
        public static string KeyOf(string brand) {
            // Runs on the raw brand with IgnoreCase. Within a pattern, the leftmost position wins
            // before alternative order. The first tier's match goes through Norm so it compares
            // with stored keys. Example: "Core i7-12345KF CPU" yields "i7-12345KF" and returns
            // "I7-12345KF". The short form "r5 1234" is also accepted here.
            var m = System.Text.RegularExpressions.Regex.Match(brand,
                @"(i[3579]-\d{4,5}[A-Z]{0,2}|Ultra\s+[579]\s+\d{3}[A-Z]{0,2}|[Rr][3579]\s+\d{3,4}[A-Z]{0,3}|FX-\d{4}|Ryzen\s+[3579]\s+\d{3,4}[A-Z]{0,3})",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (m.Success) return Norm(m.Value);
            // Second tier covers versioned names such as "E5-1234 v3" and the family word followed
            // by an optional letter and four digits. Whitespace inside the match survives,
            // collapsed to one space by Norm.
            m = System.Text.RegularExpressions.Regex.Match(brand, @"(E5-\d{4}\s*v\d|E3-\d{4}\s*v\d|Xeon\s+[A-Z]?\d{4})",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (m.Success) return Norm(m.Value);
            // Athlon keeps its family word, as stored; Pentium and Celeron give the model alone, past
            // a trademark mark and the words Gold, Silver or CPU ("Pentium(R) Gold G5400" gives "G5400").
            m = System.Text.RegularExpressions.Regex.Match(brand, @"(Athlon\S*\s+(X4\s+)?\d{3,4}[A-Z]{0,2}|(?<=(Pentium|Celeron)\S*(\s+(Gold|Silver|CPU))*\s+)[A-Z]?\d{4}[A-Z]?)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // The lookbehind is variable length, which .NET regex allows. It only checks context,
            // so the family and grade words stay out of the returned key.
            if (m.Success) return Norm(m.Value);
            // No tier matched. Cpu treats the empty result as having no key.
            return "";
        }

        // —— 数据构建（条目多，集中在静态构造里） ——————————————
        private static void Add(string name, string codename, string process, int cores, int threads,
            double baseG, double boostG, int tdp, int l2kb, int l3kb, string socket, string igpu, int year) {
            // Fields are copied one to one. The entry is stored through the indexer under
            // Norm(name), so a later Add whose name normalizes the same replaces the earlier entry
            // instead of throwing.
            var c = new CpuSpec();
            c.Name = name; c.Codename = codename; c.Process = process; c.Cores = cores; c.Threads = threads;
            c.BaseGHz = baseG; c.BoostGHz = boostG; c.Tdp = tdp; c.L2KB = l2kb; c.L3KB = l3kb;
            c.Socket = socket; c.Igpu = igpu; c.Year = year;
            _cpu[Norm(name)] = c;
        }
        private static void AddG(string name, string arch, string process, int sp, int tmu, int rop,
            double core, double boost, string memType, int bus, double memMHz, int tdp, int year, string dx) {
            // Same storage rule as Add: keyed by Norm(name), and a later duplicate replaces the
            // earlier entry.
            var c = new GpuSpec();
            c.Name = name; c.Architecture = arch; c.Process = process; c.Shaders = sp; c.Tmus = tmu; c.Rops = rop;
            c.CoreMHz = core; c.BoostMHz = boost; c.MemoryType = memType; c.BusWidth = bus; c.MemoryMHz = memMHz;
            c.Tdp = tdp; c.Year = year; c.DirectX = dx;
            _gpu[Norm(name)] = c;
        }

        static SpecDb() {
            // Both dictionaries must exist before the first Add call below writes into them.
            // OrdinalIgnoreCase is extra tolerance on top of Norm's upper-casing.
            _cpu = new Dictionary<string, CpuSpec>(System.StringComparer.OrdinalIgnoreCase);
            _gpu = new Dictionary<string, GpuSpec>(System.StringComparer.OrdinalIgnoreCase);

            // ===== Intel 桌面 =====
            Add("i9-9900K", "Coffee Lake Refresh", "14 nm", 8, 16, 3.6, 5.0, 95, 2048, 16384, "LGA1151", "UHD 630", 2018);
            // Arguments in order: name, codename, process, cores, threads, base and boost GHz,
            // TDP, L2 and L3 in KB, socket, integrated graphics and year. "无" marks a part without
            // integrated graphics.
            Add("i7-9700K", "Coffee Lake Refresh", "14 nm", 8, 8, 3.6, 4.9, 95, 2048, 12288, "LGA1151", "UHD 630", 2018);
            Add("i7-8700K", "Coffee Lake", "14 nm", 6, 12, 3.7, 4.7, 95, 1536, 12288, "LGA1151", "UHD 630", 2017);
            Add("i5-9600K", "Coffee Lake Refresh", "14 nm", 6, 6, 3.7, 4.6, 95, 1536, 9216, "LGA1151", "UHD 630", 2018);
            Add("i5-9400F", "Coffee Lake Refresh", "14 nm", 6, 6, 2.9, 4.1, 65, 1536, 9216, "LGA1151", "无", 2019);
            // A suffix-less model is its own key. Cpu's exact and KeyOf stages match it whole, so
            // the substring scan never has to choose between it and a suffixed sibling.
            Add("i5-9400", "Coffee Lake Refresh", "14 nm", 6, 6, 2.9, 4.1, 65, 1536, 9216, "LGA1151", "UHD 630", 2019);
            Add("i5-8500", "Coffee Lake", "14 nm", 6, 6, 3.0, 4.1, 65, 1536, 9216, "LGA1151", "UHD 630", 2018);
            Add("i5-8400", "Coffee Lake", "14 nm", 6, 6, 2.8, 4.0, 65, 1536, 9216, "LGA1151", "UHD 630", 2017);
            Add("i3-9100F", "Coffee Lake Refresh", "14 nm", 4, 4, 3.6, 4.2, 65, 1024, 6144, "LGA1151", "无", 2019);
            Add("i3-8100", "Coffee Lake", "14 nm", 4, 4, 3.6, 3.6, 65, 1024, 6144, "LGA1151", "UHD 630", 2017);
            Add("i7-7700K", "Kaby Lake", "14 nm", 4, 8, 4.2, 4.5, 91, 1024, 8192, "LGA1151", "HD 630", 2017);
            Add("i5-7500", "Kaby Lake", "14 nm", 4, 4, 3.4, 3.8, 65, 1024, 6144, "LGA1151", "HD 630", 2017);
            Add("i5-6500", "Skylake", "14 nm", 4, 4, 3.2, 3.6, 65, 1024, 6144, "LGA1151", "HD 530", 2015);
            Add("i7-6700K", "Skylake", "14 nm", 4, 8, 4.0, 4.2, 91, 1024, 8192, "LGA1151", "HD 530", 2015);
            Add("i7-4790K", "Haswell Refresh", "22 nm", 4, 8, 4.0, 4.4, 88, 1024, 8192, "LGA1150", "HD 4600", 2014);
            Add("i5-4590", "Haswell Refresh", "22 nm", 4, 4, 3.3, 3.7, 84, 1024, 6144, "LGA1150", "HD 4600", 2014);
            Add("i5-4460", "Haswell", "22 nm", 4, 4, 3.2, 3.4, 84, 1024, 6144, "LGA1150", "HD 4600", 2014);
            Add("i3-4150", "Haswell", "22 nm", 2, 4, 3.5, 3.5, 54, 512, 3072, "LGA1150", "HD 4400", 2014);
            Add("i7-3770", "Ivy Bridge", "22 nm", 4, 8, 3.4, 3.9, 77, 1024, 8192, "LGA1155", "HD 4000", 2012);
            Add("i5-3470", "Ivy Bridge", "22 nm", 4, 4, 3.2, 3.6, 77, 1024, 6144, "LGA1155", "HD 2500", 2012);
            Add("i5-2400", "Sandy Bridge", "32 nm", 4, 4, 3.1, 3.4, 95, 1024, 6144, "LGA1155", "HD 2000", 2011);
            Add("i7-2600", "Sandy Bridge", "32 nm", 4, 8, 3.4, 3.8, 95, 1024, 8192, "LGA1155", "HD 2000", 2011);
            Add("i9-10900K", "Comet Lake", "14 nm", 10, 20, 3.7, 5.3, 125, 2560, 20480, "LGA1200", "UHD 630", 2020);
            Add("i7-10700K", "Comet Lake", "14 nm", 8, 16, 3.8, 5.1, 125, 2048, 16384, "LGA1200", "UHD 630", 2020);
            Add("i5-10400F", "Comet Lake", "14 nm", 6, 12, 2.9, 4.3, 65, 1536, 12288, "LGA1200", "无", 2020);
            Add("i5-10400", "Comet Lake", "14 nm", 6, 12, 2.9, 4.3, 65, 1536, 12288, "LGA1200", "UHD 630", 2020);
            Add("i3-10100F", "Comet Lake", "14 nm", 4, 8, 3.6, 4.3, 65, 1024, 6144, "LGA1200", "无", 2020);
            Add("i9-11900K", "Rocket Lake", "14 nm", 8, 16, 3.5, 5.3, 125, 2048, 16384, "LGA1200", "UHD 750", 2021);
            Add("i5-11400F", "Rocket Lake", "14 nm", 6, 12, 2.6, 4.4, 65, 1536, 12288, "LGA1200", "无", 2021);
            Add("i5-12400F", "Alder Lake", "Intel 7", 6, 12, 2.5, 4.4, 65, 7680, 18432, "LGA1700", "无", 2022);
            Add("i5-12400", "Alder Lake", "Intel 7", 6, 12, 2.5, 4.4, 65, 7680, 18432, "LGA1700", "UHD 730", 2022);
            Add("i7-12700F", "Alder Lake", "Intel 7", 12, 20, 2.1, 4.9, 65, 12288, 25600, "LGA1700", "无", 2022);
            Add("i9-12900K", "Alder Lake", "Intel 7", 16, 24, 3.2, 5.2, 125, 14336, 30720, "LGA1700", "UHD 770", 2021);
            Add("i5-13400F", "Raptor Lake", "Intel 7", 10, 16, 2.5, 4.6, 65, 9728, 20480, "LGA1700", "无", 2023);
            Add("i5-13600K", "Raptor Lake", "Intel 7", 14, 20, 3.5, 5.1, 125, 20480, 24576, "LGA1700", "UHD 770", 2022);
            Add("i7-13700K", "Raptor Lake", "Intel 7", 16, 24, 3.4, 5.4, 125, 24576, 30720, "LGA1700", "UHD 770", 2022);
            Add("i9-13900K", "Raptor Lake", "Intel 7", 24, 32, 3.0, 5.8, 125, 32768, 36864, "LGA1700", "UHD 770", 2022);
            // These keys are bare model numbers, the form that KeyOf's lookbehind pattern returns
            // once the family word is dropped.
            Add("G4560", "Kaby Lake", "14 nm", 2, 4, 3.5, 3.5, 54, 512, 3072, "LGA1151", "HD 610", 2017);
            Add("G5400", "Coffee Lake", "14 nm", 2, 4, 3.7, 3.7, 58, 512, 4096, "LGA1151", "UHD 610", 2018);
            Add("G6400", "Comet Lake", "14 nm", 2, 4, 4.0, 4.0, 58, 512, 4096, "LGA1200", "UHD 610", 2020);
            Add("N5095", "Jasper Lake", "10 nm", 4, 4, 2.0, 2.9, 15, 1536, 4096, "BGA", "UHD 605", 2021);
            // ===== AMD 桌面 =====
            Add("R7 5800X", "Zen 3", "7 nm", 8, 16, 3.8, 4.7, 105, 4096, 32768, "AM4", "无", 2020);
            // Stored with the short R prefix that Cpu rewrites long family matches into.
            Add("R7 5700X", "Zen 3", "7 nm", 8, 16, 3.4, 4.6, 65, 4096, 32768, "AM4", "无", 2022);
            Add("R5 5600X", "Zen 3", "7 nm", 6, 12, 3.7, 4.6, 65, 3072, 32768, "AM4", "无", 2020);
            Add("R5 5600", "Zen 3", "7 nm", 6, 12, 3.5, 4.4, 65, 3072, 32768, "AM4", "无", 2022);
            Add("R5 3600", "Zen 2", "7 nm", 6, 12, 3.6, 4.2, 65, 3072, 32768, "AM4", "无", 2019);
            Add("R7 3700X", "Zen 2", "7 nm", 8, 16, 3.6, 4.4, 65, 4096, 32768, "AM4", "无", 2019);
            Add("R9 3900X", "Zen 2", "7 nm", 12, 24, 3.8, 4.6, 105, 6144, 65536, "AM4", "无", 2019);
            Add("R5 2600", "Zen+", "12 nm", 6, 12, 3.4, 3.9, 65, 3072, 16384, "AM4", "无", 2018);
            Add("R7 2700X", "Zen+", "12 nm", 8, 16, 3.7, 4.3, 105, 4096, 16384, "AM4", "无", 2018);
            Add("R5 1600", "Zen", "14 nm", 6, 12, 3.2, 3.6, 65, 3072, 16384, "AM4", "无", 2017);
            Add("R7 1700", "Zen", "14 nm", 8, 16, 3.0, 3.7, 65, 4096, 16384, "AM4", "无", 2017);
            Add("R7 7800X3D", "Zen 4", "5 nm", 8, 16, 4.2, 5.0, 120, 8192, 98304, "AM5", "Radeon Graphics", 2023);
            Add("R9 7950X", "Zen 4", "5 nm", 16, 32, 4.5, 5.7, 170, 16384, 65536, "AM5", "Radeon Graphics", 2022);
            Add("R5 7600X", "Zen 4", "5 nm", 6, 12, 4.7, 5.3, 105, 6144, 32768, "AM5", "Radeon Graphics", 2022);
            Add("R5 7500F", "Zen 4", "5 nm", 6, 12, 3.7, 5.0, 65, 6144, 32768, "AM5", "无", 2023);
            // ===== AMD 移动 / APU =====
            Add("R7 5800H", "Zen 3", "7 nm", 8, 16, 3.2, 4.4, 45, 4096, 16384, "FP6", "Radeon Vega 8", 2021);
            Add("R5 4600H", "Zen 2", "7 nm", 6, 12, 3.0, 4.0, 45, 3072, 8192, "FP6", "Radeon Vega 6", 2020);
            Add("FX-8350", "Vishera", "32 nm", 8, 8, 4.0, 4.2, 125, 8192, 8192, "AM3+", "无", 2012);
            Add("FX-6300", "Vishera", "32 nm", 6, 6, 3.5, 4.1, 95, 6144, 8192, "AM3+", "无", 2012);
            // These two keep their family word, as the matching KeyOf pattern returns it,
            // including the optional X4 group for the second.
            Add("Athlon 200GE", "Zen", "14 nm", 2, 4, 3.2, 3.2, 35, 1024, 4096, "AM4", "Radeon Vega 3", 2018);
            Add("Athlon X4 860K", "Kaveri", "28 nm", 4, 4, 3.7, 4.0, 95, 4096, 0, "FM2+", "无", 2014);

            // ===== NVIDIA =====
            AddG("GT 740", "Kepler", "28 nm", 384, 32, 16, 993, 0, "GDDR5", 128, 5010, 64, 2014, "12");
            // AddG arguments in order: name, architecture, process, shaders, TMUs, ROPs, core and
            // boost MHz, memory type, bus width, memory MHz, TDP, year and DirectX level. Zero
            // values are stored as given.
            AddG("GT 730", "Kepler", "28 nm", 384, 32, 8, 902, 0, "DDR3", 64, 1800, 49, 2014, "12");
            AddG("GT 1030", "Pascal", "14 nm", 384, 24, 16, 1227, 1468, "GDDR5", 64, 6008, 30, 2017, "12");
            AddG("GTX 750 Ti", "Maxwell", "28 nm", 640, 40, 16, 1020, 1085, "GDDR5", 128, 5400, 60, 2014, "11");
            AddG("GTX 960", "Maxwell", "28 nm", 1024, 64, 32, 1127, 1178, "GDDR5", 128, 7010, 120, 2015, "12");
            AddG("GTX 970", "Maxwell", "28 nm", 1664, 104, 56, 1050, 1178, "GDDR5", 256, 7010, 148, 2014, "12");
            AddG("GTX 1050 Ti", "Pascal", "14 nm", 768, 48, 32, 1290, 1392, "GDDR5", 128, 7008, 75, 2016, "12");
            AddG("GTX 1060", "Pascal", "16 nm", 1280, 80, 48, 1506, 1708, "GDDR5", 192, 8008, 120, 2016, "12");
            AddG("GTX 1070", "Pascal", "16 nm", 1920, 120, 64, 1506, 1683, "GDDR5", 256, 8008, 150, 2016, "12");
            AddG("GTX 1080 Ti", "Pascal", "16 nm", 3584, 224, 88, 1480, 1582, "GDDR5X", 352, 11008, 250, 2017, "12");
            AddG("GTX 1650", "Turing", "12 nm", 896, 56, 32, 1485, 1665, "GDDR5", 128, 8000, 75, 2019, "12");
            AddG("GTX 1660", "Turing", "12 nm", 1408, 88, 48, 1530, 1785, "GDDR5", 192, 8000, 120, 2019, "12");
            // A variant key sits beside its base key. Gpu's lookahead stops the base key from
            // matching a name that carries the variant word, so the variant entry is the one
            // returned.
            AddG("GTX 1660 SUPER", "Turing", "12 nm", 1408, 88, 48, 1530, 1785, "GDDR6", 192, 14000, 125, 2019, "12");
            AddG("RTX 2060", "Turing", "12 nm", 1920, 120, 48, 1365, 1680, "GDDR6", 192, 14000, 160, 2019, "12");
            AddG("RTX 3060", "Ampere", "8 nm", 3584, 112, 48, 1320, 1777, "GDDR6", 192, 15000, 170, 2021, "12");
            AddG("RTX 3070", "Ampere", "8 nm", 5888, 184, 96, 1500, 1725, "GDDR6", 256, 14000, 220, 2020, "12");
            AddG("RTX 3080", "Ampere", "8 nm", 8704, 272, 96, 1440, 1710, "GDDR6X", 320, 19000, 320, 2020, "12");
            AddG("RTX 4060", "Ada Lovelace", "5 nm", 3072, 96, 48, 1830, 2460, "GDDR6", 128, 17000, 115, 2023, "12");
            AddG("RTX 4060 Ti", "Ada Lovelace", "5 nm", 4352, 136, 48, 2310, 2535, "GDDR6", 128, 18000, 160, 2023, "12");
            AddG("RTX 4070", "Ada Lovelace", "5 nm", 5888, 184, 64, 1920, 2475, "GDDR6X", 192, 21000, 200, 2023, "12");
            AddG("RTX 4090", "Ada Lovelace", "5 nm", 16384, 512, 176, 2230, 2520, "GDDR6X", 384, 21000, 450, 2022, "12");
            // ===== AMD 独显 =====
            AddG("RX 580", "Polaris", "14 nm", 2304, 144, 32, 1257, 1340, "GDDR5", 256, 8000, 185, 2017, "12");
            AddG("RX 570", "Polaris", "14 nm", 2048, 128, 32, 1168, 1244, "GDDR5", 256, 7000, 120, 2017, "12");
            AddG("RX 5500 XT", "RDNA", "7 nm", 1408, 88, 32, 1607, 1845, "GDDR6", 128, 14000, 130, 2019, "12");
            AddG("RX 5600 XT", "RDNA", "7 nm", 2304, 144, 64, 1375, 1560, "GDDR6", 192, 14000, 150, 2020, "12");
            AddG("RX 5700 XT", "RDNA", "7 nm", 2560, 160, 64, 1605, 1905, "GDDR6", 256, 14000, 225, 2019, "12");
            AddG("RX 6600", "RDNA 2", "7 nm", 1792, 112, 64, 1626, 2491, "GDDR6", 128, 14000, 132, 2021, "12");
            AddG("RX 6700 XT", "RDNA 2", "7 nm", 2560, 160, 64, 2321, 2581, "GDDR6", 192, 16000, 230, 2021, "12");
            AddG("RX 6800 XT", "RDNA 2", "7 nm", 4608, 288, 128, 1825, 2250, "GDDR6", 256, 16000, 300, 2020, "12");
            AddG("RX 7600", "RDNA 3", "6 nm", 2048, 128, 64, 1720, 2655, "GDDR6", 128, 18000, 165, 2023, "12");
            AddG("RX 7900 XTX", "RDNA 3", "5 nm", 6144, 384, 192, 1900, 2500, "GDDR6", 384, 20000, 355, 2022, "12");
            // ===== Intel Arc =====
            AddG("Arc A380", "Xe HPG", "6 nm", 1024, 64, 32, 2000, 2000, "GDDR6", 96, 15500, 75, 2022, "12");
            // ===== 核显（共享内存，去除显存信息） =====
            AddG("UHD 630", "Gen 9.5", "14 nm", 192, 24, 3, 350, 1200, "共享内存", 128, 0, 0, 2017, "12");
            // Integrated entries store the shared-memory label as their memory type, with 0 for
            // memory clock and TDP. GuessGpuMemory passes that label through unchanged.
            AddG("UHD 730", "Xe", "10 nm", 128, 16, 8, 300, 1550, "共享内存", 128, 0, 0, 2022, "12");
            AddG("UHD 770", "Xe", "10 nm", 256, 32, 16, 300, 1600, "共享内存", 128, 0, 0, 2022, "12");
            AddG("Radeon Vega 8", "Vega", "7 nm", 512, 32, 8, 0, 2100, "共享内存", 128, 0, 0, 2019, "12");
            AddG("Radeon Vega 6", "Vega", "7 nm", 384, 24, 8, 0, 1800, "共享内存", 128, 0, 0, 2020, "12");
            // Its key has no digit after GRAPHICS, so Norm leaves the word in place, both here and
            // in an adapter name carrying it.
            AddG("Radeon Graphics", "RDNA 2", "6 nm", 128, 8, 4, 0, 2200, "共享内存", 128, 0, 0, 2022, "12");
            AddG("HD 630", "Gen 9.5", "14 nm", 192, 24, 3, 350, 1150, "共享内存", 128, 0, 0, 2017, "12");
            AddG("HD 530", "Gen 9", "14 nm", 192, 24, 3, 350, 1050, "共享内存", 128, 0, 0, 2015, "12");
            AddG("HD 4600", "Haswell", "22 nm", 160, 20, 2, 350, 1150, "共享内存", 128, 0, 0, 2013, "11");
            AddG("HD 4000", "Ivy Bridge", "22 nm", 128, 16, 2, 650, 1150, "共享内存", 128, 0, 0, 2012, "11");
        }

        // 已知显存类型（WMI AdapterRAM 报不出，用规格库补）
        public static string GuessGpuMemory(string gpuName, long vram) {
            // Uses the same matching rules as Gpu. A null or empty name makes Gpu return null,
            // which gives an empty string here.
            var s = Gpu(gpuName);
            if (s != null && !string.IsNullOrEmpty(s.MemoryType)) return s.MemoryType; // 含"共享内存"直接透出
            // Empty when the name is unknown or the entry has no memory type.
            return "";
        }
        // 显示器厂商代码 → 品牌名
        public static string MonitorVendor(string code) {
            // A null or empty code gives an empty name.
            if (string.IsNullOrEmpty(code)) return "";
            // The table is rebuilt on every call and is looked up ignoring case.
            var map = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase) {
                {"AOC","AOC"},{"AUS","ASUS"},{"ACR","Acer"},{"DEL","Dell"},{"LEN","Lenovo"},{"SAM","Samsung"},{"GSM","LG"},
                {"PHL","Philips"},{"BNQ","BenQ"},{"HWP","HP"},{"HSD","Hasee"},{"IVM","iiyama"},{"MEI","Panasonic"},{"MSI","MSI"},
                {"NEC","NEC"},{"SNY","Sony"},{"VSC","ViewSonic"},{"XMS","Xiaomi"},{"HKC","HKC"},{"SKY","Skyworth"},{"TCL","TCL"},
                {"CMO","Chi Mei"},{"AUO","AU Optronics"},{"LGD","LG Display"},{"SEC","Samsung"},{"BOE","BOE"},
                {"INL","InnoLux"},{"CSO","CSOT"}
            };
            // Only the first three characters are looked up, so a longer code with trailing
            // characters still resolves. Codes shorter than three characters are looked up as they
            // are.
            string k = code.Length >= 3 ? code.Substring(0, 3) : code;
            // An unknown code is returned whole, not as the three-character prefix: "QQQ12" comes
            // back as "QQQ12".
            string v; return map.TryGetValue(k, out v) ? v : code;
        }
    }
}
