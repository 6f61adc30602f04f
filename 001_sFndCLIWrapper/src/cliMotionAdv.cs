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
    };
}
