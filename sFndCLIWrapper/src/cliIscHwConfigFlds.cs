/*
 * Wraps native ISC hardware configuration fields and defines the commutation sensor, motor type
 * and servo mode values used with them. Dispose runs ReleaseManaged and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliIscHwConfigFlds : IDisposable
  {
    unsafe private _iscHwConfigFlds* myFlds;
    public unsafe cliIscHwConfigFlds(_iscHwConfigFlds* flds)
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
    /// Value 5 has no member, and the two DIST_CHK modes are negative, so a range test such as mode
    /// &gt;= 0 leaves them out.
    /// </summary>
    public enum CommSensorModes
    {
      CSM_STATE_SEQ_THERMAL = 0,
      CSM_STATE_SEQ = 1,
      CSM_STATE_THERMAL = 2,
      CSM_STATE = 3,
      CSM_NO_STATE_CHECK = 4,
      CSM_SENSORLESS_WITH_DAMPING = 6,
      CSM_SENSORLESS_NO_DAMPING = 7,
      CSM_SENSORLESS_DAMPING_DIST_CHK = -2,
      CSM_SENSORLESS_NO_DAMP_DIST_CHK = -1
    }

    /// <summary>
    /// Three members are negative, so compare with == rather than with ranges.
    /// </summary>
    public enum MotorTypes
    {
      MOTOR_BRUSHLESS_ROTARY = 0,
      MOTOR_BRUSH_ROTARY = 1,
      MOTOR_BRUSHLESS_LINEAR = 2,
      MOTOR_UNKNOWN = 3,
      MOTOR_STEPPER = -4,
      MOTOR_RESERVED5 = -3,
      MOTOR_STEPPER_CLOSED_LOOP = -2
    }

    public enum ServoModes
    {
      SINGLE_LOOP = 0,
      MODE_NA1 = 1,
      SINGLE_LOAD = 2,
      DUAL_LOOP = 3,
      OPEN_LOOP = -4
    }
    /// <summary>Nothing to release: the native object belongs to the library.</summary>
    private void ReleaseManaged()
    {
    }
  }
}
