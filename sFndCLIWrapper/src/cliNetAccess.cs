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

        /// <summary>
        /// Raw access to the link of the port that holds the node; theAddr is the node's number on
        /// the first port, or a multi-address (port * 16 + node).
        /// </summary>
        public cliNetAccess(ushort theAddr)
        {
            m_addr = (ushort)(theAddr & 15);
            m_cNum = (ushort)(theAddr >> 4);
        }

        /// <summary>The native port this object talks through.</summary>
        private unsafe IPort* Port
        {
            get
            {
                IPort* port = SysManager.Current == null ? null : SysManager.Current->Ports(m_cNum);
                if (port == null)
                {
                    new cliExceptionForwarder(_cnErrCode.MN_ERR_CLOSED);
                }
                return port;
            }
        }

        private void ReleaseNative()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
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
        public virtual unsafe cliCNErrCode EnterBypassMode()
        {
            Port->Bypass = 1;
            return cliCNErrCode.MN_OK;
        }

        public virtual unsafe cliCNErrCode EnterSerialMode(int bitSpeed, int format)
        {
            Port->SerialMode = 1;
            return cliCNErrCode.MN_OK;
        }

        public virtual unsafe cliCNErrCode ExitBypassMode()
        {
            Port->Bypass = 0;
            return cliCNErrCode.MN_OK;
        }

        public virtual unsafe cliCNErrCode ExitSerialMode()
        {
            Port->SerialMode = 0;
            return cliCNErrCode.MN_OK;
        }

        public virtual unsafe byte GetChar()
        {
            int c = Port->GetChar();
            if (c < 0)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_TIMEOUT);
            }
            return (byte)c;
        }

        public virtual unsafe int GetCharAvailable()
        {
            return Port->RxCount;
        }

        public virtual cliCNErrCode SendChar(byte theChar)
        {
            return SendChars(new byte[] { theChar });
        }

        public virtual unsafe bool SendCharAvailable()
        {
            return Port->Bypass != 0 || Port->SerialMode != 0;
        }

        public virtual unsafe cliCNErrCode SendChars(byte[] data)
        {
            return (cliCNErrCode)Port->SendChars(data);
        }

        public virtual unsafe cliCNErrCode StartBootLoader()
        {
            return (cliCNErrCode)Port->StartBootLoader(m_addr);
        }
        /// <summary>Nothing to release: the native object belongs to the library.</summary>
        private void DisposeManaged()
        {
        }
    }
}
