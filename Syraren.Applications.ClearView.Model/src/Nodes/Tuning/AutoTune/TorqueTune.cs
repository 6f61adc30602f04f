/*
 * Completes the torque step without any tuning. TransitionInto marks it InProgress and
 * PerformActions marks it Completed, each blocking the calling thread for one second with
 * Thread.Sleep. No parameters or commands are used, TransitionOutOf does nothing, and Dispose only
 * sets a flag.
 */
#nullable enable
using System;
using System.Threading;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune
{
    internal class TorqueTune : IAutoTuneState<Inputs, Outputs>
    {
        private StateStatus m_status;
        private bool m_disposed;

        public AtMajorState AutoTuneState() => AtMajorState.TorqueTune;

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            // Completed is set on the first call, so the state ends after a single PerformActions.
            m_status = StateStatus.Completed;
            Thread.Sleep(1000);
        }

        public StateStatus Status() => m_status;

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            m_status = StateStatus.InProgress;
            Thread.Sleep(1000);
        }

        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
            // Do nothing
        }

        #region Dispose
        /// <summary>
        /// Called by the Dispose method to actually dispose resources.
        /// </summary>
        /// <param name="disposing">If true, additional resources should be cleaned up.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
