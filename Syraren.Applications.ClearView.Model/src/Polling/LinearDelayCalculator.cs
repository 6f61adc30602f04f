/*
 * Turns the time a poll pass took into the sleep before the next pass. With target utilisation u,
 * the delay is elapsed × (1 − u)/u. It is raised so that the whole cycle lasts at least 30 ms, and
 * capped so that the cycle lasts no longer than the maximum interval. A final floor of elapsed ×
 * 0.111 (utilisation 0.9) overrides the cap. With u = 0.3 and 200 ms: 10 ms elapsed sleeps 23.3
 * ms; 5 ms sleeps 25 ms; 100 ms sleeps 100 ms; 250 ms would cap at −50 ms but returns 27.8 ms.
 */
using System;

#nullable enable

namespace Syraren.Applications.ClearView.Model.Polling
{
	/// <summary>
	/// https://www.wolframalpha.com/input?i=d+%3D+t+*+(1+-+m)%2Fm%2C+d_min+%3D+d+-+t%2C+d_max+%3D+i+-+t%2C+d_final+%3D+Max(Min(d-,+d_max),+d_min)
	/// d = Target delay
	/// t = Time spent executing polls
	/// m = Target utilization factor (0, 1]
	/// d_min = Minimum delay, usually 0
	/// d_max = Maximum delay ( = i - t)
	/// d_final = Final delay flattened by minimum and maximum
	/// i = Maximum Poll Interval
	/// </summary>
	internal class LinearDelayCalculator
	{
		/// <summary>
		/// Minimum length of a whole cycle, poll time plus sleep.
		/// </summary>
		private readonly TimeSpan m_minTargetTime;
		private readonly double m_targetUtilizationFactor;
		private readonly double m_maxUtilizationFactor;

		public LinearDelayCalculator(double targetUtilization, int maximumIntervalMs)
		{
			m_minTargetTime = TimeSpan.FromMilliseconds(30);
			MaxPollIntervalMs = TimeSpan.FromMilliseconds(maximumIntervalMs);
			m_targetUtilizationFactor = GetDelayFactor(targetUtilization);
			m_maxUtilizationFactor = GetDelayFactor(0.9);
		}

		public TimeSpan MaxPollIntervalMs { get; }

		public TimeSpan Calculate(TimeSpan elapsed)
		{
			TimeSpan delay = elapsed * m_targetUtilizationFactor;

			if (delay < m_minTargetTime - elapsed)
			{
				delay = m_minTargetTime - elapsed;
			}
			else if (delay > MaxPollIntervalMs - elapsed)
			{
				delay = MaxPollIntervalMs - elapsed;
			}

			// Lowest sleep allowed, applied after the interval cap; for any non-negative elapsed
			// time it keeps the result non-negative.
			TimeSpan maxDelay = elapsed * m_maxUtilizationFactor;

			if (delay < maxDelay)
			{
				// We're working too hard
				return maxDelay;
			}

			return delay;
		}

		private static double GetDelayFactor(double utilization) => (1 - utilization) / utilization;
	}
}
