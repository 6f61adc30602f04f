/*
 * Wraps a pointer to native CPM output fields without allocating, so that block must stay valid
 * while it is in use. Dispose runs ReleaseManaged and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliCPMOutFlds : IDisposable
  {
    unsafe private _cpmOutFlds* myFlds;
    public unsafe cliCPMOutFlds(_cpmOutFlds* flds)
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
