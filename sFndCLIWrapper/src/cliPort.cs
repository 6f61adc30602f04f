/*
 * Presents a native IPort as a managed cliIPort and builds the wrappers for its group-shutdown,
 * brake-control and advanced sub-interfaces once, at construction. Control flows down the tree:
 * cliPortAdv in turn builds a cliAttnPort. Every wrapper holds a raw pointer into the same native
 * port, so that port must outlive all of them.
 */
using System;
using System.Collections.Generic;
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
        public virtual cliIPortAdv Adv
        {
            get { return m_Adv; }
        }

        public virtual cliIBrakeControl BrakeControl
        {
            get { return m_BrakeControl; }
        }

        public virtual unsafe void CommandHubSave(string filePath)
        {
            _cnErrCode err = myPort->TraceSave(filePath, "hub");
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
        }

        public virtual unsafe void CommandTraceSave(string filePath)
        {
            _cnErrCode err = myPort->TraceSave(filePath, "trace");
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
        }

        public virtual unsafe cliNodeNetSource GetNetworkSource()
        {
            cliNodeNetSource source = (cliNodeNetSource)myPort->NetworkSource;
            GC.KeepAlive(this);
            return source;
        }

        public virtual cliIGrpShutdown GrpShutdown
        {
            get { return m_GrpShutdown; }
        }

        public virtual unsafe ushort NetNumber()
        {
            ushort net = (ushort)myPort->NetNumber;
            GC.KeepAlive(this);
            return net;
        }

        public virtual unsafe void NetNumber(ushort index)
        {
            myPort->NetNumber = index;
            GC.KeepAlive(this);
        }

        public virtual unsafe ushort NodeCount()
        {
            ushort count = myPort->NodeCount;
            GC.KeepAlive(this);
            return count;
        }

        public virtual unsafe void NodeStop(int stopType)
        {
            myPort->NodeStop(stopType);
            GC.KeepAlive(this);
        }

        public virtual unsafe cliINode Nodes(int index)
        {
            INode* node = myPort->Nodes(index);
            GC.KeepAlive(this);
            if (node == null || index >= myPort->NodeCount)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            return new cliNode(node);
        }

        public virtual unsafe cliPortOpenStates OpenState()
        {
            cliPortOpenStates state = (cliPortOpenStates)myPort->OpenState;
            GC.KeepAlive(this);
            return state;
        }

        public virtual unsafe void RestartCold()
        {
            myPort->Restart(true);
            GC.KeepAlive(this);
        }

        public virtual unsafe void RestartWarm()
        {
            myPort->Restart(false);
            GC.KeepAlive(this);
        }

        public virtual unsafe List<byte> RunCommand(List<byte> command)
        {
            _cnErrCode err = myPort->RunCommand(command.ToArray(), out byte[] response);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
            return new List<byte>(response);
        }

        public virtual bool WaitForOnline(int timeoutMsec)
        {
            // The port state is polled until it is online or the time is up.
            long end = Environment.TickCount64 + timeoutMsec;
            while (OpenState() != cliPortOpenStates.OPENED_ONLINE)
            {
                if (Environment.TickCount64 >= end)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DisposeAllManagedReferences()
        {
            m_GrpShutdown?.Dispose();
            m_BrakeControl?.Dispose();
            m_Adv?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DisposeAllUnManagedReferences()
        {
        }
    };
}
