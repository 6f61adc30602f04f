/*
 * Exposes a native ValueHwConfigReg as a cliIValue of cliMNHwConfigReg. Dispose(true) runs
 * ReleaseManaged, Dispose(false) runs ReleaseNative, and Dispose() suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliValueHwConfigReg : cliIValue<cliMNHwConfigReg>, IDisposable
  {
    private unsafe ValueHwConfigReg* myVal;
    object m_disposeLock;
    bool m_isDisposed;
    public unsafe cliValueHwConfigReg(ValueHwConfigReg* val)
    {
      myVal = val;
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
    public virtual unsafe bool AutoRefresh()
    {
      return myVal->AutoRefresh();
    }

    public virtual unsafe void AutoRefresh(bool newState)
    {
      myVal->AutoRefresh(newState);
    }

    public virtual unsafe bool Exists()
    {
      return myVal->Exists();
    }

    public virtual unsafe bool IsVolatile()
    {
      return myVal->IsVolatile();
    }

    public virtual unsafe void Refresh()
    {
      myVal->Refresh();
    }

    public virtual unsafe cliMNHwConfigReg Value()
    {
      _mnHwConfigReg reg = myVal->Value();
      return new cliMNHwConfigReg(&reg);
    }

    public virtual unsafe void Value(cliMNHwConfigReg newValue)
    {
      _cnErrCode err = myVal->Value(*newValue.Reg);
      if (err != 0)
      {
        new cliExceptionForwarder(err);
      }
    }
    /// <summary>Marks the wrapper disposed; the native object belongs to the library.</summary>
    private void ReleaseManaged()
    {
      m_isDisposed = true;
    }

    /// <summary>Nothing native is owned here: the library owns the objects this wrapper points at.</summary>
    private void ReleaseNative()
    {
    }
  }
}
