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
        ECatTargetPosition = 99
    }
}
