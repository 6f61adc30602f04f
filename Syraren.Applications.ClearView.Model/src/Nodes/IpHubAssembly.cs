/*
 * Declares two static arrays of AssemblyEntry records, one for the T2O direction and one for O2T,
 * each running from the start of its frame to the end. Entries set Size in bytes and a Label, and
 * optionally IsSigned, Hidden, a nibble selection, IsInR, IsIn2 and a Fields list built from the
 * bit-field helper classes. No entry sets an offset, so an entry's position in its array is the
 * only thing that places it among its neighbours. Inserting, removing or resizing one entry moves
 * every entry after it. Both arrays are built once, when the type is first used, and every reader
 * of the class shares them.
 */
using System;
using System.Text;
using Syraren.Applications.ClearView.Model.Parameters.FieldDefinitions;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Holds only static data and has no members that act on it, so an IpHubAssembly instance gives
    /// access to nothing beyond the two arrays. Readers must treat the arrays as fixed. The
    /// readonly modifier stops the fields from being reassigned, but it does not stop elements from
    /// being replaced or edited, and such a change would be seen by every user of the tables.
    /// </summary>
    public class IpHubAssembly
    {
        /// <summary>
        /// Sections follow in a fixed order: the digital input word, thirteen nibble I/O config
        /// entries and a hidden pad, a hidden reserved byte, thirteen 2-byte analog inputs, motor
        /// blocks M0 to M3, then a 16-byte external encoder group (4+4+4+1+1+2). Each motor block
        /// has fourteen entries whose Size values add to 44 (4+4+4+4+4+2+4+4+2+2+4+1+2+3), ending
        /// in a hidden 3-byte pad. M2 and M3 copy M0 and M1 but set IsIn2 = false on every entry.
        /// Torque Target is Hidden in all four blocks. Only the I/O and encoder entries set IsInR =
        /// false.
        /// </summary>
        public static readonly AssemblyEntry[] AssemblyT2OEntries =
        {
            // T2O IO Values
            new AssemblyEntry()
            {
                // The 2-byte Digital Inputs word is the only input-side I/O entry with bit fields,
                // built from IoPointFields(0, 13), while the output word uses IoPointFields(0,
                // 12). The config entries that follow alternate NibbleUseMsb between false and
                // true, starting with false at I/O 0. Even-numbered entries therefore take the
                // low-nibble setting and odd-numbered ones the high. I/O 12 is even, so the hidden
                // pad after it supplies the high half that completes the last pair. Adding or
                // removing a single config entry flips the nibble choice of every config entry
                // after it.
                Size = 2,
                Label = "Digital Inputs",
                IsInR = false,
                Fields = new IoPointFields(0, 13).GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 0 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 1 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 2 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 3 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 4 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 5 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 6 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 7 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 8 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 9 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 10 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 11 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "I/O 12 Config",
                IsInR = false,
                Nibble = true,
                NibbleUseMsb = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "IO Hidden Pad",
                IsInR = false,
                Hidden = true,
                Nibble = true,
                NibbleUseMsb = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "Reserved Pad",
                IsInR = false,
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 0",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 1",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 2",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 3",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 4",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 5",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 6",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 7",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 8",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 9",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 10",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 11",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Inputs 12",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Statusword",
                Fields = new IpMotorStatuswordFields().GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Shutdown Register",
                Fields = new IpMotorErrHistoryFields().GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Warning Register",
                Fields = new IpMotorWarnHistoryFields().GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Position Measured",
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Velocity Measured",
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M0 Torque Measured",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Position Target",
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Velocity Target",
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M0 Torque Target",
                IsSigned = true,
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M0 Read Parameter ID Echo",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Read Parameter Value",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M0 Move Type Ack"
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M0 Move Number Ack"
            },
            new AssemblyEntry()
            {
                Size = 3,
                Label = "M0 Reserved Padding",
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Statusword",
                Fields = new IpMotorStatuswordFields().GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Shutdown Register",
                Fields = new IpMotorErrHistoryFields().GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Warning Register",
                Fields = new IpMotorWarnHistoryFields().GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Position Measured",
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Velocity Measured",
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M1 Torque Measured",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Position Target",
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Velocity Target",
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M1 Torque Target",
                IsSigned = true,
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M1 Read Parameter ID Echo",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Read Parameter Value",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M1 Move Type Ack"
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M1 Move Number Ack"
            },
            new AssemblyEntry()
            {
                Size = 3,
                Label = "M1 Reserved Padding",
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Statusword",
                Fields = new IpMotorStatuswordFields().GetFields(),
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Shutdown Register",
                Fields = new IpMotorErrHistoryFields().GetFields(),
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Warning Register",
                Fields = new IpMotorWarnHistoryFields().GetFields(),
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Position Measured",
                IsIn2 = false,
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Velocity Measured",
                IsIn2 = false,
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M2 Torque Measured",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Position Target",
                IsIn2 = false,
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Velocity Target",
                IsIn2 = false,
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M2 Torque Target",
                IsIn2 = false,
                Hidden = true,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M2 Read Parameter ID Echo",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Read Parameter Value",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M2 Move Type Ack",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M2 Move Number Ack",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 3,
                Label = "M2 Reserved Padding",
                IsIn2 = false,
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Statusword",
                Fields = new IpMotorStatuswordFields().GetFields(),
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Shutdown Register",
                Fields = new IpMotorErrHistoryFields().GetFields(),
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Warning Register",
                Fields = new IpMotorWarnHistoryFields().GetFields(),
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Position Measured",
                IsIn2 = false,
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Velocity Measured",
                IsIn2 = false,
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M3 Torque Measured",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Position Target",
                IsIn2 = false,
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Velocity Target",
                IsIn2 = false,
                IsSigned = true,
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M3 Torque Target",
                IsIn2 = false,
                Hidden = true,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M3 Read Parameter ID Echo",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Read Parameter Value",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M3 Move Type Ack",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M3 Move Number Ack",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 3,
                Label = "M3 Reserved Padding",
                IsIn2 = false,
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "External Encoder Position",
                IsInR = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "External Encoder Velocity",
                IsInR = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "External Encoder Index Position",
                IsInR = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "External Encoder Alarm Flag",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "External Encoder Add To Position Ack",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Reserved Padding",
                IsInR = false,
                Hidden = true
            },
        };

        /// <summary>
        /// The output side keeps the same outline: a 16-byte I/O header, then four motor blocks M0
        /// to M3, then one encoder entry. Each motor block has eleven entries whose Size values add
        /// to 32 (4+4+4+4+4+1+2+2+2+4+1), ending in a hidden 1-byte pad, so the four blocks take
        /// 128 and the declared sizes total 148. Only the first of the four move parameters is
        /// IsSigned. Move Type (1), Move Number (2) and Read Parameter ID (2) match the sizes of
        /// their T2O Ack and Echo entries, so changing one side alone leaves a pair unequal. M2 and
        /// M3 set IsIn2 = false.
        /// </summary>
        public static readonly AssemblyEntry[] AssemblyO2TEntries =
        {
            // O2T bits
            new AssemblyEntry()
            {
                // The output header is the 2-byte Digital Outputs word with bit fields, then a
                // 2-byte analog output entry, then twelve 1-byte PWM duty cycle entries, PWM 0 to
                // PWM 11. Together these add up to 16 bytes before M0 Controlword. Unlike the
                // input side, no entry here uses nibbles or hidden padding, so every field is a
                // run of whole bytes following the one before. The trailing Encoder Add To
                // Position entry is 4 bytes, is not marked IsSigned, and is the only O2T entry
                // after the motor blocks.
                Size = 2,
                Label = "Digital Outputs",
                IsInR = false,
                Fields = new IoPointFields(0, 12).GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "Analog Out I/O 12 uA",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 0 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 1 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 2 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 3 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 4 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 5 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 6 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 7 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 8 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 9 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 10 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "PWM 11 Duty Cycle",
                IsInR = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Controlword",
                Fields = new IpMotorControlwordFields().GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Move Parameter 1",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Move Parameter 2",
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Move Parameter 3",
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Move Parameter 4",
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M0 Move Type",
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M0 Move Number",
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M0 Read Parameter ID",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M0 Write Parameter ID",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M0 Write Parameter Value",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M0 Reserved Padding",
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Controlword",
                Fields = new IpMotorControlwordFields().GetFields(),
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Motion Parameter 1",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Motion Parameter 2",
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Motion Parameter 3",
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Motion Parameter 4",
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M1 Move Type",
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M1 Move Number",
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M1 Read Parameter ID",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M1 Write Parameter ID",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M1 Write Parameter Value",
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M1 Reserved Padding",
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Controlword",
                IsIn2 = false,
                Fields = new IpMotorControlwordFields().GetFields()
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Motion Parameter 1",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Motion Parameter 2",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Motion Parameter 3",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Motion Parameter 4",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M2 Move Type",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M2 Move Number",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M2 Read Parameter ID",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M2 Write Parameter ID",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M2 Write Parameter Value",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M2 Reserved Padding",
                IsIn2 = false,
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Controlword",
                IsIn2 = false,
                Fields = new IpMotorControlwordFields().GetFields()
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Motion Parameter 1",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Motion Parameter 2",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Motion Parameter 3",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Motion Parameter 4",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M3 Move Type",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M3 Move Number",
                IsIn2 = false
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M3 Read Parameter ID",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 2,
                Label = "M3 Write Parameter ID",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "M3 Write Parameter Value",
                IsIn2 = false,
                IsSigned = true
            },
            new AssemblyEntry()
            {
                Size = 1,
                Label = "M3 Reserved Padding",
                IsIn2 = false,
                Hidden = true
            },
            new AssemblyEntry()
            {
                Size = 4,
                Label = "Encoder Add To Position",
                IsInR = false
            }
        };
    }
}
