/*
 * Holds a native alert register pointer together with common, ISC and CPM alert field wrappers.
 * Dispose(true) runs ReleaseManaged, Dispose(false) runs ReleaseNative, and Dispose() also
 * suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliAlertReg : IDisposable
  {
    unsafe private _alertReg* myReg;
    cliCommonAlertFlds m_Common;
    cliIscAlertFlds m_DrvFld;
    cliCPMAlertFlds m_CPM;
    object m_disposeLock;
    bool m_isDisposed;
    /// <summary>
    /// Keeps its own copy of the register image, so the object stays valid after the value it
    /// was read from changes; the field views all look at that copy.
    /// </summary>
    public unsafe cliAlertReg(_alertReg* reg)
    {
      myReg = (_alertReg*)NativeMemory.Alloc((nuint)sizeof(_alertReg));
      *myReg = *reg;
      m_Common = new cliCommonAlertFlds((_commonAlertFlds*)myReg);
      m_DrvFld = new cliIscAlertFlds((_iscAlertFlds*)myReg);
      m_CPM = new cliCPMAlertFlds((_cpmAlertFlds*)myReg);
      m_disposeLock = new object();
    }

    /// <summary>The register image, for writing it back through a value object.</summary>
    internal unsafe _alertReg* Reg
    {
      get { return myReg; }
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

    /// <summary>
    /// These are numbered 0 to 2, the same as cliMNStatusReg._bitsTypes.
    /// </summary>
    public enum _bitsTypes
    {
      LOW_ATTN = 0,
      IN_REG = 1,
      NON_ATTN = 2
    }

    /// <summary>Disposes the field views and frees the register copy.</summary>
    private void ReleaseManaged()
    {
      m_Common?.Dispose();
      m_DrvFld?.Dispose();
      m_CPM?.Dispose();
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
