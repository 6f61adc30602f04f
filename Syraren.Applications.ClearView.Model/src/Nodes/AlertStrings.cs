/*
 * Maps node alert codes to the texts shown to users. One default table serves as the base, and
 * each product variant or fieldbus has a subclass that rewrites part of it. Each object gets its
 * own copy of the default table from the base field initializer. A subclass's private constructor
 * then writes its override entries over that copy, so the default Instance keeps the original
 * texts. Every class exposes one shared object through a static Instance property, which each
 * subclass hides with new, and lookups go through the indexer or TryGetValue. One variant's
 * override table holds error codes rather than texts, and that variant appends the codes to the
 * existing texts.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// Default alert table. AlertStrings.Instance uses it as it is, and every variant below starts
    /// from it. Its only changing state is the protected dictionary, which derived constructors
    /// edit.
    /// </summary>
    public class AlertStrings
    {
        /// <summary>
        /// Has an entry for every key from 0 to 95, plus ALERT_LOG_EPOCH_CODE (254). Codes without
        /// specific wording hold a placeholder of the form "Alert n". Because this is an instance
        /// field, each object gets a fresh dictionary. The dictionary is filled before any derived
        /// constructor body runs, which is what lets the subclasses overwrite entries there.
        /// </summary>
        protected readonly IDictionary<int, string> m_messages = new Dictionary<int, string>()
        {
            { ALERT_LOG_EPOCH_CODE, "Node Restart" },
            { 0, "Alert 0" },
            { 1, "Alert 1" },
            { 2, "FW Problem: Type 0 - Unit requires repair. Return to Syraren." },
            { 3, "FW Problem: Type 1 - Unit requires repair. Return to Syraren." },
            { 4, "Stack Overflow Error - Unit requires repair. Return to Syraren." },
            { 5, "DSP Watchdog Restart - Firmware problem. Re-flash firmware with same or newer version. Return to Syraren if problem not solved." },
            { 6, "Move Generator Problem - The move generator failed to initiate the move. Adjust your constraints and contact Syraren if the problem persists." },
            { 7, "Alert 7" },
            { 8, "ESC EEPROM Version Mismatch - Contact Syraren to load a compatible version of the ESC EEPROM file for this firmware." },
            { 9, "Alert 9" },
            { 10, "Alert 10" },
            { 11, "Internal Power Supply Problem - Unit requires repair. Return to Syraren." },
            { 12, "Alert 12" },
            { 13, "Non-Volatile Memory Dead - Unit requires repair. Return to Syraren." },
            { 14, "FW Problem: Type 3 - Unit requires repair. Return to Syraren." },
            { 15, "Firmware ROMsum Error - Load config file compatible with motor's firmware version or reset motor to factory defaults." },
            { 16, "Alert 16" },
            { 17, "Alert 17" },
            { 18, "ADC Values Saturated - Phase current beyond allowed ADC limit. Probable cause: incorrect tuning or wrong config file." },
            { 19, "Alert 19" },
            { 20, "Alert 20" },
            { 21, "Alert 21" },
            { 22, "Alert 22" },
            { 23, "Alert 23" },
            { 24, "Alert 24" },
            { 25, "Link Watchdog Timeout - USB connection was lost while ClearView software had control during tuning or software override." },
            { 26, "Motor Reset Unexpectedly - Motor has reset when it was not commanded to do so." },
            { 27, "Motor Cable Error - Errors detected in the connection between the motor and the I/O HUB. Probable causes: bad cable between motor and hub, electrical noise. Check cables and contact Syraren if the problem persists." },
            { 28, "MvLock - ESC key or button was pressed by the user or a default node stop was generated, most likely by a network watchdog timeout." },
            { 29, "Config Load Required - Load a config file compatible with motor's firmware version. If this fails: 1) reset the motor to factory defaults, 2) power cycle the motor, 3) load the desired config file again." },
            { 30, "CPU 2 Failed to Communicate - Fully power-cycle the motor and contact Syraren if the problem persists." },
            { 31, "Homing Failed." },
            { 32, "Alert 32" },
            { 33, "Alert 33" },
            { 34, "Alert 34" },
            { 35, "Move Cancelled (Range) - Move target out of range." },
            { 36, "RAS Change Rejected - Unexpected error. Contact Syraren." },
            { 37, "Move Buffer Underrun - Possible causes: move increments too small or sent too slowly." },
            { 38, "Speed Too High for RAS - Unexpected error. Contact Syraren." },
            { 39, "Move Constraints Altered - Decel limit increased to prevent overshoot. Possible causes: decel limit too low, velocity too high at the start of move, tracking error too large when stopping at a switch." },
            { 40, "Current Sensor HW Fault - Unit requires repair. Return to Syraren." },
            { 41, "Move Cancelled (Limit Switch) - Limit switch activated." },
            { 42, "Move Cancelled (Soft Limit) - Target position violates software limit settings." },
            { 43, "Move Buffer Overrun - Probable cause: More than 16 moves have been queued up on the motor. Moves are being input to ClearPath at an average rate faster than they can finish." },
            { 44, "Courtesy 5V Supply Overloaded - Probable causes: shorted pin, excessive supply load, faulty cable." },
            { 45, "Travel Limits Violated - Attempting to move to a sensor greater than the user-defined maximum." },
            { 46, "Travel Limits Violated - Attempting to move to a sensor greater than the user-defined maximum." },
            { 47, "Alert 47" },
            { 48, "Alert 48" },
            { 49, "Alert 49" },
            { 50, "Motor Enable Conflict - The hardware inputs did not match the active software override inputs when the motor was enabled via the hardware enable line." },
            { 51, "Motor Enable Conflict - The hardware inputs did not match the active software override inputs when the motor was enabled via the hardware enable line." },
            { 52, "AC Loss - Possible causes: interlock open, bad wiring." },
            { 53, "AC Wiring Error - The number of AC phases detected does not match your configured AC Source Type (this setting can be found under Setup -> AC Source Type). Possible causes: the motor is wired incorrectly, an AC phase was lost, or the phase setting is wrong." },
            { 54, "D-Current Heater Error - Possible causes: too much shaft motion, bus voltage low." },
            { 55, "Temperature Below Minimum - Motor temperature is below the minimum threshold." },
            { 56, "Alert 56" },
            { 57, "MicroLoop Motor Connection Error - See other alerts for more information." },
            { 58, "Vector Refine Error - Fully power-cycle the motor. Contact Syraren if the problem persists." },
            { 59, "Alert 59" },
            { 60, "Encoder Noise - Fully power-cycle the motor. Contact Syraren if the problem persists." },
            { 61, "Over-Speed Timeout Exceeded - Motor has exceeded Max Speed for longer than the Over-Speed Timeout setting." },
            { 62, "Alert 62" },
            { 63, "Alert 63" },
            { 64, "Motor Phase Overload - Phase current beyond allowed ADC limit. Probable cause: incorrect tuning or wrong config file." },
            { 65, "Alert 65" },
            { 66, "Motor Parameter Error - Unit requires corrected factory settings. Return to Syraren." },
            { 67, "Hard Stop Gave Way - Mechanical Hard Stop was detected during homing but it gave way before homing was completed." },
            { 68, "Tracking Error Warning - Possible causes: excessive friction, mechanical misalignment, vel/accel too high, low DC bus voltage." },
            { 69, "Tracking Error Limit - Possible causes: excessive friction, mechanical misalignment, vel/accel too high, low DC bus voltage." },
            { 70, "RMS Torque Limit - Possible causes: excessive friction, mechanical misalignment, duty cycle too high, undersized motor." },
            { 71, "RMS Torque Limit - Possible causes: excessive friction, mechanical misalignment, duty cycle too high, undersized motor." },
            { 72, "Alert 72" },
            { 73, "Motor Link Errors Detected - Errors are detected in the connection between the motor and the I/O HUB. Possible causes: bad cable, electrical noise." },
            { 74, "Voltage Saturation - Available torque is limited by DC bus voltage. Commanded speed may exceed motor spec at current power supply voltage. Try lowering speed or using a higher voltage power source (if possible)." },
            { 75, "Torque Saturation - The motor has reached its torque limit while trying to follow the commanded motion. Power supply may be insufficient for application, torque limit may be set too low, acceleration too high." },
            { 76, "MagAlign Distance Error - Distance traveled does not match expected value. Possible cause: motor against an end stop, incorrect motor settings." },
            { 77, "MagAlign Direction Error - Direction traveled is incorrect. Probable cause: external forces during MagAlign procedure." },
            { 78, "Sensorless Startup Error - Error during sensorless startup. Probable causes: external force or bus voltage too low during sensorless startup." },
            { 79, "Encoder Index Problem - Unit requires repair. Return to Syraren." },
            { 80, "Excessive Motor Temp - Temperature exceeded specified limit (Additional Features > Power and Temperature). Possible causes: ambient temperature too high, low airflow, heat-sink obstructed, high load at high ambient temperature." },
            { 81, "High Temp - Motor temperature approaching specified limit (Additional Features > Power and Temperature)." },
            { 82, "Excessive Bus Current - Probable causes: bad tuning, low bus voltage, excessive loading for the power source." },
            { 83, "Max Bus Voltage Exceeded - Probable cause: large regenerated voltage upon deceleration. Enable the Vector Regen Shunt (VRS) under the Additional Features menu as a possible remedy." },
            { 84, "Bus Voltage Lost/Too Low - Probable causes: power supply disconnected (e.g. interlock open), brown out, power supply undersized." },
            { 85, "Excessive Bus Current - Probable causes: bad tuning, low bus voltage, excessive loading for the power source." },
            { 86, "AC Wiring Error - The number of AC phases detected does not match your configured AC Source Type (this setting can be found under Setup -> AC Source Type). Possible causes: the motor is wired incorrectly, an AC phase was lost, or the phase setting is wrong." },
            { 87, "Encoder Index Problem - Unit requires repair. Return to Syraren." },
            { 88, "Bus Voltage Low - Bus voltage went below user specified operating voltage (under Additional Features > Power and Temperature)." },
            { 89, "Commutation Startup Error - DC bus too low for proper commutation start-up. Possible causes: brown out, incorrect power supply voltage, supply configured for higher AC line voltage." },
            { 90, "Interlock Triggered - The input used as an Interlock has been triggered. The motor will stay disabled until the interlock input returns to its normal state." },
            { 91, "Move Cancelled (Limit Switch) - Limit switch activated." },
            { 92, "Move Cancelled (Soft Limit) - Target position violates software limit settings." },
            { 93, "Encoder Index Problem - Unit requires repair. Return to Syraren." },
            { 94, "Steps During Posn Recovery - Probable causes: controller not waiting for position recovery move to complete, brown out, power supply too small." },
            { 95, "Absolute Position Index Error - The position index selected is too large and is out of bounds. The maximum is 16." },
        };

        /// <summary>
        /// Same text as the entry stored under ALERT_LOG_EPOCH_CODE. The two are separate literals,
        /// so changing one leaves the other as it is.
        /// </summary>
        public const string NODE_RESET_MESSAGE = "Node Restart";
        /// <summary>
        /// Key 57 in the table, whose default text is the MicroLoop connection error. Of the
        /// variants here, only EcAlertStrings (which appends a code) and IpHubAlertStrings (which
        /// replaces the text) change it.
        /// </summary>
        public const int MICROLOOP_ALERT_BIT = 57;
        /// <summary>
        /// Key 28 in the table. Every variant except MlAlertStrings changes its text, for example
        /// to "E-Stop - ..." in EcAlertStrings and IpNativeAlertStrings.
        /// </summary>
        public const int ESTOP_ALERT_BIT = 28;

        /// <summary>
        /// Private, yet usable in the table initializer above, because a const is a compile-time
        /// value wherever it is declared in the class.
        /// </summary>
        private const int ALERT_LOG_EPOCH_CODE = 254;


        /// <summary>
        /// Internal, so only this assembly can create a default table; the subclasses reach it
        /// through their base() calls.
        /// </summary>
        internal AlertStrings()
        {
        }


        /// <summary>
        /// Plain dictionary lookup. A key with no entry, for example 96, throws
        /// KeyNotFoundException, so use TryGetValue for codes that may fall outside the table.
        /// </summary>
        public string this[int key] => m_messages[key];

        /// <summary>
        /// Returns false and leaves value null when the key has no entry. MaybeNullWhen(false)
        /// tells nullable analysis that value is non-null only after a true result.
        /// </summary>
        public bool TryGetValue(int key, [MaybeNullWhen(false)] out string value)
        {
            return m_messages.TryGetValue(key, out value);
        }


        /// <summary>
        /// Created once by the static initializer and then shared. The subclasses' Instance
        /// properties do not affect it, since each of their objects edits its own dictionary.
        /// </summary>
        public static AlertStrings Instance { get; } = new AlertStrings();
    }

    /// <summary>
    /// Variant that changes only the texts for keys 58 and 80 and keeps every other default text.
    /// </summary>
    public class MlAlertStrings :
        AlertStrings
    {
        /// <summary>
        /// Two full texts that replace the defaults for their keys.
        /// </summary>
        private readonly IDictionary<int, string> m_overrideMessages = new Dictionary<int, string>()
        {
            { 58, "Vector Refine Error - Possible causes: new motor pairing required, wrong configuration file loaded for this specific motor." },
            { 80, "Excessive Drive Temp - Possible causes: ambient temperature too high for motor load, poor cooling, Maximum Drive Temperature setting too low (this setting can be found in the Additional Features menu. Navigate to Additional Features -> Power and Temperature to change this setting)." },
        };


        /// <summary>
        /// Runs after the base constructor, so the default table is already complete here.
        /// </summary>
        private MlAlertStrings()
            : base()
        {
            foreach (var entry in m_overrideMessages)
            {
                // Assigning through the indexer replaces an existing entry; for a key the table
                // lacked, it would add one instead.
                m_messages[entry.Key] = entry.Value;
            }
        }


        /// <summary>
        /// Hides AlertStrings.Instance with new, so the type named at the call decides which table
        /// comes back. AlertStrings.Instance still returns the default texts, even from code that
        /// also uses this class.
        /// </summary>
        public static new MlAlertStrings Instance { get; } = new MlAlertStrings();
    }

    /// <summary>
    /// Variant that keeps the default texts but appends an error code to each one listed in its
    /// table. Five of those texts are first replaced with its own wording.
    /// </summary>
    public class EcAlertStrings :
        AlertStrings
    {
        /// <summary>
        /// Values are error codes, not alert texts. Keys with no entry here (7, 9, 10, 19 to 23,
        /// 26, 27, 31, 44 and 254) keep their default texts, with nothing appended.
        /// </summary>
        private readonly IDictionary<int, string> m_overrideMessages = new Dictionary<int, string>()
        {
            { 0, "0x6180" },
            { 1, "0x6181" },
            { 2, "0x6182" },
            { 3, "0x6183" },
            { 4, "0x6184" },
            { 5, "0x6010" },
            { 6, "0x6186" },
            { 8, "0x6188" },
            { 11, "0x5400" },
            { 12, "0x508C" },
            { 13, "0x5530" },
            { 14, "0x618E" },
            { 15, "0x618F" },
            { 16, "0x5510" },
            { 17, "0x5091" },
            { 18, "0x5092" },
            { 24, "0x3220" },
            { 25, "0x8199" },
            { 28, "0x909C" },
            { 29, "0x618D" },
            { 30, "0x619E" },
            { 32, "0x8900" },
            { 33, "0x50A1" },
            { 34, "0x8611" },
            { 35, "0x62A3" },
            { 36, "0x62A4" },
            { 37, "0x62A5" },
            { 38, "0x62A6" },
            { 39, "0x62A7" },
            { 40, "0x3130" },
            { 41, "0x62A9" },
            { 42, "0x62AA" },
            { 43, "0x62AB" },
            { 45, "0x62AD" },
            { 46, "0x2311" },
            { 47, "0x2312" },
            { 48, "0x50B0" },
            { 49, "0x2310" },
            { 50, "0x50B2" },
            { 51, "0x5430" },
            { 52, "0x21B4" },
            { 53, "0x21B5" },
            { 54, "0x70B6" },
            { 55, "0x4220" },
            { 56, "0x70B8" },
            { 57, "0x7122" },
            { 58, "0x70BA" },
            { 59, "0x70BB" },
            { 60, "0x80BC" },
            { 61, "0x80BD" },
            { 62, "0x80BE" },
            { 63, "0x80BF" },
            { 64, "0x22C0" },
            { 65, "0x4210" },
            { 66, "0x6320" },
            { 67, "0xFFC3" },
            { 68, "0x80C4" },
            { 69, "0x80C5" },
            { 70, "0x80C6" },
            { 71, "0x8321" },
            { 72, "0x80C8" },
            { 73, "0x63C9" },
            { 74, "0x80CA" },
            { 75, "0x80CB" },
            { 76, "0xFFCC" },
            { 77, "0xFFCD" },
            { 78, "0xFFCE" },
            { 79, "0xFFCF" },
            { 80, "0x4310" },
            { 81, "0x42D1" },
            { 82, "0x21D2" },
            { 83, "0x3210" },
            { 84, "0x3220" },
            { 85, "0x2220" },
            { 86, "0xFFD6" },
            { 87, "0x80D7" },
            { 88, "0x32D8" },
            { 89, "0x81D9" },
            { 90, "0xFFDA" },
            { 91, "0x62DB" },
            { 92, "0x62DC" },
            { 93, "0x80DD" },
            { 94, "0x62DE" },
            { 95, "0xFFDF" }
        };


        /// <summary>
        /// Private, so Instance is the only object of this type. The field initializers of this
        /// class and of AlertStrings have both run before this body, so it has a complete default
        /// table and the code table to work from.
        /// </summary>
        private EcAlertStrings()
            : base()
        {
            // Every key listed here must already exist in the default table. The += below first
            // reads the current text, and the indexer throws for a missing key.
            foreach (var entry in m_overrideMessages)
            {
                // Keys 28, 39, 61, 69 and 89 get new wording first. The replacement must come
                // before the append; assigning afterwards would drop the error code suffix.
                if (entry.Key == 28)
                {
                    m_messages[entry.Key] = "E-Stop - ESC key or E-Stop button was pressed by the user.";
                }
                else if (entry.Key == 39)
                {
                    m_messages[entry.Key] = "Move Constraints Altered - Decel limit increased to prevent overshoot. Possible causes: decel limit too low, velocity too high at the start of move, following error too large when stopping at a switch.";
                }
                else if (entry.Key == 61)
                {
                    m_messages[entry.Key] = "Overspeed Timeout Exceeded - Motor has exceeded the motor's Max Speed.";
                }
                else if (entry.Key == 69)
                {
                    m_messages[entry.Key] = "Following Error Limit - Possible causes: excessive friction, mechanical misalignment, vel/accel too high, low DC bus voltage.";
                }
                else if (entry.Key == 89)
                {
                    m_messages[entry.Key] = "Controller Disconnected - ClearView or EtherCAT master has disconnected unexpectedly. The Abort Connection Option Code was set to perform a Fault Reaction and raise this alert.";
                }

                // Appends the code to whatever text is stored now. For example, key 28 ends as the
                // E-Stop text followed by " (Error code: 0x909C)", and key 0 becomes "Alert 0
                // (Error code: 0x6180)".
                m_messages[entry.Key] += $" (Error code: {entry.Value})";
            }
        }


        /// <summary>
        /// Hides the base Instance like the other variants; the appended codes exist only in this
        /// object's dictionary.
        /// </summary>
        public static new EcAlertStrings Instance { get; } = new EcAlertStrings();
    }

    /// <summary>
    /// Variant with the same reworded texts as EcAlertStrings for keys 28, 39, 61 and 69, its own
    /// wording for key 89, and no error codes appended.
    /// </summary>
    public class IpNativeAlertStrings :
        AlertStrings
    {
        /// <summary>
        /// Full texts, not codes, so the constructor stores them exactly as given.
        /// </summary>
        private readonly IDictionary<int, string> m_overrideMessages = new Dictionary<int, string>()
        {
            { 28, "E-Stop - ESC key or E-Stop button was pressed by the user." },
            { 39, "Move Constraints Altered - Decel limit increased to prevent overshoot. Possible causes: decel limit too low, velocity too high at the start of move, following error too large when stopping at a switch." },
            { 61, "Overspeed Timeout Exceeded - Motor has exceeded the motor's Max Speed." },
            { 69, "Following Error Limit - Possible causes: excessive friction, mechanical misalignment, vel/accel too high, low DC bus voltage." },
            { 89, "Controller Disconnected - ClearView or EtherNet/IP Master PLC has disconnected unexpectedly. The Abort Connection Option Code was set to perform a Fault Reaction and raise this alert." }
        };


        /// <summary>
        /// Private, so the shared Instance is the only object of this type.
        /// </summary>
        private IpNativeAlertStrings()
            : base()
        {
            // Straight replacement of each listed entry; all other keys keep their default text.
            foreach (var entry in m_overrideMessages)
            {
                m_messages[entry.Key] = entry.Value;
            }
        }


        /// <summary>
        /// Hiding property; AlertStrings.Instance is unaffected by these replacements.
        /// </summary>
        public static new IpNativeAlertStrings Instance { get; } = new IpNativeAlertStrings();
    }

    /// <summary>
    /// Variant that changes only keys 26 and 28.
    /// </summary>
    public class IpAlertStrings :
        AlertStrings
    {
        /// <summary>
        /// The key 28 text here is the same text IpHubAlertStrings stores under key 60.
        /// </summary>
        private readonly IDictionary<int, string> m_overrideMessages = new Dictionary<int, string>()
        {
            { 26, "Motor Reset Unexpectedly - Probable causes: motor power cycled, motor control cables swapped." },
            { 28, "E-Stopped - ESC Key / “E-Stop All” button was pressed in ClearView forcing a shutdown to occur." },
        };


        private IpAlertStrings()
            : base()
        {
            // Each listed entry replaces the default text for its key; keys outside this table
            // keep the default texts.
            foreach (var entry in m_overrideMessages)
            {
                m_messages[entry.Key] = entry.Value;
            }
        }


        public static new IpAlertStrings Instance { get; } = new IpAlertStrings();
    }

    /// <summary>
    /// Variant whose table covers every key from 0 to 79, so all default texts in that range are
    /// replaced. Keys 80 to 95 and 254 keep the default texts.
    /// </summary>
    public class IpHubAlertStrings :
        AlertStrings
    {
        /// <summary>
        /// Placeholders here take the forms "Warning n" and "Error n" as well as "Alert n", and n
        /// need not equal the key: key 42, for instance, holds "Warning 26".
        /// </summary>
        private readonly IDictionary<int, string> m_overrideMessages = new Dictionary<int, string>()
        {
            { 0, "Unit Requires Repair - Return to Syraren." },
            { 1, "Firmware Problem - Power cycle and contact Syraren if the error does not clear." },
            { 2, "Firmware Problem - Clear the error and contact Syraren if the error persists." },
            { 3, "Alert 3" },
            { 4, "Alert 4" },
            { 5, "Config Load Required - Loading a configuration file or restoring to factory defaults failed. Try again, and contact Syraren if the error persists." },
            { 6, "Encoder Noise - The I/O HUB detected invalid signaling or electrical noise on the external encoder. Check wiring or encoder signal integrity." },
            { 7, "Input Was Overvoltage - An input's voltage was too high." },
            { 8, "Encoder Connector Overloaded - The internal 5-volt supply used for the Encoder input was overloaded." },
            { 9, "Output Was Overloaded - An output on the I/O HUB was overloaded." },
            { 10, "Supply Voltage Too Low - Check the I/O HUB's power supply." },
            { 11, "Supply Voltage Too High - Check the I/O HUB's power supply." },
            { 12, "Alert 12" },
            { 13, "Alert 13" },
            { 14, "Alert 14" },
            { 15, "Alert 15" },
            { 16, "Torque Saturation - The motor has reached its torque limit while trying to follow the commanded motion. Probable cause: torque limit may be set too low, acceleration too high, power supply may be insufficient for application." },
            { 17, "Voltage Saturation - Available torque is limited by DC bus voltage. Commanded speed may exceed motor spec at current power supply voltage. Try lowering speed or using a higher voltage power source (if possible)." },
            { 18, "Over-Speed - Commanded speed exceeds motor max speed limit. Lower speed to within motor spec." },
            { 19, "Warning 3" },
            { 20, "Warning 4" },
            { 21, "High Temp - Motor temperature approaching specified limit (Additional Features > Power and Temperature)." },
            { 22, "High RMS Torque - RMS torque is approaching the max limit." },
            { 23, "Bus Voltage Low - Bus voltage went below user specified operating voltage (under Additional Features > Power and Temperature)." },
            { 24, "Config File Mismatch - The active motor config file does not match the motor config file stored inside the I/O HUB." },
            { 25, "" },
            { 26, "" },
            { 27, "" },
            { 28, "" },
            { 29, "" },
            { 30, "Motor Link Timeout - Connection between the motor and the I/O HUB timed out. Probable cause: cable disconnected, motor lost power." },
            { 31, "Motor I/O Config Invalid - Motor I/O incorrectly configured. Possible causes: limit switch/home sensor I/O point is an output instead of an input, brake output assigned to multiple motors." },
            { 32, "" },
            { 33, "" },
            { 34, "" },
            { 35, "" },
            { 36, "" },
            { 37, "" },
            { 38, "" },
            { 39, "" },
            { 40, "" },
            { 41, "" },
            { 42, "Warning 26" },
            { 43, "Warning 27" },
            { 44, "AC Wiring Error - The number of AC phases detected does not match your configured AC Source Type (this setting can be found under Setup -> AC Source Type). Possible causes: the motor is wired incorrectly, an AC phase was lost, or the phase setting is wrong." },
            { 45, "AC Loss - Possible causes: interlock open, bad wiring." },
            { 46, "Warning 30" },
            { 47, "Warning 31" },
            { 48, "Unit Requires Repair - Return to Syraren." },
            { 49, "Firmware Problem - Power cycle and contact Syraren if the error does not clear." },
            { 50, "Firmware Problem - Clear the error and contact Syraren if the error persists." },
            { 51, "Error 3" },
            { 52, "Startup Issue - Motor failed startup sequence. Power cycle the motor and contact Syraren if the error does not clear." },
            { 53, "Config Load Required - Load a config file compatible with motor's firmware version. If this fails: 1) reset the motor to factory defaults, 2) power cycle the motor, 3) load the desired config file again." },
            { 54, "Encoder Noise - Fully power-cycle the motor. Contact Syraren if the shutdown does not clear." },
            { 55, "RAS Change Rejected - Unexpected error. Contact Syraren." },
            { 56, "Speed Too High for RAS - Unexpected error. Contact Syraren." },
            { 57, "Motor Phase Overload - Phase current beyond allowed ADC limit. Probable cause: incorrect tuning or wrong config file." },
            { 58, "RMS Torque Limit Exceeded - Possible causes: excessive friction, mechanical misalignment, duty cycle too high, undersized motor." },
            { 59, "Tracking Error Limit Exceeded - Possible causes: excessive friction, mechanical misalignment, vel/accel too high, low DC bus voltage." },
            { 60, "E-Stopped - ESC Key / “E-Stop All” button was pressed in ClearView forcing a shutdown to occur." },
            { 61, "Temperature Below Minimum - Motor temperature is below the minimum threshold." },
            { 62, "Excessive Motor Temp - Temperature exceeded specified limit (Additional Features > Power and Temperature). Possible causes: ambient temperature too high, low airflow, heat-sink obstructed, high load at high ambient temperature." },
            { 63, "Bus Voltage Lost/Too Low - Probable causes: power supply disconnected (e.g. interlock open), brown out, power supply undersized." },
            { 64, "Max Bus Voltage Exceeded - Probable cause: Large regenerated voltage upon deceleration. Possible remedy: enable the Vector Regen Shunt (VRS) feature using ClearView (under Additional Features)." },
            { 65, "Excessive Bus Current - Probable causes: bad tuning, low bus voltage, overloaded AC input/DC power supply." },
            { 66, "Error 18" },
            { 67, "Error 19" },
            { 68, "Over-Speed Timeout Exceeded - Motor has exceeded the Over-Speed Limit for longer than the Over-Speed Timeout setting (only applicable during a Torque Command)." },
            { 69, "Motor Reset Unexpectedly - Probable causes: motor power cycled, motor control cables swapped." },
            { 70, "Motor Cable Error - Errors detected in the connection between the motor and the I/O HUB. Probable causes: bad cable between motor and hub, electrical noise. Check cables and contact Syraren if the problem persists." },
            { 71, "Error 23" },
            { 72, "Error 24" },
            { 73, "Error 25" },
            { 74, "Error 26" },
            { 75, "Error 27" },
            { 76, "AC Wiring Error - The number of AC phases detected does not match your configured AC Source Type (this setting can be found under Setup -> AC Source Type). Possible causes: the motor is wired incorrectly, an AC phase was lost, or the phase setting is wrong." },
            { 77, "AC Loss - Possible causes: interlock open, bad wiring." },
            { 78, "Error 30" },
            { 79, "Error 31" },
        };


        /// <summary>
        /// Private, so the shared Instance is the only object of this type; the base constructor
        /// has already filled the default table.
        /// </summary>
        private IpHubAlertStrings()
            : base()
        {
            // Overwrites the default entries key by key. Because this table has an entry for every
            // key from 0 to 79, no default text in that range survives.
            foreach (var entry in m_overrideMessages)
            {
                m_messages[entry.Key] = entry.Value;
            }
        }


        /// <summary>
        /// Hides the base Instance. Code that needs these texts must ask for
        /// IpHubAlertStrings.Instance, not AlertStrings.Instance.
        /// </summary>
        public static new IpHubAlertStrings Instance { get; } = new IpHubAlertStrings();
    }
}
