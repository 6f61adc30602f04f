/*
 * Gives a network access object the usual disposal pattern: Dispose() runs the managed cleanup
 * path and suppresses finalization, while a false argument takes the native release step instead.
 */
namespace sFndCLIWrapper
{
    using System;
    using System.Runtime.InteropServices;

    public partial class cliNetAccess : cliINetAccess, IDisposable
    {
        private ushort m_addr;
        private ushort m_cNum;

        private void ReleaseNative()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                this.DisposeManaged();
            }
            else
            {
                this.ReleaseNative();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
