/*
 * Presents a native IPort as a managed cliIPort and builds the wrappers for its group-shutdown,
 * brake-control and advanced sub-interfaces once, at construction. Control flows down the tree:
 * cliPortAdv in turn builds a cliAttnPort. Every wrapper holds a raw pointer into the same native
 * port, so that port must outlive all of them.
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
    /// Generalized access to the IPort interface.
    /// </summary>
    public partial class cliPort:
        cliIPort
    {
        private unsafe IPort* myPort;
        private cliIGrpShutdown m_GrpShutdown;
        private cliIBrakeControl m_BrakeControl;
        private cliIPortAdv m_Adv;

        public unsafe cliPort(IPort* port)
        {
            // The port pointer must be stored before the next lines, which read its members
            // through both port and myPort.
            this.myPort = port;
            // Each child wrapper receives the native member pointer directly, so the children
            // share the parent's native object rather than copying it.
            m_GrpShutdown = new cliGrpShutdown(port->GrpShutdown);
            m_BrakeControl = new cliBrakeControl(myPort->BrakeControl);
            m_Adv = new cliPortAdv(myPort->Adv);
            m_disposeLock = new object();
        }

        #region Dispose Members
        private object m_disposeLock;
        private bool m_isDisposed;

        /// <summary>
        /// Dispose(true) follows the managed path only; the unmanaged path runs only for false.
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
