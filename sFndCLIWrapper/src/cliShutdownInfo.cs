using System;
using System.Runtime.InteropServices;

namespace sFndCLIWrapper
{
    public partial class cliShutdownInfo : IDisposable
    {
        private unsafe _ShutdownInfo* myInfo;
        private cliMGNodeStopReg m_StopType;
        private cliMNStatusReg m_StatusMask;
        private object m_disposeLock;
        private bool m_isDisposed;
        public unsafe cliShutdownInfo(_ShutdownInfo* info)
        {
            myInfo = info;
            m_StopType = new cliMGNodeStopReg((_mgNodeStopReg*)((byte*)info + 2));
            m_StatusMask = new cliMNStatusReg((_mnStatusReg*)((byte*)myInfo + 6));
            m_disposeLock = new object();
        }

        /// <summary>The native entry, for handing it to the group shutdown.</summary>
        internal unsafe _ShutdownInfo* Info
        {
            get { return myInfo; }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyManaged();
            }
            else
            {
                DestroyUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
        private void DestroyManaged()
        {
            m_StopType?.Dispose();
            m_StatusMask?.Dispose();
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DestroyUnmanaged()
        {
        }
    }
}
