/*
 * Gives the numeric IDs of the signals a scope channel can show, with display names in Description
 * attributes. The IDs are explicit and are used as keys, for example in ISwScope's unit
 * dictionary, so a member must never be renumbered. Gaps in the range, such as 24 to 26, 31 and
 * 33, have no member, so casting those integers gives undefined values.
 */
using System.ComponentModel;

#nullable enable

namespace Syraren.Applications.ClearView.Model.Nodes.Scope
{
    /// <summary>
    /// The ScopeVariable IDs
    /// </summary>
    public enum ScopeVariable
    {
        [Description("Measured Velocity")]
        VelMeas = 2,

        [Description("Commanded Velocity")]
        VelCmd = 3,

        [Description("Velocity Error\n(Cmd - Actual)")]
        VelErr = 5,

        [Description("Commanded Torque")]
        TrqCmd = 8,

        [Description("Current Position")]
        PosnMeas = 18,

        [Description("Commanded Jerk")]
        JrkCmd = 20,

        [Description("Commanded Acceleration")]
        AccCmd = 21,

        [Description("Max Phase Volts")]
        MaxPhaseVolts = 23,

        [Description("Directional Tracking")]
        DirectionalTracking = 27,

        [Description("Tracking Torque Err\nPeak")]
        TrqTrackingPeak = 34,

        [Description("Torque Measured Peak")]
        TrqMeasPeak = 35,

        [Description("Bus Voltage")]
        BusVolts = 36,

        [Description("Torque Command\nUtilization")]
        TrqCmdUtil = 39,

        [Description("Gated Velocity Error")]
        VelErrGated = 94,

        /// <summary>
        /// From here the members drop below the values above them (SineR 11 follows VelErrGated
        /// 94). Declaration order is not numeric order, and Enum.GetValues returns members sorted
        /// by value, not in the order written here.
        /// </summary>
        [Description("Sinewave Amplitude")]
        SineR = 11,

        [Description("Voltage Measured D")]
        VoltsD = 13,

        [Description("Voltage Measured Q")]
        VoltsQ = 14,

        [Description("Filtered Commanded\nVelocity")]
        CmdVel = 15,

        [Description("Velocity Integrator\nOutput")]
        Integrator = 17,

        [Description("DC Current Measured")]
        DCurrentMeas = 22,

        /// <summary>
        /// Internal1, at 1, is the smallest ID; there is no member for 0, so default(ScopeVariable)
        /// is not a defined member.
        /// </summary>
        [Description("Internal 1")]
        Internal1 = 1,

        [Description("Base Commanded\nVelocity")]
        PreRASCmdVel = 4,

        [Description("Position Error")]
        PosnErr = 6,

        [Description("Measured Torque")]
        TrqMeas = 7,

        [Description("Calibrate")]
        Calibrate = 9,

        [Description("Analog Input")]
        AnalogIn = 10,

        [Description("Sinewave Cosine")]
        CosR = 12,

        [Description("Step Command Sign")]
        SgnCmdStep = 16,

        [Description("Integrator Error")]
        VelErrServo = 19,

        [Description("Torque Error")]
        TrqErr = 28,

        [Description("Motor/Load Posn Err")]
        CouplingErr = 29,

        [Description("Directional Motor Tracking")]
        DirMtrTracking = 30,

        [Description("Directional Load Tracking")]
        DirLdTracking = 32,

        [Description("EtherCAT Target Position")]
        ECatTargetPosition = 99,

        /// <summary>
        /// Members from here to ADCIin2, 100 to 120, have no Description attribute and form a
        /// consecutive run, so any display that reads descriptions has to fall back to the member
        /// name for them.
        /// </summary>
        Power = 100,

        kTorqueStatsCurrent = 101,

        kIntegrationRPM = 102,

        Iq_Command = 103,

        Iq = 104,

        Id_Command = 105,

        Id = 106,

        kPowerStatsConsumedWatts = 107,

        Position_Command = 108,

        ADCVbus = 109,

        MotorTemp = 110,

        UserVar1 = 111,

        UserVar2 = 112,

        UserVar3 = 113,

        UserVar4 = 114,

        PrePos_Desired = 115,

        kIntegrationCounts = 116,

        Bus_Current = 117,

        kPowerStatsAvailableWatts = 118,

        ADCIin = 119,

        ADCIin2 = 120
    }
}
