/*
 * Holds a native option register pointer with no field wrappers and defines the hardware platform
 * values. Dispose(true) runs ReleaseManaged, and Dispose(false) runs ReleaseNative.
 */
using System;
using System.Runtime.InteropServices;
using sFnd;
namespace sFndCLIWrapper
{
  public partial class cliMNOptionReg : IDisposable
  {
    unsafe private _optionReg* myReg;
    object m_disposeLock;
    bool m_isDisposed;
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

    /// <summary>
    /// The values run consecutively from 0 to 6, so an unchecked cast of 7 gives an unnamed member.
    /// </summary>
    public enum _hwPlatforms
    {
      HW_CLEARPATH = 0,
      HW_AC_GREEN = 1,
      HW_MICROLOOP = 2,
      HW_ETHERCAT = 3,
      HW_SEALED_CLEARPATH = 4,
      HW_ETHERNET_IP_NATIVE = 5,
      HW_IP_HUB = 6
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
