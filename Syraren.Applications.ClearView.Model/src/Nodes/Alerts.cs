/*
 * Maps numeric alert bits reported by a node to readable alert text and wraps the result in
 * ErrorObject for display. AlertStrings holds the base table keyed by bit. MlAlertStrings and
 * EcAlertStrings each start from their own copy of that table and overwrite or extend selected
 * entries in their constructors, and every table class is reached through a static Instance.
 * ErrorObject picks one of the three alert tables from the node's HardwarePlatform and looks up
 * the bit. For bit 57 it also appends per-field detail from MLStatusStrings, read from the node's
 * status1 bitfield. ShortDescription then cuts the text at the first spaced dash.
 */
using sFndCLIWrapper;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Generic Node Alert strings, mostly used by Milling/Integrated Drive and Motor, EtherCAT uses its own EcAlertStrings below
    /// </summary>
    public class AlertStrings
    {
        /// <summary>
        /// Special message used for the NODE_RESET_CODE, when the node is detected as having had a power-cycle or reset
        /// </summary>
        public const string NODE_RESET_MESSAGE = "Node Restart";
        /// <summary>
        /// Alert bit whose text asks the reader to see other alerts; ErrorObject uses it to decide
        /// when to append status detail from the cpmParamStatus1 bit fields, and that check does
        /// not look at the hardware platform.
        /// </summary>
        public const int MICROLOOP_ALERT_BIT = 57;
        /// <summary>
        /// Alert bit 28; EcAlertStrings replaces the base "MvLock" text for this key with its own
        /// E-Stop message before adding the error code.
        /// </summary>
        public const int ESTOP_ALERT_BIT = 28;

        /// <summary>
        /// For Node alerts, 254 is used when we detect the Node has been restarted and can't look up what the previous alert is
        /// </summary>
        private const int ALERT_LOG_EPOCH_CODE = 254; // because node time counter will have reset!   

        /// <summary>
        /// Holds standard alert messages for Node types that have them (ex: Milling drives and motors)
        /// </summary>
        protected readonly IDictionary<int, string> m_messages = new Dictionary<int, string>
            {
                //#############################################################
                // Alert Log error messages
                //#############################################################
                {ALERT_LOG_EPOCH_CODE, NODE_RESET_MESSAGE},
                {0, "Alert 0" },
                {1, "Alert 1" },
                {2, "FW Problem: type 0 - Unit requires repair. Return to Syraren" },
                {3, "FW Problem: type 1 - Unit requires repair. Return to Syraren" },
                {4, "Stack overflow Error - Unit requires repair. Return to Syraren" },
                {5, "DSP watchdog restart - Firmware problem. Re-flash firmware with same or newer version. Return to Syraren if problem not solved" },
                {6, "Velocity set too high - Velocity/speed limit exceeds motor's factory-set maximum speed" },
                {7, "Alert 7" },
                {8, "Alert 8" },
                {9, "Alert 9" },
                {10, "Alert 10" },
                {11, "Internal Power Supply Problem - Unit requires repair. Return to Syraren" },
                {12, "Alert 12" },
                {13, "Non-Volatile memory dead - Unit requires repair. Return to Syraren" },
                {14, "FW Problem: type 3 - Unit requires repair. Return to Syraren" },
                {15, "Firmware ROMsum error - Load config file compatible with motor's firmware version or reset motor to factory defaults" },
                {16, "Alert 16" },
                {17, "Alert 17" },
                {18, "ADC values saturated - Phase current beyond allowed ADC limit. Probable cause: incorrect tuning or wrong config file" },
                {19, "Alert 19" },
                {20, "Alert 20" },
                {21, "Alert 21" },
                {22, "Alert 22" },
                {23, "Alert 23" },
                {24, "Alert 24" },
                {25, "Link watchdog timeout - USB connection was lost while ClearView software had control during tuning or software override" },
                {26, "Alert 26" },
                {27, "Alert 27" },
                {28, "MvLock - ESC key or button was pressed by the user or a default node stop was generated, most likely by a network watchdog timeout" },
                {29, "Old config file version - Probable cause: Firmware updated after config file was saved. Create or load a new config file" },
                {30, "FW Problem: type 30 - Unit requires repair. Return to Syraren" },
                {31, "Alert 31" },
                {32, "Alert 32" },
                {33, "Alert 33" },
                {34, "Alert 34" },
                {35, "Move canceled (Range) - Move target out of range" },
                {36, "RAS change rejected - Unexpected error. Contact Syraren" },
                {37, "Move buffer underrun - Possible causes: move increments too small or sent too slowly" },
                {38, "Speed too high for RAS - Unexpected error. Contact Syraren" },
                {39, "Move constraints altered - Decel limit increased to prevent overshoot. Possible causes: decel limit too low, velocity too high at the start of move, tracking error too large when stopping at a switch" },
                {40, "Current sensor HW fault - Unit requires repair. Return to Syraren" },
                {41, "Move canceled (Limit Switch) - Limit switch activated" },
                {42, "Move canceled (Soft Limit) - Target position violates software limit settings" },
                {43, "Move buffer overrun - Probable cause: More than 16 moves have been queued up on the motor. Moves are being input to ClearPath at an average rate faster than they can finish" },
                {44, "Courtesy 5V supply overloaded - Probable causes: shorted pin, excessive supply load, faulty cable" },
                {45, "Travel Limits Violated - Attempting to move to a sensor greater than the user-defined maximum" },
                {46, "Travel Limits Violated - Attempting to move to a sensor greater than the user-defined maximum" },
                {47, "Alert 47" },
                {48, "Alert 48" },
                {49, "Alert 49" },
                {50, "Motor Enable Conflict - The hardware inputs did not match the active software override inputs when the motor was enabled via the hardware enable line" },
                {51, "Motor Enable Conflict - The hardware inputs did not match the active software override inputs when the motor was enabled via the hardware enable line" },
                {52, "AC Loss - Possible Causes: interlock open, bad wiring" },
                {53, "AC Wiring Error - The number of AC phases detected does not match your configured AC Source Type (this setting can be found under Setup -> AC Source Type). Possible causes: the motor is wired incorrectly, an AC phase was lost, or the phase setting is wrong" },
                {54, "D-Current Heater Error - Possible causes: too much shaft motion, bus voltage low" },
                {55, "Unit temp too low" },
                {56, "Alert 56" },
                {57, "MicroLoop Motor Connection Error - See other alerts for more information" },
                {58, "Vector Refine Error - Contact Syraren if the problem persists" },
                {59, "Alert 59" },
                {60, "Encoder noise - Fully power-cycle the motor. Contact Syraren if the problem persists" },
                {61, "Overspeed timeout exceeded - Motor has exceeded Max Speed for longer than the Over-speed Timeout setting" },
                {62, "Alert 62" },
                {63, "Alert 63" },
                {64, "Motor phase overload - Phase current beyond allowed ADC limit. Probable cause: incorrect tuning or wrong config file" },
                {65, "Alert 65" },
                {66, "Motor parameter error - Unit requires corrected factory settings. Return to Syraren" },
                {67, "Hard Stop gave way - Mechanical Hard Stop was detected during homing but it gave way before homing was completed" },
                {68, "Tracking error warning - Possible causes: excessive friction, mechanical misalignment, vel/accel too high, low DC bus voltage" },
                {69, "Tracking error limit - Possible causes: excessive friction, mechanical misalignment, vel/accel too high, low DC bus voltage" },
                {70, "RMS torque limit - Possible causes: excessive friction, mechanical misalignment, duty cycle too high, undersized motor" },
                {71, "RMS torque limit - Possible causes: excessive friction, mechanical misalignment, duty cycle too high, undersized motor" },
                {72, "Alert 72" },
                {73, "Step input timing error - Possible causes: Step input pulse width too short, electrical noise, loose connection, shorted wire" },
                {74, "Voltage Saturation - Probable causes: low bus voltage, excessive friction, mechanical misalignment, duty cycle too high, undersized motor" },
                {75, "Torque Saturation - Probable causes: excessive friction, mechanical misalignment, duty cycle too high, undersized motor" },
                {76, "MagAlign distance error - Distance traveled does not match expected value. Possible cause: motor against an end stop, incorrect motor settings" },
                {77, "MagAlign direction error - Direction traveled is incorrect. Probable cause: external forces during MagAlign procedure" },
                {78, "Sensorless startup error - Error during sensorless startup. Probable causes: external force or bus voltage too low during sensorless startup" },
                {79, "Encoder Index Problem - Unit requires repair. Return to Syraren" },
                {80, "Excessive motor temp - Possible causes: ambient temperature too high for motor load, poor cooling, fan not running (if used), Maximum Drive Temperature setting too low (this setting can be found in the Additional Features menu. Navigate to Additional Features -> Power and Temperature to change this setting.)" },
                {81, "Excessive motor temp - Possible causes: temperature too high for motor load, poor cooling" },
                {82, "Excessive bus current - Probable causes: bad tuning, low bus voltage, excessive loading for the power source" },
                {83, "Max bus voltage exceeded - Probable cause: Large regenerated voltage upon deceleration or high AC line voltage. Enable the Vector Regen Shunt (VRS) under the Additional Features menu as a possible remedy" },
                {84, "Bus voltage was lost or was too low - Probable causes: interlock open, brown out, power supply too small" },
                {85, "Excessive bus current - Probable causes: bad tuning, low bus voltage, excessive loading for the power source" },
                {86, "Power Mismatched - Probable causes: AC power problem, (less likely) power source setting wrong" },
                {87, "Encoder Index Problem - Unit requires repair. Return to Syraren" },
                {88, "Bus under Operating Voltage - Possible causes: Brown out, power supply too small, Low Voltage Exception Threshold set too high (this setting can be found in the Additional Features menu. Navigate to Additional Features -> Power and Temperature to change this setting)" },
                {89, "Commutation startup error - DC bus too low for proper commutation start-up. Possible causes: brown out, incorrect power supply voltage, supply configured for higher AC line voltage" },
                {90, "Interlock Disabled - The external interlock has been disabled. The motor will stay disabled until the interlock is enabled" },
                {91, "Move canceled (Limit Switch) - Limit switch activated" },
                {92, "Move canceled (Soft Limit) - Target position violates software limit settings" },
                {93, "Encoder Index Problem - Unit requires repair. Return to Syraren" },
                {94, "Steps during posn recovery - Probable causes: Controller not waiting for position recovery move to complete, brown out, power supply too small" },
                {95, "Absolute Position Index Error - The position index selected is too large and is out of bounds. The maximum is 16" },
            };

        /// <summary>
        /// Internal, so only this assembly can build extra tables. By the time a derived
        /// constructor body runs, the m_messages field initializer has already filled the base
        /// entries it overwrites.
        /// </summary>
        internal AlertStrings() { }

        /// <summary>
        /// Strict lookup: a key with no entry, for example 96, throws KeyNotFoundException from the
        /// dictionary. Callers that may see unlisted bits should use TryGetValue instead, as
        /// ErrorObject does.
        /// </summary>
        public string this[int key]
        {
            get => m_messages[key];
        }

        /// <summary>
        /// Non-throwing lookup: for an unlisted key it returns false with value null, which
        /// MaybeNullWhen(false) passes on to nullable analysis.
        /// </summary>
        public bool TryGetValue(int key, [MaybeNullWhen(false)] out string value)
        {
            return m_messages.TryGetValue(key, out value);
        }

        /// <summary>
        /// Shared base table used for platforms other than ClearPathMicroLoop and
        /// ClearPathSCEtherCAT, created once by the static initializer. Each instance builds its
        /// own dictionary in the field initializer, so overrides made inside the derived singletons
        /// never show up here.
        /// </summary>
        public static AlertStrings Instance { get; } = new AlertStrings();
    }

    /// <summary>
    /// Alert strings specific to MicroLoop Integrated Motor/Drive units
    /// </summary>
    public class MlAlertStrings : AlertStrings
    {
        /// <summary>
        /// Individual alert fields that are different when the Node is a MicroLoop Integrated motor/drive unit
        /// </summary>
        private readonly IDictionary<int, string> m_overrideMessages = new Dictionary<int, string>
        {
            {58, "Vector Refine Error – Possible causes: new motor pairing required, wrong configuration file loaded for this specific motor"},
            {80, "Excessive drive temp - Possible causes: ambient temperature too high for motor load, poor cooling, Maximum Drive Temperature setting too low (this setting can be found in the Additional Features menu. Navigate to Additional Features -> Power and Temperature to change this setting)"},
        };

        /// <summary>
        /// Runs after the inherited m_messages initializer, so it patches this instance's own copy
        /// of the base table; bits not listed in m_overrideMessages keep their base text.
        /// </summary>
        private MlAlertStrings()
        {
            foreach (var kvp in m_overrideMessages)
            {
                // Indexer assignment replaces an existing key (58 and 80 here) or adds a missing
                // one, and never throws on duplicates the way Add would.
                m_messages[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// The new modifier hides AlertStrings.Instance. MlAlertStrings.Instance returns the
        /// patched table while AlertStrings.Instance still returns the unpatched one; the type
        /// named at the call site decides which one is used.
        /// </summary>
        public new static MlAlertStrings Instance { get; } = new MlAlertStrings();
    }

    /// <summary>
    /// Alert text for ClearPathSCEtherCAT nodes: the base table with an error code appended to each
    /// bit listed in m_overrideMessages, and the texts for bits 28 and 89 replaced outright.
    /// </summary>
    public class EcAlertStrings : AlertStrings
    {
        /// <summary>
        /// Bit whose base text, a commutation startup error, is replaced here with a
        /// controller-disconnect message.
        /// </summary>
        private const int UNEXPECTED_DISCONNECT_ALERT_BIT = 89;

        /// <summary>
        /// Contains alert strings that are specific to an EtherCAT supported Node
        /// </summary>
        private readonly IDictionary<int, string> m_overrideMessages = new Dictionary<int, string>
            {
                {0, "0x6180"},
                {1, "0x6181"},
                {2, "0x6182"},
                {3, "0x6183"},
                {4, "0x6184"},
                {5, "0x6010"},
                {6, "0x6186"},
                {11, "0x5400"},
                {12, "0x508C"},
                {13, "0x5530"},
                {14, "0x618E"},
                {15, "0x618F"},
                {16, "0x5510"},
                {17, "0x5091"},
                {18, "0x5092"},
                {24, "0x3220"},
                {25, "0x8199"},
                {28, "0x909C"},
                {29, "0x618D"},
                {30, "0x619E"},
                {32, "0x8900"},
                {33, "0x50A1"},
                {34, "0x8611"},
                {35, "0x62A3"},
                {36, "0x62A4"},
                {37, "0x62A5"},
                {38, "0x62A6"},
                {39, "0x62A7"},
                {40, "0x3130"},
                {41, "0x62A9"},
                {42, "0x62AA"},
                {43, "0x62AB"},
                {45, "0x62AD"},
                {46, "0x2311"},
                {47, "0x2312"},
                {48, "0x50B0"},
                {49, "0x2310"},
                {50, "0x50B2"},
                {51, "0x5430"},
                {52, "0x21B4"},
                {53, "0x21B5"},
                {54, "0x70B6"},
                {55, "0x4220"},
                {56, "0x70B8"},
                {57, "0x7122"},
                {58, "0x70BA"},
                {59, "0x70BB"},
                {60, "0x80BC"},
                {61, "0x80BD"},
                {62, "0x80BE"},
                {63, "0x80BF"},
                {64, "0x22C0"},
                {65, "0x4210"},
                {66, "0x6320"},
                {67, "0xFFC3"},
                {68, "0x80C4"},
                {69, "0x80C5"},
                {70, "0x80C6"},
                {71, "0x8321"},
                {72, "0x80C8"},
                {73, "0x63C9"},
                {74, "0x80CA"},
                {75, "0x80CB"},
                {76, "0xFFCC"},
                {77, "0xFFCD"},
                {78, "0xFFCE"},
                {79, "0xFFCF"},
                {80, "0x4310"},
                {81, "0x42D1"},
                {82, "0x21D2"},
                {83, "0x3210"},
                {84, "0x3220"},
                {85, "0x2220"},
                {86, "0xFFD6"},
                {87, "0x80D7"},
                {88, "0x32D8"},
                {89, "0x81D9"},
                {90, "0xFFDA"},
                {91, "0x62DB"},
                {92, "0x62DC"},
                {93, "0x80DD"},
                {94, "0x62DE"},
                {95, "0xFFDF"}
            };

        /// <summary>
        /// Each listed bit keeps its base text, or takes the replacement for bits 28 and 89, and
        /// then gets the code string from the table appended. Bit 0, for example, becomes "Alert 0
        /// (Error code: 0x6180)". Bits absent from m_overrideMessages, such as 7 and 254, are left
        /// exactly as in the base table.
        /// </summary>
        private EcAlertStrings()
        {
            foreach (var kvp in m_overrideMessages)
            {
                // The replacement must come before the append below; in the other order the code
                // would be added to the base text and then lost when the text is overwritten.
                if (kvp.Key == ESTOP_ALERT_BIT)
                {
                    m_messages[kvp.Key] = "E-Stop - ESC key or E-Stop button was pressed by the user.";
                }
                else if (kvp.Key == UNEXPECTED_DISCONNECT_ALERT_BIT)
                {
                    m_messages[kvp.Key] = "Controller Disconnected - ClearView or EtherCAT master has disconnected unexpectedly. The Abort Connection Option Code was set to perform a Fault Reaction and raise this alert.";
                }
                // The += reads the current entry first, so every key listed above must already
                // exist in the base table, and all of 0 to 95 do. A key without a base entry would
                // throw KeyNotFoundException while Instance is being created. For bit 28 the
                // result is the E-Stop text followed by " (Error code: 0x909C)".
                m_messages[kvp.Key] += " (Error code: " + kvp.Value + ")";
            }
        }

        /// <summary>
        /// Hides the base Instance in the same way as MlAlertStrings.Instance.
        /// </summary>
        public new static EcAlertStrings Instance { get; } = new EcAlertStrings();
    }


    /// <summary>
    /// Used by Node to hold, translate, and return alert errors to the  
    /// </summary>
    public class ErrorObject
    {
        /// <summary>
        /// Stays empty unless a constructor sets it; the (node, alertBit) constructor on its own
        /// leaves it empty.
        /// </summary>
        public string ErrorTime { get; } = string.Empty;

        /// <summary>
        /// Wraps a ready-made message that did not come from an alert table.
        /// </summary>
        public ErrorObject(string message, string errorTime)
        {
            FullDescription = message;
            ErrorTime = errorTime;
            // -1 marks "no alert bit", since every key in the tables is zero or greater.
            AlertBit = -1;
        }

        /// <summary>
        /// Chains to the lookup constructor first, so the description and AlertBit are set before
        /// ErrorTime is filled in from the alert's age.
        /// </summary>
        public ErrorObject(INode node, int alertBit, uint timestamp, double timeNow)
            : this(node, alertBit)
        {
            // timestamp is widened to double before the subtraction. With timeNow 5000 and
            // timestamp 3500 the formatter receives 1500, and the text ends in " ago"; the units
            // of both values are whatever the caller passes.
            ErrorTime = $"{HelperFunctions.FormatTimeStamp(timeNow - timestamp, false)} ago";
        }
        
        /// <summary>
        /// Creates an ErrorOjbect from an integer alert bit value
        /// </summary>
        /// <param name="alertBit">Bit to check alert log for details</param>
        public ErrorObject(INode node, int alertBit)
        {
            // Stored before the lookup because both the table lookup and the bit-57 check below
            // depend on it.
            AlertBit = alertBit;

            AlertStrings lookup;
            // The platform decides the table: ClearPathMicroLoop uses MlAlertStrings,
            // ClearPathSCEtherCAT uses EcAlertStrings, and every other value falls back to the
            // base table.
            switch (node.HardwarePlatform)
            {
                case cliMNOptionReg._hwPlatforms.ClearPathMicroLoop:
                    lookup = MlAlertStrings.Instance;
                    break;
                case cliMNOptionReg._hwPlatforms.ClearPathSCEtherCAT:
                    lookup = EcAlertStrings.Instance;
                    break;
                default:
                    lookup = AlertStrings.Instance;
                    break; 
            }

            // Unlisted bits do not throw here; bit 96, for instance, becomes "Unknown #96".
            if (!lookup.TryGetValue(AlertBit, out var retrieved))
                FullDescription = $"Unknown #{AlertBit}";
            else
                FullDescription = retrieved;

            // Short-circuit evaluation means the status1 parameter is only fetched for bit 57. If
            // the node has no such bitfield parameter, the description stays as looked up.
            if (alertBit == AlertStrings.MICROLOOP_ALERT_BIT && node.TryGetBitFieldParam(ParameterKeys.cpmParamStatus1, out var status1Param))
            {
                var mlStatusText = MLStatusStrings.Instance;

                // Each field adds at most one suffix, in the order GetAllFields returns them. The
                // text is keyed by the field's least significant bit, not by its value.
                foreach (var field in status1Param.GetAllFields())
                {
                    // Only non-zero fields are reported; a field whose value is 0 adds nothing.
                    if (field.Value != 0)
                    {
                        // Non-zero fields whose starting bit has no entry in MLStatusStrings, for
                        // example bit 5, are skipped without any marker.
                        if (mlStatusText.TryGetValue(field.LeastSignificantBit, out string statusMsg))
                        {
                            // If the field starting at bit 9 is non-zero, the description grows by
                            // ", [ML9]: Three-phase motor connected".
                            FullDescription += $", [ML{field.LeastSignificantBit}]: {statusMsg}";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The index of this error bit
        /// </summary>
        public int AlertBit { get; }

        /// <summary>
        /// Simple/Shortened description for this alert. Drops ex: " – Return to Syraren" from a message. 
        /// </summary>
        public string ShortDescription
        {
            get
            {
                // Splits on a spaced hyphen or a spaced en dash and keeps the first piece. "Unit
                // temp too low" has neither and is returned whole, and "E-Stop - ESC key..."
                // yields "E-Stop" because the hyphen inside "E-Stop" has no spaces around it. A
                // text that only has an appended code, such as "Alert 0 (Error code: 0x6180)",
                // keeps the code.
                return FullDescription.Split(new [] {" - ", " – "}, System.StringSplitOptions.None)[0];
            }
        }

        /// <summary>
        /// Full description of this alert
        /// </summary>
        public string FullDescription { get; }

        /// <summary>
        /// Whether this message should be shown in the GUI (button was pressed to hide the message)
        /// </summary>
        public bool Visible { get; set; }
    }

    /// <summary>
    /// Text for the bit fields of the cpmParamStatus1 parameter, keyed by each field's least
    /// significant bit; ErrorObject reads it only for alert bit 57, and bits without an entry have
    /// no text.
    /// </summary>
    public class MLStatusStrings
    {
        /// <summary>
        /// MicroLoop status messages, keyed by status bit
        /// </summary>
        protected readonly IDictionary<int, string> m_messages = new Dictionary<int, string>
        {
            { 0, "Encoder wiring error - Encoder moves +/- one count when significant motion is expected" },
            { 1, "Direction mismatch - Feedback reports that the motor is rotating backwards. Possible causes: motor phases wired incorrectly, encoder wired incorrectly, \"Swap Encoder Dir\" set incorrectly in MicroLoop setup form" },
            { 2, "Encoder resolution mismatch - The detected encoder resolution does not match what is defined in the MicroLoop setup form. Possible causes: incorrect encoder resolution set in MicroLoop setup form, intermittent index signal (if used)" },
            { 3, "Encoder overload - 5V power supply for the encoder has been overloaded" },
            { 4, "No 5V load detected - Probable causes: disconnected motor cable, incorrect cable wiring, faulty cable" },
            { 8, "Motor phase error - Possible causes: You don't have a motor connected at all, your motor is wired incorrectly, you have the wrong type of motor connected, \"Swap Phase Dir\" set incorrectly in MicroLoop setup form" },
            { 9, "Three-phase motor connected" },
            { 10, "Stepper motor connected" },
            { 11, "Brush motor connected" },
            { 12, "Phase U connected" },
            { 13, "Phase T connected" },
            { 14, "Phase S connected" },
            { 15, "Phase R connected" },
            { 16, "Motor wiring - Your motor is wired incorrectly. Please refer to the MicroLoop manual for examples of how your motor should be wired" },
            { 17, "Phase resistance mistmatch - The detected phase resistance is different Than the value defined in the MicroLoop setup form" },
            { 20, "Motor commissioning - The motor has not yet been commissioned" },
            { 21, "RO mismatch - The detected reference offset value does not match the value set during commissioning" },
        };

        /// <summary>
        /// Private, so the static Instance is the only object of this type.
        /// </summary>
        private MLStatusStrings()
        {
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unlisted bit such as 5, like the AlertStrings
        /// indexer.
        /// </summary>
        public string this[int key]
        {
            get => m_messages[key];
        }

        /// <summary>
        /// Returns false with a null value for unlisted bits, which lets ErrorObject skip them
        /// instead of failing.
        /// </summary>
        public bool TryGetValue(int key, [MaybeNullWhen(false)] out string value)
        {
            return m_messages.TryGetValue(key, out value);
        }

        /// <summary>
        /// Single shared table, created once by the static initializer and read by every
        /// ErrorObject built for bit 57.
        /// </summary>
        public static MLStatusStrings Instance { get; } = new MLStatusStrings();
    }
}
