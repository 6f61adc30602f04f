/*
 * Defines two managed entry points to the native network. cliNetAccess keeps two 16-bit numbers
 * and calls ReleaseManaged on Dispose. cliSystemManager takes the native system manager when it is
 * created and deletes it on Dispose. Callback delegates are kept in static fields, so every
 * cliSystemManager shares them.
 */
using System;


using sFndCLIWrapper.Extensions;

namespace sFndCLIWrapper
{
    #region Network Hierarchy Primitives

    /// <summary>
    /// cliNetAccess.cs - A wrapper class for the managed side of things
    /// </summary>
    public unsafe partial class cliNetAccess : cliINetAccess, IDisposable
    {
        private ushort m_addr;
        private ushort m_cNum;

        #region Dispose

        private void ReleaseUnmanaged()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseManaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
    #endregion

    #region System Manager

    /// <summary>
    /// Class for C# applications to
    /// call on and access the network
    /// </summary>
    public unsafe partial class cliSystemManager : cliISystemManager
    {
        /// <summary>
        /// Garbage management
        /// </summary>
        private bool m_isDisposed = false;

        /// <summary>
        /// Static fields are garbage-collection roots, so the delegates stored here stay reachable
        /// for the whole process, whichever instance set them.
        /// </summary>
        private static cliParamChangedCallbackWrapped paramChangedCallback;
        private static cliParamChangedCallback userParamChangedCallback;

        private static cliNetworkChangedCallbackWrapped networkChangedCallback;
        private static cliNetworkChangedCallback userNetworkChangedCallback;

        private static cliInvalidateCacheCallbackWrapped invalidateNodeCacheCallback;
        private static cliInvalidateCacheCallback userInvalidateNodeCacheCallback;

        private static cliMNParamChg chgItemWrap;

        public const int NetworkControllerMax = 3;

        /// <summary>
        /// The field initializer runs before the constructor body, so the native manager is fetched
        /// as soon as any instance is created.
        /// </summary>
        private unsafe sFnd.SysManager* myMgr = Module1.GetSysManager();

        private System.Object m_disposeLock = new object();

        /// <summary>
        /// cliSystemManager
        /// Misc Constructor call for the wrapped SysManager 
        /// call.
        /// </summary>
        public unsafe cliSystemManager()
        {
            GC.KeepAlive(this);
        }

        #region Dispose

        protected virtual void Dispose(bool disposing)
        {
            lock (m_disposeLock)
            {
                if (m_isDisposed) return;
                m_isDisposed = true;
            }
            if (disposing)
            {
                // Deletion runs only when disposing is true and myMgr is non-null, and the result
                // it returns is passed to ManagedException.ThrowOnError.
                sFnd.SysManager* mgr = myMgr;
                myMgr = null;
                if (mgr != null) ManagedException.ThrowOnError(mgr->SysManagerDelete());
            }
            else
            {
                // With disposing set to false, the native manager is not deleted; only
                // ReleaseUnmanaged runs.
                ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    #endregion
}
