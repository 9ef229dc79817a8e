/* Stand-in for the Windows shell's shell32.dll: only SHChangeNotify, which Form1 calls.
   There is no shell here to notify, so it prints the event and flags it was given and returns.
   Mono loads it for DllImport("shell32.dll") as libshell32.so from LD_LIBRARY_PATH. */
#include <stdint.h>
#include <stdio.h>

void SHChangeNotify(uint32_t wEventId, uint32_t uFlags, void *dwItem1, void *dwItem2)
{
    fprintf(stderr, "SHChangeNotify: event 0x%x, flags 0x%x\n", wEventId, uFlags);
}
