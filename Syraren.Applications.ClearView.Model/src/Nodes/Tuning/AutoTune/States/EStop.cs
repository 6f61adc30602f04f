/*
 * Reports itself as AtMajorState.EStop and behaves like the other simple states: entering sets
 * InProgress and sleeps one second, and acting sets Completed and sleeps one second. Leaving does
 * nothing, and inputs and outputs are never read or written.
 */
namespace Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune.States
{
    internal class EStop : IAutoTuneState<Inputs, Outputs>, System.IDisposable
    {
        private StateStatus m_status = StateStatus.Completed;

        public AtMajorState AutoTuneState()
        {
            return AtMajorState.EStop;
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
        /// <summary>
        /// Only sets the flag, since there is nothing to release. The disposing argument is not
        /// used, and repeated calls do nothing further.
        /// </summary>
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
