/*
 * Exposes a native outputs object to C# as two register values, User and Out. Each value wraps a
 * register that sits inside the native object at a fixed byte offset. Disposal only marks the
 * wrapper as disposed.
 */
using System;


namespace sFndCLIWrapper
{
    /// <summary>
    /// Concrete class wrapping the native sFoundation implementation for IOuts into something
    /// that is useble from C#
    /// </summary>
    public unsafe class cliOuts : cliIOuts
    {
        unsafe sFnd.IOuts* myOuts;

        cliIValue<cliMNOutReg> m_User;
        cliIValue<cliMNOutReg> m_Out;

        private System.Object m_disposeLock;
        private bool m_isDisposed = false;

        public unsafe cliOuts(sFnd.IOuts* val)
        {
            this.myOuts = val;

            // Both addresses are the native object's own address plus a fixed offset, not pointers
            // read from it, so the native layout must match these offsets.
            this.m_User = new cliValueOutReg((sFnd.ValueOutReg*)(((byte*)val) + 0x10));
            this.m_Out = new cliValueOutReg((sFnd.ValueOutReg*)(((byte*)this.myOuts) + 0x38));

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
        public virtual unsafe bool EnableReq()
        {
            bool enabled = myOuts->Node->Data->Enabled != 0;
            GC.KeepAlive(this);
            return enabled;
        }

        public virtual unsafe void EnableReq(bool newState)
        {
            myOuts->Node->Enable(newState);
            GC.KeepAlive(this);
        }

        public virtual unsafe cliINode Node
        {
            get { return new cliNode(myOuts->Node); }
        }

        public virtual cliIValue<cliMNOutReg> Out
        {
            get { return m_Out; }
        }

        public virtual cliIValue<cliMNOutReg> User
        {
            get { return m_User; }
        }
    }

}
