/*
 * Turns a count of consecutive errors into a retry delay in milliseconds: baseBackoff raised to
 * the count, in seconds, capped at cap seconds. With base 2, three errors give 8000, and ten
 * errors with cap 30 give 30000.
 */
using System;

namespace Fidelity.Authentication
{
    public class ExponentialBackoffStrategy : IBackoffStrategy
    {
        private readonly double baseBackoff;
        private readonly int cap;

        public ExponentialBackoffStrategy(double baseBackoff, int cap)
        {
            this.baseBackoff = baseBackoff;
            this.cap = cap;
        }

        public int GetRetryBackoff(int connectErrorCount)
        {
            var result = Math.Pow(baseBackoff, connectErrorCount);
            if (result > cap)
            {
                result = cap;
            }
            return (int)(result * 1000);
        }
    }
}
