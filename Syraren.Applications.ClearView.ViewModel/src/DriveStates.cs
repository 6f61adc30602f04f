/*
 * Every status a drive can be shown in, with implicit values from UnknownState at 0 to Disabling
 * at 28. Inserting a member anywhere but the end renumbers every member after it.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    public enum DriveStates
    {
        UnknownState,
        Offline,
        Disabled,
        Enabled,
        Shutdown,
        NeedsFirmware,
        Resetting,
        DemoMode,
        Sending,
        ForcedDisable,
        EStopped,
        MotionBlocked,
        MotionPos,
        MotionNeg,
        DisabledMotionPos,
        DisabledMotionNeg,
        DisabledMotionBoth,
        MotionBoth,
        Controlled,
        EStopController,
        ForcedEnable,
        HardwareFailure,
        Unconnected,
        Spinning,
        Lockdown,
        DynamicBrake,
        EStopWithDynamicBrake,
        Enabling,
        Disabling,
    }
}
