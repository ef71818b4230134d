/*
 * Checks AuthenticatedHttpClient against the in-process AuthServer, which echoes "verb path
 * identity body" only for a token it issued, so each expected string shows that the request
 * carried a token for alice. The credentials come from the player settings that
 * UseUserNamePassword writes.
 */
using System.Threading.Tasks;
using Fidelity.Authentication;
using Xunit;

namespace Security.Tests
{
    public class AuthenticatedHttpClientTests : BackendTest
    {
        private readonly AuthenticatedHttpClient client;

        public AuthenticatedHttpClientTests()
        {
            var service = new AuthenticationService(new HttpAuthenticationClient(httpClient, backend.baseUrl), new AuthenticationService.PlatformCredentialsProvider());
            client = new AuthenticatedHttpClient(httpClient, service);
        }

        [Fact]
        public async Task EachVerbReachesTheBackendWithTheToken()
        {
            UseUserNamePassword("alice", "secret");
            var url = backend.baseUrl + "/game";
            // GET sends no body, so the echo ends in the space after the identity.
            Assert.Equal("GET /game alice ", await client.DoGet(url));
            Assert.Equal("POST /game alice 1", await client.DoPost(url, "1"));
            Assert.Equal("PUT /game alice 2", await client.DoPut(url, "2"));
            Assert.Equal("PATCH /game alice 3", await client.DoPatch(url, "3"));
            Assert.Equal("DELETE /game alice 4", await client.DoDelete(url, "4"));
        }

        [Fact]
        public async Task ARefusedSignInSendsNoRequest()
        {
            // An empty password makes AuthServer refuse the Basic sign-in with 401.
            UseUserNamePassword("alice", "");
            var refused = await Assert.ThrowsAsync<HttpClient.RequestException>(() => client.DoPost(backend.baseUrl + "/game", "1"));
            // The backend refuses a request without a token with another body.
            Assert.Equal("Sign-in refused", refused.responseBody);
        }
    }
}
