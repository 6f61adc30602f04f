/*
 * Runs the acquire action during construction and the release action on each Dispose; release is
 * stored only after acquire returns.
 */
using System;

namespace Syraren.Applications.ClearView.Model.Ports.Syraren
{
    public class IndividualLock : IDisposable
    {

        private readonly Action m_releaseLockAction;

        public IndividualLock(Action acquireLock, Action releaseLock)
        {
            acquireLock();
            m_releaseLockAction = releaseLock;
        }

        public void Dispose()
        {
            m_releaseLockAction();
        }

    }
}
