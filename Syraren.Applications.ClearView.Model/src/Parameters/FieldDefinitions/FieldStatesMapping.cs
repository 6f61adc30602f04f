/*
 * Maps each FieldState kind to one IFieldStates instance, built once when the class is first used
 * and shared from then on. The field lists pass FieldState values such as WarningShutdown, OnOff,
 * InputOutput and InputOverride to IRegisterFields, and this table is keyed by the same enum. A
 * value without a label keeps only its entry's format string. That is either the builder default
 * "Internal Mode {0}" or a format set through SetDefaultStateFormat, such as PwmCarrier's "Carrier
 * {0}", or "{0}" for BitValue, which labels nothing at all.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Within an entry, keys need not be added in order or without gaps, because lookups go by
    /// value. CommutationModes adds 4 and 8 before 3, and StopStyle starts with 3. AppMode has only
    /// 0, 11, 13 and 20, LimitMode skips 2 and 3, and IoSelection labels only 13 to 15, which
    /// leaves every other value to "I/O {0}". Labels may also repeat across values: in
    /// AcPhaseActive, 1, 2 and 4 share one label, and 3, 5 and 6 share another.
    /// </summary>
    public static class FieldStatesMapping
    {
        /// <summary>
        /// The initializer calls Add for each pair, so listing one FieldState twice would throw
        /// during type initialization and make the whole class unusable. readonly fixes only the
        /// field reference. The dictionary and each entry's label dictionary stay mutable and are
        /// shared by every field that uses the same FieldState, so a change made through one
        /// reaches all of them. A 2-bit field whose entry labels fewer than four values has gaps:
        /// InputOverride labels 0 to 2, so 3 keeps the default format.
        /// </summary>
        public static readonly IDictionary<FieldState, IFieldStates> FieldStatesDictionary = new Dictionary<FieldState, IFieldStates>
        {
            { FieldState.OnOff, new FieldStates.FieldStatesBuilder()
                .AddState(0, "OFF")
                .AddState(1, "ON")
                .Build() },
            { FieldState.NoYes, new FieldStates.FieldStatesBuilder()
                .AddState(0, "NO")
                .AddState(1, "YES")
                .Build() },
            { FieldState.DisableEnable, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Disabled")
                .AddState(1, "Enabled")
                .Build() },
            { FieldState.EnableDisable, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Enabled")
                .AddState(1, "Disabled")
                .Build() },
            { FieldState.NormalClamped, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Normal")
                .AddState(1, "Clamped")
                .Build() },
            { FieldState.MotorType, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Rotary Brushless")
                .AddState(1, "Stepper (Closed Loop)")
                .AddState(2, "Rotary Brush")
                .SetDefaultStateFormat("Reserved Type {0}")
                .Build() },
            { FieldState.HeaterDisableEnable, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Heater Disabled")
                .AddState(1, "Heater Enabled")
                .Build() },
            { FieldState.StepDirQuad, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Step+Direction")
                .AddState(1, "Quadrature")
                .Build() },
            { FieldState.ACPower, new FieldStates.FieldStatesBuilder()
                .AddState(0, "DC Powered")
                .AddState(1, "AC Powered")
                .Build() },
            { FieldState.ACPhase, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Three Phase")
                .AddState(1, "Single Phase")
                .Build() },
            { FieldState.HomingExtended, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Legacy")
                .AddState(1, "Shaft Homing Position")
                .Build() },
            { FieldState.NormalLowSpeed, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Normal")
                .AddState(1, "Low Speed")
                .Build() },
            { FieldState.HomingPerformed, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Not Performed")
                .AddState(1, "Performed")
                .Build() },
            { FieldState.InMotion, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Stopped")
                .AddState(1, "+ Motion")
                .AddState(2, "- Motion")
                .AddState(3, "+/- Motion")
                .Build() },
            { FieldState.ZeroOne, new FieldStates.FieldStatesBuilder()
                .AddState(0, "0")
                .AddState(1, "1")
                .SetDefaultStateFormat("{0}")
                .Build() },
            { FieldState.QueuedImmediate, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Queued")
                .AddState(1, "Immediate")
                .Build() },
            { FieldState.TpioPhasePwba, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Unknown")
                .AddState(1, "Parallel")
                .AddState(2, "Series")
                .AddState(3, "Delta")
                .Build() },
            { FieldState.DisableAction, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Dynamic Brake")
                .AddState(1, "Decelerate to Stop")
                .AddState(2, "Coast to Stop")
                .Build() },
            { FieldState.DelaySeed, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Auto")
                .AddState(1, "SK")
                .AddState(2, "HP")
                .AddState(3, "Auto-Full")
                .SetDefaultStateFormat("{0}")
                .Build() },
            { FieldState.BasicAdvanced, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Basic")
                .AddState(1, "Advanced")
                .Build() },
            { FieldState.HwPlatform, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Low Voltage")
                .AddState(1, "High Voltage")
                .AddState(2, "MicroLoop")
                .AddState(3, "EtherCAT")
                .AddState(4, "Sealed")
                .AddState(5, "EtherNet IP")
                .SetDefaultStateFormat("{0}")
                .Build() },
            { FieldState.Product, new FieldStates.FieldStatesBuilder()
                .AddState(0, "HP")
                .AddState(1, "LP")
                .SetDefaultStateFormat("{0}")
                .Build() },
            { FieldState.Vendor, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Syraren, Inc.")
                .SetDefaultStateFormat("Reseller {0}")
                .Build() },
            { FieldState.BitValue, new FieldStates.FieldStatesBuilder()
                .SetDefaultStateFormat("{0}")
                .Build() },
            { FieldState.CommutationInitiation, new FieldStates.FieldStatesBuilder()
                .AddState(0, "On Startup")
                .AddState(1, "On First Enable")
                .Build() },
            { FieldState.CommutationModes, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Inductive;Indx Srch;Mag(all)")
                .AddState(1, "Inductive")
                .AddState(2, "Index Search")
                .AddState(4, "Mag. Align No Damping")
                .AddState(8, "Mag. Align/Damping")
                .AddState(3, "Inductive;Index Srch")
                .AddState(5, "Inductive;Mag No Damping")
                .AddState(6, "Indx Srch;Mag No Damping")
                .AddState(7, "Inductive;Indx Srch;Mag No Damping")
                .AddState(9, "Inductive;Mag/Damping")
                .AddState(10, "Indx Srch;Mag/Damping")
                .AddState(11, "Inductive;Indx Srch;Mag/Damping")
                .AddState(12, "Mag No Damping;Mag/Damping")
                .AddState(13, "Inductive;Mag No Damping;Mag/Damping")
                .AddState(14, "Indx Srch;Mag No Damping;Mag/Damping")
                .AddState(15, "Inductive;Indx Srch;Mag(all)")
                .Build() },
            { FieldState.CommandedMeasured, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Commanded")
                .AddState(1, "Measured")
                .Build() },
            { FieldState.Oversampling, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Normal")
                .AddState(1, "Oversampled")
                .Build() },
            { FieldState.HomingType, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Home to Switch")
                .AddState(1, "Home to Hard Stop")
                .Build() },
            { FieldState.TurnsOffOn, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Turns off")
                .AddState(1, "Turns on")
                .Build() },
            { FieldState.TpioPwba, new FieldStates.FieldStatesBuilder()
                .AddState(0, "2\"")
                .AddState(1, "3\"")
                .AddState(2, "ACG LP")
                .AddState(3, "ACG HP")
                .Build() },
            { FieldState.AppMode, new FieldStates.FieldStatesBuilder()
                .AddState(0, "No Operations")
                .AddState(20, "Software Command")
                .AddState(11, "N/A:Step and Direction")
                .AddState(13, "N/A")
                .Build() },
            { FieldState.RasMode, new FieldStates.FieldStatesBuilder()
                .AddState(0, "OFF")
                .AddState(1, "Auto-low")
                .AddState(2, "Auto-med")
                .AddState(3, "Auto-high")
                .Build() },
            { FieldState.InvertDirection, new FieldStates.FieldStatesBuilder()
                .AddState(0, "CW = Input A On")
                .AddState(1, "CW = Input A Off")
                .Build() },
            { FieldState.TriggerGroup, new FieldStates.FieldStatesBuilder()
                .AddState(0, "No Group")
                .AddState(1, "Group 1")
                .AddState(2, "Group 2")
                .AddState(3, "Group 3")
                .Build() },
            { FieldState.LimitMode, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Ignore")
                .AddState(1, "Limit Switches (Input A, Input B)")
                .AddState(4, "Software Position Limits")
                .AddState(5, "Switches & SW Posn Limits")
                .Build() },
            { FieldState.LimitStopType, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Abrupt")
                .AddState(1, "Ramp")
                .Build() },
            { FieldState.OffsetDirection, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Reverse of Home")
                .AddState(1, "Same as Home")
                .Build() },
            { FieldState.HomingDirection, new FieldStates.FieldStatesBuilder()
                .AddState(0, "CCW (+)")
                .AddState(1, "CW (-)")
                .Build() },
            { FieldState.HomingStyle, new FieldStates.FieldStatesBuilder()
                .AddState(0, "ClearPath Homes Automatically")
                .AddState(1, "User Seeks Home; Hard Stop Detection is Enabled")
                .Build() },
            { FieldState.TuneConfigSource, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Factory Tuned Unloaded Motor")
                .AddState(1, "Auto-Tuned")
                .AddState(2, "Manually Tuned")
                .AddState(3, "Legacy Configuration File")
                .SetDefaultStateFormat("{0}")
                .Build() },
            { FieldState.MtrVelEst, new FieldStates.FieldStatesBuilder()
                .AddState(0, "OFF")
                .SetDefaultStateFormat("{0}")
                .Build() },
            { FieldState.StopStyle, new FieldStates.FieldStatesBuilder()
                .AddState(3, "Do Nothing")
                .AddState(0, "Abruptly")
                .AddState(1, "Ramped")
                .AddState(2, "After Cycle")
                .AddState(4, "Dynamic Brake")
                .Build() },
            { FieldState.AcPhaseActive, new FieldStates.FieldStatesBuilder()
                .AddState(0, "OFF")
                .AddState(1, "5-Wire Fault")
                .AddState(2, "5-Wire Fault")
                .AddState(3, "Single Phase")
                .AddState(4, "5-Wire Fault")
                .AddState(5, "Single Phase")
                .AddState(6, "Single Phase")
                .AddState(7, "Three Phase")
                .Build() },
            { FieldState.AcPhaseDir, new FieldStates.FieldStatesBuilder()
                .AddState(0, "FWD")
                .AddState(1, "REV")
                .Build() },
            { FieldState.WarningShutdown, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Warning")
                .AddState(1, "Shutdown")
                .Build() },
            { FieldState.Tpio1Sealed, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Unsealed")
                .AddState(1, "Sealed")
                .Build() },
            { FieldState.InputOutput, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Input")
                .AddState(1, "Output")
                .Build() },
            { FieldState.InputOverride, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Force Off")
                .AddState(1, "Force On")
                .AddState(2, "None")
                .Build() },
            { FieldState.RelativePosn, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Add to End of Move")
                .AddState(1, "Add to Meas. Posn")
                .Build() },
            { FieldState.RestrictedIO, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Full I/O Capability")
                .AddState(1, "Limited I/O Capability")
                .Build() },
            { FieldState.MotorsAvailable, new FieldStates.FieldStatesBuilder()
                .AddState(0, "1 Motor Available")
                .AddState(1, "2 Motors Available")
                .AddState(2, "3 Motors Available")
                .AddState(3, "4 Motors Available")
                .Build() },
            { FieldState.IoSelection,  new FieldStates.FieldStatesBuilder()
                .AddState(13, "Not Configured")
                .AddState(14, "Not Configured")
                .AddState(15, "Not Configured")
                .SetDefaultStateFormat("I/O {0}")
                .Build() },
            { FieldState.PwmCarrier, new FieldStates.FieldStatesBuilder()
                .AddState(0, "15.6 kHz")
                .AddState(1, "7.81 kHz")
                .AddState(2, "3.91 kHz")
                .AddState(3, "1.95 kHz")
                .AddState(4, "977 Hz")
                .AddState(5, "244 Hz")
                .AddState(6, "61 Hz")
                .AddState(7, "15.3 Hz")
                .SetDefaultStateFormat("Carrier {0}")
                .Build() },
            { FieldState.MotorStatus, new FieldStates.FieldStatesBuilder()
                .AddState(0, "Motor Disconnected")
                .AddState(1, "Motor Disabled")
                .AddState(2, "Motor Enabled")
                .AddState(3, "Motor Shutdown")
                .SetDefaultStateFormat("Motor Status {0}")
                .Build() },
            { FieldState.IoMode, new FieldStates.FieldStatesBuilder()
                .AddState(0, "NpnDigitalIn")
                .AddState(1, "PnpDigitalIn")
                .AddState(2, "PushPullDigitalOut")
                .AddState(3, "OpenDigitalOut")
                .AddState(4, "PushPullPwmDigitalOut")
                .AddState(5, "OpenPwmDigitalOut")
                .AddState(6, "AnalogIn")
                .AddState(7, "AnalogOut")
                .SetDefaultStateFormat("Invalid Mode")
                .Build() },
        };
    }
}
