/*
 * Wraps a native node and its sub-interfaces, plus the attention-mask view that the advanced node
 * wrapper builds. Each cliNode reads its sub-objects from fixed slots in the native node: slots 5
 * to 13, each the size of a pointer, hold the port, info, motion, status, limits, outputs, setup,
 * extended and advanced objects, and each wrapper is handed the pointer read from its slot. All
 * sub-wrappers are built eagerly,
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
			m_Port = new cliPort(*(sFnd.IPort**)((IntPtr)p + 5 * IntPtr.Size));
			m_Info = new cliInfo(*(sFnd.IInfo**)((IntPtr)myNode + 6 * IntPtr.Size));
			m_Motion = new cliMotion(*(sFnd.IMotion**)((IntPtr)myNode + 7 * IntPtr.Size));
			m_Status = new cliStatus(*(sFnd.IStatus**)((IntPtr)myNode + 8 * IntPtr.Size));
			m_Limits = new cliLimits(*(sFnd.ILimits**)((IntPtr)myNode + 9 * IntPtr.Size));
			m_Outs = new cliOuts(*(sFnd.IOuts**)((IntPtr)myNode + 10 * IntPtr.Size));
			m_Setup = new cliSetup(*(sFnd.ISetup**)((IntPtr)myNode + 11 * IntPtr.Size));
			m_Ex = new cliNodeEx(*(sFnd.INodeEx**)((IntPtr)myNode + 12 * IntPtr.Size));
			m_Adv = new cliNodeAdv(*(sFnd.INodeAdv**)((IntPtr)myNode + 13 * IntPtr.Size));
			m_disposeLock = new object();
		}

		unsafe public cliNode(sFnd.INode* node)
		{
			myNode = node;
			m_Port = new cliPort(*(sFnd.IPort**)((IntPtr)node + 5 * IntPtr.Size));
			m_Info = new cliInfo(*(sFnd.IInfo**)((IntPtr)myNode + 6 * IntPtr.Size));
			m_Motion = new cliMotion(*(sFnd.IMotion**)((IntPtr)myNode + 7 * IntPtr.Size));
			m_Status = new cliStatus(*(sFnd.IStatus**)((IntPtr)myNode + 8 * IntPtr.Size));
			m_Limits = new cliLimits(*(sFnd.ILimits**)((IntPtr)myNode + 9 * IntPtr.Size));
			m_Outs = new cliOuts(*(sFnd.IOuts**)((IntPtr)myNode + 10 * IntPtr.Size));
			m_Setup = new cliSetup(*(sFnd.ISetup**)((IntPtr)myNode + 11 * IntPtr.Size));
			m_Ex = new cliNodeEx(*(sFnd.INodeEx**)((IntPtr)myNode + 12 * IntPtr.Size));
			m_Adv = new cliNodeAdv(*(sFnd.INodeAdv**)((IntPtr)myNode + 13 * IntPtr.Size));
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
		public virtual unsafe cliNodeAccelerationUnits AccUnit()
		{
			cliNodeAccelerationUnits units = (cliNodeAccelerationUnits)myNode->AccUnit;
			GC.KeepAlive(this);
			return units;
		}

		public virtual unsafe void AccUnit(cliNodeAccelerationUnits newUnits)
		{
			myNode->AccUnit = (int)newUnits;
			GC.KeepAlive(this);
		}

		public virtual cliINodeAdv Adv
		{
			get { return m_Adv; }
		}

		public virtual unsafe cliCNErrCode AlertLogClear()
		{
			myNode->AlertLogClear();
			GC.KeepAlive(this);
			return cliCNErrCode.MN_OK;
		}

		public virtual unsafe cliCNErrCode AlertLogGet(bool restart, ref bool pEntryExists, ref uint timestamp, ref int reason)
		{
			uint time;
			int why;
			pEntryExists = myNode->AlertLogGet(restart, &time, &why);
			GC.KeepAlive(this);
			if (pEntryExists)
			{
				timestamp = time;
				reason = why;
			}
			return cliCNErrCode.MN_OK;
		}

		public virtual unsafe byte[] AsmGet(bool getT2O, bool prep, uint chunk)
		{
			_cnErrCode err = myNode->AsmGet(getT2O, prep, chunk, out byte[] data);
			GC.KeepAlive(this);
			if (err != 0)
			{
				new cliExceptionForwarder(err);
			}
			return data;
		}

		public virtual unsafe bool EnableReq()
		{
			bool enabled = myNode->Data->Enabled != 0;
			GC.KeepAlive(this);
			return enabled;
		}

		public virtual unsafe void EnableReq(bool newState)
		{
			myNode->Enable(newState);
			GC.KeepAlive(this);
		}

		public virtual cliINodeEx Ex
		{
			get { return m_Ex; }
		}

		public virtual unsafe cliINodeAccessInfo GetNodeAccessInfo()
		{
			cliINodeAccessInfo info = new cliNodeAccessInfo(&myNode->Data->NetStatus);
			GC.KeepAlive(this);
			return info;
		}

		public virtual cliIInfo Info
		{
			get { return m_Info; }
		}

		public virtual cliILimits Limits
		{
			get { return m_Limits; }
		}

		public virtual cliIMotion Motion
		{
			get { return m_Motion; }
		}

		public virtual cliIOuts Outs
		{
			get { return m_Outs; }
		}

		public virtual cliIPort Port
		{
			get { return m_Port; }
		}

		public virtual unsafe cliCNErrCode ResetNode()
		{
			myNode->Reset(false);
			GC.KeepAlive(this);
			return cliCNErrCode.MN_OK;
		}

		public virtual unsafe cliCNErrCode RestoreFactoryDefaults()
		{
			myNode->Reset(true);
			GC.KeepAlive(this);
			return cliCNErrCode.MN_OK;
		}

		public virtual unsafe cliCNErrCode RestoreTuningDefaults()
		{
			myNode->RestoreTuning();
			GC.KeepAlive(this);
			return cliCNErrCode.MN_OK;
		}

		public virtual cliISetup Setup
		{
			get { return m_Setup; }
		}

		public virtual cliIStatus Status
		{
			get { return m_Status; }
		}

		public virtual unsafe cliNodeTorqueUnits TrqUnit()
		{
			cliNodeTorqueUnits units = (cliNodeTorqueUnits)myNode->TrqUnit;
			GC.KeepAlive(this);
			return units;
		}

		public virtual unsafe void TrqUnit(cliNodeTorqueUnits newUnits)
		{
			myNode->TrqUnit = (int)newUnits;
			GC.KeepAlive(this);
		}

		public virtual unsafe cliNodeVelocityUnits VelUnit()
		{
			cliNodeVelocityUnits units = (cliNodeVelocityUnits)myNode->VelUnit;
			GC.KeepAlive(this);
			return units;
		}

		public virtual unsafe void VelUnit(cliNodeVelocityUnits newUnits)
		{
			myNode->VelUnit = (int)newUnits;
			GC.KeepAlive(this);
		}
		/// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
		private void DisposeManaged()
		{
			m_Port?.Dispose();
			m_Info?.Dispose();
			m_Motion?.Dispose();
			m_Status?.Dispose();
			m_Limits?.Dispose();
			m_Outs?.Dispose();
			m_Setup?.Dispose();
			m_Ex?.Dispose();
			m_Adv?.Dispose();
			m_isDisposed = true;
		}

		/// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
		private void ReleaseUnmanaged()
		{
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
		public virtual cliIValue<cliAlertReg> AlertMask
		{
			get { return m_AlertMask; }
		}

		public virtual unsafe void ClearAttn(cliMNStatusReg attnClr)
		{
			myAttnNode->ClearAttn(attnClr.Reg->Bits);
			GC.KeepAlive(this);
		}

		public virtual cliIValue<cliMNStatusReg> Mask
		{
			get { return m_Mask; }
		}

		public virtual unsafe cliINode Node
		{
			get { return new cliNode(myAttnNode->Node); }
		}

		public virtual unsafe void SignalAttn(cliMNStatusReg theAttn)
		{
			myAttnNode->SignalAttn(theAttn.Reg->Bits);
			GC.KeepAlive(this);
		}

		public virtual cliIValue<cliMNStatusReg> StatusMask
		{
			get { return m_StatusMask; }
		}

		public virtual unsafe cliMNStatusReg WaitForAttn(cliMNStatusReg theAttn, int timeoutMsec, bool autoClear)
		{
			_mnStatusReg got = new _mnStatusReg { Bits = myAttnNode->WaitForAttn(theAttn.Reg->Bits, timeoutMsec, autoClear) };
			GC.KeepAlive(this);
			return new cliMNStatusReg(&got);
		}

		public virtual cliIValue<cliAlertReg> WarnMask
		{
			get { return m_WarnMask; }
		}
		/// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
		private void DisposeManaged()
		{
			(m_Mask as IDisposable)?.Dispose();
			(m_WarnMask as IDisposable)?.Dispose();
			(m_AlertMask as IDisposable)?.Dispose();
			(m_StatusMask as IDisposable)?.Dispose();
			m_isDisposed = true;
		}

		/// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
		private void ReleaseUnmanaged()
		{
		}
	}
}
