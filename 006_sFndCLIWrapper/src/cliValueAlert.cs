/*
 * Exposes a native ValueAlert as a cliIValue of cliAlertReg. Dispose(true) runs ReleaseManaged,
 * Dispose(false) runs ReleaseNative, and Dispose() suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliValueAlert : cliIValue<cliAlertReg>, IDisposable
  {
    private unsafe ValueAlert* myVal;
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
