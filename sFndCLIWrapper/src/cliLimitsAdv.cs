/*
 * Exposes the advanced torque limits of a native ILimitsAdv as managed doubles: the negative and
 * positive torque limits and their relaxation values. Each value is bound to its field's address
 * at construction. cliLimits creates this class from its Adv member, so these values live inside
 * that node's limits block.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
using static sFnd.Globals;
using static sFnd.Dialogs;
using static sFndCLIWrapper.StringTranslations;

namespace sFndCLIWrapper
{
    /// <summary>
    /// Access to the ILimitsAdv interface.
    /// </summary>
    public partial class cliLimitsAdv:
        cliILimitsAdv
    {
        private unsafe ILimitsAdv* myLimitsAdv;
        cliIValue<double> m_NegativeRelaxTCmsec;
        cliIValue<double> m_NegativeTrq;
        cliIValue<double> m_PositiveRelaxTCmsec;
        cliIValue<double> m_PositiveTrq;

        public unsafe cliLimitsAdv(ILimitsAdv* val)
        {
            // The pointer is stored before any field address is taken; val and myLimitsAdv are the
            // same pointer in the following lines.
            this.myLimitsAdv = val;
            // All four values use the double wrapper, matching their cliIValue<double> fields.
            m_NegativeRelaxTCmsec = new cliValueDouble(&val->NegativeRelaxTCmsec);
            m_NegativeTrq = new cliValueDouble(&myLimitsAdv->NegativeTrq);
            m_PositiveRelaxTCmsec = new cliValueDouble(&myLimitsAdv->PositiveRelaxTCmsec);
            m_PositiveTrq = new cliValueDouble(&myLimitsAdv->PositiveTrq);
            // The lock is created only after all four wrappers exist.
            m_disposeLock = new object();
        }

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// Only one of the two cleanup methods runs, depending on the flag.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                DisposeAllManagedReferences();
            }
            else
            {
                DisposeAllUnManagedReferences();
            }
        }

        /// <summary>Cleans up all resources associated with this object.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        public virtual cliIValue<double> NegativeRelaxTCmsec
        {
            get { return m_NegativeRelaxTCmsec; }
        }

        public virtual cliIValue<double> NegativeTrq
        {
            get { return m_NegativeTrq; }
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myLimitsAdv->Node); }
        }

        public virtual cliIValue<double> PositiveRelaxTCmsec
        {
            get { return m_PositiveRelaxTCmsec; }
        }

        public virtual cliIValue<double> PositiveTrq
        {
            get { return m_PositiveTrq; }
        }

        public virtual unsafe bool StartNegFoldback()
        {
            bool on = myLimitsAdv->Node->Data->NegFoldback != 0;
            GC.KeepAlive(this);
            return on;
        }

        public virtual unsafe void StartNegFoldback(bool engage)
        {
            myLimitsAdv->Node->Data->NegFoldback = engage ? 1 : 0;
            GC.KeepAlive(this);
        }

        public virtual unsafe bool StartPosFoldback()
        {
            bool on = myLimitsAdv->Node->Data->PosFoldback != 0;
            GC.KeepAlive(this);
            return on;
        }

        public virtual unsafe void StartPosFoldback(bool engage)
        {
            myLimitsAdv->Node->Data->PosFoldback = engage ? 1 : 0;
            GC.KeepAlive(this);
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            (m_NegativeRelaxTCmsec as IDisposable)?.Dispose();
            (m_NegativeTrq as IDisposable)?.Dispose();
            (m_PositiveRelaxTCmsec as IDisposable)?.Dispose();
            (m_PositiveTrq as IDisposable)?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
