/*
 * The op-state register fields the drive status view reads, by name. Each value is the field's
 * first bit in the register.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// Fields of the drive's op-state register.
    /// </summary>
    public enum OpState
    {
        NotReady = 2,
        MotionBlocked = 10,
        GoingDisabled = 13,
        Enabled = 15,
        Disabled = 30,
        InDisableStop = 34,
        ShutdownState = 40,
        HwFailure = 42,
    }
}
