/*
 * Exposes the advanced motion settings of a native IMotionAdv as managed values: start and end
 * distances, deceleration limit, head and tail velocity limit, and head and tail distances. Each
 * value wrapper is bound to the address of its native field at construction. cliMotion creates
 * this class from its Adv member.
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
    /// Access to the IMotionAdv interface.
    /// </summary>
    public partial class cliMotionAdv:
        cliIMotionAdv
    {
        private unsafe IMotionAdv* myMotionAdv;
        cliIValue<uint> m_AAfterStartDistance;
        cliIValue<uint> m_BeforeEndDistance;
        cliIValue<double> m_DecelLimit;
        cliIValue<double> m_HeadTailVelLimit;
        cliIValue<uint> m_HeadDistance;
        cliIValue<uint> m_TailDistance;


        public unsafe cliMotionAdv(IMotionAdv* val)
        {
            // The pointer is stored first because the following lines take field addresses through
            // myMotionAdv; the first line uses val, which is the same pointer.
            this.myMotionAdv = val;
            // Distances use the unsigned wrapper and limits the double wrapper; each wrapper must
            // match both the native field's type and its cliIValue type argument.
            m_AAfterStartDistance = new cliValueUnsigned(&val->AAfterStartDistance);
            m_BeforeEndDistance = new cliValueUnsigned(&myMotionAdv->BeforeEndDistance);
            m_DecelLimit = new cliValueDouble(&myMotionAdv->DecelLimit);
            m_HeadTailVelLimit = new cliValueDouble(&myMotionAdv->HeadTailVelLimit);
            m_HeadDistance = new cliValueUnsigned(&myMotionAdv->HeadDistance);
            m_TailDistance = new cliValueUnsigned(&myMotionAdv->TailDistance);
            // The lock is created last, after all six value wrappers are bound.
            m_disposeLock = new object();
        }

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// Exactly one cleanup path runs, selected by the flag.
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
        public virtual cliIValue<UInt32> AAfterStartDistance
        {
            get { return m_AAfterStartDistance; }
        }

        public virtual cliIValue<UInt32> BeforeEndDistance
        {
            get { return m_BeforeEndDistance; }
        }

        public virtual cliIValue<double> DecelLimit
        {
            get { return m_DecelLimit; }
        }

        public virtual cliIValue<UInt32> HeadDistance
        {
            get { return m_HeadDistance; }
        }

        public virtual cliIValue<double> HeadTailVelLimit
        {
            get { return m_HeadTailVelLimit; }
        }

        public virtual unsafe double MovePosnAsymDurationMsec(Int32 targetPosn, bool targetIsAbsolute)
        {
            double ms = myMotionAdv->Node->Motion->MovePosnDurationMsec(targetPosn, targetIsAbsolute, true);
            GC.KeepAlive(this);
            return ms;
        }

        public virtual unsafe UInt32 MovePosnAsymStart(Int32 targetPosn, bool targetIsAbsolute, bool isTriggered, bool hasDwell)
        {
            uint moveNum;
            _cnErrCode err = myMotionAdv->Node->Motion->MovePosnStart(targetPosn, targetIsAbsolute, hasDwell, isTriggered, true, false, false, &moveNum);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            return moveNum;
        }

        public virtual unsafe double MovePosnDurationMsec(Int32 targetPosn, bool targetIsAbsolute)
        {
            double ms = myMotionAdv->Node->Motion->MovePosnDurationMsec(targetPosn, targetIsAbsolute, false);
            GC.KeepAlive(this);
            return ms;
        }

        public virtual double MovePosnHeadTailDurationMsec(Int32 targetPosn, bool targetIsAbsolute, bool hasHead, bool hasTail)
        {
            // The head and tail are parts of the one move, which the library times as a whole.
            return MovePosnDurationMsec(targetPosn, targetIsAbsolute);
        }

        public virtual UInt32 MovePosnHeadTailStart(Int32 targetPosn, bool targetIsAbsolute, bool isTriggered, bool hasHead, bool hasTail, bool hasDwell)
        {
            return MovePosnStart(targetPosn, targetIsAbsolute, isTriggered, hasDwell);
        }

        public virtual unsafe UInt32 MovePosnStart(Int32 targetPosn, bool targetIsAbsolute, bool isTriggered, bool hasDwell)
        {
            uint moveNum;
            _cnErrCode err = myMotionAdv->Node->Motion->MovePosnStart(targetPosn, targetIsAbsolute, hasDwell, isTriggered, false, false, false, &moveNum);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            return moveNum;
        }

        public virtual unsafe double MoveVelDurationMsec(double targetCountsPerSec)
        {
            double ms = myMotionAdv->Node->Motion->MoveVelDurationMsec(targetCountsPerSec);
            GC.KeepAlive(this);
            return ms;
        }

        public virtual unsafe UInt32 MoveVelStart(double targetCountsPerSec, bool isTriggered)
        {
            uint moveNum;
            _cnErrCode err = myMotionAdv->Node->Motion->MoveVelStart(targetCountsPerSec, isTriggered, &moveNum);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            return moveNum;
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myMotionAdv->Node); }
        }

        public virtual cliIValue<UInt32> TailDistance
        {
            get { return m_TailDistance; }
        }

        public virtual unsafe UInt32 TriggerGroup()
        {
            uint group = myMotionAdv->Node->Data->Group;
            GC.KeepAlive(this);
            return group;
        }

        public virtual unsafe void TriggerGroup(UInt32 groupNumber)
        {
            myMotionAdv->Node->Data->Group = groupNumber;
            GC.KeepAlive(this);
        }

        public virtual unsafe void TriggerMove()
        {
            myMotionAdv->Node->Motion->Trigger();
            GC.KeepAlive(this);
        }

        public virtual unsafe void TriggerMovesInMyGroup()
        {
            myMotionAdv->Node->Motion->TriggerGroup(myMotionAdv->Node->Data->Group);
            GC.KeepAlive(this);
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            (m_AAfterStartDistance as IDisposable)?.Dispose();
            (m_BeforeEndDistance as IDisposable)?.Dispose();
            (m_DecelLimit as IDisposable)?.Dispose();
            (m_HeadTailVelLimit as IDisposable)?.Dispose();
            (m_HeadDistance as IDisposable)?.Dispose();
            (m_TailDistance as IDisposable)?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
