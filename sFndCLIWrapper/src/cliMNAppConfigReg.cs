/*
 * Holds a native application configuration register pointer with CPM and ISC field wrappers.
 * Dispose(true) runs ReleaseManaged, Dispose(false) runs ReleaseNative, and Dispose() suppresses
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMNAppConfigReg : IDisposable
  {
    unsafe private _mnAppConfigReg* myReg;
    cliCPMAppConfigFlds m_CPM;
    cliIscAppConfigFlds m_ISC;
    object m_disposeLock;
    bool m_isDisposed;
    /// <summary>
    /// Keeps its own copy of the register image, so the object stays valid after the value it
    /// was read from changes; the field views all look at that copy.
    /// </summary>
    public unsafe cliMNAppConfigReg(_mnAppConfigReg* reg)
    {
      myReg = (_mnAppConfigReg*)NativeMemory.Alloc((nuint)sizeof(_mnAppConfigReg));
      *myReg = *reg;
      m_CPM = new cliCPMAppConfigFlds((_cpmAppConfigFlds*)myReg);
      m_ISC = new cliIscAppConfigFlds((_iscAppConfigFlds*)myReg);
      m_disposeLock = new object();
    }

    /// <summary>The register image, for writing it back through a value object.</summary>
    internal unsafe _mnAppConfigReg* Reg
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
