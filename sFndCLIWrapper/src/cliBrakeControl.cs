/*
 * Holds a native IBrakeControl pointer behind the managed cliIBrakeControl interface. Disposal
 * only runs an empty managed cleanup step.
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
    /// Access to the IBrakeControl interface.
    /// </summary>
    public class cliBrakeControl:
        cliIBrakeControl
    {
        private unsafe IBrakeControl* myBrakeControl;

        /// <summary>
        /// The constructor keeps the raw pointer without copying the native object, so that object
        /// must stay valid while this wrapper uses it.
        /// </summary>
        public unsafe cliBrakeControl(IBrakeControl* val)
        {
            this.myBrakeControl = val;
        }

        private void DisposeAllManagedReferences()
        {
        }

        #region Dispose Members
        /// <summary>
        /// Only the disposing branch does any work; a call with false falls through without running
        /// either cleanup method.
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
        public virtual unsafe bool BrakeEngaged(uint brakeNum)
        {
            bool engaged = myBrakeControl->Engaged(brakeNum);
            GC.KeepAlive(this);
            return engaged;
        }

        public virtual unsafe cliIBrakeControl._BrakeControls BrakeSetting(uint brakeNum)
        {
            if (brakeNum > 1)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            cliIBrakeControl._BrakeControls setting = (cliIBrakeControl._BrakeControls)myBrakeControl->Setting[brakeNum];
            GC.KeepAlive(this);
            return setting;
        }

        public virtual unsafe void BrakeSetting(uint brakeNum, cliIBrakeControl._BrakeControls brakeMode)
        {
            if (brakeNum > 1)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            myBrakeControl->Setting[brakeNum] = (int)brakeMode;
            GC.KeepAlive(this);
        }
    };
}
