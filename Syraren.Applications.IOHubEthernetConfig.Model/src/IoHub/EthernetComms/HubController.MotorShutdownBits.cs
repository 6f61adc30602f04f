/*
 * Bit indexes, not masks, into the motor shutdown word; bits 3, 13, 18–19 and 23–27 have no
 * member.
 */
namespace Syraren.IoHub.EthernetComms;

public enum MotorShutdownBits
{
    UnitRequiresRepair = 0,
    FwProblemReset,
    FwProblemClear,
    StartupIssue = 4,
    CfgLoadReq,
    EncNoise,
    RasChangeReject,
    SpdTooHighForRas,
    PhaseOverload,
    RmsOverload,
    TrackingErr,
    EscKeyPressed,
    TempHigh = 14,
    BusVoltsLow,
    BusVoltsHigh,
    BusCurrentHigh,
    OverspdTimeout = 20,
    MtrReset,
    NoSyncPulse,
    /// <summary>
    /// AcWiringErr and AcLoss are bits 28 and 29.
    /// </summary>
    AcWiringErr = 28,
    AcLoss
}
