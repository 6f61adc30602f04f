/*
 * Wraps native power fields and defines the AC connection bit values. Dispose runs ReleaseManaged
 * and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMNPowerFlds : IDisposable
  {
    unsafe private _mnPowerFlds* myFlds;
    public unsafe cliMNPowerFlds(_mnPowerFlds* flds)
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
    /// These are bit flags with X=1, Y=2 and Z=4, and each combined member is their OR: for
    /// example, XZ is 1 | 4 = 5 and XYZ is 7.
    /// </summary>
    public enum acConnectionTypes
    {
      AC_PHASES_NONE = 0,
      AC_PHASES_X = 1,
      AC_PHASES_Y = 2,
      AC_PHASES_Z = 4,
      AC_PHASES_XY = 3,
      AC_PHASES_XZ = 5,
      AC_PHASES_YZ = 6,
      AC_PHASES_XYZ = 7
    }

    /// <summary>Nothing to release: the native object belongs to the library.</summary>
    private void ReleaseManaged()
    {
    }
  }
}
