/*
 * Homing methods; Unknown is -1, so HomeSensor starts at 0 and CurrentPosition is 4.
 */
namespace Syraren.Applications.ClearView.ViewModel;

public enum EcHomingMethod
{
    Unknown = -1,
    HomeSensor, // Homing State machine
    HardStop,
    LimitSwitch,
    ShaftAngle,
    CurrentPosition
}
