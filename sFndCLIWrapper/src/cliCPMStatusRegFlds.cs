/*
 * Wraps native CPM status register fields and defines the shutdown and velocity state values for
 * them. Dispose runs ReleaseManaged.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliCPMStatusRegFlds : IDisposable
  {
    unsafe private _cpmStatusRegFlds* myFlds;
    public unsafe cliCPMStatusRegFlds(_cpmStatusRegFlds* flds)
    {
      myFlds = flds;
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

    /// <summary>
    /// The values run consecutively from 0 to 3, so a raw value above 3 casts to an unnamed member.
    /// </summary>
    public enum _shutdownStates
    {
      SHDN_STATE_IDLE = 0,
      SHDN_STATE_DELAY = 1,
      SHDN_STATE_RAMP = 2,
      SHDN_STATE_STOPPED = 3
    }

    /// <summary>
    /// VEL_BOTH is 3, which equals VEL_POSITIVE | VEL_NEGATIVE (1 | 2).
    /// </summary>
    public enum _velStates
    {
      VEL_STOPPED = 0,
      VEL_POSITIVE = 1,
      VEL_NEGATIVE = 2,
      VEL_BOTH = 3
    }
    /// <summary>Nothing to release: the native object belongs to the library.</summary>
    private void ReleaseManaged()
    {
    }
  }
}
