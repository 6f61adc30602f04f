/*
 * Exposes a native ValueOutReg as a cliIValue of cliMNOutReg, keeping the result of
 * NativeAllocation.CopyConstruct applied to a block the constructor allocates. Dispose(true) runs
 * ReleaseManaged, and Dispose(false) runs ReleaseNative.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliValueOutReg : cliIValue<cliMNOutReg>, IDisposable
  {
    private unsafe ValueOutReg* myVal;
    object m_disposeLock;
    bool m_isDisposed;
    public unsafe cliValueOutReg(ValueOutReg* val)
    {
      ValueOutReg* copy;
      ValueOutReg* block = (ValueOutReg*)NativeAllocation.@new((uint)sizeof(ValueOutReg));
      // If the allocation fails, myVal ends up null.
      if ((IntPtr)block != (IntPtr)0) {
        copy = NativeAllocation.CopyConstruct(block, val);
      } else {
        copy = (ValueOutReg*)0;
      }
      myVal = copy;
      m_disposeLock = new object();
      // This keeps the wrapper reachable until its fields are set.
      GC.KeepAlive(this);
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

    public virtual unsafe cliMNOutReg Value()
    {
      _mnOutReg reg = myVal->Value();
      return new cliMNOutReg(&reg);
    }

    public virtual unsafe void Value(cliMNOutReg newValue)
    {
      _cnErrCode err = myVal->Value(*newValue.Reg);
      if (err != 0)
      {
        new cliExceptionForwarder(err);
      }
    }
    /// <summary>Marks the wrapper disposed and frees its copy of the register object.</summary>
    private void ReleaseManaged()
    {
      m_isDisposed = true;
      ReleaseNative();
    }

    /// <summary>Frees the copy of the register object this wrapper owns.</summary>
    private unsafe void ReleaseNative()
    {
      NativeMemory.Free(myVal);
      myVal = null;
    }
  }
}
