/*
 * Exposes a native attention node to C# as four mask values, two status masks and two alert masks.
 * Each value wraps a register held at its own byte offset inside the native object. Disposal only
 * marks the wrapper as disposed.
 */
using System;


namespace sFndCLIWrapper
{
    /// <summary>
    /// cliAttnNode.cs - A wrapper class for the managed side of things
    /// </summary>
    public unsafe class cliAttnNode : cliIAttnNode
    {
        unsafe private sFnd.IAttnNode* myAttnNode;

        private cliIValue<cliMNStatusReg> m_Mask;
        private cliIValue<cliAlertReg> m_WarnMask;
        private cliIValue<cliAlertReg> m_AlertMask;
        private cliIValue<cliMNStatusReg> m_StatusMask;

        private System.Object m_disposeLock;
        private bool m_isDisposed = false;

        public unsafe cliAttnNode(sFnd.IAttnNode* val)
        {
            this.myAttnNode = val;

            // Each address is the node's base plus a fixed offset, so the four values live in the
            // native object's memory and rely on its layout. The first uses val and the rest use
            // myAttnNode, which hold the same pointer.
            this.m_Mask = new cliValueStatus((sFnd.ValueStatus*)(((byte*)val) + 0x10));
            this.m_WarnMask = new cliValueAlert((sFnd.ValueAlert*)(((byte*)myAttnNode) + 0x48));
            this.m_AlertMask = new cliValueAlert((sFnd.ValueAlert*)(((byte*)myAttnNode) + 0x90));
            this.m_StatusMask = new cliValueStatus((sFnd.ValueStatus*)(((byte*)myAttnNode) + 0xd8));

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
