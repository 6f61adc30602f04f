/*
 * Holds a native _mnAttnReqReg pointer with no field wrappers. Dispose(true) runs ReleaseManaged,
 * Dispose(false) runs ReleaseNative, and Dispose() suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMNAttnReqReg : IDisposable
  {
    unsafe private _mnAttnReqReg* myReg;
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
