/*
 * Bit indexes, not masks, into the motor warning word; bits 3–4, 8 and 26 have no member.
 */
namespace Syraren.IoHub.EthernetComms;

public enum MotorWarningBits
{
    TrqSat = 0,
    VoltSat,
    Overspeed,
    TempTooHigh = 5,
    RmsTooHigh,
    BusVoltsLow,
    CvFullAccess = 9,
    HubWarningPresent,
    WriteParamErr,
    ReadParamErr,
    MtrLinkErrs,
    MtrLinkTimeout,
    IoCfgBad,
    /// <summary>
    /// The MvCancel members fill bits 16 through 25, so one mask, 0x03FF0000, covers every
    /// move-cancel cause.
    /// </summary>
    MvCancelPosLim,
    MvCancelNegLim,
    MvCancelPosSoftLim,
    MvCancelNegSoftLim,
    MvCancelDisabled,
    MvCancelStopSensor,
    MvCancelFollower,
    MvCancelDisconnect,
    MvCancelStopMotion,
    MvCancelEnipConn,
    AutoConfigFailed = 27,
    AcWiringErr,
    AcLoss
}
