/*
 * Wraps a pointer to native _nonAttnCommonFlds, stored as given, and cliCommonStatusFlds creates
 * one four bytes into its block. Dispose runs ReleaseManaged and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliNonAttnCommonFlds : IDisposable
  {
    unsafe private _nonAttnCommonFlds* myFlds;
    public unsafe cliNonAttnCommonFlds(_nonAttnCommonFlds* flds)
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
