/*
 * Stand-in for the three kernel32.dll calls HwTest makes (GlobalMemoryStatusEx, GetTickCount64,
 * GetSystemTimes), for Mono on Linux, where kernel32 does not exist. Mapped in the program's
 * App.config by <dllmap dll="kernel32.dll" target="libkernel32.so" os="!windows"/>.
 * It answers from this machine itself: /proc/meminfo, /proc/self/status, the boot clock and
 * /proc/stat.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef struct {
    uint32_t dwLength;
    uint32_t dwMemoryLoad;
    uint64_t ullTotalPhys;
    uint64_t ullAvailPhys;
    uint64_t ullTotalPageFile;
    uint64_t ullAvailPageFile;
    uint64_t ullTotalVirtual;
    uint64_t ullAvailVirtual;
    uint64_t ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

/* The value of "Key:   123 kB" in a /proc file, in bytes; 0 when the key is absent. */
static uint64_t proc_kb(const char *path, const char *key)
{
    char line[256];
    uint64_t v = 0;
    size_t n = strlen(key);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f))
        if (strncmp(line, key, n) == 0 && line[n] == ':') {
            sscanf(line + n + 1, "%lu", (unsigned long *)&v);
            break;
        }
    fclose(f);
    return v * 1024;
}

int GlobalMemoryStatusEx(MEMORYSTATUSEX *m)
{
    /* Like Windows, the call fails unless dwLength holds the struct size. */
    if (!m || m->dwLength != sizeof(MEMORYSTATUSEX)) return 0;
    uint64_t total = proc_kb("/proc/meminfo", "MemTotal");
    uint64_t avail = proc_kb("/proc/meminfo", "MemAvailable");
    if (total == 0) return 0;
    m->ullTotalPhys = total;
    m->ullAvailPhys = avail;
    m->dwMemoryLoad = (uint32_t)((total - avail) * 100 / total);
    m->ullTotalPageFile = total + proc_kb("/proc/meminfo", "SwapTotal");
    m->ullAvailPageFile = avail + proc_kb("/proc/meminfo", "SwapFree");
    /* A 64-bit process's user address space, less what this process has mapped. */
    m->ullTotalVirtual = (uint64_t)1 << 47;
    m->ullAvailVirtual = m->ullTotalVirtual - proc_kb("/proc/self/status", "VmSize");
    m->ullAvailExtendedVirtual = 0;
    return 1;
}

uint64_t GetTickCount64(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_BOOTTIME, &ts);
    return (uint64_t)ts.tv_sec * 1000 + (uint64_t)ts.tv_nsec / 1000000;
}

/* Times in 100 ns units since boot, summed over all CPUs; kernel time includes idle time. */
int GetSystemTimes(uint64_t *idle, uint64_t *kernel, uint64_t *user)
{
    unsigned long long us, ni, sy, id, io = 0, irq = 0, sirq = 0, steal = 0;
    FILE *f = fopen("/proc/stat", "r");
    if (!f) return 0;
    int n = fscanf(f, "cpu %llu %llu %llu %llu %llu %llu %llu %llu", &us, &ni, &sy, &id, &io, &irq, &sirq, &steal);
    fclose(f);
    if (n < 4) return 0;
    uint64_t unit = 10000000ULL / (uint64_t)sysconf(_SC_CLK_TCK);
    uint64_t i = (id + io) * unit;
    if (idle) *idle = i;
    if (kernel) *kernel = (sy + irq + sirq + steal) * unit + i;
    if (user) *user = (us + ni) * unit;
    return 1;
}
