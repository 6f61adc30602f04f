/*
 * Wraps a native IGrpShutdown pointer for managed callers. The constructor only stores the
 * pointer, and disposal has no managed references to release.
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
    /// Access to the IGrpShutdown interface.
    /// </summary>
    public class cliGrpShutdown:
        cliIGrpShutdown
    {
        private unsafe IGrpShutdown* myGrpShutdown;

        /// <summary>
        /// The pointer is stored as given, with no null check, so the native object must stay valid
        /// for as long as this wrapper uses it.
        /// </summary>
        public unsafe cliGrpShutdown(IGrpShutdown* val)
        {
            this.myGrpShutdown = val;
        }

        private void DisposeAllManagedReferences()
        {
        }

        #region Dispose Members
        /// <summary>
        /// A call with false does nothing here; only true reaches the empty managed cleanup.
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
        public virtual unsafe bool GetGlobalStop()
        {
            bool stop = myGrpShutdown->GlobalStop != 0;
            GC.KeepAlive(this);
            return stop;
        }

        public virtual unsafe void ShutdownInitiate()
        {
            myGrpShutdown->Initiate();
            GC.KeepAlive(this);
        }

        public virtual unsafe void ShutdownWhen(uint nodeIndex, cliShutdownInfo theInfo)
        {
            _ShutdownInfo* entry = myGrpShutdown->Info(nodeIndex);
            if (entry == null)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            *entry = *theInfo.Info;
            GC.KeepAlive(this);
        }

        public virtual unsafe cliShutdownInfo ShutdownWhenGet(uint nodeIndex)
        {
            _ShutdownInfo* entry = myGrpShutdown->Info(nodeIndex);
            if (entry == null)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            GC.KeepAlive(this);
            return new cliShutdownInfo(entry);
        }
    };
}
