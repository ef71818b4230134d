/*
 * One login call per supported platform, each returning the token, expiry and user data.
 * AuthenticationService picks which one to call from the platform credentials.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Fidelity.Authentication
{
    public interface IAuthenticationClient
    {
        Task<AuthenticationData> AuthenticateWelriNorUser(string username, string password);
        Task<AuthenticationData> AuthenticateOculusUser(string userId, string nonce, [CanBeNull] string appId);
        Task<AuthenticationData> AuthenticateSteamUser(string ticket, string appId);
        Task<AuthenticationData> AuthenticatePicoUser(string userAccessToken, string userIdentity, string displayName, string region);
        Task<AuthenticationData> AuthenticateViveportUser(string userToken, string appId);
    }
}
