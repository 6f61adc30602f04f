/*
 * Holds a native hardware configuration register pointer with CPM and ISC field wrappers.
 * Dispose(true) runs ReleaseManaged, Dispose(false) runs ReleaseNative, and Dispose() suppresses
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMNHwConfigReg : IDisposable
  {
    unsafe private _mnHwConfigReg* myReg;
    cliCPMHwConfigFlds m_CPM;
    cliIscHwConfigFlds m_ISC;
    object m_disposeLock;
    bool m_isDisposed;
    /// <summary>
    /// Keeps its own copy of the register image, so the object stays valid after the value it
    /// was read from changes; the field views all look at that copy.
    /// </summary>
    public unsafe cliMNHwConfigReg(_mnHwConfigReg* reg)
    {
      myReg = (_mnHwConfigReg*)NativeMemory.Alloc((nuint)sizeof(_mnHwConfigReg));
      *myReg = *reg;
      m_CPM = new cliCPMHwConfigFlds((_cpmHwConfigFlds*)myReg);
      m_ISC = new cliIscHwConfigFlds((_iscHwConfigFlds*)myReg);
      m_disposeLock = new object();
    }

    /// <summary>The register image, for writing it back through a value object.</summary>
    internal unsafe _mnHwConfigReg* Reg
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
    /// <summary>Disposes the field views and frees the register copy.</summary>
    private void ReleaseManaged()
    {
      m_CPM?.Dispose();
      m_ISC?.Dispose();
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
