/*
 * Wraps the hub interface with a parameterless constructor that sets no fields. Disposal is routed
 * like the other wrappers: the managed path goes to DisposeManaged and the other to
 * ReleaseUnmanaged.
 */
using System;
using System.Runtime.InteropServices;

namespace sFndCLIWrapper
{
	public partial class cliHub : cliIHub
	{
		private object m_disposeLock;

		private bool m_isDisposed;

		public cliHub()
		{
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
