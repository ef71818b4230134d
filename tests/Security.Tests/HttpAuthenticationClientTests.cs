/*
 * Calls each platform's sign-in on HttpAuthenticationClient against AuthServer and checks every
 * result with AssertIssued. It checks the identity and display name the route yields, an expiry 60
 * minutes out read as UTC, a GUID tracking id, and a token that the backend then accepts on
 * another path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fidelity.Authentication;
using Xunit;

namespace Security.Tests
{
    public class HttpAuthenticationClientTests : BackendTest
    {
        private readonly HttpAuthenticationClient client;

        public HttpAuthenticationClientTests()
        {
            client = new HttpAuthenticationClient(httpClient, backend.baseUrl);
        }

        /// <summary>
        /// The backend knows the token as the identity's, and the rest is what it answered.
        /// </summary>
        private async Task AssertIssued(AuthenticationData data, string identity, string displayName)
        {
            Assert.Equal(identity, data.userData.userId);
            Assert.Equal(displayName, data.userData.displayName);
            // AuthServer issues 60-minute tokens and writes the expiry to the whole second, so it
            // lands at most 60 minutes past the UtcNow read afterwards; the 59-minute lower bound
            // gives slack for a slow run.
            Assert.InRange(data.validUntil, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(60));
            Assert.True(Guid.TryParse(data.trackingId, out _));
            var headers = new List<RequestHeader> { new RequestHeader("Authorization", data.token) };
            Assert.Equal($"GET /game {identity} ", await httpClient.DoGet(backend.baseUrl + "/game", headers));
        }

        [Fact]
        public async Task UserNameAndPassword()
        {
            await AssertIssued(await client.AuthenticateWelriNorUser("alice", "secret"), "alice", "alice");
        }

        [Fact]
        public async Task ExpiryIsUtcOnADeviceOutsideUtc()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            // Makes TimeZoneInfo.Local read the changed TZ; an expiry read as local time would
            // then miss the UTC window by hours.
            TimeZoneInfo.ClearCachedData();
            try
            {
                await AssertIssued(await client.AuthenticateWelriNorUser("alice", "secret"), "alice", "alice");
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public async Task OculusWithAndWithoutAppId()
        {
            await AssertIssued(await client.AuthenticateOculusUser("o1", "n1", "7"), "o1", "o1");
            await AssertIssued(await client.AuthenticateOculusUser("o2", "n2"), "o2", "o2");
        }

        [Fact]
        public async Task Steam()
        {
            // AuthServer reads the Steam ticket as hex of UTF-8 text and uses that text, bob, as
            // the identity.
            await AssertIssued(await client.AuthenticateSteamUser("626F62", "7"), "bob", "bob");
        }

        [Fact]
        public async Task Pico()
        {
            await AssertIssued(await client.AuthenticatePicoUser("access", "p1", "Pat", "eu"), "p1", "Pat");
            // The ampersand checks that the display name is escaped in the query string;
            // unescaped, it would cut the displayname parameter short.
            await AssertIssued(await client.AuthenticatePicoUser("access", "p2", "Tom & Jerry", "eu"), "p2", "Tom & Jerry");
        }

        [Fact]
        public async Task Viveport()
        {
            await AssertIssued(await client.AuthenticateViveportUser("v1", "7"), "v1", "v1");
        }
    }
}
