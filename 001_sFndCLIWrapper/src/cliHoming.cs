/*
 * Wraps a native IHoming pointer; cliMotion creates it from its Homing member. The constructor
 * only stores the pointer, and disposal has nothing to release.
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
    /// Access to the IHoming interface.
    /// </summary>
    public class cliHoming:
        cliIHoming
    {
        private unsafe IHoming* myHoming;

        /// <summary>
        /// The pointer is not null-checked and must outlive this wrapper.
        /// </summary>
        public unsafe cliHoming(IHoming* val)
        {
            this.myHoming = val;
        }

        private void DisposeAllManagedReferences()
        {
        }

        #region Dispose Members
        /// <summary>
        /// A call with false does nothing.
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
    };
}
