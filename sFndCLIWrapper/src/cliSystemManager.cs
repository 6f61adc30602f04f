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

        static cliSystemManager()
        {
        }
        public virtual void ComPortHub(uint netNumber, int portNumber, cliNetworkRates portRate)
        {
            // A numbered port is named as the operating system names serial ports.
            ComPortHub(netNumber, "COM" + portNumber, portRate);
        }

        public virtual unsafe void ComPortHub(uint netNumber, string portPath, cliNetworkRates portRate)
        {
            _cnErrCode err = myMgr->ComPortHub(netNumber, portPath, (_netRates)portRate);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
        }

        public virtual void Delay(uint msec)
        {
            System.Threading.Thread.Sleep((int)msec);
        }

        public virtual unsafe void FindComHubPorts(List<string> comHubPorts)
        {
            myMgr->PortNames(comHubPorts);
            GC.KeepAlive(this);
        }

        public virtual unsafe void InvalidateCacheHandler(cliInvalidateCacheCallback handler)
        {
            // The wrapped delegate stays in a static field while the native side holds its pointer.
            userInvalidateNodeCacheCallback = handler;
            invalidateNodeCacheCallback = handler == null ? null : new cliInvalidateCacheCallbackWrapped(InvalidateCacheWrapped);
            myMgr->InvalidateCache = handler == null ? null : (delegate* unmanaged<ushort, ushort, void>)Marshal.GetFunctionPointerForDelegate(invalidateNodeCacheCallback);
            GC.KeepAlive(this);
        }

        public virtual unsafe void NetworkChangedHandler(cliNetworkChangedCallback handler)
        {
            userNetworkChangedCallback = handler;
            networkChangedCallback = handler == null ? null : new cliNetworkChangedCallbackWrapped(NetworkChangedWrapped);
            myMgr->NetworkChanged = handler == null ? null : (delegate* unmanaged<ushort, ushort, void>)Marshal.GetFunctionPointerForDelegate(networkChangedCallback);
            GC.KeepAlive(this);
        }

        public virtual unsafe cliINode NodeGet(ushort theMultiAddr)
        {
            INode* node = myMgr->NodeGet(theMultiAddr);
            GC.KeepAlive(this);
            if (node == null)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            return new cliNode(node);
        }

        public virtual unsafe void ParamChangedHandler(cliParamChangedCallback theNewHandler)
        {
            userParamChangedCallback = theNewHandler;
            paramChangedCallback = theNewHandler == null ? null : new cliParamChangedCallbackWrapped(ParamChangedWrapped);
            myMgr->ParamChanged = theNewHandler == null ? null : (delegate* unmanaged<_mnParamChg*, void>)Marshal.GetFunctionPointerForDelegate(paramChangedCallback);
            GC.KeepAlive(this);
        }

        public virtual unsafe _portSpec* PortSetup(uint netNumber)
        {
            IPort* port = myMgr->Ports((int)netNumber);
            GC.KeepAlive(this);
            if (port == null)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            return &port->Spec;
        }

        public virtual unsafe cliIPort Ports(int index)
        {
            IPort* port = myMgr->Ports(index);
            GC.KeepAlive(this);
            if (port == null)
            {
                new cliExceptionForwarder(_cnErrCode.MN_ERR_BADARG);
            }
            return new cliPort(port);
        }

        public virtual unsafe void PortsClose()
        {
            myMgr->PortsClose();
            GC.KeepAlive(this);
        }

        public virtual void PortsOpen(int portCount)
        {
            PortsOpen((uint)portCount);
        }

        public virtual unsafe void PortsOpen(uint portCount)
        {
            _cnErrCode err = myMgr->PortsOpen(portCount);
            GC.KeepAlive(this);
            if (err != 0)
            {
                new cliExceptionForwarder(err);
            }
        }

        public virtual unsafe void RestartCold()
        {
            myMgr->Restart(true);
            GC.KeepAlive(this);
        }

        public virtual unsafe void RestartWarm()
        {
            myMgr->Restart(false);
            GC.KeepAlive(this);
        }

        public virtual unsafe double TimeStampMsec()
        {
            double ms = myMgr->TimeStampMsec();
            GC.KeepAlive(this);
            return ms;
        }

        public virtual string TimeStampMsecStr()
        {
            return TimeStampMsec().ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
        }

        public virtual unsafe bool UserSettingsXmlLoaded()
        {
            bool loaded = myMgr->UserSettingsLoaded != 0;
            GC.KeepAlive(this);
            return loaded;
        }
        #region Callbacks from the native side
        private static void NetworkChangedWrapped(ushort address, ushort online)
        {
            userNetworkChangedCallback?.Invoke(address, online);
        }

        private static void InvalidateCacheWrapped(ushort cNum, ushort node)
        {
            userInvalidateNodeCacheCallback?.Invoke(cNum, node);
        }

        /// <summary>The change record is copied before the user handler sees it.</summary>
        private static unsafe void ParamChangedWrapped(_mnParamChg* chgItem)
        {
            chgItemWrap = new cliMNParamChg(chgItem);
            userParamChangedCallback?.Invoke(chgItemWrap);
        }
        #endregion

        /// <summary>Marks the wrapper disposed; the native object belongs to the library.</summary>
        private void DisposeManaged()
        {
            m_isDisposed = true;
        }

        /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
        private void ReleaseNative()
        {
        }
    }
}
