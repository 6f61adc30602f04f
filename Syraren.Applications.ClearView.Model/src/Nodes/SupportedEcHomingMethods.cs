/*
 * Homing methods listed as supported for EtherCAT nodes. The two hard-stop methods are negative, 0
 * means none, and the positive values are sparse rather than consecutive.
 */
namespace Syraren.Applications.ClearView.Model.Nodes
{
    public enum SupportedEcHomingMethods
    {
        HardStopNeg  = -2,
        HardStopPos  = -1,
        NoMethod     = 0,
        LimitSwitchNeg  = 17,
        LimitSwitchPos  = 18,
        HomeSensorPosHigh  = 19,
        HomeSensorNegLow  = 20,
        HomeSensorNegHigh  = 21,
        HomeSensorPosLow  = 22,
        ShaftAngleNeg  = 33,
        ShaftAnglePos  = 34,
        CurrentPosition  = 37
    }
}
