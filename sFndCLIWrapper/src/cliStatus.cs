/*
 * Presents a node's native IStatus block as typed managed values. These are four status registers
 * (real-time, rise, fall and accumulated), warning and alert registers, RMS level, temperature and
 * power register. The block also has an advanced status wrapper. Each value is bound by address to
 * a field of the same native IStatus, so all wrappers share its lifetime.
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
    /// Access to the IStatus interface.
    /// </summary>
    public partial class cliStatus:
        cliIStatus
    {
        private unsafe IStatus* myStatus;
        cliIValue<cliMNStatusReg> m_RT;
        cliIValue<cliMNStatusReg> m_Rise;
        cliIValue<cliMNStatusReg> m_Fall;
        cliIValue<cliMNStatusReg> m_Accum;
        cliIValue<cliAlertReg> m_Warnings;
        cliIValue<cliAlertReg> m_Alerts;
        cliIValue<double> m_RMSLevel;
        cliIValue<double> m_Temperature;
        cliIValue<cliMNPowerReg> m_Power;
        cliIStatusAdv m_Adv;

        public unsafe cliStatus(IStatus* val)
        {
            // This must come first, because later lines read fields through myStatus.
            this.myStatus = val;
            // RT, Rise, Fall and Accum all use cliValueStatus, so all four expose the same
            // cliMNStatusReg type.
            m_RT = new cliValueStatus(&val->RT);
            m_Rise = new cliValueStatus(&myStatus->Rise);
            m_Fall = new cliValueStatus(&myStatus->Fall);
            m_Accum = new cliValueStatus(&myStatus->Accum);
            // Warnings and Alerts share the alert register wrapper and type.
            m_Warnings = new cliValueAlert(&myStatus->Warnings);
            m_Alerts = new cliValueAlert(&myStatus->Alerts);
            m_RMSLevel = new cliValueDouble(&myStatus->RMSLevel);
            m_Temperature = new cliValueDouble(&myStatus->Temperature);
            m_Power = new cliValuePowerReg(&myStatus->Power);
            // The advanced wrapper receives the nested native member, not a copy of it.
            m_Adv = new cliStatusAdv(myStatus->Adv);
            m_disposeLock = new object();
        }

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// True gives managed cleanup; false gives unmanaged cleanup.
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
        public virtual cliIValue<cliMNStatusReg> Accum
        {
            get { return m_Accum; }
        }

        public virtual cliIStatusAdv Adv
        {
            get { return m_Adv; }
        }

        public virtual cliIValue<cliAlertReg> Alerts
        {
            get { return m_Alerts; }
        }

        public virtual unsafe void AlertsClear()
        {
            myStatus->AlertsClear();
            GC.KeepAlive(this);
        }

        public virtual cliIValue<cliMNStatusReg> Fall
        {
            get { return m_Fall; }
        }

        public virtual unsafe bool HadTorqueSaturation()
        {
            ulong accum = (ulong)Sim.Get(myStatus->Node, Sim.PStatusAccum);
            GC.KeepAlive(this);
            return (accum & Sim.StTorqueSat) != 0;
        }

        public virtual unsafe bool IsReady()
        {
            bool ready = myStatus->IsReady();
            GC.KeepAlive(this);
            return ready;
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myStatus->Node); }
        }

        public virtual cliIValue<cliMNPowerReg> Power
        {
            get { return m_Power; }
        }

        public virtual cliIValue<double> RMSLevel
        {
            get { return m_RMSLevel; }
        }

        public virtual cliIValue<cliMNStatusReg> RT
        {
            get { return m_RT; }
        }

        public virtual cliIValue<cliMNStatusReg> Rise
        {
            get { return m_Rise; }
        }

        public virtual cliIValue<double> Temperature
        {
            get { return m_Temperature; }
        }

        public virtual cliIValue<cliAlertReg> Warnings
        {
            get { return m_Warnings; }
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            (m_RT as IDisposable)?.Dispose();
            (m_Rise as IDisposable)?.Dispose();
            (m_Fall as IDisposable)?.Dispose();
            (m_Accum as IDisposable)?.Dispose();
            (m_Warnings as IDisposable)?.Dispose();
            (m_Alerts as IDisposable)?.Dispose();
            (m_RMSLevel as IDisposable)?.Dispose();
            (m_Temperature as IDisposable)?.Dispose();
            (m_Power as IDisposable)?.Dispose();
            m_Adv?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
