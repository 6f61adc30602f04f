/*
 * Holds a native power register pointer with one cliMNPowerFlds wrapper. Dispose(true) runs
 * ReleaseManaged, Dispose(false) runs ReleaseNative, and Dispose() suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMNPowerReg : IDisposable
  {
    unsafe private _mnPowerReg* myReg;
    cliMNPowerFlds m_Fld;
    object m_disposeLock;
    bool m_isDisposed;
    /// <summary>
    /// Keeps its own copy of the register image, so the object stays valid after the value it
    /// was read from changes; the field views all look at that copy.
    /// </summary>
    public unsafe cliMNPowerReg(_mnPowerReg* reg)
    {
      myReg = (_mnPowerReg*)NativeMemory.Alloc((nuint)sizeof(_mnPowerReg));
      *myReg = *reg;
      m_Fld = new cliMNPowerFlds((_mnPowerFlds*)myReg);
      m_disposeLock = new object();
    }

    /// <summary>The register image, for writing it back through a value object.</summary>
    internal unsafe _mnPowerReg* Reg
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
