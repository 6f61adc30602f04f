/*
 * Reports itself as AtMajorState.Error and passes through entry and action with a one-second
 * blocking sleep each, changing nothing but its own status. TransitionInto sets InProgress,
 * PerformActions sets Completed, and TransitionOutOf does nothing.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune.States
{
    internal class Error : IAutoTuneState<Inputs, Outputs>, System.IDisposable
    {
        private StateStatus m_status = StateStatus.Completed;

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.Error;
        }

        public void PerformActions(Inputs inputs, ref Outputs outputs)
        {
            // The status changes before the sleep rather than after it, so Status already returns
            // Completed while this call is still blocked.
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
