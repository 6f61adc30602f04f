/*
 * Exposes the two captured position values of a native IStatusAdv as signed managed values, each
 * bound to its field's address. cliStatus creates this class from its Adv member.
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
    /// Access to the IStatusAdv interface.
    /// </summary>
    public partial class cliStatusAdv:
        cliIStatusAdv
    {
        private unsafe IStatusAdv* myStatusAdv;
        cliIValue<int> m_CapturedHiResPosn;
        cliIValue<int> m_CapturedPos;
        #region constructors

        public unsafe cliStatusAdv(IStatusAdv* val)
        {
            this.myStatusAdv = val;
            // Both captured positions use the signed wrapper, so negative positions come through
            // with their sign.
            m_CapturedHiResPosn = new cliValueSigned(&val->CapturedHiResPosn);
            m_CapturedPos = new cliValueSigned(&myStatusAdv->CapturedPos);
            // The lock is created after both wrappers are bound.
            m_disposeLock = new object();
        }
        #endregion


        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// The flag selects a single cleanup path: managed for true, unmanaged for false.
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
        public virtual cliIValue<int> CapturedHiResPosn
        {
            get { return m_CapturedHiResPosn; }
        }

        public virtual cliIValue<int> CapturedPos
        {
            get { return m_CapturedPos; }
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myStatusAdv->Node); }
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            (m_CapturedHiResPosn as IDisposable)?.Dispose();
            (m_CapturedPos as IDisposable)?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
