/*
 * Holds one shared lookup table that turns raw register field values into display text. Each
 * FieldStatesEnum key maps to an IFieldStates built by FieldStates.FieldStatesBuilder from
 * AddState value and text pairs, plus an optional SetDefaultStateFormat string for values that are
 * not listed. IRegisterFields.CreateInitialField and CreateField index this table for every field
 * they build. As a result, each FieldDefinition carries the table chosen by its fieldStatesEnum
 * argument, or the OnOff table when none is given. The static field initializer fills the table
 * when the class is first used, and the register field classes only read from it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// The class has a single static member, so the table is its only state, and every caller in
    /// the process shares it. CreateInitialField and CreateField use the Dictionary indexer, so a
    /// FieldStatesEnum value with no entry here makes field creation throw KeyNotFoundException.
    /// Add a matching entry before any register class passes a new enum member. The readonly
    /// modifier fixes only which Dictionary the field refers to. Entries can still be changed
    /// through IDictionary, and every later field creation would see such a change.
    /// </summary>
    public static class FieldStatesMapping
    {
        /// <summary>
        /// DisableEnable and EnableDisable pair 0 and 1 the opposite way, so 0 reads Disabled under
        /// one key and Enabled under the other. AcPhaseActive names all eight values of the 3-bit
        /// fields in PowerStatusFields and reuses texts, so 1, 2 and 4 all read 5-Wire Fault.
        /// CommutationModes gives 1, 2, 4 and 8 one mode each. For other values up to 15, it joins
        /// short forms of the modes whose bits are set, so 11 = 1 + 2 + 8 reads Inductive;Indx
        /// Srch;Mag/Damping, while 0 and 15 share one text. BitValue lists no states and has only a
        /// default format.
        /// </summary>
        public static readonly IDictionary<FieldStatesEnum, IFieldStates> FieldStatesDictionary = new Dictionary<FieldStatesEnum, IFieldStates>
        {{
            FieldStatesEnum.OnOff,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "OFF")
                .AddState(value: 1, stateString: "ON")                .build()
        }, {
            FieldStatesEnum.NoYes,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "NO")
                .AddState(value: 1, stateString: "YES")
                .build()
        }, {
            FieldStatesEnum.DisableEnable,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Disabled")
                .AddState(value: 1, stateString: "Enabled")
                .build()
        }, {
            FieldStatesEnum.EnableDisable,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Enabled")
                .AddState(value: 1, stateString: "Disabled")
                .build()
        }, {
            FieldStatesEnum.NormalClamped,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Normal")
                .AddState(value: 1, stateString: "Clamped")
                .build()
        }, {
            FieldStatesEnum.MotorType,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Rotary Brushless")
                .AddState(value: 1, stateString: "Stepper (Closed Loop)")
                .AddState(value: 2, stateString: "Rotary Brush")
                .SetDefaultStateFormat(format: "Reserved Type {0}")
                .build()
        }, {
            FieldStatesEnum.HeaterDisableEnable,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Heater Disabled")
                .AddState(value: 1, stateString: "Heater Enabled")
                .build()
        }, {
            FieldStatesEnum.StepDirQuad,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Step+Direction")
                .AddState(value: 1, stateString: "Quadrature")
                .build()
        }, {
            FieldStatesEnum.ACPower,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "DC Powered")
                .AddState(value: 1, stateString: "AC Powered")
                .build()
        }, {
            FieldStatesEnum.ACPhase,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Three Phase")
                .AddState(value: 1, stateString: "Single Phase")
                .build()
        }, {
            FieldStatesEnum.HomingExtended,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Legacy")
                .AddState(value: 1, stateString: "Shaft Homing Position")
                .build()
        }, {
            FieldStatesEnum.NormalLowSpeed,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Normal")
                .AddState(value: 1, stateString: "Low Speed")
                .build()
        }, {
            FieldStatesEnum.HomingPerformed,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Not Performed")
                .AddState(value: 1, stateString: "Performed")
                .build()
        }, {
            FieldStatesEnum.InMotion,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Stopped")
                .AddState(value: 1, stateString: "+ Motion")
                .AddState(value: 2, stateString: "- Motion")
                .AddState(value: 3, stateString: "+/- Motion")
                .build()
        }, {
            FieldStatesEnum.ZeroOne,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "0")
                .AddState(value: 1, stateString: "1")
                .SetDefaultStateFormat(format: "{0}")
                .build()
        }, {
            FieldStatesEnum.QueuedImmediate,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Queued")
                .AddState(value: 1, stateString: "Immediate")
                .build()
        }, {
            FieldStatesEnum.TpioPhasePwba,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Unknown")
                .AddState(value: 1, stateString: "Parallel")
                .AddState(value: 2, stateString: "Series")
                .AddState(value: 3, stateString: "Delta")
                .build()
        }, {
            FieldStatesEnum.DisableAction,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Dynamic Brake")
                .AddState(value: 1, stateString: "Decelerate to Stop")
                .AddState(value: 2, stateString: "Coast to Stop")
                .build()
        }, {
            FieldStatesEnum.DelaySeed,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Auto")
                .AddState(value: 1, stateString: "SK")
                .AddState(value: 2, stateString: "HP")
                .AddState(value: 3, stateString: "Auto-Full")
                .SetDefaultStateFormat(format: "{0}")
                .build()
        }, {
            FieldStatesEnum.BasicAdvanced,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Basic")
                .AddState(value: 1, stateString: "Advanced")
                .build()
        }, {
            FieldStatesEnum.HwPlatform,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Low Voltage")
                .AddState(value: 1, stateString: "High Voltage")
                .AddState(value: 2, stateString: "MicroLoop")
                .SetDefaultStateFormat(format: "Mode 3")
                .build()
        }, {
            FieldStatesEnum.Product,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "HP")
                .AddState(value: 1, stateString: "LP")
                .SetDefaultStateFormat(format: "{0}")
                .build()
        }, {
            FieldStatesEnum.Vendor,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Syraren, Inc.")
                .SetDefaultStateFormat(format: "Reseller {0}")
                .build()
        }, {
            FieldStatesEnum.BitValue,
            new FieldStates.FieldStatesBuilder()
                .SetDefaultStateFormat(format: "{0}")
                .build()
        }, {
            FieldStatesEnum.CommutationInitiation,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "On Startup")
                .AddState(value: 1, stateString: "On First Enable")
                .build()
        }, {
            FieldStatesEnum.CommutationModes,
            new FieldStates.FieldStatesBuilder()
                .AddState(value :0, stateString: "Inductive;Indx Srch;Mag(all)")
                .AddState(value: 1, stateString: "Inductive")
                .AddState(value: 2, stateString: "Index Search")
                .AddState(value: 4, stateString: "Mag. Align No Damping")
      
                .AddState(value: 8, stateString: "Mag. Align/Damping")
                .AddState(value: 3, stateString: "Inductive;Index Srch")
                .AddState(value: 5, stateString: "Inductive;Mag No Damping")
      
                .AddState(value: 6, stateString: "Indx Srch;Mag No Damping")
                .AddState(value: 7, stateString: "Inductive;Indx Srch;Mag No Damping")
                .AddState(value: 9, stateString: "Inductive;Mag/Damping")
      
                .AddState(value: 10, stateString: "Indx Srch;Mag/Damping")
                .AddState(value: 11, stateString: "Inductive;Indx Srch;Mag/Damping")
                .AddState(value: 12, stateString: "Mag No Damping;Mag/Damping")
      
                .AddState(value: 13, stateString: "Inductive;Mag No Damping;Mag/Damping")
                .AddState(value: 14, stateString: "Indx Srch;Mag No Damping;Mag/Damping")
                .AddState(value: 15, stateString: "Inductive;Indx Srch;Mag(all)")
            .build()
        }, {
            FieldStatesEnum.CommandedMeasured,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Commanded")
                .AddState(value:1, stateString: "Measured")
                .build()
        }, {
            FieldStatesEnum.Oversampling,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Normal")
                .AddState(value: 1, stateString: "Oversampled")
                .build()
        }, {
            FieldStatesEnum.HomingType,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Home to Switch")
                .AddState(value: 1, stateString: "Home to Hard Stop")
                .build()
        }, {
            FieldStatesEnum.TurnsOffOn,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Turns off")
                .AddState(value: 1, stateString: "Turns on")
                .build()
        }, {
            FieldStatesEnum.TpioPwba,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "2\"")
                .AddState(value: 1, stateString: "3\"")
                .AddState(value: 2, stateString: "ACG LP")
                .AddState(value: 3, stateString: "ACG HP")
                .build()
        }, {
            FieldStatesEnum.AppMode,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "No Operations")
                .AddState(value: 20, stateString: "Software Command")
                .AddState(value: 11, stateString: "N/A:Step and Direction")
                .AddState(value: 13, stateString: "N/A")
                .build()
        }, {
            FieldStatesEnum.RasMode,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "OFF")
                .AddState(value: 1, stateString: "Auto-low")
                .AddState(value: 2, stateString: "Auto-med")
                .AddState(value: 3, stateString: "Auto-high")
                .build()
        }, {
            FieldStatesEnum.InvertDirection,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "CW = Input A On")
                .AddState(value: 1, stateString: "CW = Input A Off")
                .build()
        }, {
            FieldStatesEnum.TriggerGroup,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "No Group")
                .AddState(value: 1, stateString: "Group 1")
                .AddState(value: 2, stateString: "Group 2")
                .AddState(value: 3, stateString: "Group 3")
                .build()
        }, {
            FieldStatesEnum.LimitMode,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Ignore")
                .AddState(value: 1, stateString: "Limit Switches (Input A, Input B)")
                .AddState(value: 4, stateString: "Software Position Limits")
                .AddState(value: 5, stateString: "Switches & SW Posn Limits")
                .build()
        }, {
            FieldStatesEnum.LimitStopType,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Abrupt")
                .AddState(value: 1, stateString: "Ramp")
                .build()
        }, {
            FieldStatesEnum.OffsetDirection,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Reverse of Home")
                .AddState(value: 1, stateString: "Same as Home")
                .build()
        }, {
            FieldStatesEnum.HomingDirection,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "CCW (+)")
                .AddState(value: 1, stateString: "CW (-)")
                .build()
        }, {
            FieldStatesEnum.HomingStyle,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "ClearPath Homes Automatically")
                .AddState(value: 1, stateString: "User Seeks Home; Hard Stop Detection is Enabled")
                .build()
        }, {
            FieldStatesEnum.TuneConfigSource,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Factory Tuned Unloaded Motor")
                .AddState(value: 1, stateString: "Auto-Tuned")
                .AddState(value: 2, stateString: "Manually Tuned")
                .AddState(value: 3, stateString: "Legacy Configuration File")
                .SetDefaultStateFormat(format: "{0}")
                .build()
        }, {
            FieldStatesEnum.MtrVelEst,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "OFF")
                .SetDefaultStateFormat(format: "{0}")
                .build()
        }, {
            FieldStatesEnum.StopStyle,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 3, stateString: "Do Nothing")
                .AddState(value: 0, stateString: "Abruptly")
                .AddState(value: 1, stateString: "Ramped")
                .AddState(value: 2, stateString: "After Cycle")
                .AddState(value: 4, stateString: "Dynamic Brake")
                .build()
        }, {
            FieldStatesEnum.AcPhaseActive,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "OFF")
                .AddState(value: 1, stateString: "5-Wire Fault")
                .AddState(value: 2, stateString: "5-Wire Fault")

                .AddState(value: 3, stateString: "Single Phase")
                .AddState(value: 4, stateString: "5-Wire Fault")
                .AddState(value: 5, stateString: "Single Phase")

                .AddState(value: 6, stateString: "Single Phase")
                .AddState(value: 7, stateString: "Three Phase")
                .build()
        }, {
            FieldStatesEnum.AcPhaseDir,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "FWD")
                .AddState(value: 1, stateString: "REV")
                .build()
        }, {
            FieldStatesEnum.WarningShutdown,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Warning")
                .AddState(value: 1, stateString: "Shutdown")
                .build()
        }, {
            FieldStatesEnum.Tpio1Sealed,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Unsealed")
                .AddState(value: 1, stateString: "Sealed")
                .build()
        }, {
            FieldStatesEnum.InputOutput,
            new FieldStates.FieldStatesBuilder()
                .AddState(value: 0, stateString: "Input")
                .AddState(value: 1, stateString: "Output")
                .build()
        }};

    }


}
