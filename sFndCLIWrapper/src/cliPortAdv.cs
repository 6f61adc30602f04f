/*
 * Wraps a native IPortAdv pointer together with a cliAttnPort built from its Attn member. Both are
 * set up at construction, and disposal then takes either a managed or an unmanaged path.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
using static sFnd.Globals;
using static sFnd.Dialogs;
using static sFndCLIWrapper.StringTranslations;


namespace sFndCLIWrapper
{
    public partial class cliPortAdv:
        cliIPortAdv
    {
        private unsafe IPortAdv* myPortAdv;
        private cliIAttnPort m_Attn;
        #region constructors

        public unsafe cliPortAdv(IPortAdv* val)
        {
            this.myPortAdv = val;
            // This runs after the pointer is stored and dereferences it, so a null val fails here.
            // Each cliPortAdv gets its own attention wrapper, but that class shares its callback
            // slots statically.
            m_Attn = new cliAttnPort(val->Attn);
            // The lock is created last, after both wrapped references exist.
            m_disposeLock = new object();
        }
        #endregion


        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// The flag selects exactly one path: true gives managed cleanup and false gives unmanaged
        /// cleanup.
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
        public virtual cliIAttnPort Attn
        {
            get { return m_Attn; }
        }

        public virtual unsafe bool GetNextNetChange(ref ushort pNetChange)
        {
            ushort change;
            bool got = myPortAdv->Port->NextNetChange(&change);
            GC.KeepAlive(this);
            if (got)
            {
                pNetChange = change;
            }
            return got;
        }

        public virtual unsafe void SetBackgroundPolling(bool enable)
        {
            myPortAdv->Port->BackgroundPolling = enable ? 1 : 0;
            GC.KeepAlive(this);
        }

        public virtual unsafe void TriggerMovesInGroup(uint groupNumber)
        {
            myPortAdv->GroupTriggered = groupNumber;
            GC.KeepAlive(this);
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            m_Attn?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
