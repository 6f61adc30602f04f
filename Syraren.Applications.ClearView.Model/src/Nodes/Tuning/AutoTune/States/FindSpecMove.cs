/*
 * Reports itself as AtMajorState.FindSpecMove and does no searching in the shown code; it only
 * moves its status and blocks the calling thread. TransitionInto sets InProgress and waits one
 * second, PerformActions sets Completed and waits one second, and TransitionOutOf is empty.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune.States
{
    internal class FindSpecMove : IAutoTuneState<Inputs, Outputs>, System.IDisposable
    {
        private StateStatus m_status = StateStatus.Completed;

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.FindSpecMove;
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
            // Set before the sleep, so Status already reads InProgress throughout the one-second
            // wait.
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
