/*
 * Holds a native _mgNodeStopReg pointer with CPM, ISC and plain node-stop field wrappers, plus a
 * cliNodeStopCodes member. Dispose(true) runs ReleaseManaged, Dispose(false) runs ReleaseNative,
 * and Dispose() suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMGNodeStopReg : IDisposable
  {
    unsafe private _mgNodeStopReg* myReg;
    cliCPMNodeStopFlds m_CPM;
    cliISCNodeStopFlds m_ISC;
    cliNodeStopCodes m_Bits;
    cliNodeStopFlds m_Fld;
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
