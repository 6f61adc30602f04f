/*
 * Bit indexes, not masks, into the motor status word; bits 11–13 have no member, and the members
 * run up to bit 31.
 */
namespace Syraren.IoHub.EthernetComms;

public enum MotorStatuswordBits
{
    Enabled = 0,
    Ready,
    Shutdown,
    Warning,
    InRange,
    CmdComplete,
    Settled,
    AtSpeed,
    Homing,
    HasHomed,
    BrakeReleased,
    Clamped = 14,
    AtTargetPosn,
    FollowConfig,
    Following,
    IsFollowed,
    MoveCanceled,
    ShutdownResetAck,
    InHomeSensor,
    MotionBlocked,
    InPosHwLim,
    InNegHwLim,
    InPosSoftLim,
    InNegSoftLim,
    WriteParamAck,
    PosnCaptureSensor,
    MoveTypeVariant,
    FeedbackTypeVariant,
    /// <summary>
    /// MtrConnected is bit 31, so 1 &lt;&lt; 31 as an int is negative; test this bit with unsigned
    /// values.
    /// </summary>
    MtrConnected
}
