/*
 * Wraps a pointer to native common alert fields for managed callers and disposes through the
 * standard pattern, where Dispose runs ReleaseManaged and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliCommonAlertFlds : IDisposable
  {
    unsafe private _commonAlertFlds* myFlds;
    public unsafe cliCommonAlertFlds(_commonAlertFlds* flds)
    {
      myFlds = flds;
    }
    void ReleaseNative()
    {
    }
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        ReleaseManaged();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    /// <summary>Nothing to release: the native object belongs to the library.</summary>
    private void ReleaseManaged()
    {
    }
  }
}
