/*
 * Wraps native sFnd register and value structures in managed classes that each hold a raw pointer
 * into native memory. Constructors store the pointer they are given. Composite wrappers also build
 * child wrappers over the same block, either by recasting its start or at byte offsets 2 and 4, so
 * a parent and its children read the same memory. Disposal uses the IDisposable pattern: Dispose()
 * runs Dispose(true), which calls ReleaseManaged, and then suppresses finalization. Dispose(false)
 * reaches ReleaseNative only in classes whose Dispose has an else branch. cliMNParamChg instead
 * copies four values out of a native record when it is built and keeps no pointer.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;

namespace sFndCLIWrapper
{
	public partial class cliCommonAlertFlds : IDisposable
	{
		/// <summary>
		/// Pointer to the native common alert fields, stored exactly as passed in. Nothing in this
		/// class frees it, so the pointed-to memory must stay valid as long as the wrapper uses it.
		/// </summary>
		private unsafe _commonAlertFlds* myFlds;

		public unsafe cliCommonAlertFlds(_commonAlertFlds* flds)
		{
			myFlds = flds;
		}

		/// <summary>
		/// The body is empty, so the memory behind myFlds is never released here.
		/// </summary>
		private void ReleaseNative()
		{
		}

		/// <summary>
		/// Only the explicit path does work: true calls ReleaseManaged, and false returns without
		/// releasing anything, because this class has no else branch that calls ReleaseNative.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		/// <summary>
		/// Runs the managed release first, then tells the garbage collector not to finalize this
		/// object, because cleanup has already happened.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliCPMAlertFlds : IDisposable
	{
		/// <summary>
		/// Pointer to the native CPM alert block, which m_Common also reads through a different
		/// type.
		/// </summary>
		private unsafe _cpmAlertFlds* myFlds;

		/// <summary>
		/// Child view over the start of the same native block. The constructor casts the CPM
		/// pointer to _commonAlertFlds* without moving it, so the common fields are read from the
		/// CPM struct's first bytes.
		/// </summary>
		private cliCommonAlertFlds m_Common;

		/// <summary>
		/// Each instance gets its own lock object, created in the constructor.
		/// </summary>
		private object m_disposeLock;

		/// <summary>
		/// Starts as false by default, because the constructor does not assign it.
		/// </summary>
		private bool m_isDisposed;

		public unsafe cliCPMAlertFlds(_cpmAlertFlds* flds)
		{
			myFlds = flds;
			// A cast changes only the pointer's type, not its address: a CPM block at address A
			// gives a common view that also starts at A.
			m_Common = new cliCommonAlertFlds((_commonAlertFlds*)flds);
			m_disposeLock = new object();
		}

		/// <summary>
		/// Exactly one branch runs per call: the explicit path (true) calls ReleaseManaged and the
		/// finalizer path (false) calls ReleaseNative.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliIscAlertFlds : IDisposable
	{
		/// <summary>
		/// Pointer to the native ISC alert block, which the common child view also reads from its
		/// start.
		/// </summary>
		private unsafe _iscAlertFlds* myFlds;

		private cliCommonAlertFlds m_Common;

		private object m_disposeLock;

		private bool m_isDisposed;

		public unsafe cliIscAlertFlds(_iscAlertFlds* flds)
		{
			myFlds = flds;
			// Same pattern as the CPM wrapper: the common view aliases the first bytes of the ISC
			// alert block.
			m_Common = new cliCommonAlertFlds((_commonAlertFlds*)flds);
			m_disposeLock = new object();
		}

		/// <summary>
		/// As with the CPM wrapper, true leads to ReleaseManaged and false to ReleaseNative.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliCPMStatusRegFlds : IDisposable
	{
		/// <summary>
		/// The members take default numbering: SHDN_STATE_IDLE is 0, SHDN_STATE_DELAY 1,
		/// SHDN_STATE_RAMP 2 and SHDN_STATE_STOPPED 3.
		/// </summary>
		public enum _shutdownStates
		{
			SHDN_STATE_IDLE,
			SHDN_STATE_DELAY,
			SHDN_STATE_RAMP,
			SHDN_STATE_STOPPED
		}

		/// <summary>
		/// The members take default numbering from VEL_STOPPED at 0 to VEL_BOTH at 3.
		/// </summary>
		public enum _velStates
		{
			VEL_STOPPED,
			VEL_POSITIVE,
			VEL_NEGATIVE,
			VEL_BOTH
		}

		/// <summary>
		/// Pointer to the native CPM status fields, stored only and never released by this class.
		/// </summary>
		private unsafe _cpmStatusRegFlds* myFlds;

		public unsafe cliCPMStatusRegFlds(_cpmStatusRegFlds* flds)
		{
			myFlds = flds;
		}

		/// <summary>
		/// The body is empty, and this class's Dispose never calls it.
		/// </summary>
		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliLowAttnCommonFlds : IDisposable
	{
		/// <summary>
		/// Pointer to the low-attention part of a status block. cliCommonStatusFlds passes the
		/// block's own start address here.
		/// </summary>
		private unsafe _lowAttnCommonFlds* myFlds;

		public unsafe cliLowAttnCommonFlds(_lowAttnCommonFlds* flds)
		{
			myFlds = flds;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliPlaInCommonFlds : IDisposable
	{
		/// <summary>
		/// Pointer that cliCommonStatusFlds sets two bytes past the start of its status block.
		/// </summary>
		private unsafe _plaInCommonFlds* myFlds;

		public unsafe cliPlaInCommonFlds(_plaInCommonFlds* flds)
		{
			myFlds = flds;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliNonAttnCommonFlds : IDisposable
	{
		/// <summary>
		/// Pointer that cliCommonStatusFlds sets four bytes past the start of its status block.
		/// </summary>
		private unsafe _nonAttnCommonFlds* myFlds;

		public unsafe cliNonAttnCommonFlds(_nonAttnCommonFlds* flds)
		{
			myFlds = flds;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliCommonStatusFlds : IDisposable
	{
		private unsafe _commonStatusFlds* myFlds;

		/// <summary>
		/// The low-attention, input and non-attention child views are all carved from the single
		/// block that myFlds points to.
		/// </summary>
		private cliLowAttnCommonFlds m_LowAttn;

		private cliPlaInCommonFlds m_PlaIn;

		private cliNonAttnCommonFlds m_NonAttn;

		private object m_disposeLock;

		private bool m_isDisposed;

		public unsafe cliCommonStatusFlds(_commonStatusFlds* flds)
		{
			// myFlds must be set first, because the next two lines compute the child addresses
			// from it.
			myFlds = flds;
			m_LowAttn = new cliLowAttnCommonFlds((_lowAttnCommonFlds*)flds);
			// The offset is added through a byte* so it counts bytes; adding 2 to a
			// _commonStatusFlds* would step over two whole structs. For a block at address A, the
			// three views sit at A, A+2 and A+4.
			m_PlaIn = new cliPlaInCommonFlds((_plaInCommonFlds*)((byte*)myFlds + 2));
			m_NonAttn = new cliNonAttnCommonFlds((_nonAttnCommonFlds*)((byte*)myFlds + 4));
			m_disposeLock = new object();
		}

		/// <summary>
		/// True leads to ReleaseManaged and false to ReleaseNative. The three child views are not
		/// disposed in either branch here.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliIscLowAttnFlds : IDisposable
	{
		private unsafe _iscLowAttnFlds* myFlds;

		public unsafe cliIscLowAttnFlds(_iscLowAttnFlds* flds)
		{
			myFlds = flds;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliIscPlaInFlds : IDisposable
	{
		private unsafe _iscPlaInFlds* myFlds;

		public unsafe cliIscPlaInFlds(_iscPlaInFlds* flds)
		{
			myFlds = flds;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliIscNonAttnFlds : IDisposable
	{
		/// <summary>
		/// The pointer's type is _drvNonAttnFlds even though the class is named for ISC
		/// non-attention fields.
		/// </summary>
		private unsafe _drvNonAttnFlds* myFlds;

		public unsafe cliIscNonAttnFlds(_drvNonAttnFlds* flds)
		{
			myFlds = flds;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliIscStatusRegFlds : IDisposable
	{
		private unsafe _iscStatusRegFlds* myFlds;

		private cliIscLowAttnFlds m_LowAttn;

		private cliIscPlaInFlds m_PlaIn;

		private cliIscNonAttnFlds m_NonAttn;

		private object m_disposeLock;

		private bool m_isDisposed;

		/// <summary>
		/// Mirrors cliCommonStatusFlds: for an ISC status block at address A, the low-attention
		/// view is at A, the input view at A+2 and the non-attention view at A+4, all reading
		/// myFlds' memory.
		/// </summary>
		public unsafe cliIscStatusRegFlds(_iscStatusRegFlds* flds)
		{
			myFlds = flds;
			m_LowAttn = new cliIscLowAttnFlds((_iscLowAttnFlds*)flds);
			m_PlaIn = new cliIscPlaInFlds((_iscPlaInFlds*)((byte*)myFlds + 2));
			// Again the offset is applied through byte* so it counts bytes, not struct sizes.
			m_NonAttn = new cliIscNonAttnFlds((_drvNonAttnFlds*)((byte*)myFlds + 4));
			m_disposeLock = new object();
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliCPMNodeStopFlds : IDisposable
	{
		/// <summary>
		/// Pointer to the CPM node-stop fields, stored only.
		/// </summary>
		private unsafe _cpmNodeStopFlds* myFlds;

		public unsafe cliCPMNodeStopFlds(_cpmNodeStopFlds* flds)
		{
			myFlds = flds;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliISCNodeStopFlds : IDisposable
	{
		/// <summary>
		/// Pointer to the ISC stop fields, stored only.
		/// </summary>
		private unsafe _iscStopFlds* myFlds;

		public unsafe cliISCNodeStopFlds(_iscStopFlds* flds)
		{
			myFlds = flds;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliNodeStopFlds : IDisposable
	{
		/// <summary>
		/// The pointer's type is the nested _mgNodeStopReg._nodeStopFlds struct.
		/// </summary>
		private unsafe _mgNodeStopReg._nodeStopFlds* myFlds;

		public unsafe cliNodeStopFlds(_mgNodeStopReg._nodeStopFlds* flds)
		{
			myFlds = flds;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliAlertReg : IDisposable
	{
		/// <summary>
		/// The members take default numbering: LOW_ATTN is 0, IN_REG 1 and NON_ATTN 2.
		/// </summary>
		public enum _bitsTypes
		{
			LOW_ATTN,
			IN_REG,
			NON_ATTN
		}

		private unsafe _alertReg* myReg;

		/// <summary>
		/// Three typed views of one alert register: the common, ISC and CPM alert fields.
		/// </summary>
		private cliCommonAlertFlds m_Common;

		private cliIscAlertFlds m_DrvFld;

		private cliCPMAlertFlds m_CPM;

		private object m_disposeLock;

		private bool m_isDisposed;

		/// <summary>
		/// True leads to ReleaseManaged and false to ReleaseNative.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliMGNodeStopReg : IDisposable
	{
		private unsafe _mgNodeStopReg* myReg;

		/// <summary>
		/// The CPM and ISC stop-field views sit beside m_Fld, which uses the generic node-stop
		/// struct.
		/// </summary>
		private cliCPMNodeStopFlds m_CPM;

		private cliISCNodeStopFlds m_ISC;

		private cliNodeStopCodes m_Bits;

		private cliNodeStopFlds m_Fld;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliMNStatusReg : IDisposable
	{
		/// <summary>
		/// Same 0, 1, 2 numbering as cliAlertReg._bitsTypes, but as a separate type, so values are
		/// not interchangeable without a cast.
		/// </summary>
		public enum _bitsTypes
		{
			LOW_ATTN,
			IN_REG,
			NON_ATTN
		}

		private unsafe _mnStatusReg* myReg;

		/// <summary>
		/// Common, ISC and CPM views of one status register.
		/// </summary>
		private cliCommonStatusFlds m_Common;

		private cliIscStatusRegFlds m_Isc;

		private cliCPMStatusRegFlds m_CPM;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliMNAttnReqReg : IDisposable
	{
		/// <summary>
		/// Pointer to the native attention-request register.
		/// </summary>
		private unsafe _mnAttnReqReg* myReg;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliValueAlert : cliIValue<cliAlertReg>, IDisposable
	{
		/// <summary>
		/// Native alert value, exposed through cliIValue&lt;cliAlertReg&gt;.
		/// </summary>
		private unsafe ValueAlert* myVal;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliValueAppConfigReg : cliIValue<cliMNAppConfigReg>, IDisposable
	{
		/// <summary>
		/// Native application-configuration value, exposed through
		/// cliIValue&lt;cliMNAppConfigReg&gt;.
		/// </summary>
		private unsafe ValueAppConfigReg* myVal;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliValueDouble : cliIValue<double>, IDisposable
	{
		/// <summary>
		/// Native double value, exposed through cliIValue&lt;double&gt;.
		/// </summary>
		private unsafe ValueDouble* myVal;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliValueHwConfigReg : cliIValue<cliMNHwConfigReg>, IDisposable
	{
		/// <summary>
		/// Native hardware-configuration value, exposed through cliIValue&lt;cliMNHwConfigReg&gt;.
		/// </summary>
		private unsafe ValueHwConfigReg* myVal;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliValueOutReg : cliIValue<cliMNOutReg>, IDisposable
	{
		/// <summary>
		/// Native output-register value, exposed through cliIValue&lt;cliMNOutReg&gt;.
		/// </summary>
		private unsafe ValueOutReg* myVal;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliValuePowerReg : cliIValue<cliMNPowerReg>, IDisposable
	{
		/// <summary>
		/// Native power-register value, exposed through cliIValue&lt;cliMNPowerReg&gt;.
		/// </summary>
		private unsafe ValuePowerReg* myVal;

		private object m_disposeLock;

		private bool m_isDisposed;

		public virtual void Value(cliMNPowerReg newValue)
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliValueSigned : cliIValue<int>, IDisposable
	{
		/// <summary>
		/// Native signed value, exposed as int through cliIValue&lt;int&gt;.
		/// </summary>
		private unsafe ValueSigned* myVal;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliValueStatus : cliIValue<cliMNStatusReg>, IDisposable
	{
		/// <summary>
		/// Native status value, exposed through cliIValue&lt;cliMNStatusReg&gt;.
		/// </summary>
		private unsafe ValueStatus* myVal;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	public partial class cliValueString : cliIValue<string>, IDisposable
	{
		private unsafe ValueString* myVal;

		/// <summary>
		/// Only stores the pointer. Unlike the other value wrappers in this file, this class
		/// declares no lock or disposed flag, and its Dispose(false) releases nothing.
		/// </summary>
		public unsafe cliValueString(ValueString* val)
		{
			myVal = val;
		}

		private void ReleaseNative()
		{
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
	public partial class cliValueUnsigned : cliIValue<uint>, IDisposable
	{
		/// <summary>
		/// Native unsigned value, exposed as uint through cliIValue&lt;uint&gt;.
		/// </summary>
		private unsafe ValueUnsigned* myVal;

		private object m_disposeLock;

		private bool m_isDisposed;

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseManaged();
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
	}
	/// <summary>
	/// A snapshot of a native parameter-change record. It keeps no pointer and does not implement
	/// IDisposable, so it stays usable after the native record is gone.
	/// </summary>
	public class cliMNParamChg
	{
		private double m_newValue;

		private uint m_node;

		private uint m_net;

		private uint m_paramNum;

		/// <summary>
		/// Reads at fixed byte offsets: an 8-byte double at 0, then three 4-byte uints at 8, 12 and
		/// 16, so chgItem must point to at least 20 readable bytes. For a record at address A,
		/// m_net comes from A+12.
		/// </summary>
		public unsafe cliMNParamChg(_mnParamChg* chgItem)
		{
			// Dereferencing copies the value at once, so later changes to the native record do not
			// show up in this object.
			this.m_newValue = *(double*)chgItem;
			this.m_node = *(uint*)((byte*)chgItem + 8);
			this.m_net = *(uint*)((byte*)chgItem + 12);
			this.m_paramNum = *(uint*)((byte*)chgItem + 16);
		}
	}
}
