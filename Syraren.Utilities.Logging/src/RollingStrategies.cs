/*
 * When a rolling log file is rolled over. RollMaxSize rolls before an entry that would take a
 * non-empty file past the given number of bytes, so no file grows beyond that size unless a single
 * entry is larger than it.
 */
namespace Syraren.Utilities.Logging
{
    public interface IRollingStrategy
    {
        /// <summary>
        /// True when the file of currentLength bytes must be rolled before pendingBytes are added.
        /// </summary>
        bool ShouldRoll(long currentLength, long pendingBytes);
    }

    public static class RollingStrategies
    {
        public static IRollingStrategy RollMaxSize(int maxBytes) => new MaxSizeStrategy(maxBytes);

        private sealed class MaxSizeStrategy(int maxBytes) : IRollingStrategy
        {
            public bool ShouldRoll(long currentLength, long pendingBytes) =>
                currentLength > 0 && currentLength + pendingBytes > maxBytes;
        }
    }
}
