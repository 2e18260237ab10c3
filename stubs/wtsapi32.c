/* Stand-in for Windows' Terminal Services API (wtsapi32), which this machine lacks.
   Sessions here are local, so every session's client protocol is 0, the console. */
#include <stdlib.h>

#define WTSClientProtocolType 16

int WTSQuerySessionInformationW(void *server, unsigned int sessionId, int infoClass, void **buffer, unsigned int *bytesReturned)
{
    unsigned short *protocol;
    if (infoClass != WTSClientProtocolType || (protocol = malloc(sizeof *protocol)) == NULL)
        return 0;
    *protocol = 0;
    *buffer = protocol;
    *bytesReturned = sizeof *protocol;
    return 1;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}
