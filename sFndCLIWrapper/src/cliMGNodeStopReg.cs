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
    /// <summary>
    /// Keeps its own copy of the register image, so the object stays valid after the value it
    /// was read from changes; the field views all look at that copy.
    /// </summary>
    public unsafe cliMGNodeStopReg(_mgNodeStopReg* reg)
    {
      myReg = (_mgNodeStopReg*)NativeMemory.Alloc((nuint)sizeof(_mgNodeStopReg));
      *myReg = *reg;
      m_CPM = new cliCPMNodeStopFlds((_cpmNodeStopFlds*)myReg);
      m_ISC = new cliISCNodeStopFlds((_iscStopFlds*)myReg);
      m_Fld = new cliNodeStopFlds((_mgNodeStopReg._nodeStopFlds*)myReg);
      m_disposeLock = new object();
    }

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
    /// <summary>Disposes the field views and frees the register copy.</summary>
    private void ReleaseManaged()
    {
      m_CPM?.Dispose();
      m_ISC?.Dispose();
      m_Fld?.Dispose();
      m_isDisposed = true;
      FreeReg();
    }

    /// <summary>Frees the register copy.</summary>
    private void ReleaseNative()
    {
      FreeReg();
    }

    private unsafe void FreeReg()
    {
      NativeMemory.Free(myReg);
      myReg = null;
    }
  }
}
