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

  }
}
