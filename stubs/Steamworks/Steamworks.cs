// Stand-in for the Steam client's API, which can't be had here: only the members that
// SteamTicketProvider calls. The signed-in user is the OS user, and the app id is the one that
// Steam sets in the SteamAppId environment variable for a game it starts.
using System;
using System.Text;
using System.Threading;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;
    }

    public static class SteamUser
    {
        private static int lastTicketHandle;

        /// <summary>
        /// Writes the bytes of the signed-in user's name as the ticket, and returns the ticket's handle.
        /// </summary>
        public static uint GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            var name = Encoding.UTF8.GetBytes(Environment.UserName);
            var size = Math.Min(name.Length, cbMaxTicket);
            Array.Copy(name, pTicket, size);
            pcbTicket = (uint)size;
            return (uint)Interlocked.Increment(ref lastTicketHandle);
        }
    }

    public static class SteamUtils
    {
        /// <summary>
        /// 0 when SteamAppId is unset.
        /// </summary>
        public static AppId_t GetAppID()
        {
            uint.TryParse(Environment.GetEnvironmentVariable("SteamAppId"), out var appId);
            return new AppId_t { m_AppId = appId };
        }
    }
}
