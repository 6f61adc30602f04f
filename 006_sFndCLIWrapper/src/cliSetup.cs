/*
 * Wraps a native setup object and its extended settings as managed objects. Each value field wraps
 * a region at a fixed byte offset inside the native object, so reads and writes go straight to
 * native memory and stay valid only while that object lives. cliSetup builds its cliSetupEx over a
 * block inside its own native object, so both wrappers share that memory. Dispose sends the
 * managed path to DisposeManaged and the other path to ReleaseUnmanaged.
 */
using System;
using System.Runtime.InteropServices;

namespace sFndCLIWrapper
{
	public partial class cliSetupEx : cliISetupEx
	{
		unsafe private sFnd.ISetupEx* mySetupEx;

		private cliIValue<double> m_NetWatchdogMsec;

		private cliIValue<cliMNAppConfigReg> m_App;

		private cliIValue<cliMNHwConfigReg> m_HW;

		private object m_disposeLock;

		private bool m_isDispsoed;

		unsafe public cliSetupEx(sFnd.ISetupEx* val)
		{
			mySetupEx = val;
			// These addresses are computed from val and never dereferenced, so each value wrapper
			// aliases memory inside the native extended setup object.
			m_NetWatchdogMsec = new cliValueDouble((sFnd.ValueDouble*)((IntPtr)val + 16));
			m_App = new cliValueAppConfigReg((sFnd.ValueAppConfigReg*)((IntPtr)mySetupEx + 72));
			m_HW = new cliValueHwConfigReg((sFnd.ValueHwConfigReg*)((IntPtr)mySetupEx + 136));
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
	public partial class cliSetup : cliISetup
	{
		unsafe private sFnd.ISetup* mySetup;

		private cliIValue<double> m_DelayToDisableMsecs;

		private cliISetupEx m_Ex;

		private object m_disposeLock;

		private bool m_isDisposed;

		unsafe public cliSetup(sFnd.ISetup* val)
		{
			mySetup = val;
			m_DelayToDisableMsecs = new cliValueDouble((sFnd.ValueDouble*)((IntPtr)val + 16));
			// The extended setup is addressed in place at this offset, whereas the node wrappers
			// read a stored pointer before wrapping.
			m_Ex = new cliSetupEx((sFnd.ISetupEx*)((IntPtr)mySetup + 72));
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
