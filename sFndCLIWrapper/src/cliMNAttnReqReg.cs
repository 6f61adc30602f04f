/*
 * Holds a native _mnAttnReqReg pointer with no field wrappers. Dispose(true) runs ReleaseManaged,
 * Dispose(false) runs ReleaseNative, and Dispose() suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMNAttnReqReg : IDisposable
  {
    unsafe private _mnAttnReqReg* myReg;
    object m_disposeLock;
    bool m_isDisposed;
    /// <summary>
    /// Keeps its own copy of the register image, so the object stays valid after the value it
    /// was read from changes; the field views all look at that copy.
    /// </summary>
    public unsafe cliMNAttnReqReg(_mnAttnReqReg* reg)
    {
      myReg = (_mnAttnReqReg*)NativeMemory.Alloc((nuint)sizeof(_mnAttnReqReg));
      *myReg = *reg;
      m_disposeLock = new object();
    }

    /// <summary>The register image, for the port to fill in on an attention request.</summary>
    internal unsafe _mnAttnReqReg* Reg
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
