/*
 * Wraps a pointer to native _lowAttnCommonFlds, stored as given, and cliCommonStatusFlds builds
 * one at offset zero of its block. Dispose runs ReleaseManaged and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliLowAttnCommonFlds : IDisposable
  {
    unsafe private _lowAttnCommonFlds* myFlds;
    public unsafe cliLowAttnCommonFlds(_lowAttnCommonFlds* flds)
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
