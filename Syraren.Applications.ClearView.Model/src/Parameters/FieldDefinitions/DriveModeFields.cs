/*
 * Lays out the drive mode register as 32 one-bit flags, one per bit, each naming a mode with a
 * prefix such as Vel, Posn, Trq or N/A before the colon. The unnamed bits 12, 13, 30 and 31 carry
 * the ShowIfNonZero predicate, while no named bit has a predicate. The same layout is used for
 * every node.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Syraren.Applications.ClearView.Model.Helpers;
using sFndCLIWrapper;
using static Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions.IRegisterFields;

namespace Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions
{
    /// <summary>
    /// Field definitions for reading bit registers
    /// </summary>
    internal class DriveModeFields : IRegisterFields
    {
        /// <summary>
        /// The returned predicate is true for any non-zero value it is given, so an unnamed bit
        /// whose predicate gets 0 is hidden and one that gets 1 is shown; a new delegate is made
        /// for each field.
        /// </summary>
        private static Predicate<uint> ShowIfNonZero()
        {
            return value => value != 0;
        }

        public IReadOnlyList<FieldDefinition> GetFields()
        {
            // Entries follow bit number, not prefix, so groups interleave: Posn at bits 7 to 10,
            // N/A at 11, Trq at 15 to 17, Vel again at 22. A new mode must go in at its bit
            // position, since temp chains each section to the one before it.
            BitVector32.Section temp;
            return new List<FieldDefinition>
            {
                CreateInitialField(out temp, "Vel:Ramp Up/Down to Selected Velocity", 0, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Vel:Ramp-to-Speed: 2 Speeds with Torque Limit", 1, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Vel:Spin on Power Up", 2, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Vel:Manual Velocity Control", 3, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Vel:Follow Digital Velocity Command: Bipolar PWM Command w/Inhibit", 4, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Vel:Follow Digital Velocity Command: Unipolar PWM Command", 5, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Vel:Follow Digital Velocity Command: Frequency Command", 6, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Move to Sensor Position", 7, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Move to Absolute Position: 4 Positions (Home to Hard Stop)", 8, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Move Incremental Distance: 2 Increments (Home to Switch)", 9, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Move Incremental Distance: 4 Increments (Home to Hard Stop)", 10, 1, null, FieldState.OnOff),
                CreateField(ref temp, "N/A:Step and Direction", 11, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 12, 1, ShowIfNonZero(), FieldState.OnOff),
                CreateField(ref temp, null, 13, 1, ShowIfNonZero(), FieldState.OnOff),
                CreateField(ref temp, "Posn:Pulse Positioning (Step&&Dir): Burst Pulse Positioning", 14, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Trq:Follow Digital Torque Command: Bipolar PWM Command", 15, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Trq:Follow Digital Torque Command: Unipolar PWM Command", 16, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Trq:Follow Digital Torque Command: Frequency Command", 17, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Move to Absolute Position: 2 Positions (Home to Switch)", 18, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Pulse Burst Positioning", 19, 1, null, FieldState.OnOff),
                CreateField(ref temp, "N/A:Motion Generator", 20, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Multiple Sensor Positioning: Bi-directional (Home to Hard Stop)", 21, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Vel:Follow Digital Velocity Command: Bipolar PWM Cmd w/Variable Torque", 22, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Move Incremental Distance: 2 Increments (Home to Hard Stop)", 23, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Move Incremental Distance: 1 Increment (Home to Switch)", 24, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Follow Digital Position Command: Unipolar PWM Command", 25, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Follow Digital Position Command: Frequency Command", 26, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Move to Absolute Position: 16 Positions (Home to Hard Stop)", 27, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Multiple Sensor Positioning: Unidirectional (Sensorless Homing)", 28, 1, null, FieldState.OnOff),
                CreateField(ref temp, "Posn:Multiple Sensor Positioning: Unidirectional (Home to Sensor)", 29, 1, null, FieldState.OnOff),
                CreateField(ref temp, null, 30, 1, ShowIfNonZero(), FieldState.OnOff),
                CreateField(ref temp, null, 31, 1, ShowIfNonZero(), FieldState.OnOff)
            };
        }
    }
}
