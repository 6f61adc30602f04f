/*
 * Wraps a pointer to native CPM node-stop fields as given, without allocating, so the block must
 * stay valid while it is used. Dispose runs ReleaseManaged and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliCPMNodeStopFlds : IDisposable
  {
    unsafe private _cpmNodeStopFlds* myFlds;
    public unsafe cliCPMNodeStopFlds(_cpmNodeStopFlds* flds)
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
