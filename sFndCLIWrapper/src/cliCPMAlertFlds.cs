/*
 * Wraps a native CPM alert field block and also a common-fields wrapper over the same address.
 * Dispose(true) runs ReleaseManaged, and Dispose(false) runs ReleaseNative instead.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliCPMAlertFlds : IDisposable
  {
    unsafe private _cpmAlertFlds* myFlds;
    cliCommonAlertFlds m_Common;
    object m_disposeLock;
    bool m_isDisposed;
    public unsafe cliCPMAlertFlds(_cpmAlertFlds* flds)
    {
      myFlds = flds;
      // The same address is cast here, so the common view starts at offset zero of the CPM block.
      m_Common = new cliCommonAlertFlds((_commonAlertFlds*)flds);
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
      m_Common?.Dispose();
      m_isDisposed = true;
    }

    /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
    private void ReleaseNative()
    {
    }
  }
}
