/* Stand-in for coredll.dll, the kernel and shell library of Windows CE, for the calls that the WinCE front end
 * (AldeLin.WinCE) makes: this machine is no Windows CE device. It has no HAL device id (KernelIoControl fails, so the
 * program takes its own fallback), its unique device id is derived from /etc/machine-id and the application
 * data (20 bytes, as on the device), it answers no system-parameter queries, finds no windows and loads no
 * device driver libraries, and it has no idle timer to reset.
 * Built by AldeLin.WinCE/AldeLin.WinCE.csproj into libcoredll.so, which Mono loads for [DllImport("coredll.dll")]. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

int KernelIoControl(int code, void *in, int inSize, void *out, int outSize, int *returned)
{
    if (returned)
        *returned = 0;
    return 0;
}

int GetDeviceUniqueID(const unsigned char *appData, int appDataSize, int version, unsigned char *out, unsigned int *outSize)
{
    char machine[128] = "";
    FILE *f = fopen("/etc/machine-id", "r");
    if (f)
    {
        if (!fgets(machine, sizeof machine, f))
            machine[0] = 0;
        fclose(f);
    }
    /* FNV-1a over the machine id and the application data, once per output byte with the byte's index as salt. */
    for (unsigned int i = 0; i < 20; i++)
    {
        uint64_t h = 1469598103934665603ULL ^ i;
        for (const char *p = machine; *p; p++)
            h = (h ^ (unsigned char)*p) * 1099511628211ULL;
        for (int j = 0; j < appDataSize; j++)
            h = (h ^ appData[j]) * 1099511628211ULL;
        out[i] = (unsigned char)(h >> 56);
    }
    if (outSize)
        *outSize = 20;
    return 0; /* S_OK */
}

int SystemParametersInfo(int action, int param, void *value, int winIni)
{
    return 0;
}

void *FindWindow(const void *className, const void *windowName)
{
    return 0;
}

void *LoadLibrary(const void *fileName)
{
    return 0;
}

void SystemIdleTimerReset(void)
{
}
