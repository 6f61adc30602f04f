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
        public virtual cliIValue<Double> AccLimit
        {
            get { return m_AccLimit; }
            set { m_AccLimit = value; }
        }

        public virtual unsafe void AddToPosition(double adjAmount)
        {
            myMotion->AddToPosition(adjAmount);
            GC.KeepAlive(this);
        }

        public virtual cliIMotionAdv Adv
        {
            get { return m_Adv; }
        }

        public virtual cliIValue<UInt32> DwellMs
        {
            get { return m_DwellMs; }
            set { m_DwellMs = value; }
        }

        public virtual unsafe cliStimModes GetStimMode()
        {
            cliStimModes mode = (cliStimModes)myMotion->Node->Data->StimMode;
            GC.KeepAlive(this);
            return mode;
        }

        public virtual unsafe void GroupNodeStop(cliNodeStopCodes howToStop)
        {
            myMotion->Node->Port->NodeStop((int)howToStop);
            GC.KeepAlive(this);
        }

        public virtual cliIHoming Homing
        {
            get { return m_Homing; }
        }

        public virtual unsafe bool IsReady()
        {
            bool ready = myMotion->Node->Status->IsReady();
            GC.KeepAlive(this);
            return ready;
        }

        public virtual cliIValue<UInt32> JrkLimit
        {
            get { return m_JrkLimit; }
            set { m_JrkLimit = value; }
        }

        public virtual cliIValue<Double> JrkLimitDelay
        {
            get { return m_JrkLimitDelay; }
            set { m_JrkLimitDelay = value; }
        }

        public virtual unsafe bool MoveIsDone()
        {
            bool done = myMotion->MoveIsDone();
            GC.KeepAlive(this);
            return done;
        }

        public virtual unsafe double MovePosnDurationMsec(int target, bool targetIsAbsolute)
        {
            double ms = myMotion->MovePosnDurationMsec(target, targetIsAbsolute, false);
            GC.KeepAlive(this);
            return ms;
        }

        public virtual UInt32 MovePosnStart(int target, bool targetIsAbsolute, bool addPostMoveDwell)
        {
            return MovePosnStart(target, targetIsAbsolute, addPostMoveDwell, false, false);
        }

        public virtual unsafe UInt32 MovePosnStart(int target, bool targetIsAbsolute, bool addPostMoveDwell, bool repeat, bool reciprocate)
        {
            uint moveNum;
            _cnErrCode err = myMotion->MovePosnStart(target, targetIsAbsolute, addPostMoveDwell, false, false, repeat, reciprocate, &moveNum);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            return moveNum;
        }

        public virtual unsafe double MoveVelDurationMsec(double target)
        {
            double ms = myMotion->MoveVelDurationMsec(target);
            GC.KeepAlive(this);
            return ms;
        }

        public virtual unsafe UInt32 MoveVelStart(double target)
        {
            uint moveNum;
            _cnErrCode err = myMotion->MoveVelStart(target, false, &moveNum);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            return moveNum;
        }

        public virtual unsafe bool MoveWentDone()
        {
            bool done = myMotion->MoveWentDone();
            GC.KeepAlive(this);
            return done;
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myMotion->Node); }
        }

        public virtual unsafe void NodeStop(cliNodeStopCodes howToStop)
        {
            myMotion->NodeStop((int)howToStop);
            GC.KeepAlive(this);
        }

        public virtual unsafe void NodeStopClear()
        {
            myMotion->NodeStop((int)cliNodeStopCodes.STOP_TYPE_CLR_ALL);
            GC.KeepAlive(this);
        }

        public virtual cliIValue<Double> NodeStopDecelLim
        {
            get { return m_NodeStopDecelLim; }
            set { m_NodeStopDecelLim = value; }
        }

        public virtual cliIValue<Double> PosnCommanded
        {
            get { return m_PosnCommanded; }
        }

        public virtual cliIValue<Double> PosnMeasured
        {
            get { return m_PosnMeasured; }
        }

        public virtual cliIValue<Double> PosnTracking
        {
            get { return m_PosnTracking; }
        }

        public virtual unsafe void SetStimulus(cliStimModes mode, double amplitude, double period)
        {
            myMotion->SetStimulus((int)mode, amplitude, period);
            GC.KeepAlive(this);
        }

        public virtual unsafe void SyncPosition()
        {
            myMotion->SyncPosition();
            GC.KeepAlive(this);
        }

        public virtual cliIValue<Double> TrqCommanded
        {
            get { return m_TrqCommanded; }
        }

        public virtual cliIValue<Double> TrqMeasured
        {
            get { return m_TrqMeasured; }
        }

        public virtual cliIValue<Double> VelCommanded
        {
            get { return m_VelCommanded; }
        }

        public virtual cliIValue<Double> VelLimit
        {
            get { return m_VelLimit; }
            set { m_VelLimit = value; }
        }

        public virtual cliIValue<Double> VelMeasured
        {
            get { return m_VelMeasured; }
        }

        public virtual unsafe bool VelocityAtTarget()
        {
            ulong rt = (ulong)Sim.Get(myMotion->Node, Sim.PStatusRt);
            GC.KeepAlive(this);
            return (rt & Sim.StVelAtTarget) != 0;
        }

        public virtual unsafe bool VelocityReachedTarget()
        {
            // Reached since the last check: the rising edge of the at-velocity bit, which is consumed.
            NodeData* d = myMotion->Node->Data;
            d->Advance();
            bool reached = ((ulong)d->Params[Sim.PStatusRise] & Sim.StVelAtTarget) != 0;
            d->Params[Sim.PStatusRise] = (ulong)d->Params[Sim.PStatusRise] & ~Sim.StVelAtTarget;
            GC.KeepAlive(this);
            return reached;
        }

        public virtual unsafe bool WentNotReady()
        {
            // Went not-ready since the last check: the rising edge of the not-ready bit, which is consumed.
            NodeData* d = myMotion->Node->Data;
            d->Advance();
            bool went = ((ulong)d->Params[Sim.PStatusRise] & Sim.StNotReady) != 0;
            d->Params[Sim.PStatusRise] = (ulong)d->Params[Sim.PStatusRise] & ~Sim.StNotReady;
            GC.KeepAlive(this);
            return went;
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            (m_AccLimit as IDisposable)?.Dispose();
            (m_VelLimit as IDisposable)?.Dispose();
            (m_JrkLimit as IDisposable)?.Dispose();
            (m_JrkLimitDelay as IDisposable)?.Dispose();
            (m_DwellMs as IDisposable)?.Dispose();
            (m_NodeStopDecelLim as IDisposable)?.Dispose();
            (m_PosnMeasured as IDisposable)?.Dispose();
            (m_PosnCommanded as IDisposable)?.Dispose();
            (m_PosnTracking as IDisposable)?.Dispose();
            (m_VelMeasured as IDisposable)?.Dispose();
            (m_VelCommanded as IDisposable)?.Dispose();
            (m_TrqMeasured as IDisposable)?.Dispose();
            (m_TrqCommanded as IDisposable)?.Dispose();
            m_Adv?.Dispose();
            m_Homing?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
