/*
 * Wraps a native node and its sub-interfaces, plus the attention-mask view that the advanced node
 * wrapper builds. Each cliNode reads its sub-objects from fixed offsets in the native node. Port,
 * info, motion, status, limits and outputs are handed an int read from their slot, while setup,
 * extended and advanced are handed pointers read from theirs. All sub-wrappers are built eagerly,
 * so the node pointer must be valid when the wrapper is made, since every slot is read at once.
 */
using System;
using System.Runtime.InteropServices;

namespace sFndCLIWrapper
{
	public partial class cliNode : cliINode
	{
		unsafe private sFnd.INode* myNode;

		private cliIPort m_Port;

		private cliIInfo m_Info;

		private cliIMotion m_Motion;

		private cliIStatus m_Status;

		private cliILimits m_Limits;

		private cliIOuts m_Outs;

		private cliISetup m_Setup;

		private cliINodeEx m_Ex;

		private cliINodeAdv m_Adv;

		private object m_disposeLock;

		private bool m_isDisposed;

		/// <summary>
		/// Takes the source wrapper's native pointer but builds fresh sub-wrappers, so two managed
		/// objects end up over the same native node.
		/// </summary>
		unsafe public cliNode(cliNode node)
		{
			sFnd.INode* p = node.myNode;
			myNode = p;
			m_Port = new cliPort(*(int*)((IntPtr)p + 20));
			m_Info = new cliInfo(*(int*)((IntPtr)myNode + 24));
			m_Motion = new cliMotion(*(int*)((IntPtr)myNode + 28));
			m_Status = new cliStatus(*(int*)((IntPtr)myNode + 32));
			m_Limits = new cliLimits(*(int*)((IntPtr)myNode + 36));
			m_Outs = new cliOuts(*(int*)((IntPtr)myNode + 40));
			m_Setup = new cliSetup(*(sFnd.ISetup**)((IntPtr)myNode + 44));
			m_Ex = new cliNodeEx(*(sFnd.INodeEx**)((IntPtr)myNode + 48));
			m_Adv = new cliNodeAdv(*(sFnd.INodeAdv**)((IntPtr)myNode + 52));
			m_disposeLock = new object();
		}

		unsafe public cliNode(sFnd.INode* node)
		{
			myNode = node;
			m_Port = new cliPort(*(int*)((IntPtr)node + 20));
			m_Info = new cliInfo(*(int*)((IntPtr)myNode + 24));
			m_Motion = new cliMotion(*(int*)((IntPtr)myNode + 28));
			m_Status = new cliStatus(*(int*)((IntPtr)myNode + 32));
			m_Limits = new cliLimits(*(int*)((IntPtr)myNode + 36));
			m_Outs = new cliOuts(*(int*)((IntPtr)myNode + 40));
			m_Setup = new cliSetup(*(sFnd.ISetup**)((IntPtr)myNode + 44));
			m_Ex = new cliNodeEx(*(sFnd.INodeEx**)((IntPtr)myNode + 48));
			m_Adv = new cliNodeAdv(*(sFnd.INodeAdv**)((IntPtr)myNode + 52));
			m_disposeLock = new object();
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
			else
			{
				ReleaseUnmanaged();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliAttnNode : cliIAttnNode
	{
		unsafe private sFnd.IAttnNode* myAttnNode;

		private cliIValue<cliMNStatusReg> m_Mask;

		private cliIValue<cliAlertReg> m_WarnMask;

		private cliIValue<cliAlertReg> m_AlertMask;

		private cliIValue<cliMNStatusReg> m_StatusMask;

		private object m_disposeLock;

		private bool m_isDisposed;

		unsafe public cliAttnNode(sFnd.IAttnNode* val)
		{
			myAttnNode = val;
			// The four masks are addressed in place at increasing offsets inside the attention
			// object, so writes through them change that native object directly.
			m_Mask = new cliValueStatus((sFnd.ValueStatus*)((IntPtr)val + 16));
			m_WarnMask = new cliValueAlert((sFnd.ValueAlert*)((IntPtr)myAttnNode + 80));
			m_AlertMask = new cliValueAlert((sFnd.ValueAlert*)((IntPtr)myAttnNode + 152));
			m_StatusMask = new cliValueStatus((sFnd.ValueStatus*)((IntPtr)myAttnNode + 224));
			m_disposeLock = new object();
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
			else
			{
				ReleaseUnmanaged();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
