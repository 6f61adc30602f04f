/*
 * Wraps a pointer to the _nodeStopFlds type nested in _mgNodeStopReg, stored as given without
 * allocating, and cliMGNodeStopReg holds one as m_Fld. Dispose runs ReleaseManaged and suppresses
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliNodeStopFlds : IDisposable
  {
    unsafe private _mgNodeStopReg._nodeStopFlds* myFlds;
    public unsafe cliNodeStopFlds(_mgNodeStopReg._nodeStopFlds* flds)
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
