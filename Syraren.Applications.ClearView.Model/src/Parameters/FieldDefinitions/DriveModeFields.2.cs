/*
 * Declares the drive mode register as 32 one-wide fields at positions 0 through 31, each an OnOff
 * flag for one mode. Each label starts with a category before the colon (Vel, Posn, Trq or N/A),
 * and the categories are interleaved across the positions instead of grouped. Positions 12, 13, 30
 * and 31 have no label and carry the predicate from ShowIfNonZero, while every labelled entry
 * passes null for visibility. As in the other field lists, the first entry creates a
 * BitVector32.Section and hands it by ref to each entry after it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    internal class DriveModeFields : IRegisterFields
    {
        /// <summary>
        /// Builds a predicate that tests the value it is given against zero.
        /// </summary>
        private Predicate<uint> ShowIfNonZero()
        {
            // A value of 1 or 5 yields true and 0 yields false. The lambda captures nothing, so
            // each call returns an equivalent predicate.
            return value => value != 0;
        }

        /// <summary>
        /// Builds the list anew on each call. The class has no fields, so the result never depends
        /// on instance state.
        /// </summary>
        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Set by CreateInitialField for position 0, then passed by ref through the 31
            // CreateField calls in list order.
            BitVector32.Section section;
            // Positions ascend by one with width 1 throughout, so an entry's index in the list
            // equals its position. Inserting an entry anywhere but at its position would break
            // that match and shift every later entry. For the unnamed entries, FieldDefinition's
            // constructor would turn a null name at word 0, position 12 into the label Bit #12.
            var fields = new List<FieldDefinition>
            {
                IRegisterFields.CreateInitialField(out section, "Vel:Ramp Up/Down to Selected Velocity", 0,
                    1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Vel:Ramp-to-Speed: 2 Speeds with Torque Limit", 1,
                    1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Vel:Spin on Power Up", 2, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Vel:Manual Velocity Control", 3, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Vel:Follow Digital Velocity Command: Bipolar PWM Command w/Inhibit",
                    4, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Vel:Follow Digital Velocity Command: Unipolar PWM Command", 5,
                    1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Vel:Follow Digital Velocity Command: Frequency Command", 6,
                    1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Move to Sensor Position", 7, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Move to Absolute Position: 4 Positions (Home to Hard Stop)",
                    8, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Move Incremental Distance: 2 Increments (Home to Switch)",
                    9, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Move Incremental Distance: 4 Increments (Home to Hard Stop)",
                    10, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "N/A:Step and Direction", 11, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 12, 1, ShowIfNonZero(),
                    FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 13, 1, ShowIfNonZero(),
                    FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Pulse Positioning (Step&&Dir): Burst Pulse Positioning", 14, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Trq:Follow Digital Torque Command: Bipolar PWM Command", 15, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Trq:Follow Digital Torque Command: Unipolar PWM Command", 16, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Trq:Follow Digital Torque Command: Frequency Command", 17, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Move to Absolute Position: 2 Positions (Home to Switch)", 18, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Pulse Burst Positioning", 19, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "N/A:Motion Generator", 20, 1,
                    null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Multiple Sensor Positioning: Bi-directional (Home to Hard Stop)", 21,
                    1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Vel:Follow Digital Velocity Command: Bipolar PWM Cmd w/Variable Torque",
                    22, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Move Incremental Distance: 2 Increments (Home to Hard Stop)",
                    23, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Move Incremental Distance: 1 Increment (Home to Switch)",
                    24, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Follow Digital Position Command: Unipolar PWM Command", 25,
                    1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Follow Digital Position Command: Frequency Command", 26,
                    1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Move to Absolute Position: 16 Positions (Home to Hard Stop)",
                    27, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Multiple Sensor Positioning: Unidirectional (Sensorless Homing)",
                    28, 1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, "Posn:Multiple Sensor Positioning: Unidirectional (Home to Sensor)", 29,
                    1, null, FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 30, 1, ShowIfNonZero(),
                    FieldStatesEnum.OnOff),
                IRegisterFields.CreateField(ref section, null, 31, 1, ShowIfNonZero(),
                    FieldStatesEnum.OnOff),
            };
            // Returned as built. Every entry uses FieldStatesEnum.OnOff, including the unnamed
            // ones whose visibility depends on ShowIfNonZero.
            return fields;
        }
    }
}
