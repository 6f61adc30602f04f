/*
 * Presents a node's native IMotion block as managed values. These cover acceleration, velocity and
 * jerk limits, dwell time, stop deceleration, and the measured, commanded and tracking position,
 * velocity and torque. Every value wrapper is bound to the address of its native field, so all of
 * them share the single native IMotion. The advanced motion and homing wrappers are built from the
 * same block, so this one object gives access to that whole part of the tree.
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
    /// Access to the IMotion interface.
    /// </summary>
    public partial class cliMotion:
        cliIMotion
    {
        private unsafe IMotion* myMotion;
        cliIValue<double> m_AccLimit;
        cliIValue<double> m_VelLimit;
        cliIValue<uint> m_JrkLimit;
        cliIValue<double> m_JrkLimitDelay;
        cliIValue<uint> m_DwellMs;
        cliIValue<double> m_NodeStopDecelLim;
        cliIValue<double> m_PosnMeasured;
        cliIValue<double> m_PosnCommanded;
        cliIValue<double> m_PosnTracking;
        cliIValue<double> m_VelMeasured;
        cliIValue<double> m_VelCommanded;
        cliIValue<double> m_TrqMeasured;
        cliIValue<double> m_TrqCommanded;
        cliIMotionAdv m_Adv;
        cliIHoming m_Homing;

        public unsafe cliMotion(IMotion* val)
        {
            // The stored pointer is used by every later line, so this assignment must come first.
            this.myMotion = val;
            m_AccLimit = new cliValueDouble(&val->AccLimit);
            m_VelLimit = new cliValueDouble(&myMotion->VelLimit);
            // Jerk limit and dwell time use the unsigned wrapper, while their neighbours use the
            // double wrapper; changing a field's type means changing both the wrapper class and
            // the cliIValue type argument.
            m_JrkLimit = new cliValueUnsigned(&myMotion->JrkLimit);
            m_JrkLimitDelay = new cliValueDouble(&myMotion->JrkLimitDelay);
            m_DwellMs = new cliValueUnsigned(&myMotion->DwellMs);
            m_NodeStopDecelLim = new cliValueDouble(&myMotion->NodeStopDecelLim);
            // The measured, commanded and tracking values are bound exactly like the limits, so
            // nothing in this wrapper distinguishes read-only fields from writable ones.
            m_PosnMeasured = new cliValueDouble(&myMotion->PosnMeasured);
            m_PosnCommanded = new cliValueDouble(&myMotion->PosnCommanded);
            m_PosnTracking = new cliValueDouble(&myMotion->PosnTracking);
            m_VelMeasured = new cliValueDouble(&myMotion->VelMeasured);
            m_VelCommanded = new cliValueDouble(&myMotion->VelCommanded);
            m_TrqMeasured = new cliValueDouble(&myMotion->TrqMeasured);
            m_TrqCommanded = new cliValueDouble(&myMotion->TrqCommanded);
            // The nested wrappers receive pointers to members of the same native block, so they
            // share its lifetime.
            m_Adv = new cliMotionAdv(myMotion->Adv);
            m_Homing = new cliHoming(myMotion->Homing);
            m_disposeLock = new object();
        }

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// True runs the managed cleanup and false the unmanaged one, never both.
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
    };
}
