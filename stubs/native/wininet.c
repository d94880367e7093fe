/* Stand-in for Windows' wininet.dll: InternetGetConnectedState, which KinmasUtil.CheckNetwork calls
   through [DllImport("wininet")] before every upload and at sign-in. */
#include <stddef.h>
#include <stdint.h>
#include <ifaddrs.h>
#include <net/if.h>

/* Returns a Win32 BOOL: 1 when some interface other than loopback is up and running (IFF_RUNNING:
   it has a carrier, not only switched on), 0 otherwise. The caller reads no flags, so none are
   written. */
int32_t InternetGetConnectedState(uint32_t *flags, uint32_t reserved)
{
    struct ifaddrs *list, *i;
    int32_t connected = 0;

    if (getifaddrs(&list) != 0)
        return 0;
    for (i = list; i != NULL; i = i->ifa_next)
    {
        if ((i->ifa_flags & IFF_UP) && (i->ifa_flags & IFF_RUNNING) && !(i->ifa_flags & IFF_LOOPBACK))
            connected = 1;
    }
    freeifaddrs(list);
    return connected;
}
