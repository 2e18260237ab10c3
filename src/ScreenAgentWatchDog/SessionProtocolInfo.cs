/*
 * Queries Windows Terminal Services for the client protocol of a session and maps a numeric
 * protocol id to a display name. QueryProtocolId reads the first two bytes of the returned buffer
 * and always frees it. GetProtocolType is a separate pure mapping that needs no native call.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ScreenAgentWatchDog
{
    public static class SessionProtocolInfo
    {
        private const int WTSClientProtocolType = 16;

        [DllImport("wtsapi32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformationW(IntPtr hServer, int sessionId, int wtsInfoClass, out IntPtr buffer, out int bytesReturned);

        [DllImport("wtsapi32")]
        private static extern void WTSFreeMemory(IntPtr memory);

        // Asks the Terminal Services API on the current server for the session's client protocol.
        public static int QueryProtocolId(int sessionId)
        {
            IntPtr buffer;
            int bytesReturned;
            // IntPtr.Zero selects the current server; SetLastError = true on the import lets
            // GetLastWin32Error report why the call failed.
            if (!WTSQuerySessionInformationW(IntPtr.Zero, sessionId, WTSClientProtocolType, out buffer, out bytesReturned))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                // The cast to ushort keeps a value with the high bit set positive, so 0xFFFF gives
                // 65535 rather than -1.
                return (ushort)Marshal.ReadInt16(buffer);
            }
            finally
            {
                // Freeing in finally releases the native buffer even if reading it throws.
                WTSFreeMemory(buffer);
            }
        }

        public static string GetProtocolType(int protocolId)
        {
            switch (protocolId)
            {
                case 0:
                    return "Console";
                case 1:
                    return "ICA";
                case 2:
                    return "RDP";
                // Any other id, negatives included, falls through to "Unknown".
                default:
                    return "Unknown";
            }
        }
    }
}
