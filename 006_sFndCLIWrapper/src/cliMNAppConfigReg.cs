/*
 * Holds a native application configuration register pointer with CPM and ISC field wrappers.
 * Dispose(true) runs ReleaseManaged, Dispose(false) runs ReleaseNative, and Dispose() suppresses
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMNAppConfigReg : IDisposable
  {
    unsafe private _mnAppConfigReg* myReg;
    cliCPMAppConfigFlds m_CPM;
    cliIscAppConfigFlds m_ISC;
    object m_disposeLock;
    bool m_isDisposed;
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        ReleaseManaged();
      else {
        ReleaseNative();
      }
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
