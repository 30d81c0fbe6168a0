/*
 * Stand-in for Windows' wininet library, as Common/WinApiHelp.cs imports it ("wininet", found as
 * libwininet.so). InternetGetConnectedState answers whether the machine has a network interface
 * other than loopback that is up; it sets no connection flags.
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

int InternetGetConnectedState(int *lpdwFlags, int dwReserved)
{
    struct ifaddrs *all, *i;
    int up = 0;
    *lpdwFlags = 0;
    if (getifaddrs(&all) != 0)
    {
        return 0;
    }
    for (i = all; i != NULL; i = i->ifa_next)
    {
        if ((i->ifa_flags & IFF_UP) && !(i->ifa_flags & IFF_LOOPBACK))
        {
            up = 1;
        }
    }
    freeifaddrs(all);
    return up;
}
