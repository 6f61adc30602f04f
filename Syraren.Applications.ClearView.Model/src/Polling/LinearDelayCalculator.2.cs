/*
 * Turns how long a poll pass took into the pause before the next pass, aiming for a target share
 * of busy time. The result is clamped to a 30 ms minimum cycle and a maximum cycle, with a floor
 * that keeps busy time at most 90 percent.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Polling
{
    internal class LinearDelayCalculator
    {
        private readonly double m_targetUtilizationFactor;
        private readonly double m_maxUtilizationFactor;
        private readonly TimeSpan m_minTargetTime;

        public LinearDelayCalculator(double targetUtilization, int maximumIntervalMs)
        {
            m_minTargetTime = TimeSpan.FromMilliseconds(30);
            MaxPollIntervalMs = TimeSpan.FromMilliseconds(maximumIntervalMs);
            // The factor is (1 - u) / u: u = 0.3 gives about 2.33 and u = 0.9 gives about 0.111.
            m_targetUtilizationFactor = GetDelayFactor(targetUtilization);
            m_maxUtilizationFactor = GetDelayFactor(0.9);
        }

        public TimeSpan MaxPollIntervalMs { get; }

        public TimeSpan Calculate(TimeSpan elapsed)
        {
            var rawDelay = elapsed * m_targetUtilizationFactor;
            if (rawDelay < m_minTargetTime - elapsed)
            {
                rawDelay = m_minTargetTime - elapsed;
            } else if (rawDelay > MaxPollIntervalMs - elapsed)
            {
                rawDelay = MaxPollIntervalMs - elapsed;
            }

            var maxDelay = elapsed * m_maxUtilizationFactor;

            // With 0.3 and 200 ms, elapsed 10 ms gives 23.3 ms. Elapsed 5 ms gives 25 ms, a 30 ms
            // cycle, and elapsed 100 ms gives 100 ms. Elapsed 300 ms gives -100 ms, which is
            // raised to the 33.3 ms floor.
            return rawDelay < maxDelay ? maxDelay : rawDelay;
        }

        private double GetDelayFactor(double utilization)
        {
            return (1 - utilization) / utilization;
        }
    }
}
