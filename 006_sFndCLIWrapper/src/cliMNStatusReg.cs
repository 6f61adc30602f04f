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
  }
}
