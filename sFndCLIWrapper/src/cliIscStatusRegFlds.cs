/*
 * Splits one native ISC status block into three field wrappers at byte offsets 0, 2 and 4 of the
 * same memory. Dispose(true) runs ReleaseManaged, and Dispose(false) runs ReleaseNative.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliIscStatusRegFlds : IDisposable
  {
    unsafe private _iscStatusRegFlds* myFlds;
    cliIscLowAttnFlds m_LowAttn;
    cliIscPlaInFlds m_PlaIn;
    cliIscNonAttnFlds m_NonAttn;
    object m_disposeLock;
    bool m_isDisposed;
    public unsafe cliIscStatusRegFlds(_iscStatusRegFlds* flds)
    {
      myFlds = flds;
      m_LowAttn = new cliIscLowAttnFlds((_iscLowAttnFlds*)flds);
      // The offsets are in bytes and match the 2 and 4 used by cliCommonStatusFlds, but here the
      // NonAttn view is typed _drvNonAttnFlds.
      m_PlaIn = new cliIscPlaInFlds((_iscPlaInFlds*)((IntPtr)myFlds + 2));
      m_NonAttn = new cliIscNonAttnFlds((_drvNonAttnFlds*)((IntPtr)myFlds + 4));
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
