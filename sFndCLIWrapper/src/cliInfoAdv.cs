/*
 * Wraps a native IInfoAdv pointer for managed callers. The constructor only stores the pointer,
 * and disposal releases nothing.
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
    /// Access to the IInfoAdv interface.
    /// </summary>
    public class cliInfoAdv:
        cliIInfoAdv
    {
        private unsafe IInfoAdv* myInfoAdv;

        /// <summary>
        /// The pointer is stored without validation, so the native object must stay alive for as
        /// long as this wrapper uses it.
        /// </summary>
        public unsafe cliInfoAdv(IInfoAdv* val)
        {
            this.myInfoAdv = val;
        }

        private void DisposeAllManagedReferences()
        {
        }

        #region Dispose Members
        /// <summary>
        /// With false, no cleanup runs at all.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
            {
                DisposeAllManagedReferences();
            }
        }

        /// <summary>Cleans up all resources associated with this object.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myInfoAdv->Node); }
        }
    };
}
