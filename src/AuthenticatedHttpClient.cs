/*
 * Wraps another IHttpClient so that every request carries an Authorization header. Each of the
 * five verbs first gets the current token from the authentication service, appends it to the
 * headers, then forwards the call unchanged to the wrapped client. The token lookup is awaited
 * before each request, so a request waits while the service logs in or refreshes. Failures from
 * either the service or the wrapped client propagate to the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fidelity.Authentication
{
    public class AuthenticatedHttpClient : IHttpClient
    {
        /// <summary>
        /// These fields are protected, so subclasses can reach the wrapped client and the token
        /// source.
        /// </summary>
        protected IHttpClient backingClient;
        protected IAuthenticationService authenticationService;

        public AuthenticatedHttpClient(IHttpClient backingClient, IAuthenticationService authenticationService)
        {
            this.backingClient = backingClient;
            this.authenticationService = authenticationService;
        }

        public async Task<string> DoPut(string url, string putData, List<RequestHeader> requestHeaders = null)
        {
            requestHeaders = await AddAuthHeader(requestHeaders);
            return await backingClient.DoPut(url, putData, requestHeaders);
        }

        public async Task<string> DoPatch(string url, string patchData, List<RequestHeader> requestHeaders = null)
        {
            requestHeaders = await AddAuthHeader(requestHeaders);
            return await backingClient.DoPatch(url, patchData, requestHeaders);
        }

        public async Task<string> DoPost(string url, string postData, List<RequestHeader> requestHeaders = null)
        {
            requestHeaders = await AddAuthHeader(requestHeaders);
            return await backingClient.DoPost(url, postData, requestHeaders);
        }

        public async Task<string> DoDelete(string url, string bodyData = null, List<RequestHeader> requestHeaders = null)
        {
            requestHeaders = await AddAuthHeader(requestHeaders);
            return await backingClient.DoDelete(url, bodyData, requestHeaders);
        }

        public async Task<string> DoGet(string url, List<RequestHeader> requestHeaders = null)
        {
            requestHeaders = await AddAuthHeader(requestHeaders);
            return await backingClient.DoGet(url, requestHeaders);
        }

        /// <summary>
        /// The token goes in as the Authorization value as is, with no scheme prefix. A null list
        /// becomes a new list. A non-null list is the caller's own list, and the header is appended
        /// to it, so the caller sees the header afterwards.
        /// </summary>
        private async Task<List<RequestHeader>> AddAuthHeader(List<RequestHeader> requestHeaders)
        {
            if (requestHeaders == null)
            {
                requestHeaders = new List<RequestHeader>();
            }

            var authenticationData = await authenticationService.GetAuthenticationData();
            requestHeaders.Add(new RequestHeader("Authorization", authenticationData.token));
            return requestHeaders;
        }
    }
}
