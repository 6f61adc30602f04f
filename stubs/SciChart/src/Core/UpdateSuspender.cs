/*
 * Stand-in for the SciChart chart library: the token SuspendUpdates returns; the surface redraws
 * once when the last token is disposed.
 */
using System;

namespace SciChart.Core.Framework
{
    /// <summary>
    /// Holds a chart surface's redraws until disposed.
    /// </summary>
    public interface IUpdateSuspender : IDisposable
    {
    }

    /// <summary>
    /// Runs an action once on dispose.
    /// </summary>
    internal sealed class UpdateSuspender : IUpdateSuspender
    {
        private Action m_onDispose;

        internal UpdateSuspender(Action onDispose)
        {
            m_onDispose = onDispose;
        }

        public void Dispose()
        {
            m_onDispose?.Invoke();
            m_onDispose = null;
        }
    }
}
