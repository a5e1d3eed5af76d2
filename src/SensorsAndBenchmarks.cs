/*
 * Collects live system readings on a background thread and runs synthetic CPU and memory
 * benchmarks whose results go into plain data classes. Sensors.Start launches a loop that, about
 * every 900 ms, reads CPU times from kernel32 GetSystemTimes, memory status, and WMI formatted
 * performance counters for processor, GPU engines, physical disk and network interfaces, writing
 * most readings under one lock. Snapshot copies those readings into a fresh Sensors object for
 * readers, and Stop ends the loop. CpuBench.Run and MemBench.Bandwidth each run timed phases on
 * their own worker threads, report a percentage and text through the Progress callback, and check
 * the volatile Cancel flag between phases, returning a result marked Aborted when stopped early.
 * GpuFrame is only a holder for frame-rate results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Management;

namespace HwTest
{
    /// <summary>
    /// 硬件传感器采集线程（900ms）：CPU 负载/MHz、GPU 负载（若可用）、内存占用/总量、
    /// 磁盘读写 MB/s、网卡上下行 MB/s。互斥锁保护读写，UI 处只读快照，避免竞争。
    /// 用 WMI 性能计数器取值；GPU/网卡等在不同机型支持不一致，取不到则保持 -1/0 并由 UI 显示“—”。
    /// </summary>
    public class Sensors
    {
        /// <summary>
        /// Identifies the one sampling thread allowed to keep looping: Loop exits once this no
        /// longer refers to itself, and Start does nothing while it is set.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Read by the loop at the top of each round and before each 50 ms nap, so clearing it ends
        /// sampling after at most the round in progress plus one nap.
        /// </summary>
        private volatile bool _run;
        /// <summary>
        /// Guards the CPU, memory, disk and network fields between the sampling thread's writes and
        /// Snapshot's copy.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// These public readings are overwritten on every round by the sampling thread; Snapshot
        /// copies all of them under _lock.
        /// </summary>
        public double CpuLoad;        // %
        public double CpuMHz;         // 动态主频近似（由处理器性能百分比 × 基准主频推得）
        /// <summary>
        /// Stays -1 until TryQueryGpu first succeeds; after that a failed query leaves the last
        /// value in place.
        /// </summary>
        public double GpuLoad = -1;   // %，-1 = 不可用
        /// <summary>
        /// Cleared by ProbeGpu when the GPU engine class cannot be queried, which stops every later
        /// GPU query for this instance.
        /// </summary>
        public bool GpuLoadSupported = true;
        public double MemLoad;        // %
        public long MemUsed;
        public long MemTotal;
        public double DiskReadMBs;
        public double DiskWriteMBs;
        public double NetDownMBs;
        public double NetUpMBs;

        /// <summary>
        /// _gpuProbed limits ProbeGpu to one call per instance, even across Stop and Start.
        /// </summary>
        private bool _gpuProbed, _netProbed;
        /// <summary>
        /// Once false, SampleNet returns immediately for the life of this instance.
        /// </summary>
        private bool _netSupported = true;
        /// <summary>
        /// Turns the processor performance percentage into MHz; SetCpuBase replaces it only with
        /// values above 100.
        /// </summary>
        private double _cpuBaseMHz = 2900; // 由 UI 给出（查 CPU 基准主频）

        /// <summary>传入 CPU 基准主频（来自系统概览）。</summary>
        public void SetCpuBase(double mhz) { if (mhz > 100) _cpuBaseMHz = mhz; }

        /// <summary>
        /// After Stop has cleared _thread, this creates a new thread and sets _run back to true.
        /// </summary>
        public void Start()
        {
            if (_thread != null) return;
            _run = true;
            _thread = new Thread(Loop) { IsBackground = true, Name = "sensors" };
            _thread.Start();
        }

        public void Stop()
        {
            _run = false;
            // The join gives up after 800 ms. _run is already false, so the loop still ends after
            // its current round, and once _thread no longer names it, a Start soon after does not
            // keep it running beside the new one.
            if (_thread != null) _thread.Join(800);
            _thread = null;
        }

        private void Loop()
        {
            // Seeds the CPU baseline so the first SampleCpu measures only the time since the loop
            // began; the disk timestamp starts here too, while the network timestamp stays at
            // DateTime.MinValue until SampleNet first runs.
            GetSystemTimes(out _prevIdle, out _prevKernel, out _prevUser);
            _prevCpu = DateTime.UtcNow;
            _prevDisk = DateTime.UtcNow;
            while (_run && _thread == Thread.CurrentThread)
            {
                var sw = Stopwatch.StartNew();
                try
                {
                    SampleCpu();
                    SampleMem();
                    if (!_gpuProbed) ProbeGpu();
                    double g;
                    // GpuLoad keeps its previous value when GPU reading is unsupported or the
                    // query fails.
                    if (GpuLoadSupported && TryQueryGpu(out g)) GpuLoad = g;
                    SampleDisk();
                    SampleNet();
                }
                catch (Exception ex) { Log.Write("sensor: " + ex.Message); }
                // Pads each round to about 900 ms in 50 ms naps: sampling that took 330 ms gives
                // target 570 and 11 naps (550 ms), and a round over 900 ms gets no pause at all.
                int target = 900 - (int)sw.ElapsedMilliseconds;
                for (int i = 0; i < target / 50; i++) { if (!_run) break; Thread.Sleep(50); }
            }
        }

        /// <summary>
        /// Previous cumulative GetSystemTimes values, in 100-ns units, used to form per-round
        /// deltas.
        /// </summary>
        private Int64 _prevIdle, _prevKernel, _prevUser;
        private DateTime _prevCpu;

        private void SampleCpu()
        {
            Int64 idle, kernel, user;
            // If the call fails, the baselines and all readings stay as they were.
            if (!GetSystemTimes(out idle, out kernel, out user)) return;
            Int64 dIdle = idle - _prevIdle, dKernel = kernel - _prevKernel, dUser = user - _prevUser;
            _prevIdle = idle; _prevKernel = kernel; _prevUser = user;
            // GetSystemTimes counts idle time inside kernel time, so kernel plus user is the whole
            // span: dIdle 600, dKernel 800 and dUser 200 give total 1000 and a load of 40%.
            Int64 total = dKernel + dUser;
            // A zero or negative span keeps the previous load rather than dividing by it.
            double load = total <= 0 ? CpuLoad : (1.0 - (double)dIdle / total) * 100.0;
            if (load < 0) load = 0; if (load > 100) load = 100;

            double mhz = -1;
            try
            {
                string wql = "SELECT PercentProcessorPerformance FROM Win32_PerfFormattedData_Counters_ProcessorInformation WHERE Name='_Total'";
                using (var mo = ExecPerf(wql))
                    foreach (ManagementObject m in mo)
                    {
                        mhz = ToDouble(m["PercentProcessorPerformance"], -1);
                        // Only the first row of the _Total instance is read.
                        break;
                    }
            }
            catch { mhz = -1; }

            lock (_lock)
            {
                CpuLoad = load;
                // A base of 2900 MHz at 120% gives 3480 MHz; a missing, failed or non-positive
                // percentage reports 0.
                if (mhz > 0) CpuMHz = _cpuBaseMHz * mhz / 100.0;
                else CpuMHz = 0;
            }
        }

        private void SampleMem()
        {
            // Used memory is total physical minus available physical; MemLoad is copied straight
            // from the structure's own load figure.
            Native.MEMORYSTATUSEX ms = Native.MemStatus();
            lock (_lock)
            {
                MemTotal = (long)ms.ullTotalPhys;
                MemUsed = (long)(ms.ullTotalPhys - ms.ullAvailPhys);
                MemLoad = ms.dwMemoryLoad;
            }
        }

        /// <summary>
        /// Only an exception from the GPU engine query marks GPU load as unsupported, and
        /// _gpuProbed is set whatever the outcome.
        /// </summary>
        private void ProbeGpu()
        {
            GpuLoadSupported = true;
            // 尝试 Win32_PerfFormattedData_Counters_ProcessorInformation 的 PercentProcessorTime（对 GPU 无效）
            // 这里采用 GPU 引擎利用率（Win10+ 支持：\GPU Engine\Utilization Percentage）
            try
            {
                // Errors from this processor query are swallowed and change no field.
                using (var mo = ExecPerf("SELECT PercentProcessorTime FROM Win32_PerfFormattedData_Counters_ProcessorInformation WHERE Name='_Total'"))
                    foreach (ManagementObject m in mo) { break; }
            }
            catch { }
            // GPU：尝试 NVIDIA/AMD 的 能看到类名时用
            try
            {
                // Enumerating makes the query run, so a missing class raises its error inside this
                // try; at most one object is read.
                using (var mo = ExecPerf("SELECT UtilizationPercentage FROM Win32_PerfFormattedData_GPUPerformanceCounters_GPUEngine"))
                    foreach (ManagementObject m in mo) { break; }
            }
            catch (Exception ex) { GpuLoadSupported = false; Log.Write("GPU perf class unavailable: " + ex.Message); }
            _gpuProbed = true;
        }

        /// <summary>
        /// Returns true with a load whenever the query itself succeeds, and false only on an
        /// exception, in which case the caller leaves GpuLoad alone.
        /// </summary>
        private bool TryQueryGpu(out double load)
        {
            load = -1;
            try
            {
                const string wql = "SELECT Name,UtilizationPercentage FROM Win32_PerfFormattedData_GPUPerformanceCounters_GPUEngine";
                double sum = 0; bool any = false;
                using (var mo = ExecPerf(wql)) foreach (ManagementObject m in mo)
                {
                    string n = Convert.ToString(m["Name"]);
                    if (n == null) continue;
                    // Only 3D, compute and copy engine instances count, and every matching
                    // instance's percentage is added, so two 3D engines at 70 and 50 sum to 120.
                    if (n.IndexOf("engtype_3D", StringComparison.OrdinalIgnoreCase) >= 0
                        || n.IndexOf("engtype_Compute", StringComparison.OrdinalIgnoreCase) >= 0
                        || n.IndexOf("engtype_Copy", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        sum += ToDouble(m["UtilizationPercentage"], 0);
                        any = true;
                    }
                }
                // No matching engine reads as 0% rather than as unavailable.
                if (!any) { load = 0; return true; }
                // The sum is capped, so the 120 above reports 100.
                if (sum > 100) sum = 100;
                load = sum; return true;
            }
            catch { return false; }
        }

        private Int64 _prevDiskRead, _prevDiskWrite;
        private DateTime _prevDisk;

        /// <summary>
        /// Reads the _Total physical-disk row, whose formatted counters are already bytes per
        /// second, so nothing is divided by elapsed time; 52,428,800 bytes/s becomes 50 MB/s.
        /// </summary>
        private void SampleDisk()
        {
            double readMBs = 0, writeMBs = 0;
            try
            {
                const string wql = "SELECT DiskReadBytesPerSec,DiskWriteBytesPerSec FROM Win32_PerfFormattedData_PerfDisk_PhysicalDisk WHERE Name='_Total'";
                DateTime now = DateTime.UtcNow;
                Int64 read = 0, write = 0; bool any = false;
                using (var mo = ExecPerf(wql)) foreach (ManagementObject m in mo)
                {
                    read += ToLong(m["DiskReadBytesPerSec"]);
                    write += ToLong(m["DiskWriteBytesPerSec"]);
                    any = true;
                    break;
                }
                if (any)
                {
                    double dt = (now - _prevDisk).TotalSeconds;
                    // When 50 ms or less has passed since the previous successful read, this round
                    // reports 0 for both rates.
                    if (dt > 0.05)
                    {
                        readMBs = read / (1024.0 * 1024.0);
                        writeMBs = write / (1024.0 * 1024.0);
                    }
                    // The timestamp moves forward only when a row came back.
                    _prevDiskRead = read; _prevDiskWrite = write; _prevDisk = now;
                }
                // With no row both rates are published as 0, while an exception leaves the
                // previous rates untouched.
                lock (_lock)
                {
                    DiskReadMBs = Math.Max(0, readMBs);
                    DiskWriteMBs = Math.Max(0, writeMBs);
                }
            }
            catch { }
        }

        private Int64 _prevNetRecv, _prevNetSent;
        private DateTime _prevNet;
        private readonly List<string> _netInstances = new List<string>();

        /// <summary>
        /// Sums receive and send rates over all network interface instances, then smooths them; an
        /// empty result or any exception turns network sampling off for good.
        /// </summary>
        private void SampleNet()
        {
            if (!_netSupported) return;
            try
            {
                DateTime now = DateTime.UtcNow;
                Int64 recv = 0, sent = 0; bool any = false;
                // 汇总所有网卡的上下行（此处统一汇总）
                const string wql = "SELECT BytesReceivedPerSec,BytesSentPerSec FROM Win32_PerfFormattedData_Tcpip_NetworkInterface";
                using (var mo = ExecPerf(wql)) foreach (ManagementObject m in mo)
                {
                    recv += ToLong(m["BytesReceivedPerSec"]);
                    sent += ToLong(m["BytesSentPerSec"]);
                    any = true;
                }
                if (!any) { _netSupported = false; return; }
                _netProbed = true;
                double dt = (now - _prevNet).TotalSeconds;
                // The first successful call only records its time, because _prevNet starts at
                // DateTime.MinValue; later calls need more than 50 ms since the last one.
                if (dt > 0.05 && _prevNet != DateTime.MinValue)
                {
                    // Smoothing keeps 40% of the old value and adds 60% of the new rate: an old 10
                    // MB/s and a new 20 MB/s give 4 + 12 = 16 MB/s.
                    lock (_lock) { NetDownMBs = NetDownMBs * 0.4 + recv / (1024.0 * 1024.0) * 0.6; NetUpMBs = NetUpMBs * 0.4 + sent / (1024.0 * 1024.0) * 0.6; }
                }
                _prevNetRecv = recv; _prevNetSent = sent; _prevNet = now;
            }
            catch { _netSupported = false; }
        }

        // ---- helpers ----
        private static ManagementObjectCollection ExecPerf(string wql)
        {
            // Connects to the local root\cimv2 namespace on every call; each caller disposes the
            // returned collection through its using block.
            var scope = new ManagementScope(@"\\.\root\cimv2");
            scope.Connect();
            var q = new ObjectQuery(wql);
            // ReturnImmediately leaves the work to enumeration, and the query gets a 10-second
            // timeout.
            var searcher = new ManagementObjectSearcher(scope, q)
            {
                Options = { Timeout = TimeSpan.FromSeconds(10), ReturnImmediately = true }
            };
            return searcher.Get();
        }

        /// <summary>
        /// Null or unconvertible values yield the given default instead of throwing; conversion
        /// uses the invariant culture.
        /// </summary>
        private static double ToDouble(object o, double dflt)
        {
            try { if (o == null) return dflt; return Convert.ToDouble(o, System.Globalization.CultureInfo.InvariantCulture); }
            catch { return dflt; }
        }

        private static Int64 ToLong(object o)
        {
            try { if (o == null) return 0; return Convert.ToInt64(o, System.Globalization.CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        // kernel32 GetSystemTimes
        [StructLayout(LayoutKind.Sequential)]
        private struct FILETIME { public UInt32 Low, High; }
        /// <summary>
        /// Two signatures bind the same kernel32 entry point: one fills FILETIME pairs, the other
        /// takes 64-bit integers.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetSystemTimes", SetLastError = true)]
        private static extern bool GetSystemTimes(out FILETIME idle, out FILETIME kernel, out FILETIME user);
        [DllImport("kernel32.dll", EntryPoint = "GetSystemTimes", SetLastError = true)]
        private static extern bool GetSystemTimesRaw(out Int64 idle, out Int64 kernel, out Int64 user);
        private static bool GetSystemTimes(out Int64 idle, out Int64 kernel, out Int64 user)
        {
            FILETIME i, k, u;
            // On failure all three outputs are 0 and false is returned.
            if (!GetSystemTimes(out i, out k, out u)) { idle = kernel = user = 0; return false; }
            // Joins the high and low 32-bit halves: High 1 and Low 5 give 4,294,967,301.
            idle = ((Int64)i.High << 32) | i.Low;
            kernel = ((Int64)k.High << 32) | k.Low;
            user = ((Int64)u.High << 32) | u.Low;
            return true;
        }

        /// <summary>返回当前快照副本（线程安全）。</summary>
        public Sensors Snapshot()
        {
            // The copy is a new Sensors with no thread of its own, so its fields are plain values
            // taken under _lock.
            var s = new Sensors();
            lock (_lock)
            {
                s.CpuLoad = CpuLoad; s.CpuMHz = CpuMHz; s.GpuLoad = GpuLoad; s.MemLoad = MemLoad;
                s.MemUsed = MemUsed; s.MemTotal = MemTotal; s.DiskReadMBs = DiskReadMBs; s.DiskWriteMBs = DiskWriteMBs;
                s.NetDownMBs = NetDownMBs; s.NetUpMBs = NetUpMBs; s.GpuLoadSupported = GpuLoadSupported;
            }
            return s;
        }
    }

    /// <summary>CPU 跑分：固定算法把 N 线程吃满，
    /// 以算法吞吐量（Mops/s）换算得分。整数：xorshift 混算；浮点：逐线程独立链避免被串行化。</summary>
    public class CpuScore
    {
        /// <summary>
        /// Holds one CPU run's results; Run fills IntMops, FloatMops, Score, Seconds, Grade and one
        /// of SingleMops or MultiMops, or returns early with Aborted set.
        /// </summary>
        public double IntMops;
        public double FloatMops;
        public double SingleMops;     // 单线程分
        public double MultiMops;      // 多线程分
        public double Speedup;        // 多/单，见 UI
        public int Threads;
        public int Score;
        public double Seconds;
        public bool Aborted;
        public string Grade = "";
        public List<double> PerThread = new List<double>();
    }

    public class CpuBench
    {
        /// <summary>
        /// Base seed for the integer workers; each thread XORs in its index times an odd constant,
        /// so no two threads share a starting state.
        /// </summary>
        private const uint SEED = 0x9E3779B9u;
        /// <summary>
        /// Set from another thread to stop Run at its next check; Run then returns with Aborted
        /// set.
        /// </summary>
        public volatile bool Cancel;
        /// <summary>
        /// Receives a percentage from 0 to 100 and a status text, always on the thread that calls
        /// Run.
        /// </summary>
        public Action<double, string> Progress; // 0~100, text
        private bool _progressHooked;

        /// <summary>
        /// Copies the delegate to a local so a handler removed on another thread between the check
        /// and the call cannot lead to a null call.
        /// </summary>
        private void Report(double pct, string text) { var h = Progress; if (h != null) h(pct, text); }

        /// <summary>整数：每线程用独立 xorshift32 状态做异或/移位/乘法混算，计数“运算步骤”。</summary>
        private double IntWorkload(int iterations, int threads, Action<int> tick)
        {
            // Starts one thread per requested count, waits for all through a shared countdown and
            // event, and returns the nominal millions of operations finished.
            double total = 0;
            var threadsArr = new Thread[threads];
            var results = new double[threads];
            var doneEvt = new ManualResetEvent(false);
            int remain = threads;
            for (int t = 0; t < threads; t++)
            {
                int idx = t;
                threadsArr[t] = new Thread(() =>
                {
                    uint s = SEED ^ (uint)(idx * 0x9E3779B1u);
                    uint acc = 0x85EBCA6Bu;
                    int n = iterations;
                    for (int i = 0; i < n; i++)
                    {
                        // The xorshift step and the multiply-xorshift of acc form one dependent
                        // chain per thread.
                        s ^= s << 13; s ^= s >> 17; s ^= s << 5; // xorshift32
                        acc = (acc + s) * 0x9E3779B1u; acc ^= acc >> 15;
                    }
                    // The count depends only on n: 1,000,000 iterations count as 32 million
                    // operations, and Run turns this into a rate by dividing by elapsed time.
                    results[idx] = n * 32.0 / 1e6; // 每次迭代按 32 次 mixing 操作计
                    // The last thread to finish sets the event, since remain reaches 0 exactly
                    // once.
                    if (Interlocked.Decrement(ref remain) == 0) doneEvt.Set();
                }) { IsBackground = true };
                threadsArr[t].Start();
            }
            // Polls every 120 ms, passing the number of finished threads to tick, until all are
            // done or Cancel is set.
            while (!doneEvt.WaitOne(120) && !Cancel)
                if (tick != null) tick(threads - Volatile.Read(ref remain));
            // Workers do not poll Cancel. After a cancel this waits up to 3 s more, then each join
            // up to 2 s, and a thread still running adds 0 to the total. The event is closed only
            // once it is set, as a thread still running sets it when it ends.
            if (Cancel) doneEvt.WaitOne(3000);
            foreach (var th in threadsArr) { try { th.Join(2000); } catch { } }
            foreach (var r in results) total += r;
            if (doneEvt.WaitOne(0)) doneEvt.Close();
            return total;
        }

        /// <summary>浮点：每线程沿独立链做乘加，计数“浮点运算”。</summary>
        private double FloatWorkload(int iterations, int threads, Action<int> tick)
        {
            // Same thread, countdown and cancel handling as IntWorkload, with a floating-point
            // chain in place of integer mixing.
            double total = 0;
            var results = new double[threads];
            var doneEvt = new ManualResetEvent(false);
            int remain = threads;
            var threadsArr = new Thread[threads];
            for (int t = 0; t < threads; t++)
            {
                int idx = t;
                threadsArr[t] = new Thread(() =>
                {
                    double x = 1.0 + idx * 0.001;
                    double a = 1.000001;
                    double acc = 0;
                    int n = iterations;
                    // Each step needs the previous x and a shrinks by 1e-12 per step, so each
                    // thread's chain stays serial while acc sums it.
                    for (int i = 0; i < n; i++) { x = x * a + 0.5; a -= 1e-12; acc += x; }
                    // Counted as 6 operations per iteration: 2,000,000 iterations report 12
                    // million.
                    results[idx] = n * 6.0 / 1e6; // 每次迭代 ~6 次浮点运算
                    if (Interlocked.Decrement(ref remain) == 0) doneEvt.Set();
                }) { IsBackground = true };
                threadsArr[t].Start();
            }
            while (!doneEvt.WaitOne(120) && !Cancel)
                if (tick != null) tick(threads - Volatile.Read(ref remain));
            if (Cancel) doneEvt.WaitOne(3000);
            foreach (var th in threadsArr) { try { th.Join(2000); } catch { } }
            // The event is closed before summing here; the sum reads only the results array, so
            // this order does not change the total.
            if (doneEvt.WaitOne(0)) doneEvt.Close();
            foreach (var r in results) total += r;
            return total;
        }

        /// <summary>内部校准：按线程数调整每线程迭代次数。</summary>
        private static int Adjust(int baseIter, int threads, int cores)
        {
            // One thread keeps the base count; more threads divide four times the base among them
            // with a floor of 500,000: base 10,000,000 gives 5,000,000 each on 8 threads and
            // 500,000 rather than 400,000 on 100 threads.
            if (threads <= 1) return baseIter;
            // 多线程按线程数均摊避免总时间飘
            return Math.Max(500000, baseIter * 4 / Math.Max(1, threads));
        }

        public CpuScore Run(int threads, int intIters, int floatIters)
        {
            var r = new CpuScore { Threads = threads };
            var sw = Stopwatch.StartNew();
            int ii = Adjust(intIters, threads, 1);
            int fi = Adjust(floatIters, threads, 1);
            Report(1, "预热中…");
            // A 50,000-iteration single-thread warm-up whose result is discarded, run before the
            // phase timers start.
            IntWorkload(50000, 1, null); // 简短预热
            if (Cancel) { r.Aborted = true; return r; }
            Report(8, string.Format("整数运算测试（{0} 线程）…", threads));
            var swI = Stopwatch.StartNew();
            // Progress maps finished threads onto 8–50% for the integer phase and 52–92% for the
            // float phase: 4 of 8 threads done reports 8 + 42 × 4 / 8 = 29%.
            double iOps = IntWorkload(ii, threads, d => Report(8 + 42.0 * d / Math.Max(1, threads),
                string.Format("整数运算测试（{0}/{1} 线程）…", d, threads)));
            swI.Stop();
            // Elapsed time is floored at 1 ms so an instant phase cannot divide by zero.
            r.IntMops = iOps / Math.Max(0.001, swI.Elapsed.TotalSeconds);
            // A cancel here keeps IntMops but returns with no score or grade.
            if (Cancel) { r.Aborted = true; return r; }
            Report(52, string.Format("浮点运算测试（{0} 线程）…", threads));
            var swF = Stopwatch.StartNew();
            double fOps = FloatWorkload(fi, threads, d => Report(52 + 40.0 * d / Math.Max(1, threads),
                string.Format("浮点运算测试（{0}/{1} 线程）…", d, threads)));
            swF.Stop();
            r.FloatMops = fOps / Math.Max(0.001, swF.Elapsed.TotalSeconds);
            if (Cancel) { r.Aborted = true; return r; }
            Report(95, "计算得分…");
            // The score is the geometric mean of the two rates, each floored at 1: 1,600 integer
            // and 400 float Mops give sqrt(640,000) = 800, which GradeOf rates 高端 for a
            // multi-thread run.
            double raw = Math.Sqrt(Math.Max(1.0, r.IntMops) * Math.Max(1.0, r.FloatMops));
            // Only one of SingleMops or MultiMops is set per run, chosen by the thread count.
            if (threads == 1) r.SingleMops = raw; else r.MultiMops = raw;
            r.Score = (int)Math.Round(raw);
            r.Seconds = sw.Elapsed.TotalSeconds;
            r.Grade = GradeOf(raw, threads);
            Report(100, "完成");
            return r;
        }

        /// <summary>多线程分档（单线程不分档）：旗舰 ≥900、高端 ≥600、主流 ≥380、入门 ≥230、办公 &gt;0。</summary>
        public static string GradeOf(double mops, int threads)
        {
            if (threads <= 1) return "";
            if (mops >= 900) return "旗舰";
            if (mops >= 600) return "高端";
            if (mops >= 380) return "主流";
            if (mops >= 230) return "入门";
            // Zero, negative or NaN input fails every comparison, so it gets an empty grade.
            if (mops > 0) return "办公";
            return "";
        }
    }

    /// <summary>内存跑分：大块顺序带宽测试（Fill / Copy / Read）+ 尾部稳定性校验（可选）。
    /// 单位 GB/s。</summary>
    public class MemScore
    {
        /// <summary>
        /// Holds one memory run's results; rates are in GiB per second (1,073,741,824 bytes), and
        /// the stability fields stay 0 when that check is not run.
        /// </summary>
        public double FillGBs;       // 写（全填充 0xA5，测内存写带宽）
        public double CopyGBs;       // 拷贝（src→dst，读+写）
        public double ReadGBs;       // 读（每 8 字节取样求和）
        public double LatencyNs;     // 访问延迟近似（ns，越低越好）
        public long BufferBytes;
        public int Threads;
        public int Score;
        public double Seconds;
        public bool Aborted;
        public int StabilityErrors;
        public long StabilityPasses;
        public double StabilitySeconds;
        public double StabilityChecksum;
    }

    public class MemBench
    {
        /// <summary>
        /// Read between phases and by the stability workers; a bandwidth phase, once started, runs
        /// to its end.
        /// </summary>
        public volatile bool Cancel;
        public Action<double, string> Progress;

        private void Report(double pct, string text) { var h = Progress; if (h != null) h(pct, text); }

        /// <summary>大缓冲顺序带宽 + 延迟近似；runStability=true 时追加尾部稳定性校验。
        /// 注：采用用户态批量循环近似内存带宽（权重主要在 Copy/Read）。</summary>
        public MemScore Bandwidth(long bytes, int threads, bool runStability, int stabilitySeconds)
        {
            // Runs Fill, Copy, Read and a latency walk in that order, each timed on its own, then
            // optionally the stability check on dst; a cancel between steps returns the rates
            // measured so far.
            var r = new MemScore { BufferBytes = bytes, Threads = threads };
            var sw = Stopwatch.StartNew();

            // 分配（长度取 16 字节整数倍）
            int n = (int)Math.Min(int.MaxValue - 64, bytes);
            // Length is capped below int.MaxValue, rounded down to a multiple of 16 and raised to
            // at least 1 MiB: 1,000,003 requested bytes round to 1,000,000 and then become
            // 1,048,576.
            n = Math.Max(1 << 20, (n / 16) * 16);
            byte[] src = new byte[n];
            byte[] dst = new byte[n];
            Report(3, "分配内存缓冲…");
            // Writes one byte per 4 KiB step, the low byte of the step number, and leaves the rest
            // of src zero; Copy and Read then use src.
            for (int i = 0; i < n; i += 4096) src[i] = (byte)(i >> 12);

            if (Cancel) { r.Aborted = true; return r; }

            // Each thread gets one contiguous range of this size, at least 4 KiB: 64 MiB over 4
            // threads gives 16 MiB ranges.
            int chunk = Math.Max(4096, n / Math.Max(1, threads));

            // Fill：填充 0xA5
            Report(8, "顺序写入（Fill）…");
            var swStep = Stopwatch.StartNew();
            RunThreads(threads, idx =>
            {
                // Thread idx covers [idx × chunk, min(n, idx × chunk + chunk)).
                int s = idx * chunk, e = Math.Min(n, s + chunk);
                for (int i = s; i < e; i++) dst[i] = 0xA5;
            });
            swStep.Stop();
            r.FillGBs = GBs(n, swStep.Elapsed.TotalSeconds);

            if (Cancel) { r.Aborted = true; return r; }

            // Copy：内存拷贝
            Report(30, "内存拷贝（Copy）…");
            swStep.Restart();
            RunThreads(threads, idx =>
            {
                int s = idx * chunk, e = Math.Min(n, s + chunk);
                // Copies each range from src into the same place in dst, overwriting the Fill
                // pattern.
                Buffer.BlockCopy(src, s, dst, s, e - s);
            });
            swStep.Stop();
            // Copy counts bytes read plus bytes written, so a 1 GiB buffer copied in 0.25 s
            // reports 8 GB/s.
            r.CopyGBs = GBs(n * 2L, swStep.Elapsed.TotalSeconds);

            if (Cancel) { r.Aborted = true; return r; }

            // Read：每 8 字节取样求和
            Report(52, "顺序读取（Read）…");
            swStep.Restart();
            var sums = new long[threads];
            RunThreads(threads, idx =>
            {
                int s = idx * chunk, e = Math.Min(n, s + chunk);
                long acc = 0;
                // Touches one byte in eight, yet the rate below is charged for all n bytes.
                for (int i = s; i < e; i += 8) acc += src[i];
                sums[idx] = acc;
            });
            swStep.Stop();
            r.ReadGBs = GBs(n, swStep.Elapsed.TotalSeconds);

            if (Cancel) { r.Aborted = true; return r; }

            // 延迟近似：打乱后的指针追逐
            Report(72, "缓存访问延迟（Latency）…");
            // The pointer table has one int per 8 buffer bytes, capped at 4,194,304 entries (16
            // MiB).
            int latN = Math.Min(n / 8, 1 << 22); // 上限 4Mi 元素
            int[] idxArr = new int[latN];
            for (int i = 0; i < latN; i++)
                idxArr[i] = i;
            // 随机打乱成一个走遍整张表的单环，访问序列不可预测（Sattolo）
            var rng = new Random(12345);
            for (int i = latN - 1; i > 0; i--)
            {
                // j is drawn from [0, i) and never equals i, and the fixed seed builds the same
                // table on every call.
                int j = rng.Next(i);
                int t0 = idxArr[i]; idxArr[i] = idxArr[j]; idxArr[j] = t0;
            }
            // 确保不自环
            for (int i = 0; i < latN; i++)
                if (idxArr[i] == i) idxArr[i] = (i + 1) % latN;

            swStep.Restart();
            int pos = 0;
            // At least 2,000,000 hops, or eight passes over a large table: 4,194,304 entries give
            // 33,554,432 hops.
            long hops = Math.Max(2000000, latN * 8);
            for (long h = 0; h < hops; h++) { pos = idxArr[pos]; }
            swStep.Stop();
            // Milliseconds times 1,000,000 over hops gives nanoseconds per hop: 100 ms for
            // 2,000,000 hops is 50 ns.
            r.LatencyNs = (swStep.Elapsed.TotalMilliseconds * 1_000_000.0) / hops;

            if (Cancel) { r.Aborted = true; return r; }

            if (runStability)
            {
                Report(84, string.Format("稳定性校验（{0} 秒）…", stabilitySeconds));
                // The stability check runs on dst after all bandwidth numbers are taken, so it
                // does not affect them.
                r.StabilitySeconds = RunStability(dst, threads, stabilitySeconds, out r.StabilityErrors, out r.StabilityPasses, out r.StabilityChecksum);
                if (Cancel) { r.Aborted = true; return r; }
            }

            // 评分：主要看 Read + Copy 带宽（GB/s × 10）
            double raw = Math.Sqrt(r.ReadGBs * Math.Max(1, r.CopyGBs)) * 10;
            // Read 20 and Copy 5 GB/s give sqrt(20 × 5) × 10 = 100; Copy is floored at 1, but a
            // Read of 0 makes the score 0.
            r.Score = (int)Math.Round(raw);
            r.Seconds = sw.Elapsed.TotalSeconds;
            Report(100, "完成");
            return r;
        }

        /// <summary>尾部稳定性校验：各线程分段随机写入/校验，累计字节和 + 校验错误计数。
        /// 达到 seconds 后停止。</summary>
        private double RunStability(byte[] buf, int threads, int seconds, out int errors, out long passes, out double checksum)
        {
            // Non-positive durations become 5 s.
            if (seconds <= 0) seconds = 5;
            int n = buf.Length;
            // Splits buf into per-thread ranges the same way as the bandwidth phases.
            int chunk = Math.Max(4096, n / Math.Max(1, threads));
            var err = new int[threads];
            var pss = new long[threads];
            var cks = new long[threads];
            var sw = Stopwatch.StartNew();
            bool timeout = false;
            var workers = new Thread[threads];
            for (int t = 0; t < threads; t++)
            {
                int idx = t;
                workers[t] = new Thread(() =>
                {
                    int s = idx * chunk, e = Math.Min(n, s + chunk);
                    var rnd = new Random(1000 + idx);
                    int mismatches = 0;
                    long k = 0;
                    long markerSum = 0;
                    // Each worker stops on its own when the shared stopwatch reaches seconds, on
                    // Cancel, or when the main thread sets timeout.
                    while (!timeout && !Cancel && sw.Elapsed.TotalSeconds < seconds)
                    {
                        // 随机窗口写一段魔数，随后回读应一致
                        int pos = s + rnd.Next(Math.Max(1, e - s - 256));
                        // Marker values run from 0x11 to 0xD8.
                        byte marker = (byte)(0x11 + rnd.Next(200));
                        // Every mismatching byte in the readback adds one, so a fully wrong window
                        // counts 256.
                        for (int i = 0; i < 256; i++) buf[pos + i] = marker;
                        // 回读校验（单线程读本线程窗口即可）
                        for (int i = 0; i < 256; i++) if (buf[pos + i] != marker) mismatches++;
                        // markerSum becomes the checksum and k the pass count.
                        markerSum = markerSum + marker;
                        k++;
                    }
                    // Results go to per-thread slots, so no two workers write the same element.
                    err[idx] = mismatches; pss[idx] = k; cks[idx] = markerSum;
                }) { IsBackground = true };
                workers[t].Start();
            }
            // 在主线程上等待并上报进度
            while (!timeout && sw.Elapsed.TotalSeconds < seconds && !Cancel)
            {
                // Progress moves from 84% to 98% with elapsed time: halfway through a 10 s check
                // reports 91%.
                Report(84 + 14.0 * Math.Min(1.0, sw.Elapsed.TotalSeconds / seconds),
                    string.Format("稳定性校验（{0:0.0}/{1} 秒）…", sw.Elapsed.TotalSeconds, seconds));
                Thread.Sleep(120);
            }
            // Setting timeout after the wait also tells workers to stop after a Cancel.
            timeout = true;
            // Each join waits at most 2 s; a worker still running then leaves its slots at 0 in
            // the totals.
            foreach (var w in workers) { try { w.Join(2000); } catch { } }
            errors = 0; passes = 0; checksum = 0;
            for (int t = 0; t < threads; t++) { errors += err[t]; passes += pss[t]; checksum += cks[t]; }
            // The returned duration includes the time spent joining.
            return sw.Elapsed.TotalSeconds;
        }

        private static void RunThreads(int threads, Action<int> body)
        {
            // With one thread or fewer, the body runs inline on the caller with index 0.
            if (threads <= 1) { body(0); return; }
            var thrs = new Thread[threads];
            for (int t = 0; t < threads; t++)
            {
                int idx = t;
                thrs[t] = new Thread(() => { body(idx); }) { IsBackground = true };
                thrs[t].Start();
            }
            // Joins without a timeout, so a phase returns only after every range is done.
            foreach (var th in thrs) th.Join();
        }

        private static double GBs(long bytes, double sec)
        {
            // Durations of 0.1 ms or less report 0 instead of a huge rate.
            if (sec <= 0.0001) return 0;
            return bytes / sec / (1024.0 * 1024.0 * 1024.0);
        }
    }

    /// <summary>显卡 GPU 跑分（旋转立方体帧率）结果：累积帧率 / 平均帧耗时。</summary>
    public class GpuFrame
    {
        /// <summary>
        /// Result holder only: nothing in this class computes or checks its values, and FpsHistory
        /// starts as an empty list.
        /// </summary>
        public double Fps;           // 总帧数 ÷ 总秒数（跨全部跑分时段平均）
        public double FrameMs;       // 平均渲染帧耗时（ms，越低越好）
        public double FillMBs;       // 等量矩形填充（像素/秒换算为填充吞吐，MB/s）
        public int Objects;          // 每帧绘制的几何图元数量（面片+边线）
        public bool Aborted;
        public List<float> FpsHistory = new List<float>();
    }
}
