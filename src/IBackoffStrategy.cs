/*
 * Maps a count of consecutive connection errors to a retry delay.
 */
namespace Fidelity.Authentication
{
    public interface IBackoffStrategy
    {
        int GetRetryBackoff(int connectErrorCount);
    }
}
