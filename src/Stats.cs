/*
 * Plain data holders for CPU and GPU reference specifications. All fields are public and set
 * directly. String fields start as empty strings, so they are not null unless assigned, while
 * numeric fields default to zero.
 */
namespace HwTest
{
    /// <summary>CPU reference spec.</summary>
    public class CpuSpec
    {
        public string Name = "";
        public string Codename = "";
        public int Cores, Threads;
        public double BaseGHz, BoostGHz;
        public string Process = "";
        public int Tdp, L2KB, L3KB;
        public int Year;
        public string Socket = "";
        public string Igpu = "";
    }

    /// <summary>GPU reference spec.</summary>
    public class GpuSpec
    {
        public string Name = "";
        public string Architecture = "";
        public string Process = "";
        public int Shaders, Tmus, Rops;
        public double CoreMHz, BoostMHz;
        public int BusWidth;
        public double MemoryMHz;
        public string MemoryType = "";
        public int Tdp;
        public int Year;
        public string DirectX = "";
        /// <summary>
        /// Starts as "PCIe x16" unless overwritten.
        /// </summary>
        public string Bus = "PCIe x16";
    }
}
