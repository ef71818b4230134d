/*
 * Pins the strategy built with 2 and 30: retry n waits 2^n seconds, in milliseconds. Retry 0 gives
 * 1000 and retry 3 gives 8000, while retry 6, 64000 uncapped, stops at 30000.
 */
using Fidelity.Authentication;
using Xunit;

namespace Security.Tests
{
    public class ExponentialBackoffStrategyTests
    {
        private readonly ExponentialBackoffStrategy strategy = new ExponentialBackoffStrategy(2, 30);

        [Fact]
        public void TheDelayGrowsAsThePowerOfTheBaseInMilliseconds()
        {
            Assert.Equal(1000, strategy.GetRetryBackoff(0));
            Assert.Equal(8000, strategy.GetRetryBackoff(3));
        }

        [Fact]
        public void TheDelayStopsAtTheCap()
        {
            Assert.Equal(30000, strategy.GetRetryBackoff(6));
        }
    }
}
