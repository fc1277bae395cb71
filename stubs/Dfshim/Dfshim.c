/* Stand-in for Windows' Dfshim.dll (ClickOnce), which can't be had here:
   CleanOnlineAppCache only says that it was called. */
#include <stdio.h>

void CleanOnlineAppCache(void)
{
    printf("Dfshim: CleanOnlineAppCache called\n");
    fflush(stdout);
}
