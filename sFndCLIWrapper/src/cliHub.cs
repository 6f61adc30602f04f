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

		/// <summary>
		/// Applies the network settings of the IP hub at the given address. Only IP hub nodes hold
		/// such settings; any other node refuses them.
		/// </summary>
		public static unsafe cliCNErrCode ApplyNetSettings(ushort addr)
		{
			INode* node = SysManager.Current == null ? null : SysManager.Current->NodeGet(addr);
			if (node == null)
			{
				return cliCNErrCode.MN_ERR_OFFLINE;
			}
			return (cliCNErrCode)node->ApplyNetSettings();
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
		/// <summary>Marks the wrapper disposed; the native object belongs to the library.</summary>
		private void DisposeManaged()
		{
			m_isDisposed = true;
		}

		/// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
		private void ReleaseUnmanaged()
		{
		}
	}
}
