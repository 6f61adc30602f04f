/*
 * Wraps a pointer to native _iscLowAttnFlds, stored as given, and cliIscStatusRegFlds creates one
 * at offset zero of its block. Dispose runs ReleaseManaged and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliIscLowAttnFlds : IDisposable
  {
    unsafe private _iscLowAttnFlds* myFlds;
    public unsafe cliIscLowAttnFlds(_iscLowAttnFlds* flds)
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
