/*
 * Wraps a pointer to native CPM application configuration fields and defines the limit,
 * disable-action and operational mode values used with them. Dispose runs ReleaseManaged and
 * suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliCPMAppConfigFlds : IDisposable
  {
    unsafe private _cpmAppConfigFlds* myFlds;
    public unsafe cliCPMAppConfigFlds(_cpmAppConfigFlds* flds)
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
    /// The values skip 2 and 3, and C# does not check enum casts, so casting 2 yields an unnamed
    /// value.
    /// </summary>
    public enum LimitModes
    {
      LIMIT_MODE_OFF = 0,
      LIMIT_MODE_POSITION = 1,
      LIMIT_MODE_SOFT_POSN = 4,
      LIMIT_MODE_SOFT_AND_INPS = 5
    }

    public enum MnDisableActions
    {
      DYNAMIC_BRAKE = 0,
      DECEL_TO_STOP = 1,
      COAST = 2
    }

    public enum OperationalMode
    {
      MOVE_STEP_DIR = 11,
      IDLE_MODE = 20
    }
    /// <summary>Nothing to release: the native object belongs to the library.</summary>
    private void ReleaseManaged()
    {
    }
  }
}
