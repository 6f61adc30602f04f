/*
 * Integer-backed homing option lists; casting to int gives these exact values. PrecisionHomingEnum
 * maps ON to 0 and OFF to 1.
 */
namespace Syraren.Applications.ClearView.View
{
    public enum HomingModeEnum : int
    {
        NORMAL = 0,
        SHAFT_ANGLE = 1,
    }

    public enum HomingOffsetDir : int
    {
        REVERSE_OF_HOME = 0,
        SAME_AS_HOME = 1,
    }

    public enum HomingTypeEnum : int
    {
        HOME_TO_SWITCH = 0,
        HOME_TO_HARD_STOP = 1,
    }

    public enum PrecisionHomingEnum : int
    {
        PRECISION_HOMING_ON = 0,
        PRECISION_HOMING_OFF = 1,
    }
}
