/*
 * Obtains one authentication result and caches it for the whole process. GetAuthenticationData
 * returns the cached data while it has more than five minutes left, and otherwise logs in again. A
 * fresh login asks the PlatformCredentialsProvider which platform and parameters to use, then
 * calls the matching IAuthenticationClient method. The cache and its semaphore are static, so
 * every instance shares one token and only one login runs at a time. InvalidateCachedCredentials
 * forces the next call to log in again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fidelity.UserSettings;
using UnityEngine;

namespace Fidelity.Authentication
{
    public class AuthenticationService : IAuthenticationService
    {
        public const string AuthForceRgUserPasswordPrefsKey = "AUTH_FORCE_USER_NAME_PASSWORD_PLAYER_PREFS_KEY";
        public const string AuthTestRgUserNamePlayerPrefsKey = "AUTH_TEST_RG_USER_NAME_PLAYER_PREFS_KEY";
        public const string AuthTestRgPasswordPlayerPrefsKey = "AUTH_TEST_RG_PASSWORD_PLAYER_PREFS_KEY";

        /// <summary>
        /// This field is static and starts at its default value, so validUntil starts at
        /// DateTime.MinValue and the first call always logs in.
        /// </summary>
        private static AuthenticationData authenticationData;
        private readonly IAuthenticationClient authenticationClient;
        private readonly PlatformCredentialsProvider platformCredentialsProvider;
        /// <summary>
        /// A single permit, which serialises logins across all instances.
        /// </summary>
        private static SemaphoreSlim authLock = new SemaphoreSlim(1, 1);

        public AuthenticationService(IAuthenticationClient authenticationClient, PlatformCredentialsProvider platformCredentialsProvider)
        {
            this.authenticationClient = authenticationClient;
            this.platformCredentialsProvider = platformCredentialsProvider;
        }

        /// <summary>
        /// A token counts as valid only with at least five minutes of life left, so it is replaced
        /// before it can expire mid-use. With validUntil at 10:00 UTC, this turns false from 09:55
        /// UTC. Both sides are in UTC because the parsed expiry is adjusted to UTC.
        /// </summary>
        public bool HasValidAuthentication()
        {
            return authenticationData.validUntil > DateTime.UtcNow + TimeSpan.FromMinutes(5);
        }

        public async void Start()
        {
            await GetAuthenticationData();
        }

        /// <summary>
        /// Checked twice: once cheaply without the lock, then again after acquiring it. Another
        /// caller may have refreshed the token while this one waited, and that refresh is reused
        /// instead of logging in again.
        /// </summary>
        public async Task<AuthenticationData> GetAuthenticationData()
        {
            if (HasValidAuthentication())
            {
                return authenticationData;
            }

            await authLock.WaitAsync();

            if (HasValidAuthentication())
            {
                // This early return sits outside the try block, so it must release the permit
                // itself.
                authLock.Release();
                return authenticationData;
            }

            try
            {
                authenticationData = await Authenticate();
                Debug.Log($"[Authentication] Successfully authenticated user {authenticationData.userData.displayName}");
                return authenticationData;
            }
            catch
            {
                Debug.LogWarning("[Authentication] Failed to authenticate user. If this is during test/development, consider using username/password. In Unity menu Fidelity/Player Authentication/Test settings... check force username/password and input a username and password from Keepass/General/Bowser ");
                // The failure is rethrown unchanged and the cache keeps its old, expired value, so
                // the next call tries again.
                throw;
            }
            finally
            {
                authLock.Release();
            }
        }


        /// <summary>
        /// Indexing the parameter dictionary throws KeyNotFoundException if the provider left out a
        /// required key. Only the Oculus appId is optional: it is read with TryGetValue, so it is
        /// null when absent and is then left out of the request.
        /// </summary>
        private async Task<AuthenticationData> Authenticate()
        {
            var platformCredentials = await platformCredentialsProvider.GetPlatformCredentials();
            
            switch (platformCredentials.platform)
            {
                case PlatformCredentialsProvider.PlatformCredentials.Platform.WelriNor:
                    return await authenticationClient.AuthenticateWelriNorUser(platformCredentials.platformSpecificParameters["username"], platformCredentials.platformSpecificParameters["password"]);
                case PlatformCredentialsProvider.PlatformCredentials.Platform.Oculus:
                    platformCredentials.platformSpecificParameters.TryGetValue("appId", out var appId);
                    return await authenticationClient.AuthenticateOculusUser(platformCredentials.platformSpecificParameters["userId"], platformCredentials.platformSpecificParameters["nonce"], appId);
                case PlatformCredentialsProvider.PlatformCredentials.Platform.SteamVR:
                    return await authenticationClient.AuthenticateSteamUser(platformCredentials.platformSpecificParameters["ticket"], platformCredentials.platformSpecificParameters["appId"]);
                case PlatformCredentialsProvider.PlatformCredentials.Platform.Pico:
                    return await authenticationClient.AuthenticatePicoUser(platformCredentials.platformSpecificParameters["user_access_token"], platformCredentials.platformSpecificParameters["user_id"], platformCredentials.platformSpecificParameters["user_name"], platformCredentials.platformSpecificParameters["region"]);
                case PlatformCredentialsProvider.PlatformCredentials.Platform.Viveport:
                    return await authenticationClient.AuthenticateViveportUser(platformCredentials.platformSpecificParameters["userToken"], platformCredentials.platformSpecificParameters["appId"]);
                default:
                    throw new AuthenticationFailedException($"Authentication platform {platformCredentials.platform} is not supported");
            }
        }

        public void InvalidateCachedCredentials()
        {
            if (HasValidAuthentication())
            {
                // Resetting to DateTime.MinValue makes HasValidAuthentication false, so the next
                // GetAuthenticationData logs in again. A cache that has already expired is left
                // alone.
                authenticationData = new AuthenticationData("", DateTime.MinValue, default(UserData), "");
            }
        }

        public class PlatformCredentialsProvider
        {
            /// <summary>
            /// The mere presence of the force key selects username/password login; its stored value
            /// is not read. Otherwise a Steam session ticket is used. This base version produces
            /// only WelriNor or SteamVR credentials; the method is virtual, so a subclass can
            /// return other platforms.
            /// </summary>
            public virtual async Task<PlatformCredentials> GetPlatformCredentials()
            {
                var platformSpecificParameters = new Dictionary<string, string>();
                if(UserSettings.PlayerPrefs.HasKey(AuthForceRgUserPasswordPrefsKey))
                {
                    return await RgUsernamePasswordPlatformCredentials(platformSpecificParameters);
                }
                else
                {
                    await SteamTicketProvider.PutTicketInParameters(platformSpecificParameters);
                    return new PlatformCredentials(PlatformCredentials.Platform.SteamVR, platformSpecificParameters);
                }
            }

            private static async Task<PlatformCredentials> RgUsernamePasswordPlatformCredentials(Dictionary<string, string> platformSpecificParameters)
            {
                platformSpecificParameters["username"] = UserSettings.PlayerPrefs.GetString(AuthTestRgUserNamePlayerPrefsKey);
                platformSpecificParameters["password"] = UserSettings.PlayerPrefs.GetString(AuthTestRgPasswordPlayerPrefsKey);
                return await Task.Run(() => new PlatformCredentials(PlatformCredentials.Platform.WelriNor, platformSpecificParameters));
            }

            public class PlatformCredentials
            {
                public enum Platform { Oculus, SteamVR, WelriNor, Pico, Viveport }

                public readonly Platform platform;
                /// <summary>
                /// The keys each platform needs are the ones read in Authenticate: for example,
                /// username and password for WelriNor, and ticket and appId for SteamVR.
                /// </summary>
                public readonly Dictionary<string, string> platformSpecificParameters;

                public PlatformCredentials(Platform platform, Dictionary<string, string> platformSpecificParameters)
                {
                    this.platform = platform;
                    this.platformSpecificParameters = platformSpecificParameters;
                }
            }

        }

    }
}
