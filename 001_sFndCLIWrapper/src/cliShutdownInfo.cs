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
    }
}
