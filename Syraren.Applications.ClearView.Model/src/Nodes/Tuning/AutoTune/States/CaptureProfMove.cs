/*
 * Reports itself as AtMajorState.CaptureProfMove and finishes through two one-second blocking
 * waits, ignoring both inputs and outputs. TransitionInto marks the status InProgress before its
 * wait, PerformActions marks it Completed before its wait, and TransitionOutOf is empty.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune.States
{
    internal class CaptureProfMove : IAutoTuneState<Inputs, Outputs>, System.IDisposable
    {
        /// <summary>
        /// Starts at Completed; TransitionInto is the only call that moves it to InProgress, and a
        /// later PerformActions moves it back.
        /// </summary>
        private StateStatus m_status = StateStatus.Completed;

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.CaptureProfMove;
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
