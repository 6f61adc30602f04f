/*
 * Exposes a native ValueAppConfigReg as a cliIValue of cliMNAppConfigReg. Dispose(true) runs
 * ReleaseManaged, Dispose(false) runs ReleaseNative, and Dispose() suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliValueAppConfigReg : cliIValue<cliMNAppConfigReg>, IDisposable
  {
    private unsafe ValueAppConfigReg* myVal;
    object m_disposeLock;
    bool m_isDisposed;
    public unsafe cliValueAppConfigReg(ValueAppConfigReg* val)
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

    public virtual unsafe cliMNAppConfigReg Value()
    {
      _mnAppConfigReg reg = myVal->Value();
      return new cliMNAppConfigReg(&reg);
    }

    public virtual unsafe void Value(cliMNAppConfigReg newValue)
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
