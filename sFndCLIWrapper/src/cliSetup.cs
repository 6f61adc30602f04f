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

		private bool m_isDisposed;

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
		public virtual cliIValue<cliMNAppConfigReg> App
		{
			get { return m_App; }
		}

		public virtual cliIValue<cliMNHwConfigReg> HW
		{
			get { return m_HW; }
		}

		public virtual cliIValue<double> NetWatchdogMsec
		{
			get { return m_NetWatchdogMsec; }
		}

		public virtual unsafe cliINode Node
		{
			get { return new cliNode(mySetupEx->Node); }
		}
		/// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
		private void DisposeManaged()
		{
			(m_NetWatchdogMsec as IDisposable)?.Dispose();
			(m_App as IDisposable)?.Dispose();
			(m_HW as IDisposable)?.Dispose();
		}

		/// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
		private void ReleaseUnmanaged()
		{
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
		public virtual unsafe bool AccessLevelIsFull()
		{
			// Full access on the net the node is reached through (bits 0-1 of the net status).
			uint status = mySetup->Node->Data->NetStatus.Bits;
			int level = (int)((status & 3) == (uint)cliNodeNetSource.APP_NET ? status >> 2 & 3 : status >> 4 & 3);
			GC.KeepAlive(this);
			return level >= (int)cliNodeAccessLevel.FULL;
		}

		public virtual unsafe void ConfigLoad(string filePath, bool doReset)
		{
			_cnErrCode err = mySetup->ConfigLoad(filePath, doReset);
			GC.KeepAlive(this);
			if (err != 0)
			{
				new cliExceptionForwarder(err);
			}
		}

		public virtual unsafe void ConfigSave(string filePath)
		{
			_cnErrCode err = mySetup->ConfigSave(filePath);
			GC.KeepAlive(this);
			if (err != 0)
			{
				new cliExceptionForwarder(err);
			}
		}

		public virtual cliIValue<double> DelayToDisableMsecs
		{
			get { return m_DelayToDisableMsecs; }
		}

		public virtual cliISetupEx Ex
		{
			get { return m_Ex; }
		}

		public virtual unsafe cliINode Node
		{
			get { return new cliNode(mySetup->Node); }
		}
		/// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
		private void DisposeManaged()
		{
			(m_DelayToDisableMsecs as IDisposable)?.Dispose();
			m_Ex?.Dispose();
			m_isDisposed = true;
		}

		/// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
		private void ReleaseUnmanaged()
		{
		}
	}
}
