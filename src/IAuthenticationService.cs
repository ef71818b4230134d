/*
 * Checks for, and fetches, the current authentication data.
 */
using System.Threading.Tasks;

namespace Fidelity.Authentication
{
    public interface IAuthenticationService
    {
        bool HasValidAuthentication();
        Task<AuthenticationData> GetAuthenticationData();
    }
}
