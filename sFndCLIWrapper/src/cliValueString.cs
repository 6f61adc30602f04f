/*
 * Exposes a native ValueString as a cliIValue of string, storing the caller's pointer as is, so
 * that object must stay valid while this wrapper is used. Dispose runs ReleaseManaged.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliValueString : cliIValue<string>, IDisposable
  {
    private unsafe ValueString* myVal;
    public unsafe cliValueString(ValueString* val)
    {
      myVal = val;
    }
    void ReleaseNative()
    {
    }
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
        ReleaseManaged();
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

    public virtual unsafe string Value()
    {
      return myVal->Value();
    }

    public virtual unsafe void Value(string newValue)
    {
      _cnErrCode err = myVal->Value(newValue);
      if (err != 0)
      {
        new cliExceptionForwarder(err);
      }
    }
    /// <summary>Nothing to release: the native object belongs to the library.</summary>
    private void ReleaseManaged()
    {
    }
  }
}
