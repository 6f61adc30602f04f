/*
 * Exposes a native ValuePowerReg as a cliIValue of cliMNPowerReg. Dispose(true) runs
 * ReleaseManaged, Dispose(false) runs ReleaseNative, and Dispose() suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliValuePowerReg : cliIValue<cliMNPowerReg>, IDisposable
  {
    private unsafe ValuePowerReg* myVal;
    object m_disposeLock;
    bool m_isDisposed;
    public virtual void Value(cliMNPowerReg newValue)
    {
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
  }
}
