/*
 * Codes for how the motor stops on a disable operation. RampAtQuickStop is 1 here but 2 in
 * QuickStopOptionCode, so converting between these enums by number would pick the wrong member.
 */
namespace Syraren.Applications.ClearView.ViewModel;

public enum DisableOperationOptionCode
{
    Abrupt = -2,             // Abruptly stops the drive
    DynamicBrake = -1,       // Stops the motor using the dynamic brake. The Enable signal must be deasserted (Disabled only)
    CoastToStop = 0,         // Corresponds to the disable Operation mode. CiA402 state changes to Switch on disabled 
    RampAtQuickStop = 1      // Ramps to a position-controlled stop using the value of the Quick Stop Deceleration object 
}
