/*
 * Reports itself as AtMajorState.CapturePosnStim and completes after fixed one-second waits,
 * without reading inputs or writing outputs. TransitionInto sets the status to InProgress and
 * blocks the calling thread for a second. PerformActions then sets Completed and blocks for
 * another second, and TransitionOutOf does nothing.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune.States
{
    internal class CapturePosnStim : IAutoTuneState<Inputs, Outputs>, System.IDisposable
    {
        /// <summary>
        /// Initialized to Completed, so Status returns Completed even before TransitionInto has
        /// run.
        /// </summary>
        private StateStatus m_status = StateStatus.Completed;

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.CapturePosnStim;
        }

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            m_status = StateStatus.Completed;
            System.Threading.Thread.Sleep(1000);
        }

        public StateStatus Status()
        {
            return m_status;
        }

        public void TransitionInto(Inputs inputs, ref Outputs outputs)
        {
            m_status = StateStatus.InProgress;
            System.Threading.Thread.Sleep(1000);
        }

        public void TransitionOutOf(Inputs inputs, ref Outputs outputs)
        {
        }
        #region IDisposable Support
        private bool m_disposed = false; // To detect redundant calls
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }
        #endregion
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
