/*
 * Holds a native status register pointer with common, ISC and CPM status field wrappers.
 * Dispose(true) runs ReleaseManaged, Dispose(false) runs ReleaseNative, and Dispose() suppresses
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMNStatusReg : IDisposable
  {
    unsafe private _mnStatusReg* myReg;
    cliCommonStatusFlds m_Common;
    cliIscStatusRegFlds m_Isc;
    cliCPMStatusRegFlds m_CPM;
    object m_disposeLock;
    bool m_isDisposed;
    /// <summary>
    /// Keeps its own copy of the register image, so the object stays valid after the value it
    /// was read from changes; the field views all look at that copy.
    /// </summary>
    public unsafe cliMNStatusReg(_mnStatusReg* reg)
    {
      myReg = (_mnStatusReg*)NativeMemory.Alloc((nuint)sizeof(_mnStatusReg));
      *myReg = *reg;
      m_Common = new cliCommonStatusFlds((_commonStatusFlds*)myReg);
      m_Isc = new cliIscStatusRegFlds((_iscStatusRegFlds*)myReg);
      m_CPM = new cliCPMStatusRegFlds((_cpmStatusRegFlds*)myReg);
      m_disposeLock = new object();
    }

    /// <summary>The register image, for writing it back through a value object.</summary>
    internal unsafe _mnStatusReg* Reg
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
    /// These use the same 0 to 2 numbering as cliAlertReg._bitsTypes.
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
      m_Isc?.Dispose();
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
