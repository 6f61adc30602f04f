/*
 * Wraps a pointer to native _plaInCommonFlds, stored as given, and cliCommonStatusFlds creates one
 * two bytes into its block. Dispose runs ReleaseManaged and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliPlaInCommonFlds : IDisposable
  {
    unsafe private _plaInCommonFlds* myFlds;
    public unsafe cliPlaInCommonFlds(_plaInCommonFlds* flds)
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
