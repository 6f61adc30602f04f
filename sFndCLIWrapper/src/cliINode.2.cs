/*
 * Wraps a native node and its sub-interfaces for C#. A cliNode is built from a native node, or by
 * sharing another wrapper's native node. It reads nine 32-bit pointer values stored at consecutive
 * offsets in the native node and wraps each one as a port, info, motion, status, limits, outputs,
 * setup, extended or advanced interface. cliNodeAdv does the same for its attention node and
 * motion audit, while cliMotionAudit wraps audit data held inside its own native object. None of
 * these wrappers frees native memory; disposal only sets a flag, except in cliNodeEx, which calls
 * ReleaseManaged.
 */
using System;
using System.Collections.Generic;

using sFndCLIWrapper.Extensions;

namespace sFndCLIWrapper
{
    //cliNodeEx
    /// <summary>
    /// cliNodeEx wraps the native INodeEx interface of a node
    /// </summary>
    public unsafe partial class cliNodeEx : cliINodeEx
    {
        private unsafe sFnd.INodeEx* myNodeEx;

        public cliNodeEx(sFnd.INodeEx* val)
        {
            myNodeEx = val;
        }

        private void ReleaseUnmanaged()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // ReleaseManaged runs only for an explicit Dispose; a call with disposing set to
                // false does nothing here.
                ReleaseManaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }

    #region cliNode

    /// <summary>
    /// cliMotionAudit provides more detailed information as to the history of a Node's motion
    /// </summary>
    public unsafe class cliMotionAudit : cliIMotionAudit
    {
        private unsafe sFnd.IMotionAudit* myMotionAudit;

        //List of values held within the motionAudit
        cliAuditData m_Results;

        private System.Object m_disposeLock;
        private bool m_isDisposed = false;

        public unsafe cliMotionAudit(sFnd.IMotionAudit* val)
        {
            this.myMotionAudit = val;

            // The audit data is held inside the native audit object, so its address is the
            // object's address plus 0x08 + 4 bytes, not a pointer read from memory.
            this.m_Results = new cliAuditData((_mnAuditData*)(((byte*)val) + 0x08 + 4));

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

    /// <summary>
    /// cliNodeAdv wraps the advanced interfaces of a node: its attention node and its motion audit.
    /// </summary>
    public unsafe class cliNodeAdv : cliINodeAdv
    {
        private unsafe sFnd.INodeAdv* myNodeAdv;

        //List of values held within the nodeAdv
        cliIAttnNode m_Attn;
        cliIMotionAudit m_MotionAudit;

        private System.Object m_disposeLock;
        private bool m_isDisposed = false;

        public unsafe cliNodeAdv(sFnd.INodeAdv* val)
        {
            this.myNodeAdv = val;

            // Each sub-object is reached by reading the 32-bit value stored at the given offset
            // and using it as a pointer. The native object must therefore hold pointers, not the
            // objects themselves, at these places.
            this.m_Attn = new cliAttnNode((sFnd.IAttnNode*)(*(int*)(((byte*)val) + 0x0c)));
            this.m_MotionAudit = new cliMotionAudit((sFnd.IMotionAudit*)(*(int*)(((byte*)myNodeAdv) + 0x10)));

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

    /// <summary>
    /// Concrete implementation of a node object for C# consumption.
    /// </summary>
    public unsafe class cliNode : cliINode
    {
        unsafe sFnd.INode* myNode;

        //Various interfaces from within a node object follow
        cliIPort m_Port;
        cliIInfo m_Info;
        cliIMotion m_Motion;
        cliIStatus m_Status;
        cliILimits m_Limits;
        cliIOuts m_Outs;
        cliISetup m_Setup;

        cliINodeEx m_Ex;
        cliINodeAdv m_Adv;

        private System.Object m_disposeLock;
        private bool m_isDisposed = false;

        /// <summary>
        /// Shares the other wrapper's native node, then builds new wrappers over the same native
        /// sub-objects. Both cliNode instances then work on one native node, and neither frees it.
        /// </summary>
        public unsafe cliNode(cliNode node)
        {
            myNode = node.myNode;

            // Offsets step by 4 from 0x14 to 0x34, one 32-bit slot per interface. For example, the
            // value read at node + 0x1C is the address given to the cliMotion wrapper.
            this.m_Port = new cliPort((sFnd.IPort*)(*(int*)(((byte*)myNode) + (0x14))));
            this.m_Info = new cliInfo((sFnd.IInfo*)(*(int*)(((byte*)myNode) + (0x18))));
            this.m_Motion = new cliMotion((sFnd.IMotion*)(*(int*)(((byte*)myNode) + (0x1C))));
            this.m_Status = new cliStatus((sFnd.IStatus*)(*(int*)(((byte*)myNode) + (0x20))));
            this.m_Limits = new cliLimits((sFnd.ILimits*)(*(int*)(((byte*)myNode) + (0x24))));
            this.m_Outs = new cliOuts((sFnd.IOuts*)(*(int*)(((byte*)myNode) + (0x28))));
            this.m_Setup = new cliSetup((sFnd.ISetup*)(*(int*)(((byte*)myNode) + (0x2c))));
            this.m_Ex = new cliNodeEx((sFnd.INodeEx*)(*(int*)(((byte*)myNode) + (0x30))));
            this.m_Adv = new cliNodeAdv((sFnd.INodeAdv*)(*(int*)(((byte*)myNode) + (0x34))));

            m_disposeLock = new Object();
        }

        /// <summary>
        /// Follows the same steps as the copy constructor, but starts from a raw native pointer.
        /// That pointer must be non-null and point to a live node, because every slot is read at
        /// once.
        /// </summary>
        public unsafe cliNode(sFnd.INode* node)
        {
            myNode = node;

            this.m_Port = new cliPort((sFnd.IPort*)(*(int*)(((byte*)node) + (0x14))));
            this.m_Info = new cliInfo((sFnd.IInfo*)(*(int*)(((byte*)myNode) + (0x18))));
            this.m_Motion = new cliMotion((sFnd.IMotion*)(*(int*)(((byte*)myNode) + (0x1C))));
            this.m_Status = new cliStatus((sFnd.IStatus*)(*(int*)(((byte*)myNode) + (0x20))));
            this.m_Limits = new cliLimits((sFnd.ILimits*)(*(int*)(((byte*)myNode) + (0x24))));
            this.m_Outs = new cliOuts((sFnd.IOuts*)(*(int*)(((byte*)myNode) + (0x28))));
            this.m_Setup = new cliSetup((sFnd.ISetup*)(*(int*)(((byte*)myNode) + (0x2c))));
            this.m_Ex = new cliNodeEx((sFnd.INodeEx*)(*(int*)(((byte*)myNode) + (0x30))));
            this.m_Adv = new cliNodeAdv((sFnd.INodeAdv*)(*(int*)(((byte*)myNode) + (0x34))));

            m_disposeLock = new Object();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The lock guards the flag only. Sub-wrappers such as m_Port are not disposed, and
                // the native node is left untouched.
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
    #endregion
}
