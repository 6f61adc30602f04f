/*
 * Choices for the action taken when a connection is aborted, with explicit codes 0 to 3.
 */
namespace Syraren.Applications.ClearView.ViewModel;

public enum AbortConnectionOptionCode
{
    NoAction = 0,
    FaultSignal = 1,    // Assert motor fault output and perform fault action
    DisableVoltage = 2, // Motor is disabled (voltage is not applied to the windings)
    QuickStop = 3, // Decelerate the servo motor with the profile quick stop deceleration and transit the state machine to the state Switched on
}
