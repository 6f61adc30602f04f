/*
 * Owns a native system manager and forwards link speed changes for a numbered port network to the
 * native module. After each native call, GC.KeepAlive(this) keeps the managed object and its
 * pointer reachable until the call returns. Disposal uses the same two paths as the network access
 * type.
 */
namespace sFndCLIWrapper
{
    using System;
    using System.Runtime.InteropServices;

    public partial class cliSystemManager : cliISystemManager
    {
        private bool m_isDisposed;
        private object m_disposeLock = new object();
        private static cliParamChangedCallbackWrapped paramChangedCallback;
        private static cliParamChangedCallback userParamChangedCallback;
        private static cliNetworkChangedCallbackWrapped networkChangedCallback;
        private static cliNetworkChangedCallback userNetworkChangedCallback;
        private static cliInvalidateCacheCallbackWrapped invalidateNodeCacheCallback;
        private static cliInvalidateCacheCallback userInvalidateNodeCacheCallback;
        private static cliMNParamChg chgItemWrap;
        /// <summary>
        /// The field initializer creates the native manager before the constructor body runs, so
        /// every instance holds a pointer from the start.
        /// </summary>
        private unsafe sFnd.SysManager* myMgr = NativeModule.CreateSysManager();
        public const int NetworkControllerMax = 3;

        public unsafe cliSystemManager()
        {
            GC.KeepAlive(this);
        }

        public virtual unsafe void ChangeLinkSpeed(uint netNumber, cliNetworkRates portRate)
        {
            try
            {
                // The managed rate is cast straight to the native rate type, so the two
                // enumerations must keep matching numeric values.
                NativeModule.ChangeLinkSpeed(this.myMgr, netNumber, (_netRates) portRate);
            }
            finally
            {
                GC.KeepAlive(this);
            }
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

        static cliSystemManager()
        {
        }
    }
}
