/*
 * Wraps native CPM hardware configuration fields and defines the homing and motor type values used
 * with them. Dispose runs ReleaseManaged.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliCPMHwConfigFlds : IDisposable
  {
    unsafe private _cpmHwConfigFlds* myFlds;
    public unsafe cliCPMHwConfigFlds(_cpmHwConfigFlds* flds)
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


    public enum HomingExtended
    {
      USE_LEGACY = 0,
      HOME_TO_SHAFT_POSN = 1
    }

    public enum HomingStyles
    {
      HOME_TO_SWITCH = 0,
      HOME_TO_HARDSTOP = 1
    }
    /// <summary>
    /// These numbers differ from cliIscHwConfigFlds.MotorTypes, where 1 is brush rotary, so convert
    /// between them by name rather than by casting the integer.
    /// </summary>
    public enum MotorTypes
    {
      MOTOR_BRUSHLESS_ROTARY = 0,
      MOTOR_STEPPER = 1,
      MOTOR_BRUSH_ROTARY = 2
    }
    /// <summary>Nothing to release: the native object belongs to the library.</summary>
    private void ReleaseManaged()
    {
    }
  }
}
