/*
 * Quick stop codes. The values skip 1, so RampAtQuickStop is 2 while the same name is 1 in
 * DisableOperationOptionCode. A zero-initialised field reads as CoastToStop.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    public enum QuickStopOptionCode
    {
        Abrupt = -2,            // Abruptly stops the motor using the profile quick stop deceleration enabled back when the axis is restored to normal service 
        DynamicBrake = -1,      // Stops the motor using the dynamic brake. The Enable signal must be deasserted (Disabled only) which disables the motor. 
        CoastToStop = 0,        // Same as the disable Operation mode, but the bridge is not disabled until zero counts per second are reached 
        RampAtQuickStop = 2     // Ramps to a position-controlled stop using the value of the Quick Stop Deceleration object 
    }
}
