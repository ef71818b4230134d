/*
 * Logs a user in against the authentication service, one method per platform. Each method builds a
 * GET to that platform's generate-user-token endpoint under the base URL and sends it through the
 * injected IHttpClient. It then maps the JSON reply into AuthenticationData. Request failures
 * surface as exceptions from the HTTP client. Unity's JsonUtility parses the reply into
 * ApiAuthenticationResponse, whose field names must match the JSON keys exactly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Fidelity.Authentication
{
    public class HttpAuthenticationClient : IAuthenticationClient
    {
        private readonly IHttpClient httpClient;
        private readonly string authServiceBaseUrl;

        public HttpAuthenticationClient(IHttpClient httpClient, string authServiceBaseUrl)
        {
            this.httpClient = httpClient;
            this.authServiceBaseUrl = authServiceBaseUrl;
        }

        /// <summary>
        /// The credentials travel in an HTTP Basic header. The username and password are joined by
        /// a colon, encoded as ISO-8859-1, and then Base64-encoded, so "a" and "b" give "Basic
        /// YTpi".
        /// </summary>
        public async Task<AuthenticationData> AuthenticateWelriNorUser(string username, string password)
        {
            var headers = new List<RequestHeader>();

            var authInfoBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password);
            var authHeader = "Basic " + Convert.ToBase64String(authInfoBytes);

            headers.Add(new RequestHeader("Authorization", authHeader));
            var getTask = httpClient.DoGet(authServiceBaseUrl + "/welrinor/generate-user-token", headers);
            await getTask;

            if (getTask.IsFaulted)
            {
                throw new AuthenticationException();
            }

            return CreateAuthenticationDataFromApiResponse(JsonUtility.FromJson<ApiAuthenticationResponse>(getTask.Result));
        }

        /// <summary>
        /// appId is optional: when it is null, the app_id parameter is omitted and the URL ends
        /// after the nonce.
        /// </summary>
        public async Task<AuthenticationData> AuthenticateOculusUser(string userId, string nonce, [CanBeNull] string appId = null)
        {
            // userId becomes a path segment and nonce a query value, both concatenated as given.
            var endpointUrl = authServiceBaseUrl + "/oculus/generate-user-token/" + userId + "?nonce=" + nonce;
            if (appId != null)
            {
                endpointUrl += "&app_id=" + appId;
            }

            var getTask = httpClient.DoGet(endpointUrl);
            await getTask;

            if (getTask.IsFaulted)
            {
                throw new AuthenticationException("Could not authenticate oculus user", getTask.Exception);
            }

            return CreateAuthenticationDataFromApiResponse(JsonUtility.FromJson<ApiAuthenticationResponse>(getTask.Result));
        }

        public async Task<AuthenticationData> AuthenticateSteamUser(string ticket, string appId)
        {
            // The ticket is the hex string from SteamTicketProvider and appId is the decimal app
            // id; both are sent as query values.
            var endpointUrl = authServiceBaseUrl + "/steam/generate-user-token?ticket=" + ticket + "&app_id=" + appId;
            var getTask = httpClient.DoGet(endpointUrl);
            await getTask;

            if (getTask.IsFaulted)
            {
                throw new AuthenticationException("Could not authenticate steam user", getTask.Exception);
            }

            return CreateAuthenticationDataFromApiResponse(JsonUtility.FromJson<ApiAuthenticationResponse>(getTask.Result));
        }
        
        public async Task<AuthenticationData> AuthenticatePicoUser(string userAccessToken, string userIdentity, string displayName, string region)
        {
            // The display name is escaped, as spaces or & in it would change the query; the other
            // values are interpolated unescaped.
            var endpointUrl = authServiceBaseUrl + $"/pico/generate-user-token?access_token={userAccessToken}&userid={userIdentity}&displayname={Uri.EscapeDataString(displayName)}&region={region}";
            var getTask = httpClient.DoGet(endpointUrl);
            await getTask;

            if (getTask.IsFaulted)
            {
                throw new AuthenticationException("Could not authenticate pico user", getTask.Exception);
            }

            return CreateAuthenticationDataFromApiResponse(JsonUtility.FromJson<ApiAuthenticationResponse>(getTask.Result));
        }
        
        public async Task<AuthenticationData> AuthenticateViveportUser(string userToken, string appId)
        {
            // Both values are interpolated into the query as given.
            var endpointUrl = authServiceBaseUrl + $"/viveport/generate-user-token?user_token={userToken}&app_id={appId}";
            var getTask = httpClient.DoGet(endpointUrl);
            await getTask;

            if (getTask.IsFaulted)
            {
                throw new AuthenticationException("Could not authenticate viveport user", getTask.Exception);
            }

            return CreateAuthenticationDataFromApiResponse(JsonUtility.FromJson<ApiAuthenticationResponse>(getTask.Result));
        }
        
        /// <summary>
        /// valid_until is parsed with AdjustToUniversal, so an expiry written with an offset is
        /// stored in UTC: 12:00 at +02:00 becomes 10:00 UTC, which matches the UtcNow comparison in
        /// AuthenticationService. A malformed or missing value makes DateTime.Parse throw.
        /// </summary>
        private static AuthenticationData CreateAuthenticationDataFromApiResponse(ApiAuthenticationResponse apiResponse)
        {
            return new AuthenticationData(apiResponse.token, DateTime.Parse(apiResponse.valid_until, null, DateTimeStyles.AdjustToUniversal), new UserData(apiResponse.user_data.user_identity, apiResponse.user_data.display_name), apiResponse.tracking_id);
        }
    }

    /// <summary>
    /// The field names mirror the service's snake_case JSON keys because JsonUtility maps public
    /// fields by exact name; renaming a field leaves it unset.
    /// </summary>
    [Serializable]
    public class ApiAuthenticationResponse
    {
        public string token;
        public string valid_until;
        public ApiUserData user_data;
        public string tracking_id;
    }

    /// <summary>
    /// The nested user object; user_identity becomes UserData.userId.
    /// </summary>
    [Serializable]
    public class ApiUserData
    {
        public string user_identity;
        public string display_name;
    }
}
