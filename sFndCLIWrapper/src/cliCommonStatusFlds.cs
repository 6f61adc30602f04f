/*
 * Splits one native common status block into three field wrappers placed at fixed byte offsets
 * over the same memory, and none of them allocates. Dispose(true) runs ReleaseManaged, and
 * Dispose(false) runs ReleaseNative.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliCommonStatusFlds : IDisposable
  {
    unsafe private _commonStatusFlds* myFlds;
    cliLowAttnCommonFlds m_LowAttn;
    cliPlaInCommonFlds m_PlaIn;
    cliNonAttnCommonFlds m_NonAttn;
    object m_disposeLock;
    bool m_isDisposed;
    public unsafe cliCommonStatusFlds(_commonStatusFlds* flds)
    {
      myFlds = flds;
      m_LowAttn = new cliLowAttnCommonFlds((_lowAttnCommonFlds*)flds);
      // IntPtr addition counts bytes, so with the block at 0x1000, PlaIn starts at 0x1002 and
      // NonAttn starts at 0x1004.
      m_PlaIn = new cliPlaInCommonFlds((_plaInCommonFlds*)((IntPtr)myFlds + 2));
      m_NonAttn = new cliNonAttnCommonFlds((_nonAttnCommonFlds*)((IntPtr)myFlds + 4));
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
    /// <summary>Disposes the child wrappers; the native objects belong to the library.</summary>
    private void ReleaseManaged()
    {
      m_LowAttn?.Dispose();
      m_PlaIn?.Dispose();
      m_NonAttn?.Dispose();
      m_isDisposed = true;
    }

    /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
    private void ReleaseNative()
    {
    }
  }
}
