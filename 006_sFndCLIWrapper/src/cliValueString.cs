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
  }
}
