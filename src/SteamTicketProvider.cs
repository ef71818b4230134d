/*
 * Fills in the Steam login parameters: a hex-encoded auth session ticket from the Steam client,
 * and the running app's id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks;
using UnityEngine;

namespace Fidelity.Authentication
{
    public static class SteamTicketProvider
    {
        public static async Task PutTicketInParameters(Dictionary<string, string> platformSpecificParameters)
        {
            var sizeNeeded = 1024;
            byte[] ticket = new byte[sizeNeeded];
            uint sizeIssued;
            SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out sizeIssued);

            // Only the first sizeIssued bytes of the 1024-byte buffer are used. BitConverter gives
            // "0A-1B", and removing the dashes leaves "0A1B".
            platformSpecificParameters["ticket"] = BitConverter.ToString(ticket, 0, (int) sizeIssued).Replace("-", string.Empty);
            platformSpecificParameters["appId"] = GetSteamAppId();
        }

        private static string GetSteamAppId()
        {
            AppId_t appIdStruct = SteamUtils.GetAppID(); // the ID of the SteamVR game
            return appIdStruct.m_AppId.ToString();
        }
    }
}
