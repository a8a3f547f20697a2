/* Stand-in for the trading platform (the host) that starts the Performance Window: the two
 * native calls the window makes, each printing one line of what the host was asked. The build
 * makes both liborlib20.so and libPerformanceMonitor.so from this file. */
#include <stdio.h>

int NotifyPerformanceWindowRunning(void)
{
    printf("host: the performance window runs\n");
    fflush(stdout);
    return 1;
}

void ClientDisplayHelpURL(unsigned int nMapid, int nCmd)
{
    printf("host: show help topic %u, command %d\n", nMapid, nCmd);
    fflush(stdout);
}
