/*
 * Presents a node's native ILimits block as managed values: global torque limit, two soft position
 * limits, position tracking limit and motor speed limit. An advanced limits wrapper is built from
 * its Adv member. Each value wrapper is bound by address to its native field, so the native block
 * must outlive this object and its children.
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
    /// Access to the ILimits interface.
    /// </summary>
    public partial class cliLimits:
        cliILimits
    {
        private unsafe ILimits* myLimits;
        cliIValue<double> m_TrqGlobal;
        cliIValue<int> m_SoftLimit1;
        cliIValue<int> m_SoftLimit2;
        cliIValue<uint> m_PosnTrackingLimit;
        cliIValue<double> m_MotorSpeedLimit;
        cliILimitsAdv m_Adv;

        public unsafe cliLimits(ILimits* val)
        {
            // This assignment must precede the rest, which reach fields through myLimits.
            this.myLimits = val;
            m_TrqGlobal = new cliValueDouble(&val->TrqGlobal);
            // The soft limits use the signed wrapper, so negative positions are kept.
            m_SoftLimit1 = new cliValueSigned(&myLimits->SoftLimit1);
            m_SoftLimit2 = new cliValueSigned(&myLimits->SoftLimit2);
            // The tracking limit uses the unsigned wrapper, so it cannot hold a negative value.
            m_PosnTrackingLimit = new cliValueUnsigned(&myLimits->PosnTrackingLimit);
            m_MotorSpeedLimit = new cliValueDouble(&myLimits->MotorSpeedLimit);
            // Building the advanced wrapper here completes the limits tree before the lock is
            // created.
            m_Adv = new cliLimitsAdv(myLimits->Adv);
            m_disposeLock = new object();
        }

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// True gives managed cleanup only; false gives unmanaged cleanup only.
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
        public virtual cliILimitsAdv Adv
        {
            get { return m_Adv; }
        }

        public virtual cliIValue<double> MotorSpeedLimit
        {
            get { return m_MotorSpeedLimit; }
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myLimits->Node); }
        }

        public virtual cliIValue<UInt32> PosnTrackingLimit
        {
            get { return m_PosnTrackingLimit; }
        }

        public virtual cliIValue<int> SoftLimit1
        {
            get { return m_SoftLimit1; }
        }

        public virtual cliIValue<int> SoftLimit2
        {
            get { return m_SoftLimit2; }
        }

        public virtual cliIValue<double> TrqGlobal
        {
            get { return m_TrqGlobal; }
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            (m_TrqGlobal as IDisposable)?.Dispose();
            (m_SoftLimit1 as IDisposable)?.Dispose();
            (m_SoftLimit2 as IDisposable)?.Dispose();
            (m_PosnTrackingLimit as IDisposable)?.Dispose();
            (m_MotorSpeedLimit as IDisposable)?.Dispose();
            m_Adv?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
