/*
 * Runs AuthenticationService against a fresh AuthServer in each test. It checks which sign-in
 * route the service picks, that it keeps the token across calls, renews it near expiry, recovers
 * after a refused sign-in, and passes a provider's platform parameters through. The route depends
 * on the player settings. BackendTest clears those settings and the static token cache before and
 * after each test, so every test starts signed out.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fidelity.Authentication;
using Xunit;
using Platform = Fidelity.Authentication.AuthenticationService.PlatformCredentialsProvider.PlatformCredentials.Platform;

namespace Security.Tests
{
    public class AuthenticationServiceTests : BackendTest
    {
        private AuthenticationService Service(AuthenticationService.PlatformCredentialsProvider provider = null)
        {
            return new AuthenticationService(new HttpAuthenticationClient(httpClient, backend.baseUrl), provider ?? new AuthenticationService.PlatformCredentialsProvider());
        }

        [Fact]
        public async Task TheForceKeySignsInWithTheUserNameAndPassword()
        {
            UseUserNamePassword("alice", "secret");
            Assert.Equal("alice", (await Service().GetAuthenticationData()).userData.userId);
        }

        [Fact]
        public async Task WithoutTheForceKeySteamSignsIn()
        {
            // No force key is set, so the default provider signs in through Steam. There SteamUser
            // writes the OS user name as the ticket, and AuthServer decodes the ticket back to
            // that text.
            Assert.Equal(Environment.UserName, (await Service().GetAuthenticationData()).userData.userId);
        }

        [Fact]
        public async Task ASecondCallReusesTheTokenUntilItIsInvalidated()
        {
            var service = Service();
            var first = await service.GetAuthenticationData();
            Assert.Equal(first.token, (await service.GetAuthenticationData()).token);

            // The cache is cleared while first is still unexpired, so the next call has to sign in
            // again.
            service.InvalidateCachedCredentials();
            Assert.False(service.HasValidAuthentication());
            Assert.NotEqual(first.token, (await service.GetAuthenticationData()).token);
        }

        [Fact]
        public async Task ATokenWithinFiveMinutesOfExpiryIsRenewed()
        {
            // Replaced before Service() runs, since the service takes backend.baseUrl when it is
            // built; BackendTest disposes the new backend.
            backend.Dispose();
            // A four-minute token is already within five minutes of expiry when it is issued, so
            // the second call must renew it.
            backend = new Backend(tokenLifetimeMinutes: 4);
            var service = Service();
            var first = await service.GetAuthenticationData();
            Assert.NotEqual(first.token, (await service.GetAuthenticationData()).token);
        }

        [Fact]
        public async Task ARefusedSignInThrowsAndTheNextCallSignsInAgain()
        {
            var service = Service();
            UseUserNamePassword("alice", "");
            var refused = await Assert.ThrowsAsync<HttpClient.RequestException>(service.GetAuthenticationData);
            Assert.Equal(401, refused.responseCode);

            // The refused call left nothing cached, so the retry signs in with the new password.
            UseUserNamePassword("alice", "secret");
            Assert.Equal("alice", (await service.GetAuthenticationData()).userData.userId);
        }

        [Fact]
        public async Task AGameSubclassSuppliesTheOculusPicoAndViveportParameters()
        {
            var platforms = new[]
            {
                (Platform.Oculus, new Dictionary<string, string> { ["userId"] = "o1", ["nonce"] = "n" }, "o1", "o1"),
                (Platform.Pico, new Dictionary<string, string> { ["user_access_token"] = "a", ["user_id"] = "p1", ["user_name"] = "Pat", ["region"] = "eu" }, "p1", "Pat"),
                (Platform.Viveport, new Dictionary<string, string> { ["userToken"] = "v1", ["appId"] = "7" }, "v1", "v1"),
            };
            // Only Pico's user_name becomes the display name; for Oculus and Viveport, AuthServer
            // falls back to the identity, which is why those rows repeat it.
            foreach (var (platform, parameters, identity, displayName) in platforms)
            {
                var service = Service(new GivenCredentials(platform, parameters));
                // The token cache is static, so without this each later platform would get the
                // first platform's token back.
                service.InvalidateCachedCredentials();
                var userData = (await service.GetAuthenticationData()).userData;
                Assert.Equal(identity, userData.userId);
                Assert.Equal(displayName, userData.displayName);
            }
        }

        private class GivenCredentials : AuthenticationService.PlatformCredentialsProvider
        {
            private readonly PlatformCredentials credentials;

            public GivenCredentials(PlatformCredentials.Platform platform, Dictionary<string, string> parameters)
            {
                credentials = new PlatformCredentials(platform, parameters);
            }

            public override Task<PlatformCredentials> GetPlatformCredentials()
            {
                return Task.FromResult(credentials);
            }
        }
    }
}
