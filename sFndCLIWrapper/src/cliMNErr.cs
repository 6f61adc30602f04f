using System;
using System.Runtime.InteropServices;

namespace sFndCLIWrapper
{
    public partial class cliMNErr : Exception, IDisposable
    {
        private unsafe sFnd._mnErr* myErr;
        private ValueType m_TheAddr;
        private string m_ErrorMsg;
        private object m_disposeLock;
        private bool m_isDisposed;
        public unsafe cliMNErr(sFnd._mnErr* val)
        {
            myErr = val;
            m_TheAddr = *(ushort*)val;
            m_ErrorMsg = new string((sbyte*)((byte*)val + 8));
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
        /// <summary>Marks the wrapper disposed; the native object belongs to the library.</summary>
        private void DestroyManaged()
        {
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void DestroyUnmanaged()
        {
        }
    }
}
