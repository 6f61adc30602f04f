/*
 * Wraps a native setup object and its extended part for C#. cliSetup exposes a delay value and
 * builds a cliSetupEx over a block held inside the same native object. cliSetupEx exposes a
 * watchdog value plus application and hardware configuration registers. Every wrapper is built
 * from an address at a fixed byte offset from its parent, so all of them share the parent's native
 * memory.
 */
using System;


namespace sFndCLIWrapper
{
    /// <summary>
    /// Concrete implementation of ISetupEx
    /// </summary>
    public unsafe class cliSetupEx : cliISetupEx
    {
        unsafe sFnd.ISetupEx* mySetupEx;

        cliIValue<double> m_NetWatchdogMsec;
        cliIValue<cliMNAppConfigReg> m_App;
        cliIValue<cliMNHwConfigReg> m_HW;

        private System.Object m_disposeLock;
        private bool m_isDisposed;

        public unsafe cliSetupEx(sFnd.ISetupEx* val)
        {
            this.mySetupEx = val;

            // Each offset is added to the setup-extension object's own address, so the three
            // values live inside that native object and depend on its layout.
            this.m_NetWatchdogMsec = new cliValueDouble((sFnd.ValueDouble*)(((byte*)val) + 0x10));
            this.m_App =new cliValueAppConfigReg( (sFnd.ValueAppConfigReg*)(((byte*)mySetupEx) + 0x48) );
            this.m_HW=new cliValueHwConfigReg( (sFnd.ValueHwConfigReg*)(((byte*)mySetupEx) + 0x88));

            m_disposeLock = new Object();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The lock lets the flag flip exactly once even if Dispose runs on several threads
                // at once; nothing native is freed here.
                lock (m_disposeLock)
                {
                    if (!m_isDisposed)
                    {
                        this.m_isDisposed = true;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Concrete implementation of cliISetup
    /// </summary>
    public unsafe class cliSetup : cliISetup
    {
        unsafe sFnd.ISetup* mySetup;

        cliIValue<double> m_DelayToDisableMsecs;
        cliISetupEx m_Ex;

        private System.Object m_disposeLock;
        private bool m_isDisposed = false;


        public unsafe cliSetup(sFnd.ISetup* val)
        {
            this.mySetup = val;

            this.m_DelayToDisableMsecs = new cliValueDouble((sFnd.ValueDouble*)(((byte*)val) + 0x10));

            // Unlike the node's sub-objects, the extension is not reached through a stored
            // pointer. Its address is this setup object's address plus a fixed offset.
            this.m_Ex = new cliSetupEx((sFnd.ISetupEx*)(((byte*)mySetup) + 0x48));

            m_disposeLock = new Object();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (m_disposeLock)
                {
                    if (!m_isDisposed)
                    {
                        this.m_isDisposed = true;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }

}
