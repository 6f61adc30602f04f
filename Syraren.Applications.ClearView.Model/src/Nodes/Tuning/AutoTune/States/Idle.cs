/*
 * Reports itself as AtMajorState.Idle, with the same timing as the other simple states.
 * TransitionInto sets InProgress and sleeps one second, PerformActions sets Completed and sleeps
 * one second, and TransitionOutOf does nothing. Inputs and outputs stay untouched.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune.States
{
    internal class Idle : IAutoTuneState<Inputs, Outputs>, System.IDisposable
    {
        private StateStatus m_status = StateStatus.Completed;

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.Idle;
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
            // Calls the virtual overload with true and then suppresses finalization. The class
            // declares no finalizer, so the second call matters only to a subclass that adds one.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
