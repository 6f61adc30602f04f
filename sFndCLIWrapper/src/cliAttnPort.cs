/*
 * Wraps a native IAttnPort pointer and declares the attention callback slots shared by every
 * instance of this class. Instance disposal releases nothing, because the callback fields are
 * static.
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
    /// Access to the IAttnPort interface.
    /// </summary>
    public class cliAttnPort:
        cliIAttnPort
    {
        private unsafe IAttnPort* myAttnPort;

        public unsafe cliAttnPort(IAttnPort* val)
        {
            this.myAttnPort = val;
        }

        /// <summary>
        /// Because this field and detectedWrap are static, one slot is shared by all cliAttnPort
        /// instances. Any assignment replaces the delegate for all of them, and the delegate stays
        /// reachable regardless of when an instance is disposed.
        /// </summary>
        static cliMNAttnCallback userCallback;
        // Callbacks
        static cliMNAttnReqReg detectedWrap;
        static cliMNAttnCallbackWrapped wrappedCallback;

        /// <summary>The request is copied before the user handler sees it.</summary>
        private static unsafe void AttnWrapped(_mnAttnReqReg* detected)
        {
            detectedWrap = new cliMNAttnReqReg(detected);
            userCallback?.Invoke(detectedWrap);
        }

        private void DisposeAllManagedReferences()
        {
        }

        #region Dispose Members
        /// <summary>
        /// A call with false performs no cleanup.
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
        public virtual unsafe void AttnHandler(cliMNAttnCallback theNewHandler)
        {
            // The wrapped delegate stays in a static field while the native side holds its pointer.
            userCallback = theNewHandler;
            wrappedCallback = theNewHandler == null ? null : new cliMNAttnCallbackWrapped(AttnWrapped);
            myAttnPort->Handler = theNewHandler == null ? null : (delegate* unmanaged<_mnAttnReqReg*, void>)Marshal.GetFunctionPointerForDelegate(wrappedCallback);
            GC.KeepAlive(this);
        }

        public virtual unsafe void Enable(bool newState)
        {
            myAttnPort->Enabled = newState ? 1 : 0;
            GC.KeepAlive(this);
        }

        public virtual unsafe bool Enabled()
        {
            bool enabled = myAttnPort->Enabled != 0;
            GC.KeepAlive(this);
            return enabled;
        }

        public virtual bool HasAttnHandler()
        {
            return userCallback != null;
        }

        public virtual unsafe cliIAttnPort._attnState WaitForAttn(cliMNAttnReqReg attnRecvd)
        {
            int state = myAttnPort->WaitForAttn(attnRecvd.Reg, 100);
            GC.KeepAlive(this);
            return (cliIAttnPort._attnState)state;
        }
    };
}
