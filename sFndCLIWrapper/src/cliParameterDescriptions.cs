/*
 * Turns a numeric drive parameter index into one of three texts. The texts sit in three parallel
 * static string arrays: Long holds the full descriptive name, Short the abbreviated display name,
 * and Config the legacy script name. All three arrays are allocated with 881 slots and filled by
 * the static constructor. The runtime runs that constructor once, before the first access to any
 * static member or the first instance. A caller picks the array whose wording it needs and indexes
 * it with the same parameter number, so Long[i], Short[i] and Config[i] always describe the same
 * parameter. Instances carry no state, and every lookup goes through the static fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using System.Runtime.InteropServices;

namespace sFndCLIWrapper
{
    /// <summary>
    /// This class provides descriptive parameter names for the various parameter/attribute indices.
    /// These are driver's (Connect Kit) internal names for each of the parameters,
    /// and it can be used to help translate each index value into a human-readable identifier.
    /// The static public strings are a complete list of those descriptions
    /// and are initialized in the static constructor.
    /// </summary>
    public class cliParameterDescriptions
    {
        /// <summary>
        /// This array provides long descriptions for the various parameter/attribute indices
        /// </summary>
        public static String[] Long;

        /// <summary>
        /// This array provides the shorthand carried-over from Comm Kit for the various parameter/attribute indices.
        /// When the Hex editor is used in Connect Kit it will still query the driver for that parameter's shorthand.
        /// </summary>
        public static String[] Short;

        /// <summary>
        /// This array provides the legacy (pre-ELI) nomencalture used by the hardware configuration scripts (e.g. miiConfig.exe)
        /// </summary>
        public static String[] Config;

        /// <summary>
        /// Simple constructor for perhaps serialization - parameterless constructors are preferred as first-or-only constructor
        /// </summary>
        public cliParameterDescriptions()
        {
        }

        /// <summary>
        /// Static constructor initializes the Long, Short and Config description arrays.
        /// </summary>
        static cliParameterDescriptions()
        {
            ////////////////////////////////////////////////
            // PARAMETER NAMES
            Long = new String[881];
            // Each array is filled with plain assignments into a fresh 881-slot array, and every
            // index from 0 to 880 is assigned in all three blocks, so no slot is left null once
            // the constructor ends. Slot 0 is a placeholder and real entries start at 1, which
            // lets a parameter number index the arrays directly with no offset. Long holds "N/A"
            // here while Short and Config hold the asterisk marker, so code that tests for the
            // marker must read Short or Config, not Long.
            Long[0] = "N/A";
            // Indices 1 to 12 show how the three arrays relate for one parameter. Long prefixes
            // the group name, Short drops it but keeps the bracketed symbol, and Config keeps only
            // the symbol. Index 4 gives "Compensator: Velocity Feedforward [Kfv]", "Velocity
            // Feedforward [Kfv]" and "Kfv". Text taken from one array will not match the other
            // two, so a caller comparing names must search the array whose wording it holds.
            Long[1] = "Compensator: Velocity Gain [Kv]";
            Long[2] = "Compensator: Integral Gain [Ki]";
            Long[3] = "Compensator: Position Gain [Kp]";
            Long[4] = "Compensator: Velocity Feedforward [Kfv]";
            Long[5] = "Compensator: Acceleration Feedforward [Kfa]";
            Long[6] = "Compensator: Jerk Feedforward [Kfj]";
            Long[7] = "Compensator: Gain [Kip]";
            Long[8] = "Compensator: Gain [Kii]";
            Long[9] = "Compensator: Gain [Knp]";
            Long[10] = "Compensator: Gain [Knv]";
            Long[11] = "Compensator: Gain [Kb]";
            Long[12] = "Compensator: Friction Feedforward [Kff]";
            // Index 13 has a full Long name while Short and Config hold the asterisk. The marker
            // therefore only says that the shorter array has no text for the index, not that the
            // parameter is nameless. A list that hides every index whose Short entry is the marker
            // would also hide this one, although Long still names it.
            Long[13] = "Torque Limit";
            Long[14] = "Sample Rate";
            Long[15] = "Configuration Register";
            Long[16] = "Vector Reference Offset";
            Long[17] = "Step Input Resolution";
            Long[18] = "Encoder Density";
            Long[19] = "Encoder Resolution";
            Long[20] = "Motor Pole Count";
            Long[21] = "ROM Checksum";
            Long[22] = "Analog Offset Adjust";
            Long[23] = "Tracking Limit";
            // The Long text at index 24 is repeated word for word at index 341. Index 25 repeats
            // at 342, and there Short and Config repeat as well. Because texts are not unique,
            // Array.IndexOf on Long for "RMS Shutdown Limit" returns 24, never 341. Filling a
            // Dictionary keyed by text with Add would throw ArgumentException on the second copy.
            Long[24] = "RMS Shutdown Limit";
            Long[25] = "Maximum Time @ 3x RMS Current Limit";
            Long[26] = "Error Blink Codes";
            Long[27] = "R Channel Testpoint";
            Long[28] = "S Channel Testpoint";
            Long[29] = "Monitor Port Amplitude";
            Long[30] = "Monitor Port Variable";
            Long[31] = "In-Range Window";
            Long[32] = "Digital Torque Maximum";
            Long[33] = "Mechanical Angle";
            Long[34] = "Analog Input Testpoint";
            Long[35] = "I/O Testpoint";
            Long[36] = "Fuzzy Aperture";
            // Short and Config write "Bus Voltage" as "Vbus", and the same substitution runs
            // through the whole table. Index 74 becomes "Vbus, Meas" in Short and "Vbus Meas" in
            // Config, and index 279 becomes "Vbus Max". A search for the long phrase in either
            // short array finds nothing and must use the abbreviated form.
            Long[37] = "Bus Voltage";
            Long[38] = "Phase-To-Phase Resistance";
            Long[39] = "Motor Electrical Time Constant";
            Long[40] = "Maximum Output Current";
            // Short keeps "Motor (Ke)" and Config removes the parentheses to give "Motor Ke".
            // Across the table, Config entries carry no parentheses, colons or commas, while Short
            // keeps them, so the two arrays differ at many indices even where the words are
            // identical. Hyphens, slashes and the sign characters survive in both.
            Long[41] = "Motor Winding Constant (Ke)";
            Long[42] = "Encoder Speed Limit";
            Long[43] = "Move Done Verify Time";
            Long[44] = "Commutation Edge Capture";
            Long[45] = "RASâ„¢ Jerk Setting";
            Long[46] = "Torque Foldback Value";
            Long[47] = "Hard Stop Torque Threshold";
            Long[48] = "Hard Stop Qualify Time";
            Long[49] = "Torque Bias";
            // Short and Config shorten "Time Constant" to "TC", so index 50 becomes "Torque Relax
            // TC" and index 187 "Watchdog TC". Other fixed substitutions are "Register" to "Reg",
            // "Testpoint" to "TP", "Maximum" to "Max", "Minimum" to "Min", "Acceleration" to
            // "Accel", "Deceleration" to "Decel", "Temperature" to "Temp" and "Threshold" to
            // "Thresh". These are the forms to search for when pairing a Long name with its short
            // forms.
            Long[50] = "Torque Relax Time Constant";
            Long[51] = "Torque Filter Time Constant";
            Long[52] = "Monitor Filter Time Constant";
            Long[53] = "Analog Velocity Maximum";
            Long[54] = "EE Update Acknowledge";
            // Indices 55 to 57 have Config names but only the marker in Short, so Config is not a
            // subset of Short. The same holds at 103, 112, 113, 165, 166 and many later indices.
            // Index 90, the remaining LPB entry, is named in both arrays; Short keeps the colon
            // after "LPB" and Config drops it.
            Long[55] = "LPB: Delay To Servo On";
            Long[56] = "LPB: Delay To Ready Out";
            Long[57] = "LPB: Recovery Window";
            Long[58] = "Non-Volatile Modified Indicator";
            Long[59] = "Serial Number";
            Long[60] = "Maximum Drive RMS";
            Long[61] = "RMS Time Constant";
            Long[62] = "Option Register";
            Long[63] = "Vector Update Rate";
            Long[64] = "Hardware Version";
            Long[65] = "Fuzzy Aperature";
            Long[66] = "Anti-Hunt Hysteresis";
            // For indices 67 to 70, Short abbreviates "Commanded" to "Cmd" and "Measured" to
            // "Meas" and keeps the comma, as in "Position, Cmd". Config drops the comma and gives
            // "Position Cmd". The same pattern gives "Torque, Meas" and "Torque Meas" at index 75.
            Long[67] = "Position, Commanded";
            Long[68] = "Position, Measured";
            Long[69] = "Velocity, Commanded";
            Long[70] = "Velocity, Measured";
            Long[71] = "RMS Level";
            // Index 72 and index 180 carry the same text in all three arrays, and so do 88 and
            // 181. Two indices therefore display identically, and only the number tells them
            // apart. A lookup from text back to index with Array.IndexOf returns the lower one, 72
            // or 88.
            Long[72] = "Status Accumulating Register";
            Long[73] = "ADC Maximum";
            Long[74] = "Bus Voltage, Measured";
            Long[75] = "Torque, Measured";
            Long[76] = "Torque, Commanded";
            Long[77] = "Heatsink Temperature";
            Long[78] = "16V Testpoint";
            Long[79] = "5V Testpoint";
            // Short and Config replace "Negative" and "Positive" with a leading "-" or "+". Index
            // 80 becomes "- Torque Foldback Limit" and index 81 "+ Torque Foldback Limit". The
            // same substitution applies to the relax times at 83 and 84 and, later, to the XPS,
            // zone foldback, torque limit and touch probe entries.
            Long[80] = "Negative Torque Foldback Limit";
            Long[81] = "Positive Torque Foldback Limit";
            Long[82] = "Hardstop Torque Foldback Limit";
            Long[83] = "Negative Torque Foldback Relax Time";
            Long[84] = "Positive Torque Foldback Relax Time";
            Long[85] = "Hardstop Torque Foldback Relax Time";
            Long[86] = "Move Done Torque Foldback Relax Time";
            Long[87] = "Move Done Torque Foldback Limit";
            Long[88] = "Status Real-Time Register";
            Long[89] = "Over-Voltage Trip Point";
            Long[90] = "LPB: Entry Threshold";
            Long[91] = "Hard Stop Entry Speed";
            Long[92] = "Mag-Align Current";
            Long[93] = "Anti-Hunt Knv";
            Long[94] = "Analog Input Scaling";
            Long[95] = "Minimum Tracking Error";
            Long[96] = "Maximum Tracking Error";
            Long[97] = "Position Captured/Enable";
            Long[98] = "Analog Input Configuration Register";
            // Index 99 differs from index 15 only by the trailing "1" in every array: Long has
            // "Configuration Register" and "Configuration Register 1", and the other two have
            // "Config Reg" and "Config Reg 1". A prefix match on "Config Reg" finds both, so an
            // exact comparison is needed to single one out. Indices 171 and 436 pair up in the
            // same way.
            Long[99] = "Configuration Register 1";
            Long[100] = "Commutation/Encoder Configuration Register";
            Long[101] = "Electronic Gearing Resolution";
            Long[102] = "E-Stop Ramp Deceleration";
            Long[103] = "RMS Level, Peak";
            Long[104] = "Motor Temperature Lockout";
            Long[105] = "Drive Enable Lockout";
            Long[106] = "Thermal Shutdown Delay";
            Long[107] = "Velocity Filter";
            Long[108] = "Ignore Sensor Time";
            Long[109] = "Load/Motor Encoder Ratio";
            Long[110] = "Coupling Error Limit";
            Long[111] = "Compensator: Gain [Kpl]";
            // Indices 112 and 113 have Config names, "Position Motor" and "Position Load", built
            // from the Long text by removing the comma; Short holds the marker. Their index
            // counterparts at 165 and 166 follow the same pattern and keep the apostrophe, as in
            // "Position Motor's Index".
            Long[112] = "Position, Motor";
            Long[113] = "Position, Load";
            Long[114] = "Anti-Hunt Fuzzy Aperture Encoder 2";
            Long[115] = "Main Step Gearing";
            Long[116] = "Load Encoder Speed Limit";
            Long[117] = "Run Time Error";
            Long[118] = "Ambient Temperature";
            Long[119] = "Ir Calibration Factor";
            Long[120] = "Is Calibration Factor";
            Long[121] = "Part Identifier";
            Long[122] = "Commutation Mask";
            Long[123] = "Commutation Factor";
            Long[124] = "Analog Input Calibration Factor";
            Long[125] = "Analog Input Factory Offset";
            Long[126] = "Fan On Temperature";
            // Short and Config write "Bus Current" as "Ib". Index 127 becomes "Ib TC", 128 "Ib
            // Shutdown Limit", 131 "Ib Level, Peak" in Short and "Ib Level Peak" in Config, and
            // 147 "Ib RMS Shutdown Limit". Code that pairs a Long name with its short form has to
            // apply this substitution before comparing words.
            Long[127] = "Bus Current Time Constant";
            Long[128] = "Bus Current Shutdown Limit";
            Long[129] = "Phase Over-Current Limit";
            Long[130] = "Bus Current Level";
            Long[131] = "Bus Current Level, Peak";
            Long[132] = "Ir/Is Testpoint Filter";
            Long[133] = "Bus Voltage Offset";
            Long[134] = "Bus Voltage Calibration Adjustment";
            Long[135] = "Minimum Bus Voltage";
            Long[136] = "Regen On Voltage";
            Long[137] = "Regen Off Voltage";
            Long[138] = "Regen Power Maximum";
            Long[139] = "Regen Power Time Constant";
            Long[140] = "Regen Dump Power Maximum";
            Long[141] = "Bus Current Offset";
            Long[142] = "Bus Current Calibration Adjustment";
            Long[143] = "Over Temperature Warning Point";
            Long[144] = "Over Temperature Shutdown Point";
            Long[145] = "Fan Slow Warning Speed";
            Long[146] = "Fan Fault Warning Speed";
            Long[147] = "Bus Current RMS Shutdown Limit";
            Long[148] = "Shutdown Register Details";
            Long[149] = "Output Register";
            Long[150] = "Input Register";
            Long[151] = "Fan Speed";
            Long[152] = "AC Phase Frequency";
            Long[153] = "RMS 3 Phase Limit";
            Long[154] = "Current Offset Inhibit Voltage";
            Long[155] = "AC Phase Monitoring Filter";
            Long[156] = "Km Factor";
            Long[157] = "Minimum Motor Resistance";
            Long[158] = "Anti-Hunt Holdoff";
            Long[159] = "Acceleration Limit";
            Long[160] = "Deceleration Limit";
            Long[161] = "Velocity Limit";
            Long[162] = "Head Distance";
            Long[163] = "Tail Distance";
            Long[164] = "Head/Tail Velocity Limit";
            Long[165] = "Position, Motor's Index";
            Long[166] = "Position, Load's Index";
            Long[167] = "Servo TSPD Measurement";
            Long[168] = "Tuning Configuration Register";
            Long[169] = "Feature Configuration Register";
            Long[170] = "Hardware Configuration Register";
            Long[171] = "Application Configuration Register";
            Long[172] = "Part Number";
            Long[173] = "EE Version";
            Long[174] = "ROM Update Acknowledgment";
            Long[175] = "Alert Register";
            Long[176] = "Warning Real-Time Register";
            Long[177] = "Warning Mask";
            Long[178] = "Warning Accumulating Register";
            Long[179] = "Software Status Accumulating Register";
            Long[180] = "Status Accumulating Register";
            Long[181] = "Status Real-Time Register";
            Long[182] = "Status/Attention Mask";
            Long[183] = "Powered-On Time";
            Long[184] = "Alert Mask";
            Long[185] = "Status/Attention Rise Register";
            Long[186] = "Stop Type";
            Long[187] = "Watchdog Time Constant";
            Long[188] = "IEX Status Register";
            // Long marks the clear-on-read behaviour in parentheses. Short holds the marker for
            // 189 and 190, while Config keeps the words without parentheses: "IEX Glitch Count
            // Clear On Read" and "IEX Glitch Count Peak Clear On Read".
            Long[189] = "IEX Glitch Count (Clear On Read)";
            Long[190] = "IEX Glitch Count, Peak (Clear On Read)";
            Long[191] = "IEX Input Register";
            Long[192] = "IEX Input Rise Register";
            Long[193] = "IEX Input Fall Register";
            // Indices 194 and 195 hold identical text in Long, Short and Config, so no array tells
            // them apart by name. A list built from any of the arrays shows two equal rows, and a
            // reverse lookup returns 194. Index 196, the fall-register mask, is distinct.
            Long[194] = "IEX Input Rise Register Mask";
            Long[195] = "IEX Input Rise Register Mask";
            Long[196] = "IEX Input Fall Register Mask";
            Long[197] = "IEX Glitch Limit";
            Long[198] = "IEX Output Register";
            Long[199] = "IEX User Output Register";
            Long[200] = "IEX Stop Output Register";
            // Short and Config drop "Mode" and shorten the current names, so 201 to 203 become
            // "Stepper Run Current", "Stepper Idle Current" and "Stepper Accel Current". Index 204
            // has only a Long name.
            Long[201] = "Stepper Mode Running Current";
            Long[202] = "Stepper Mode Idle Current";
            Long[203] = "Stepper Mode Accelerating Current";
            Long[204] = "Stepper Microsteps/Turn";
            Long[205] = "Maximum Velocity For Current RASâ„¢";
            Long[206] = "Stepper Torque Foldback Time Constant";
            Long[207] = "Command Tuning Register";
            Long[208] = "PLA Output Register";
            // Indices 209 to 212 show the three spellings of a grouped name. Long has "Command
            // Tuning: Attack", Short has "Cmd Tuning: Attack" with the colon, and Config has "Cmd
            // Tuning Attack" without it. A match across arrays must allow for both the
            // abbreviation and the lost colon.
            Long[209] = "Command Tuning: Attack";
            Long[210] = "Command Tuning: g-Stopâ„¢";
            Long[211] = "Command Tuning: Mode";
            Long[212] = "Command Tuning: Delay";
            Long[213] = "Jog Velocity Limit";
            Long[214] = "Jog Acceleration Limit";
            Long[215] = "Coupling Error";
            Long[216] = "Tracking Error";
            Long[217] = "A After Start Trigger Distance";
            Long[218] = "B Before End Trigger Distance";
            Long[219] = "At Position Trigger Location";
            Long[220] = "Mag-Align Angle Tolerance";
            Long[221] = "Mag-Align Torque Rampup Time";
            Long[222] = "Mag-Align Angle Sweep Time";
            Long[223] = "Mag-Align Settling Time";
            Long[224] = "Upper Software Position Limit";
            Long[225] = "Lower Software Position Limit";
            Long[226] = "Anti-Hunt Gain";
            Long[227] = "Move Dwell Time";
            // For 228 to 237, Short removes the "Compensator:" prefix, and Config also drops the
            // word "Gain" and the brackets. Index 228 therefore reads "Gain [K-Zero]" in Short and
            // "K-Zero" in Config. At 232 to 235, Config turns the parenthesized "(AutoTune)" into
            // a plain trailing word.
            Long[228] = "Compensator: Gain [K-Zero]";
            Long[229] = "Compensator: Gain [I-Zero]";
            Long[230] = "Compensator: Target Window";
            Long[231] = "Compensator: Stability Window";
            Long[232] = "Compensator: Kp Normal (AutoTune)";
            Long[233] = "Compensator: Kp Soft (AutoTune)";
            Long[234] = "Compensator: Ki Normal (AutoTune)";
            Long[235] = "Compensator: Ki Soft (AutoTune)";
            Long[236] = "Compensator: K-Out";
            Long[237] = "Compensator: I-Out";
            Long[238] = "Ramp To Speed Torque Limit";
            Long[239] = "Ramp To Speed Target Velocity 0";
            Long[240] = "Ramp To Speed Target Velocity 1";
            Long[241] = "Ramp To Speed Target Velocity 2";
            Long[242] = "Ramp To Speed Target Velocity 3";
            // Indices 243 and 244 differ only in the direction given in parentheses. Short holds
            // the marker for both, while Config keeps the direction as a plain word: "Manual
            // Velocity Max CW" and "Manual Velocity Max CCW".
            Long[243] = "Manual Velocity Max (CW)";
            Long[244] = "Manual Velocity Max (CCW)";
            Long[245] = "Manual Velocity Increment";
            Long[246] = "Homing Speed";
            // Absolute positions are split across two ranges: positions 0 to 3 sit at 247 to 250,
            // and 4 to 15 at 478 to 489. The index for position n is 247 + n when n is 3 or less
            // and 474 + n otherwise. For example, n = 9 gives 474 + 9 = 483, which holds "Absolute
            // Position 9". Short and Config hold the marker throughout both ranges.
            Long[247] = "Absolute Position 0";
            Long[248] = "Absolute Position 1";
            Long[249] = "Absolute Position 2";
            Long[250] = "Absolute Position 3";
            Long[251] = "Spin On Power Ui Velocity";
            Long[252] = "Move To Switch Minimum Distance Between Switches";
            Long[253] = "Dynamic Braking Stop Qualify Time";
            // All four velocity-follow entries, 254 to 257, have Config names. Short names only
            // 255 and 256, the minimum and maximum frequency, and holds the marker for 254 and
            // 257.
            Long[254] = "Velocity Follow: Deadband";
            Long[255] = "Velocity Follow: Minimum Frequency";
            Long[256] = "Velocity Follow: Maximum Frequency";
            Long[257] = "Velocity Follow: Max Speed";
            Long[258] = "Homing Offset";
            Long[259] = "Torque Follow: Torque Maximum";
            Long[260] = "Torque Follow: Over Speed Time Constant";
            Long[261] = "Torque Follow: Torque Filter Time Constant";
            Long[262] = "Enable Input Filter Time Constant";
            Long[263] = "Enable Pulse Filter Time Constant";
            Long[264] = "Input B Filter Time Constant";
            Long[265] = "Input Stimulator";
            Long[266] = "HLFB Max Speed";
            Long[267] = "Position Resolution";
            Long[268] = "Base Unit";
            Long[269] = "1.65V Testpoint";
            Long[270] = "Auxiliary Supply";
            // Incremental distances 0 to 3 sit at 271 to 274, but their velocity and acceleration
            // limits are numbered 1 to 3. They sit at 493 + n and 496 + n, so limit 2 is at 495
            // for velocity and 498 for acceleration. Only the acceleration limits have Short and
            // Config names.
            Long[271] = "Incremental Distance 0";
            Long[272] = "Incremental Distance 1";
            Long[273] = "Incremental Distance 2";
            Long[274] = "Incremental Distance 3";
            Long[275] = "Inductance Reading Time";
            Long[276] = "Inductance Setup Time";
            Long[277] = "Inductance Target";
            Long[278] = "Initial RMS Level";
            Long[279] = "Bus Voltage Maximum";
            Long[280] = "HLFB Duty Cycle Now";
            Long[281] = "PWM Input Frequency Override";
            Long[282] = "PWM Input Duty Percent Override";
            Long[283] = "Step & Direction Velocity Adjustment";
            Long[284] = "Step & Direction One-Time Adjustment";
            Long[285] = "Set Flags";
            Long[286] = "Runtime Option Flags";
            Long[287] = "Clamping Foldback Torque";
            Long[288] = "Clamping Relax Time Constant";
            Long[289] = "AutoTune: Stroke Minimum";
            Long[290] = "AutoTune: Stroke Maximum";
            Long[291] = "AutoTune: Maximum Velocity";
            Long[292] = "AutoTune: Maximum Acceleration";
            Long[293] = "AutoTune: Maximum Torque";
            Long[294] = "AutoTune: Maximum Voltage";
            // In Config, indices 295 to 298 keep only the symbol: "Kp-Zero", "Kp-Out", "Ki-Zero"
            // and "Ki-Out". These differ from "K-Zero" and "K-Out" at 228 and 236 by a single
            // letter, so matching must be exact rather than by similarity.
            Long[295] = "Compensator: Positional Gain [Kp-Zero]";
            Long[296] = "Compensator: Positional Gain [Kp-Out]";
            Long[297] = "Compensator: Integral Gain [Ki-Zero]";
            Long[298] = "Compensator: Integral Gain [Ki-Out]";
            // The AutoTune motor and nominal constants at 299 and 300 have Config names but only
            // the marker in Short. This differs from the AutoTune limits at 289 to 294, which are
            // named in both.
            Long[299] = "AutoTune: Motor Kt";
            Long[300] = "AutoTune: Nominal Kv";
            // The torque tuning table takes twenty consecutive slots: Kii(n) at 301 + n and Kip(n)
            // at 311 + n, for n from 0 to 9. Kip(4) is therefore at 311 + 4 = 315. Short keeps the
            // parenthesized form, "Kii(0)", and Config drops the parentheses, "Kii0".
            Long[301] = "Torque Tuning Table Kii(0)";
            Long[302] = "Torque Tuning Table Kii(1)";
            Long[303] = "Torque Tuning Table Kii(2)";
            Long[304] = "Torque Tuning Table Kii(3)";
            Long[305] = "Torque Tuning Table Kii(4)";
            Long[306] = "Torque Tuning Table Kii(5)";
            Long[307] = "Torque Tuning Table Kii(6)";
            Long[308] = "Torque Tuning Table Kii(7)";
            Long[309] = "Torque Tuning Table Kii(8)";
            Long[310] = "Torque Tuning Table Kii(9)";
            Long[311] = "Torque Tuning Table Kip(0)";
            Long[312] = "Torque Tuning Table Kip(1)";
            Long[313] = "Torque Tuning Table Kip(2)";
            Long[314] = "Torque Tuning Table Kip(3)";
            Long[315] = "Torque Tuning Table Kip(4)";
            Long[316] = "Torque Tuning Table Kip(5)";
            Long[317] = "Torque Tuning Table Kip(6)";
            Long[318] = "Torque Tuning Table Kip(7)";
            Long[319] = "Torque Tuning Table Kip(8)";
            Long[320] = "Torque Tuning Table Kip(9)";
            Long[321] = "Dynamic Braking Stop Qualify Speed";
            Long[322] = "Alternate Speed Limit";
            Long[323] = "Inductance Start Voltage";
            Long[324] = "PWM Input Command";
            Long[325] = "PWM Input Frequency";
            Long[326] = "PWM Input Duty";
            // R(n) sits at 327 + n for n from 0 to 9, so R(7) is at 334. Short holds the marker
            // for all ten, while Config writes them as "R0" to "R9" without parentheses.
            Long[327] = "R(0)";
            Long[328] = "R(1)";
            Long[329] = "R(2)";
            Long[330] = "R(3)";
            Long[331] = "R(4)";
            Long[332] = "R(5)";
            Long[333] = "R(6)";
            Long[334] = "R(7)";
            Long[335] = "R(8)";
            Long[336] = "R(9)";
            Long[337] = "Input A Filter Time Constant";
            // Indices 338 and 339 have the marker in Short. Config keeps the input letter as a
            // trailing phrase without parentheses, as in "CW Velocity Limit Input A".
            Long[338] = "CW Velocity Limit (Input A)";
            Long[339] = "CCW Velocity Limit (Input B)";
            Long[340] = "Maximum Step Input Rate";
            // Index 341 repeats the Long text of index 24, and 342 repeats 25. Code that has to
            // choose between such pairs must work from the number, because the label alone
            // resolves to the lower index.
            Long[341] = "RMS Shutdown Limit";
            Long[342] = "Maximum Time @ 3x RMS Current Limit";
            Long[343] = "Maximum Allowed Travel From Home";
            // Index 344 and index 656 both read "Homing Acceleration" in Long and "Homing Accel"
            // in Short and Config, so a homing list shows the same label twice. Index 346, the
            // matching deceleration, has no twin.
            Long[344] = "Homing Acceleration";
            Long[345] = "Hard Stop Delay Time";
            Long[346] = "Homing Deceleration";
            Long[347] = "Maximum Possible Travel Into Switch";
            Long[348] = "Stopping Delay From RASâ„¢";
            // The fine-tuning entries 349 to 352 hold the marker in Short. Config names them with
            // the colon removed, as in "Fine Tuning Kp Gain Factor".
            Long[349] = "Fine Tuning: Kp Gain Factor";
            Long[350] = "Fine Tuning: Kp-Zero Gain Factor";
            Long[351] = "Fine Tuning: Ki Gain Factor";
            Long[352] = "Fine Tuning: Slider Position";
            Long[353] = "Burst Mode Minimum Input Frequency";
            Long[354] = "Compensator: Kr";
            Long[355] = "Knob Target Velocity";
            // Index 356 has a Config name, "Torque Follow Max Speed", but only the marker in
            // Short. The other torque-follow entries at 259 to 261 are named in both arrays.
            Long[356] = "Torque Follow: Max Speed";
            Long[357] = "Anti-Hunt Filter Time Constant";
            Long[358] = "Valid Operational Modes";
            Long[359] = "Bus Voltage @ Enable";
            Long[360] = "Knob Speed Limit";
            Long[361] = "Autoras Setting";
            Long[362] = "Accuracy Enhancement Amplitude";
            Long[363] = "Accuracy Enhancement Phase";
            Long[364] = "Mechanical Position";
            Long[365] = "Spin On Power Target Velocity";
            Long[366] = "Hard Stop Alternate Homing Torque Threshold";
            Long[367] = "Velocity, Measured (Filtered)";
            Long[368] = "Index Count";
            Long[369] = "Inertia";
            Long[370] = "Static Friction";
            Long[371] = "Viscous Friction";
            Long[372] = "In-Range Velocity Window";
            Long[373] = "Kip Adjustment";
            Long[374] = "Kii Adjustment";
            // The six effective-gain entries at 375 to 380 hold the marker in both Short and
            // Config. The adjustments at 373 and 374, just before them, are named in both.
            Long[375] = "Effective Kp-Zero";
            Long[376] = "Effective Kp-Out";
            Long[377] = "Effective Ki-Zero";
            Long[378] = "Effective Ki-Out";
            Long[379] = "Effective Kip";
            Long[380] = "Effective Kii";
            Long[381] = "Voltage Mode Command";
            Long[382] = "Startup Maximum Motion";
            Long[383] = "Inductance Verify Maximum Motion";
            Long[384] = "Inductance Verify Minimum Motion";
            Long[385] = "Inductance Verify Torque Time";
            Long[386] = "Inductance Verify Ramp Time";
            Long[387] = "Power Up Holdoff Time";
            Long[388] = "User Description";
            Long[389] = "Foldback Configuration Register";
            // Within the XPS range 390 to 409, Short and Config name only 398, 399 and 401 to 404;
            // every other index there holds the marker. Both arrays shorten "Attention" to "Attn"
            // at 398 and 399.
            Long[390] = "XPS Output Source";
            Long[391] = "XPS Invert Input";
            Long[392] = "XPS Invert Outputs";
            Long[393] = "XPS Feature Enable";
            Long[394] = "XPS Feature Capture";
            Long[395] = "XPS Feature Trigger";
            Long[396] = "XPS Feature Node Stop";
            Long[397] = "XPS Feature Reset Timer";
            Long[398] = "XPS Feature Attention 0";
            Long[399] = "XPS Feature Attention 1";
            Long[400] = "XPS Feature At Home";
            // The XPS torque-foldback and limit features at 401 to 404 use the sign substitution.
            // Index 403 therefore reads "XPS Feature In + Limit" in both short arrays.
            Long[401] = "XPS Feature Positive Torque Foldback";
            Long[402] = "XPS Feature Negative Torque Foldback";
            Long[403] = "XPS Feature In Positive Limit";
            Long[404] = "XPS Feature In Negative Limit";
            Long[405] = "XPS Input Source";
            Long[406] = "XPS User Input";
            Long[407] = "XPS User Output";
            Long[408] = "XPS Status Input";
            Long[409] = "XPS MUX Input";
            Long[410] = "Delay Disable";
            // Short keeps the parenthesized qualifier, "Attn Mask (Driver Use Only)", and Config
            // drops the parentheses, "Attn Mask Driver Use Only". Both arrays replace "Attention"
            // with "Attn", as at 182, 185, 398 and 399.
            Long[411] = "Attention Mask (Driver Use Only)";
            Long[412] = "Group Shutdown Mask";
            Long[413] = "Input Actions";
            Long[414] = "Software Position Limit 1";
            Long[415] = "Software Position Limit 2";
            // Only Config names the position captures at 416 and 417, removing the comma before
            // the input letter; Short holds the marker.
            Long[416] = "High-Speed Position Capture, Input A";
            Long[417] = "Position Capture, Input B";
            // Index 418 and index 456 hold the same text in all three arrays, so two different
            // indices display as "Minimum Operating Voltage" in Long and "Min Operating Voltage"
            // in the short arrays. Only the number distinguishes them.
            Long[418] = "Minimum Operating Voltage";
            Long[419] = "Auxiliary Supply 1";
            Long[420] = "VRS Full Off";
            Long[421] = "VRS Torque Filter Time Constant";
            Long[422] = "VRS Full On";
            Long[423] = "Under Temperatue Trip Point";
            Long[424] = "Encoder Temperatue";
            Long[425] = "Stator Temperatue";
            Long[426] = "Stator Over Temperatue Shutdown";
            Long[427] = "Stator Over Temperatue Warning";
            Long[428] = "Power Status Register";
            Long[429] = "Vector Drift Limit";
            Long[430] = "Phase Board Serial Number";
            Long[431] = "Phase Board Revision";
            Long[432] = "Phase Board Detection";
            Long[433] = "Drive Temperature";
            Long[434] = "Alerts Accumulating Register";
            Long[435] = "Acceleration Alert Trip";
            Long[436] = "Application Configuration Register 1";
            Long[437] = "Input A PWM Command";
            Long[438] = "Input A PWM Frequency";
            Long[439] = "Input A PWM Duty Cycle";
            // Short and Config write "Alternate" as "Alt". Index 440 becomes "Alt Torque Limit",
            // 445 "Alt Torque TC", 322 "Alt Speed Limit" and 535 "Alt Name Server".
            Long[440] = "Alternate Torque Limit";
            // The four asymmetric torque limits carry two-digit suffixes from 00 to 11, and the
            // index is 441 plus the suffix read as a binary number. Suffix "10" is 2, which gives
            // 443, and "11" is 3, which gives 444. None of them has a Short or Config name.
            Long[441] = "Asymmetric Torque Limit 00";
            Long[442] = "Asymmetric Torque Limit 01";
            Long[443] = "Asymmetric Torque Limit 10";
            Long[444] = "Asymmetric Torque Limit 11";
            Long[445] = "Alternate Torque Time Constant";
            Long[446] = "Dual PWM Mode Maximum Velocity";
            Long[447] = "RMS Shutdown Slow Limit";
            Long[448] = "Maximum Time @ 3x RMS Current Slow Limit";
            Long[449] = "RMS Slow Level";
            Long[450] = "Bus Voltage Maximum Adjustment Rate";
            Long[451] = "Soft Start PWM Frequency";
            Long[452] = "Input A Sw Command Override";
            Long[453] = "Dual PWM Controller Input A Duty Out";
            Long[454] = "Position Recovery Velocity";
            Long[455] = "Position Recovery Acceleration";
            Long[456] = "Minimum Operating Voltage";
            // Long marks 457 and 459 as unused in parentheses, and Short holds the marker for
            // both. Config instead keeps the word "Unused" at the end of the name, so a test of
            // Config for the asterisk does not treat these two as unused.
            Long[457] = "Power Event Shutdown Mask (Unused)";
            Long[458] = "AC Loss Exception Time Constant";
            Long[459] = "AC Phase Loss Exception Time (Unused)";
            Long[460] = "Bus Current RMS Slow Time Constant";
            Long[461] = "User Maximum Temperatue";
            Long[462] = "Event Shutdown Mask";
            Long[463] = "AC Wiring Error Exception Time";
            Long[464] = "Bus Current Shutdown Limit (User)";
            Long[465] = "Index Detection Speed Limit";
            Long[466] = "RMS Stopped Scale Factor";
            Long[467] = "RMS Stopped Speed";
            // The precision homing entries 468 and 469 have Config names only, with the colon
            // after "Precision Homing" removed.
            Long[468] = "Precision Homing: Index Home Target";
            Long[469] = "Precision Homing: Index Home Last";
            // The zone foldback group 470 to 476 is named in Short and Config with the sign
            // substitution, as in "Zone Foldback + Posn A" at 472. Index 477, the zone tracking
            // error limit, has only its Long name.
            Long[470] = "Zone Foldback Positive Torque";
            Long[471] = "Zone Foldback Negative Torque";
            Long[472] = "Zone Foldback Positive Posn A";
            Long[473] = "Zone Foldback Positive Posn B";
            Long[474] = "Zone Foldback Negative Posn A";
            Long[475] = "Zone Foldback Negative Posn B";
            Long[476] = "Zone Foldback Time Constant";
            Long[477] = "Zone Tracking Error Limit";
            Long[478] = "Absolute Position 4";
            Long[479] = "Absolute Position 5";
            Long[480] = "Absolute Position 6";
            Long[481] = "Absolute Position 7";
            Long[482] = "Absolute Position 8";
            Long[483] = "Absolute Position 9";
            Long[484] = "Absolute Position 10";
            Long[485] = "Absolute Position 11";
            Long[486] = "Absolute Position 12";
            Long[487] = "Absolute Position 13";
            Long[488] = "Absolute Position 14";
            Long[489] = "Absolute Position 15";
            Long[490] = "Absolute Position Index";
            Long[491] = "Position Following Deadband";
            Long[492] = "Position Following Jerk Limit";
            Long[493] = "Position Following Input Filter";
            Long[494] = "Incremental Distance Velocity Limit 1";
            Long[495] = "Incremental Distance Velocity Limit 2";
            Long[496] = "Incremental Distance Velocity Limit 3";
            Long[497] = "Incremental Distance Acceleration Limit 1";
            Long[498] = "Incremental Distance Acceleration Limit 2";
            Long[499] = "Incremental Distance Acceleration Limit 3";
            // The Move To Switch entries 500 and 509 have Config names with the colon removed and
            // only the marker in Short. With the colon gone, Config reads "Move To Switch Switch
            // Count", with the word repeated.
            Long[500] = "Move To Switch: Switch Count";
            Long[501] = "Monitor1 Amplitude";
            Long[502] = "Monitor1 Variable";
            Long[503] = "Monitor1 Filter";
            Long[504] = "Shipout Version";
            Long[505] = "Encoder Heater Duty Cycle";
            Long[506] = "D-Current Heater Power Factor";
            Long[507] = "D-Current Heater Max Travel";
            Long[508] = "Shaft Home Target";
            Long[509] = "Move To Switch: Distance Into Switch";
            Long[510] = "Physical Home Clearance";
            Long[511] = "MicroLoop Connected Motor Status Register";
            Long[512] = "MicroLoop Calculated Phase Resistance";
            Long[513] = "MicroLoop Recommended Speed Limit";
            Long[514] = "Move Options";
            Long[515] = "User Specified Motor Name";
            Long[516] = "Motor Firmware Version";
            Long[517] = "Motor Filename";
            Long[518] = "I/O Testpoint 1";
            Long[519] = "Input Configuration Register";
            Long[520] = "Distance To RMS Shutdown";
            Long[521] = "Internal Controlword Override";
            Long[522] = "Internal Operation Mode Override";
            Long[523] = "Current EtherCAT State";
            Long[524] = "Torque Limit Application Display";
            Long[525] = "Positive Torque Limit Application Display";
            Long[526] = "Negative Torque Limit Application Display";
            Long[527] = "Internal Statusword Override";
            Long[528] = "Home Sensor Inverted Application Display";
            Long[529] = "User Speed Limit";
            Long[530] = "Overspeed Shutdown Holdoff Time";
            // The network settings at 531 to 538 hold the marker in Short and Config, except 535,
            // "Alt Name Server". Its siblings at 534, 536 and 537 are named only in Long.
            Long[531] = "IP Address";
            Long[532] = "Network Mask";
            Long[533] = "Gateway Address";
            Long[534] = "Name Server";
            Long[535] = "Alternate Name Server";
            Long[536] = "Domain Name";
            Long[537] = "Host Name";
            Long[538] = "MAC Address";
            Long[539] = "Homing Method";
            // The slow homing target speed at 540 and the fast one at 657 are far apart in the
            // numbering. Config names both, "Target Homing Speed Slow" and "Target Homing Speed
            // Fast", while Short holds the marker for both.
            Long[540] = "Target Homing Speed, Slow";
            Long[541] = "In-Range Velocity Window Time Constant";
            Long[542] = "In-Range Position Window Time Constant";
            // Short and Config write "Operation Mode" as "OP Mode". Index 543 becomes "Current OP
            // Mode", 544 "Requested OP Mode" and 522 "Internal OP Mode Override".
            Long[543] = "Current Operation Mode";
            Long[544] = "Requested Operation Mode";
            Long[545] = "Positive Torque Limit";
            Long[546] = "Negative Torque Limit";
            Long[547] = "Torque Ramp Limit";
            Long[548] = "Controlword";
            Long[549] = "Statusword";
            Long[550] = "Following Error Window Time Constant";
            Long[551] = "Deceleration Limit For Stopping";
            // Short and Config merge "Profiled Move", "Profiled Position Move" and "Profiled
            // Torque Move" into one "Profile Move" prefix. In Short, 554 reads "Profile Move:
            // Target Position" and 556 "Profile Move: Target Torque", so the move type is visible
            // only in Long.
            Long[552] = "Profiled Move: Target Deceleration";
            Long[553] = "Profiled Move: Target Acceleration";
            Long[554] = "Profiled Position Move: Target Position";
            Long[555] = "Profiled Move: Target Velocity";
            Long[556] = "Profiled Torque Move: Target Torque";
            Long[557] = "Homing Position Adjustment/Offset";
            Long[558] = "Using DHCP";
            Long[559] = "Behavior On Fault";
            Long[560] = "Behavior On Connection Loss";
            Long[561] = "Behavior On Halt Command";
            Long[562] = "Behavior On Disable Command";
            // The last-executed copies at 563 to 566 end in "(Last)" in Short and "Last" in
            // Config. Without that word they would match 554, 555, 553 and 552, so code that
            // strips qualifiers from labels must keep it.
            Long[563] = "Profiled Position Move: Target Position (Last Executed)";
            Long[564] = "Profiled Position Move: Target Velocity (Last Executed)";
            Long[565] = "Profiled Position Move: Target Acceleration (Last Executed)";
            Long[566] = "Profiled Position Move: Target Deceleration (Last Executed)";
            // The touch probe entries 567 to 572 are named in both short arrays, with edges
            // written as "+ Edge" and "- Edge". Index 570 is "Touch Probe: + Edge Count" in Short
            // and "Touch Probe + Edge Count" in Config.
            Long[567] = "Touch Probe: Configuration Register";
            Long[568] = "Touch Probe: Status Register";
            Long[569] = "Touch Probe: Positive Edge Position Capture";
            Long[570] = "Touch Probe: Positive Edge Count";
            Long[571] = "Touch Probe: Negative Edge Position Capture";
            Long[572] = "Touch Probe: Negative Edge Count";
            Long[573] = "Internal Assembly Override";
            // Short and Config shorten "Encapsulation" to "Encap" here and "Refinement" to
            // "Refine" at 575, 576, 579 and 580. The Mag-Align sweep distances at 581 and 582 drop
            // "Vector" and "Distance", giving "Mag-Align Sweep, Stepper" in Short.
            Long[574] = "Encapsulation Inactivity Timeout";
            Long[575] = "Index Refinement Vector Adjustment";
            Long[576] = "D-Current Refinement Vector Adjustment";
            Long[577] = "Mag-Align Vector Sweep Velocity";
            Long[578] = "Mag-Align Tolerance";
            Long[579] = "D-Current Refinement RMS Headroom";
            Long[580] = "D-Current Refinement Ramp-Up Time";
            Long[581] = "Mag-Align Vector Sweep Distance, Stepper";
            Long[582] = "Mag-Align Vector Sweep Distance, Servo";
            Long[583] = "Set/Get Parameter Number In";
            Long[584] = "Set/Get Parameter Value In";
            Long[585] = "Set/Get Parameter Number Out";
            Long[586] = "Set/Get Parameter Value Out";
            Long[587] = "Status Register";
            Long[588] = "PWM Output Frequency Selection";
            Long[589] = "Enable LLDP";
            Long[590] = "LLDP Message Interval";
            Long[591] = "LLDP Hold Time";
            // The per-point I/O groups that follow use fixed strides. The digital input filter
            // time for point n, with n from 0 to 12, sits at 593 + n, so point 12 is at 605. Every
            // slot from 593 to 650 holds the marker in Short and Config, so only Long names these
            // points.
            Long[592] = "Digital Input Value Register";
            Long[593] = "I/O 00 Digital Input Filter Time";
            Long[594] = "I/O 01 Digital Input Filter Time";
            Long[595] = "I/O 02 Digital Input Filter Time";
            Long[596] = "I/O 03 Digital Input Filter Time";
            Long[597] = "I/O 04 Digital Input Filter Time";
            Long[598] = "I/O 05 Digital Input Filter Time";
            Long[599] = "I/O 06 Digital Input Filter Time";
            Long[600] = "I/O 07 Digital Input Filter Time";
            Long[601] = "I/O 08 Digital Input Filter Time";
            Long[602] = "I/O 09 Digital Input Filter Time";
            Long[603] = "I/O 10 Digital Input Filter Time";
            Long[604] = "I/O 11 Digital Input Filter Time";
            Long[605] = "I/O 12 Digital Input Filter Time";
            Long[606] = "Digital Output Value";
            // PWM output values cover points 0 to 11 only, at 607 + n, so point 11 is at 618.
            // Point 12 has no PWM entry; its analog output value sits at 645 instead.
            Long[607] = "I/O 00 PWM Output Value";
            Long[608] = "I/O 01 PWM Output Value";
            Long[609] = "I/O 02 PWM Output Value";
            Long[610] = "I/O 03 PWM Output Value";
            Long[611] = "I/O 04 PWM Output Value";
            Long[612] = "I/O 05 PWM Output Value";
            Long[613] = "I/O 06 PWM Output Value";
            Long[614] = "I/O 07 PWM Output Value";
            Long[615] = "I/O 08 PWM Output Value";
            Long[616] = "I/O 09 PWM Output Value";
            Long[617] = "I/O 10 PWM Output Value";
            Long[618] = "I/O 11 PWM Output Value";
            // Analog input values sit at 619 + n and analog input filter times at 632 + n, both
            // for points 0 to 12. Point 5's filter time is at 632 + 5 = 637.
            Long[619] = "I/O 00 Analog Input Value";
            Long[620] = "I/O 01 Analog Input Value";
            Long[621] = "I/O 02 Analog Input Value";
            Long[622] = "I/O 03 Analog Input Value";
            Long[623] = "I/O 04 Analog Input Value";
            Long[624] = "I/O 05 Analog Input Value";
            Long[625] = "I/O 06 Analog Input Value";
            Long[626] = "I/O 07 Analog Input Value";
            Long[627] = "I/O 08 Analog Input Value";
            Long[628] = "I/O 09 Analog Input Value";
            Long[629] = "I/O 10 Analog Input Value";
            Long[630] = "I/O 11 Analog Input Value";
            Long[631] = "I/O 12 Analog Input Value";
            Long[632] = "I/O 00 Analog Input Filter Time";
            Long[633] = "I/O 01 Analog Input Filter Time";
            Long[634] = "I/O 02 Analog Input Filter Time";
            Long[635] = "I/O 03 Analog Input Filter Time";
            Long[636] = "I/O 04 Analog Input Filter Time";
            Long[637] = "I/O 05 Analog Input Filter Time";
            Long[638] = "I/O 06 Analog Input Filter Time";
            Long[639] = "I/O 07 Analog Input Filter Time";
            Long[640] = "I/O 08 Analog Input Filter Time";
            Long[641] = "I/O 09 Analog Input Filter Time";
            Long[642] = "I/O 10 Analog Input Filter Time";
            Long[643] = "I/O 11 Analog Input Filter Time";
            Long[644] = "I/O 12 Analog Input Filter Time";
            Long[645] = "I/O 12 Analog Output Value";
            // Indices 646 and 655 carry the same Long text and the marker in Short and Config.
            // Giving one of them a meaning means changing its entry in all three arrays together,
            // so that Long[i], Short[i] and Config[i] still describe one parameter.
            Long[646] = "Unused - Free To Grab";
            // Per-motor entries for M0 to M3 are laid out with the motor number as the offset:
            // statusword at 647 + m and I/O configuration register at 651 + m, so M3's
            // configuration register is 654. Only the configuration registers have Short and
            // Config names.
            Long[647] = "M0 Statusword";
            Long[648] = "M1 Statusword";
            Long[649] = "M2 Statusword";
            Long[650] = "M3 Statusword";
            Long[651] = "M0 I/O Configuration Register";
            Long[652] = "M1 I/O Configuration Register";
            Long[653] = "M2 I/O Configuration Register";
            Long[654] = "M3 I/O Configuration Register";
            Long[655] = "Unused - Free To Grab";
            Long[656] = "Homing Acceleration";
            Long[657] = "Target Homing Speed, Fast";
            // Four blocks of four follow: communication error info at 658 + m, receive packet
            // queue info at 662 + m, send packet queue info at 666 + m and serial error info at
            // 670 + m. M2's send packet queue info is at 666 + 2 = 668, and all sixteen are named
            // in the short arrays.
            Long[658] = "M0 Communication Error Info Register";
            Long[659] = "M1 Communication Error Info Register";
            Long[660] = "M2 Communication Error Info Register";
            Long[661] = "M3 Communication Error Info Register";
            Long[662] = "M0 Receive Packet Queue Info Register";
            Long[663] = "M1 Receive Packet Queue Info Register";
            Long[664] = "M2 Receive Packet Queue Info Register";
            Long[665] = "M3 Receive Packet Queue Info Register";
            Long[666] = "M0 Send Packet Queue Info Register";
            Long[667] = "M1 Send Packet Queue Info Register";
            Long[668] = "M2 Send Packet Queue Info Register";
            Long[669] = "M3 Send Packet Queue Info Register";
            Long[670] = "M0 Serial Error Info Register";
            Long[671] = "M1 Serial Error Info Register";
            Long[672] = "M2 Serial Error Info Register";
            Long[673] = "M3 Serial Error Info Register";
            Long[674] = "Packet Info Register";
            Long[675] = "CPU Cycles Per Interrupt";
            Long[676] = "ISR Overrun Counter";
            Long[677] = "Maximum ISR Cycle Time";
            Long[678] = "Minimum ISR Cycle Time";
            // Baud rates for M0 to M3 sit at 679 + m, followed by the target baud rate at 683 and
            // the average ISR cycle time at 684. Measured feedback periods follow at 685 + m. Only
            // the feedback periods have Short and Config names.
            Long[679] = "M0 Baud Rate";
            Long[680] = "M1 Baud Rate";
            Long[681] = "M2 Baud Rate";
            Long[682] = "M3 Baud Rate";
            Long[683] = "Target Baud Rate";
            Long[684] = "Average ISR Cycle Time";
            Long[685] = "M0 Measured Feedback Period";
            Long[686] = "M1 Measured Feedback Period";
            Long[687] = "M2 Measured Feedback Period";
            Long[688] = "M3 Measured Feedback Period";
            // Warning and error histories take two interleaved slots per motor: index = 689 + 2m +
            // k, where k = 0 is the warning history and k = 1 the error history. M3's error
            // history is at 689 + 6 + 1 = 696. None of them has a Short or Config name.
            Long[689] = "M0 Warning History";
            Long[690] = "M0 Error History";
            Long[691] = "M1 Warning History";
            Long[692] = "M1 Error History";
            Long[693] = "M2 Warning History";
            Long[694] = "M2 Error History";
            Long[695] = "M3 Warning History";
            Long[696] = "M3 Error History";
            Long[697] = "Device Id";
            // Soft limits also take two slots per motor, at 698 + 2m + k for limit k of 0 or 1.
            // M2's soft limit 1 is at 698 + 4 + 1 = 703. All eight hold the marker in Short and
            // Config.
            Long[698] = "M0 Soft Limit 0";
            Long[699] = "M0 Soft Limit 1";
            Long[700] = "M1 Soft Limit 0";
            Long[701] = "M1 Soft Limit 1";
            Long[702] = "M2 Soft Limit 0";
            Long[703] = "M2 Soft Limit 1";
            Long[704] = "M3 Soft Limit 0";
            Long[705] = "M3 Soft Limit 1";
            // Following settings take four slots per motor, at 706 + 4m + f, where f is 0 for
            // master axis, 1 for ratio numerator, 2 for ratio denominator and 3 for clutch
            // acceleration. M2's ratio denominator is at 706 + 8 + 2 = 716. Only f = 3 is named in
            // Short and Config, so those names fall every fourth slot: 709, 713, 717 and 721.
            Long[706] = "M0 Following Master Axis";
            Long[707] = "M0 Following Ratio Numerator";
            Long[708] = "M0 Following Ratio Denominator";
            Long[709] = "M0 Following Clutch Acceleration";
            Long[710] = "M1 Following Master Axis";
            Long[711] = "M1 Following Ratio Numerator";
            Long[712] = "M1 Following Ratio Denominator";
            Long[713] = "M1 Following Clutch Acceleration";
            Long[714] = "M2 Following Master Axis";
            Long[715] = "M2 Following Ratio Numerator";
            Long[716] = "M2 Following Ratio Denominator";
            Long[717] = "M2 Following Clutch Acceleration";
            Long[718] = "M3 Following Master Axis";
            Long[719] = "M3 Following Ratio Numerator";
            Long[720] = "M3 Following Ratio Denominator";
            Long[721] = "M3 Following Clutch Acceleration";
            // Short and Config name the maximum foreground time at 722 and the maximum slot jitter
            // at 724, but not the foreground update rate at 723 between them.
            Long[722] = "Maximum Foreground Time";
            Long[723] = "Foreground Update Rate";
            Long[724] = "Maximum Slot Jitter";
            // Short and Config write "Diagnostic" as "Diag", "Application" as "App", "Fragmented"
            // as "Frag" and "Counter" as "Count". Index 726 becomes "Diag Frag Packet Count" and
            // 733 "App Tx Buffer Overrun Count".
            Long[725] = "Diagnostic Bad Checksum Counter";
            Long[726] = "Diagnostic Fragmented Packet Counter";
            Long[727] = "Diagnostic Stray Packet Counter";
            Long[728] = "Diagnostic Buffer Overrun Counter";
            Long[729] = "Application Bad Checksum Counter";
            Long[730] = "Application Fragmented Packet Counter";
            Long[731] = "Application Stray Packet Counter";
            Long[732] = "Application Overrun Counter";
            Long[733] = "Application Tx Buffer Overrun Counter";
            Long[734] = "Application Rx Buffer Overrun Counter";
            // Slot cycle times for slots 0 to 3 sit at 735 + slot, followed by the slice cycle
            // time at 739 and the slice index at 740. All six hold the marker in Short and Config.
            Long[735] = "Slot 0 Cycle Time";
            Long[736] = "Slot 1 Cycle Time";
            Long[737] = "Slot 2 Cycle Time";
            Long[738] = "Slot 3 Cycle Time";
            Long[739] = "Slot Slice Cycle Time";
            Long[740] = "Slot Slice Index";
            // Short and Config replace the phrase "Requested Packet Interval" with "RPI" here. At
            // 806 to 809 they write "Measured I/O Packet Interval" as "I/O MPI", so 808 reads "Max
            // I/O MPI".
            Long[741] = "Motor Feedback Requested Packet Interval";
            Long[742] = "Application Rx FIFO Overrun Counter";
            Long[743] = "Application Rx FIFO Maximum";
            Long[744] = "Application Rx Buffer Maximum";
            Long[745] = "Application Tx Buffer Maximum";
            Long[746] = "Encoder Direction Toggle";
            // Channel utilization is kept per motor in two blocks, Tx at 747 + m and Rx at 751 +
            // m, so M1's Rx maximum is at 752. All eight are named in both short arrays.
            Long[747] = "M0 Tx Maximum Channel Utilization";
            Long[748] = "M1 Tx Maximum Channel Utilization";
            Long[749] = "M2 Tx Maximum Channel Utilization";
            Long[750] = "M3 Tx Maximum Channel Utilization";
            Long[751] = "M0 Rx Maximum Channel Utilization";
            Long[752] = "M1 Rx Maximum Channel Utilization";
            Long[753] = "M2 Rx Maximum Channel Utilization";
            Long[754] = "M3 Rx Maximum Channel Utilization";
            // Queue maximum sizes are kept per motor: high-priority receive at 755 + m,
            // low-priority receive at 759 + m and send at 763 + m. Config names the two receive
            // blocks without parentheses, as in "M0 Receive Queue Max Size High Priority". Short
            // holds the marker for all twelve, and Config holds it for the send block.
            Long[755] = "M0 Receive Queue Max Size (High Priority)";
            Long[756] = "M1 Receive Queue Max Size (High Priority)";
            Long[757] = "M2 Receive Queue Max Size (High Priority)";
            Long[758] = "M3 Receive Queue Max Size (High Priority)";
            Long[759] = "M0 Receive Queue Max Size (Low Priority)";
            Long[760] = "M1 Receive Queue Max Size (Low Priority)";
            Long[761] = "M2 Receive Queue Max Size (Low Priority)";
            Long[762] = "M3 Receive Queue Max Size (Low Priority)";
            Long[763] = "M0 Send Queue Max Size";
            Long[764] = "M1 Send Queue Max Size";
            Long[765] = "M2 Send Queue Max Size";
            Long[766] = "M3 Send Queue Max Size";
            Long[767] = "Keep Alive Timeout";
            Long[768] = "User Interpolation Period Time";
            Long[769] = "Config Mode Enabled";
            Long[770] = "Encoder Velocity Resolution";
            Long[771] = "Overloaded I/O Points";
            Long[772] = "Motor Error Recovery Status Register";
            // Error recovery packet counts are kept per motor, Rx at 773 + m and Tx at 777 + m, so
            // M3's Tx count is at 780. The recovery status register shared by all motors sits just
            // before, at 772.
            Long[773] = "M0 Error Recovery Packet Rx Count";
            Long[774] = "M1 Error Recovery Packet Rx Count";
            Long[775] = "M2 Error Recovery Packet Rx Count";
            Long[776] = "M3 Error Recovery Packet Rx Count";
            Long[777] = "M0 Error Recovery Packet Tx Count";
            Long[778] = "M1 Error Recovery Packet Tx Count";
            Long[779] = "M2 Error Recovery Packet Tx Count";
            Long[780] = "M3 Error Recovery Packet Tx Count";
            Long[781] = "Application Bad Sequence Counter";
            Long[782] = "Diagnostic Bad Sequence Counter";
            // The clear-on-read histories repeat the interleaved layout of the plain histories at
            // 783 + 2m + k. M1's error history here is at 783 + 2 + 1 = 786, exactly 94 above its
            // plain counterpart at 692. Move-type acknowledgments follow at 791 + m.
            Long[783] = "M0 Warning History Clear On Read";
            Long[784] = "M0 Error History Clear On Read";
            Long[785] = "M1 Warning History Clear On Read";
            Long[786] = "M1 Error History Clear On Read";
            Long[787] = "M2 Warning History Clear On Read";
            Long[788] = "M2 Error History Clear On Read";
            Long[789] = "M3 Warning History Clear On Read";
            Long[790] = "M3 Error History Clear On Read";
            Long[791] = "M0 Move Type Acknowledgment Clear On Read";
            Long[792] = "M1 Move Type Acknowledgment Clear On Read";
            Long[793] = "M2 Move Type Acknowledgment Clear On Read";
            Long[794] = "M3 Move Type Acknowledgment Clear On Read";
            // Delay queue maximum sizes sit at 795 + m and foreground queue maximum sizes at 799 +
            // m, so M2's foreground queue is at 801. None of them has a Short or Config name.
            Long[795] = "M0 Delay Queue Max Size";
            Long[796] = "M1 Delay Queue Max Size";
            Long[797] = "M2 Delay Queue Max Size";
            Long[798] = "M3 Delay Queue Max Size";
            Long[799] = "M0 Foreground Queue Max Size";
            Long[800] = "M1 Foreground Queue Max Size";
            Long[801] = "M2 Foreground Queue Max Size";
            Long[802] = "M3 Foreground Queue Max Size";
            Long[803] = "Encoder Current Position";
            Long[804] = "Encoder Current Velocity";
            Long[805] = "Ethernet Error Info Register";
            Long[806] = "Average Measured I/O Packet Interval";
            Long[807] = "Minimum Measured I/O Packet Interval";
            Long[808] = "Maximum Measured I/O Packet Interval";
            Long[809] = "Measured I/O Packet Interval Standard Deviation";
            // The four dump entries at 810 to 813 and the per-motor active step resolutions at 814
            // + m have only Long names.
            Long[810] = "Dump Motor Index";
            Long[811] = "Dump Array Index";
            Long[812] = "Dump Parameter Info";
            Long[813] = "Dump Parameter Data";
            Long[814] = "M0 Active Step Res";
            Long[815] = "M1 Active Step Res";
            Long[816] = "M2 Active Step Res";
            Long[817] = "M3 Active Step Res";
            Long[818] = "Overvoltage I/O Points";
            // Digilog thresholds take two slots per I/O point, at 819 + 2n + k, where k = 0 is the
            // low and k = 1 the high threshold, for points 0 to 12. Point 7's high threshold is at
            // 819 + 14 + 1 = 834. Short and Config name all 26, shortening "Threshold" to
            // "Thresh".
            Long[819] = "I/O 00 Digilog Low Threshold";
            Long[820] = "I/O 00 Digilog High Threshold";
            Long[821] = "I/O 01 Digilog Low Threshold";
            Long[822] = "I/O 01 Digilog High Threshold";
            Long[823] = "I/O 02 Digilog Low Threshold";
            Long[824] = "I/O 02 Digilog High Threshold";
            Long[825] = "I/O 03 Digilog Low Threshold";
            Long[826] = "I/O 03 Digilog High Threshold";
            Long[827] = "I/O 04 Digilog Low Threshold";
            Long[828] = "I/O 04 Digilog High Threshold";
            Long[829] = "I/O 05 Digilog Low Threshold";
            Long[830] = "I/O 05 Digilog High Threshold";
            Long[831] = "I/O 06 Digilog Low Threshold";
            Long[832] = "I/O 06 Digilog High Threshold";
            Long[833] = "I/O 07 Digilog Low Threshold";
            Long[834] = "I/O 07 Digilog High Threshold";
            Long[835] = "I/O 08 Digilog Low Threshold";
            Long[836] = "I/O 08 Digilog High Threshold";
            Long[837] = "I/O 09 Digilog Low Threshold";
            Long[838] = "I/O 09 Digilog High Threshold";
            Long[839] = "I/O 10 Digilog Low Threshold";
            Long[840] = "I/O 10 Digilog High Threshold";
            Long[841] = "I/O 11 Digilog Low Threshold";
            Long[842] = "I/O 11 Digilog High Threshold";
            Long[843] = "I/O 12 Digilog Low Threshold";
            Long[844] = "I/O 12 Digilog High Threshold";
            // Mode selection is split into two entries: points 00 to 05 at 845 and points 06 to 12
            // at 846. The second entry covers seven points and the first covers six.
            Long[845] = "I/O 00-05 Mode Select";
            Long[846] = "I/O 06-12 Mode Select";
            Long[847] = "Synchronization Offset";
            Long[848] = "Encoder Index Active Level";
            // The calibration entries start with the Vbus ADC offset at 849 and the Tp5V gain and
            // offset at 850 and 851. Per-point ADC calibration follows at 852 + 2n + k, where k =
            // 0 is gain and k = 1 is offset, so point 12's offset is at 852 + 24 + 1 = 877. The
            // DAC pair follows at 878 and 879.
            Long[849] = "Vbus ADC Calibration Offset";
            Long[850] = "Tp5V ADC Calibration Gain";
            Long[851] = "Tp5V ADC Calibration Offset";
            Long[852] = "I/O 00 ADC Calibration Gain";
            Long[853] = "I/O 00 ADC Calibration Offset";
            Long[854] = "I/O 01 ADC Calibration Gain";
            Long[855] = "I/O 01 ADC Calibration Offset";
            Long[856] = "I/O 02 ADC Calibration Gain";
            Long[857] = "I/O 02 ADC Calibration Offset";
            Long[858] = "I/O 03 ADC Calibration Gain";
            Long[859] = "I/O 03 ADC Calibration Offset";
            Long[860] = "I/O 04 ADC Calibration Gain";
            Long[861] = "I/O 04 ADC Calibration Offset";
            Long[862] = "I/O 05 ADC Calibration Gain";
            Long[863] = "I/O 05 ADC Calibration Offset";
            Long[864] = "I/O 06 ADC Calibration Gain";
            Long[865] = "I/O 06 ADC Calibration Offset";
            Long[866] = "I/O 07 ADC Calibration Gain";
            Long[867] = "I/O 07 ADC Calibration Offset";
            Long[868] = "I/O 08 ADC Calibration Gain";
            Long[869] = "I/O 08 ADC Calibration Offset";
            Long[870] = "I/O 09 ADC Calibration Gain";
            Long[871] = "I/O 09 ADC Calibration Offset";
            Long[872] = "I/O 10 ADC Calibration Gain";
            Long[873] = "I/O 10 ADC Calibration Offset";
            Long[874] = "I/O 11 ADC Calibration Gain";
            Long[875] = "I/O 11 ADC Calibration Offset";
            Long[876] = "I/O 12 ADC Calibration Gain";
            Long[877] = "I/O 12 ADC Calibration Offset";
            Long[878] = "DAC Calibration Gain";
            Long[879] = "DAC Calibration Offset";
            // Index 880 is the highest slot that an 881-element allocation allows. Adding a
            // parameter means enlarging all three allocations together and assigning the new index
            // in each block. Writing index 881 into an 881-slot array throws
            // IndexOutOfRangeException inside the static constructor. That surfaces as
            // TypeInitializationException on first use of the class and leaves the type unusable
            // for the life of the application domain. A caller that reads past 880 gets
            // IndexOutOfRangeException directly.
            Long[880] = "Bootloader Version";

            ////////////////////////////////////////////////
            // PARAMETER NAMES
            Short = new String[881];
            // Short is filled in the same index order as Long, with every slot from 0 to 880
            // assigned. Each entry is either an abbreviated form of the Long text or the asterisk
            // marker, and slot 0 uses the marker where Long uses "N/A".
            Short[0] = "*";
            // For the compensator gains, Short wraps the symbol in words and brackets, so Short[1]
            // is "Velocity Gain [Kv]" while Config[1] is the bare "Kv". A script key such as "Kv"
            // therefore matches the Config entry exactly but never the Short one.
            Short[1] = "Velocity Gain [Kv]";
            Short[2] = "Integral Gain [Ki]";
            Short[3] = "Position Gain [Kp]";
            Short[4] = "Velocity Feedforward [Kfv]";
            Short[5] = "Accel Feedforward [Kfa]";
            Short[6] = "Jerk Feedforward [Kfj]";
            Short[7] = "Gain [Kip]";
            Short[8] = "Gain [Kii]";
            Short[9] = "Gain [Knp]";
            Short[10] = "Gain [Knv]";
            Short[11] = "Gain [Kb]";
            Short[12] = "Friction Feedforward [Kff]";
            // Short holds the marker at 13 and 14 although Long names both. A display that needs a
            // label for every parameter has to fall back to Long whenever it meets the marker
            // here.
            Short[13] = "*";
            Short[14] = "*";
            Short[15] = "Config Reg";
            Short[16] = "*";
            Short[17] = "*";
            Short[18] = "*";
            Short[19] = "*";
            Short[20] = "*";
            Short[21] = "*";
            Short[22] = "*";
            Short[23] = "*";
            Short[24] = "*";
            // Short names index 25 but not index 24 beside it, and it repeats this exact text at
            // 342, so the label is ambiguous between those two indices.
            Short[25] = "Max Time @ 3x RMS Current Limit";
            Short[26] = "*";
            Short[27] = "R Channel TP";
            Short[28] = "S Channel TP";
            Short[29] = "*";
            Short[30] = "*";
            Short[31] = "*";
            Short[32] = "Digital Torque Max";
            Short[33] = "*";
            Short[34] = "Analog Input TP";
            Short[35] = "I/O TP";
            Short[36] = "*";
            // "Vbus" is the abbreviation Short uses throughout for "Bus Voltage", as in "Vbus,
            // Meas" at 74 and "Min Vbus" at 135.
            Short[37] = "Vbus";
            Short[38] = "*";
            Short[39] = "Motor Electrical TC";
            Short[40] = "Max Output Current";
            // Short keeps the parentheses around the constant symbol; Config at the same index
            // drops them and reads "Motor Ke".
            Short[41] = "Motor (Ke)";
            Short[42] = "*";
            Short[43] = "*";
            Short[44] = "*";
            Short[45] = "*";
            Short[46] = "*";
            Short[47] = "Hard Stop Torque Thresh";
            Short[48] = "*";
            Short[49] = "*";
            Short[50] = "Torque Relax TC";
            Short[51] = "Torque Filter TC";
            Short[52] = "Monitor Filter TC";
            Short[53] = "Analog Velocity Max";
            Short[54] = "EE Update Ack";
            Short[55] = "*";
            Short[56] = "*";
            Short[57] = "*";
            Short[58] = "*";
            Short[59] = "*";
            Short[60] = "Max Drive RMS";
            Short[61] = "RMS TC";
            Short[62] = "Option Reg";
            Short[63] = "*";
            Short[64] = "*";
            Short[65] = "*";
            Short[66] = "*";
            // Short keeps the comma of the Long text while abbreviating the measurement word.
            // Config at 67 to 70 removes the comma, so the two arrays never match exactly here.
            Short[67] = "Position, Cmd";
            Short[68] = "Position, Meas";
            Short[69] = "Velocity, Cmd";
            Short[70] = "Velocity, Meas";
            Short[71] = "*";
            // This text appears again at 180, and "Status RT Reg" at 88 appears again at 181, so
            // Short has two slots for each of these labels.
            Short[72] = "Status Accumulating Reg";
            Short[73] = "ADC Max";
            Short[74] = "Vbus, Meas";
            Short[75] = "Torque, Meas";
            Short[76] = "Torque, Cmd";
            Short[77] = "Heatsink Temp";
            Short[78] = "16V TP";
            Short[79] = "5V TP";
            // Short turns "Negative" into a leading "-" here and "Positive" into "+" at 81. A sort
            // by Short text therefore groups these entries by the sign character rather than by
            // the Long wording.
            Short[80] = "- Torque Foldback Limit";
            Short[81] = "+ Torque Foldback Limit";
            Short[82] = "*";
            Short[83] = "- Torque Foldback Relax Time";
            Short[84] = "+ Torque Foldback Relax Time";
            Short[85] = "*";
            Short[86] = "*";
            Short[87] = "*";
            Short[88] = "Status RT Reg";
            Short[89] = "*";
            // Index 90 is the only LPB entry named in Short. Indices 55 to 57 hold the marker
            // here, although Config names them.
            Short[90] = "LPB: Entry Thresh";
            Short[91] = "*";
            Short[92] = "*";
            Short[93] = "*";
            Short[94] = "*";
            Short[95] = "Min Tracking Error";
            Short[96] = "Max Tracking Error";
            Short[97] = "*";
            Short[98] = "Analog Input Config Reg";
            Short[99] = "Config Reg 1";
            Short[100] = "Commutation/Encoder Config Reg";
            Short[101] = "*";
            Short[102] = "E-Stop Ramp Decel";
            Short[103] = "*";
            Short[104] = "Motor Temp Lockout";
            Short[105] = "*";
            Short[106] = "*";
            Short[107] = "*";
            Short[108] = "*";
            Short[109] = "*";
            Short[110] = "*";
            // "Gain [Kpl]" keeps the bracketed symbol, like the gains at 1 to 12, while Config at
            // 111 reads just "Kpl".
            Short[111] = "Gain [Kpl]";
            Short[112] = "*";
            Short[113] = "*";
            Short[114] = "*";
            Short[115] = "*";
            Short[116] = "*";
            Short[117] = "*";
            Short[118] = "Ambient Temp";
            Short[119] = "*";
            Short[120] = "*";
            Short[121] = "*";
            Short[122] = "*";
            Short[123] = "*";
            Short[124] = "*";
            Short[125] = "*";
            Short[126] = "Fan On Temp";
            // "Ib" is Short's form of "Bus Current", used from here through 147 and again at 460
            // and 464.
            Short[127] = "Ib TC";
            Short[128] = "Ib Shutdown Limit";
            Short[129] = "*";
            Short[130] = "Ib Level";
            Short[131] = "Ib Level, Peak";
            Short[132] = "Ir/Is TP Filter";
            Short[133] = "Vbus Offset";
            Short[134] = "Vbus Cal";
            Short[135] = "Min Vbus";
            Short[136] = "*";
            Short[137] = "*";
            Short[138] = "Regen Power Max";
            Short[139] = "Regen Power TC";
            Short[140] = "Regen Dump Power Max";
            Short[141] = "Ib Offset";
            Short[142] = "Ib Cal";
            Short[143] = "Over Temp Warning Point";
            Short[144] = "Over Temp Shutdown Point";
            Short[145] = "*";
            Short[146] = "*";
            Short[147] = "Ib RMS Shutdown Limit";
            Short[148] = "Shutdown Reg Details";
            Short[149] = "Output Reg";
            Short[150] = "Input Reg";
            Short[151] = "*";
            Short[152] = "AC Phase Freq";
            Short[153] = "*";
            Short[154] = "*";
            Short[155] = "*";
            Short[156] = "*";
            Short[157] = "Min Motor Resistance";
            Short[158] = "*";
            Short[159] = "Accel Limit";
            Short[160] = "Decel Limit";
            Short[161] = "*";
            Short[162] = "*";
            Short[163] = "*";
            Short[164] = "*";
            Short[165] = "*";
            Short[166] = "*";
            Short[167] = "*";
            Short[168] = "Tuning Config Reg";
            Short[169] = "Feature Config Reg";
            Short[170] = "Hardware Config Reg";
            Short[171] = "App Config Reg";
            Short[172] = "*";
            Short[173] = "*";
            Short[174] = "ROM Update Ack";
            Short[175] = "Alert Reg";
            Short[176] = "Warning RT Reg";
            Short[177] = "*";
            Short[178] = "Warning Accumulating Reg";
            Short[179] = "Software Status Accumulating Reg";
            Short[180] = "Status Accumulating Reg";
            Short[181] = "Status RT Reg";
            Short[182] = "Status/Attn Mask";
            Short[183] = "*";
            Short[184] = "*";
            Short[185] = "Status/Attn Rise Reg";
            Short[186] = "*";
            Short[187] = "Watchdog TC";
            Short[188] = "IEX Status Reg";
            Short[189] = "*";
            Short[190] = "*";
            Short[191] = "IEX Input Reg";
            Short[192] = "IEX Input Rise Reg";
            Short[193] = "IEX Input Fall Reg";
            // Short repeats the same label at 194 and 195, matching Long and Config, so a list
            // built from Short shows the rise mask twice.
            Short[194] = "IEX Input Rise Reg Mask";
            Short[195] = "IEX Input Rise Reg Mask";
            Short[196] = "IEX Input Fall Reg Mask";
            Short[197] = "*";
            Short[198] = "IEX Output Reg";
            Short[199] = "IEX User Output Reg";
            Short[200] = "IEX Stop Output Reg";
            Short[201] = "Stepper Run Current";
            Short[202] = "Stepper Idle Current";
            Short[203] = "Stepper Accel Current";
            Short[204] = "*";
            Short[205] = "Max Velocity For Current RASâ„¢";
            Short[206] = "Stepper Torque Foldback TC";
            Short[207] = "Cmd Tuning Reg";
            Short[208] = "PLA Output Reg";
            // Short keeps the colon after "Cmd Tuning" for 209 to 212. Config at the same indices
            // removes it, so the two arrays differ by that one character.
            Short[209] = "Cmd Tuning: Attack";
            Short[210] = "Cmd Tuning: g-Stopâ„¢";
            Short[211] = "Cmd Tuning: Mode";
            Short[212] = "Cmd Tuning: Delay";
            Short[213] = "*";
            Short[214] = "Jog Accel Limit";
            Short[215] = "*";
            Short[216] = "*";
            Short[217] = "*";
            Short[218] = "*";
            Short[219] = "*";
            Short[220] = "*";
            Short[221] = "*";
            Short[222] = "*";
            Short[223] = "*";
            Short[224] = "*";
            Short[225] = "*";
            Short[226] = "*";
            Short[227] = "*";
            // Short keeps the word "Gain" and the brackets only at 228 and 229. From 230 to 237 it
            // drops the prefix entirely, so 236 reads just "K-Out", identical to Config[236].
            Short[228] = "Gain [K-Zero]";
            Short[229] = "Gain [I-Zero]";
            Short[230] = "Target Window";
            Short[231] = "Stability Window";
            Short[232] = "Kp Normal (AutoTune)";
            Short[233] = "Kp Soft (AutoTune)";
            Short[234] = "Ki Normal (AutoTune)";
            Short[235] = "Ki Soft (AutoTune)";
            Short[236] = "K-Out";
            Short[237] = "I-Out";
            Short[238] = "*";
            Short[239] = "*";
            Short[240] = "*";
            Short[241] = "*";
            Short[242] = "*";
            Short[243] = "*";
            Short[244] = "*";
            Short[245] = "*";
            Short[246] = "*";
            Short[247] = "*";
            Short[248] = "*";
            Short[249] = "*";
            Short[250] = "*";
            Short[251] = "*";
            Short[252] = "Move To Switch Min Distance ";
            Short[253] = "*";
            Short[254] = "*";
            // Short names only 255 and 256 of the velocity-follow group, shortening "Frequency" to
            // "Freq". Indices 254 and 257 hold the marker here, although Config names them.
            Short[255] = "Velocity Follow: Min Freq";
            Short[256] = "Velocity Follow: Max Freq";
            Short[257] = "*";
            Short[258] = "*";
            // The torque-follow entries 259 to 261 keep the colon after "Torque Follow" in Short.
            // The filter entries that follow, 262 to 264, shorten "Time Constant" to "TC".
            Short[259] = "Torque Follow: Torque Max";
            Short[260] = "Torque Follow: Over Speed TC";
            Short[261] = "Torque Follow: Torque Filter TC";
            Short[262] = "Enable Input Filter TC";
            Short[263] = "Enable Pulse Filter TC";
            Short[264] = "Input B Filter TC";
            Short[265] = "*";
            Short[266] = "*";
            Short[267] = "*";
            Short[268] = "*";
            Short[269] = "1.65V TP";
            Short[270] = "*";
            Short[271] = "*";
            Short[272] = "*";
            Short[273] = "*";
            Short[274] = "*";
            Short[275] = "*";
            Short[276] = "*";
            Short[277] = "*";
            Short[278] = "*";
            Short[279] = "Vbus Max";
            Short[280] = "*";
            Short[281] = "PWM Input Freq Override";
            Short[282] = "*";
            Short[283] = "Step & Direction Velocity Adjust";
            Short[284] = "Step & Direction One-Time Adjust";
            Short[285] = "*";
            Short[286] = "*";
            Short[287] = "*";
            Short[288] = "Clamping Relax TC";
            // The AutoTune limits 289 to 294 keep the colon in Short and lose it in Config, as in
            // "AutoTune Stroke Min".
            Short[289] = "AutoTune: Stroke Min";
            Short[290] = "AutoTune: Stroke Max";
            Short[291] = "AutoTune: Max Velocity";
            Short[292] = "AutoTune: Max Accel";
            Short[293] = "AutoTune: Max Torque";
            Short[294] = "AutoTune: Max Voltage";
            // At 295 to 298, Short keeps the "Positional Gain" and "Integral Gain" wording with
            // the bracketed symbol, while Config keeps only the symbol.
            Short[295] = "Positional Gain [Kp-Zero]";
            Short[296] = "Positional Gain [Kp-Out]";
            Short[297] = "Integral Gain [Ki-Zero]";
            Short[298] = "Integral Gain [Ki-Out]";
            Short[299] = "*";
            Short[300] = "*";
            // Short drops the "Torque Tuning Table" prefix and keeps the number in parentheses.
            // Kii(n) sits at 301 + n and Kip(n) at 311 + n, both for n from 0 to 9, and Config
            // writes them without parentheses.
            Short[301] = "Kii(0)";
            Short[302] = "Kii(1)";
            Short[303] = "Kii(2)";
            Short[304] = "Kii(3)";
            Short[305] = "Kii(4)";
            Short[306] = "Kii(5)";
            Short[307] = "Kii(6)";
            Short[308] = "Kii(7)";
            Short[309] = "Kii(8)";
            Short[310] = "Kii(9)";
            Short[311] = "Kip(0)";
            Short[312] = "Kip(1)";
            Short[313] = "Kip(2)";
            Short[314] = "Kip(3)";
            Short[315] = "Kip(4)";
            Short[316] = "Kip(5)";
            Short[317] = "Kip(6)";
            Short[318] = "Kip(7)";
            Short[319] = "Kip(8)";
            Short[320] = "Kip(9)";
            Short[321] = "*";
            Short[322] = "Alt Speed Limit";
            Short[323] = "*";
            Short[324] = "PWM Input Cmd";
            Short[325] = "PWM Input Freq";
            Short[326] = "*";
            // Short holds the marker for all ten R(n) slots, 327 to 336, so these have names only
            // in Long and Config.
            Short[327] = "*";
            Short[328] = "*";
            Short[329] = "*";
            Short[330] = "*";
            Short[331] = "*";
            Short[332] = "*";
            Short[333] = "*";
            Short[334] = "*";
            Short[335] = "*";
            Short[336] = "*";
            Short[337] = "Input A Filter TC";
            Short[338] = "*";
            Short[339] = "*";
            Short[340] = "Max Step Input Rate";
            Short[341] = "*";
            // This Short label repeats the one at 25, so two indices share it.
            Short[342] = "Max Time @ 3x RMS Current Limit";
            Short[343] = "Max Allowed Travel From Home";
            Short[344] = "Homing Accel";
            // This Short label repeats the one at 656, so two indices share it.
            Short[345] = "*";
            Short[346] = "Homing Decel";
            Short[347] = "Max Possible Travel Into Switch";
            Short[348] = "*";
            // The fine-tuning entries 349 to 352 hold the marker in Short, although Config names
            // all four.
            Short[349] = "*";
            Short[350] = "*";
            Short[351] = "*";
            Short[352] = "*";
            Short[353] = "Burst Mode Min Input Freq";
            // Short reduces this compensator entry to the bare symbol "Kr", the same as Config.
            // This differs from the gains at 1 to 12, where Short adds words and brackets.
            Short[354] = "Kr";
            Short[355] = "*";
            Short[356] = "*";
            Short[357] = "Anti-Hunt Filter TC";
            Short[358] = "Valid OPal Modes";
            Short[359] = "Vbus @ Enable";
            Short[360] = "*";
            Short[361] = "*";
            Short[362] = "*";
            Short[363] = "*";
            Short[364] = "*";
            Short[365] = "*";
            // "Alternate" becomes "Alt" and "Threshold" becomes "Thresh" here; both are fixed
            // substitutions in Short and Config.
            Short[366] = "Hard Stop Alt Homing Torque Thresh";
            // Short keeps both the comma and the parentheses of the Long text; Config removes both
            // and reads "Velocity Meas Filtered".
            Short[367] = "Velocity, Meas (Filtered)";
            Short[368] = "*";
            Short[369] = "*";
            Short[370] = "*";
            Short[371] = "*";
            Short[372] = "*";
            // Short and Config name the adjustments at 373 and 374 but hold the marker for the
            // effective gains at 375 to 380.
            Short[373] = "Kip Adjust";
            Short[374] = "Kii Adjust";
            Short[375] = "*";
            Short[376] = "*";
            Short[377] = "*";
            Short[378] = "*";
            Short[379] = "*";
            Short[380] = "*";
            Short[381] = "Voltage Mode Cmd";
            Short[382] = "Startup Max Motion";
            Short[383] = "Inductance Verify Max Motion";
            Short[384] = "Inductance Verify Min Motion";
            Short[385] = "*";
            Short[386] = "*";
            Short[387] = "*";
            Short[388] = "*";
            Short[389] = "Foldback Config Reg";
            Short[390] = "*";
            Short[391] = "*";
            Short[392] = "*";
            Short[393] = "*";
            Short[394] = "*";
            Short[395] = "*";
            Short[396] = "*";
            Short[397] = "*";
            // Short names only 398, 399 and 401 to 404 of the XPS range; "Attention" becomes
            // "Attn".
            Short[398] = "XPS Feature Attn 0";
            Short[399] = "XPS Feature Attn 1";
            Short[400] = "*";
            // The sign substitution turns "Positive" into "+" for 401 and 403 and "Negative" into
            // "-" for 402 and 404.
            Short[401] = "XPS Feature + Torque Foldback";
            Short[402] = "XPS Feature - Torque Foldback";
            Short[403] = "XPS Feature In + Limit";
            Short[404] = "XPS Feature In - Limit";
            Short[405] = "*";
            Short[406] = "*";
            Short[407] = "*";
            Short[408] = "*";
            Short[409] = "*";
            Short[410] = "*";
            // Short keeps the parenthesized qualifier here, while Config drops only the
            // parentheses and keeps the words.
            Short[411] = "Attn Mask (Driver Use Only)";
            Short[412] = "*";
            Short[413] = "*";
            Short[414] = "*";
            Short[415] = "*";
            Short[416] = "*";
            Short[417] = "*";
            // This Short label repeats the one at 456, so two indices share it.
            Short[418] = "Min Operating Voltage";
            Short[419] = "*";
            Short[420] = "*";
            Short[421] = "VRS Torque Filter TC";
            Short[422] = "*";
            Short[423] = "*";
            Short[424] = "*";
            Short[425] = "*";
            Short[426] = "*";
            Short[427] = "*";
            Short[428] = "Power Status Reg";
            Short[429] = "*";
            Short[430] = "*";
            Short[431] = "*";
            Short[432] = "*";
            Short[433] = "Drive Temp";
            Short[434] = "Alerts Accumulating Reg";
            Short[435] = "Accel Alert Trip";
            Short[436] = "App Config Reg 1";
            Short[437] = "Input A PWM Cmd";
            Short[438] = "Input A PWM Freq";
            Short[439] = "*";
            // "Alternate" becomes "Alt" here and at 445, 322 and 535.
            Short[440] = "Alt Torque Limit";
            Short[441] = "*";
            Short[442] = "*";
            Short[443] = "*";
            Short[444] = "*";
            Short[445] = "Alt Torque TC";
            Short[446] = "Dual PWM Mode Max Velocity";
            Short[447] = "*";
            // This label differs from the one at 25 and 342 only by the word "Slow", so a match
            // that ignores that word would find three indices.
            Short[448] = "Max Time @ 3x RMS Current Slow Limit";
            Short[449] = "*";
            Short[450] = "Vbus Max Adjust Rate";
            Short[451] = "Soft Start PWM Freq";
            Short[452] = "Input A Sw Cmd Override";
            Short[453] = "*";
            Short[454] = "*";
            Short[455] = "Position Recovery Accel";
            // This Short label repeats the one at 418, so two indices share it.
            Short[456] = "Min Operating Voltage";
            Short[457] = "*";
            Short[458] = "AC Loss Exception TC";
            Short[459] = "*";
            Short[460] = "Ib RMS Slow TC";
            Short[461] = "User Max Temperatue";
            Short[462] = "*";
            Short[463] = "*";
            // Short keeps the parentheses around "User" and Config drops them. Without the
            // qualifier, this label would be the same as "Ib Shutdown Limit" at 128.
            Short[464] = "Ib Shutdown Limit (User)";
            Short[465] = "*";
            Short[466] = "*";
            Short[467] = "*";
            Short[468] = "*";
            Short[469] = "*";
            // The zone foldback group 470 to 476 uses the sign substitution and "TC" for "Time
            // Constant"; 477 holds the marker.
            Short[470] = "Zone Foldback + Torque";
            Short[471] = "Zone Foldback - Torque";
            Short[472] = "Zone Foldback + Posn A";
            Short[473] = "Zone Foldback + Posn B";
            Short[474] = "Zone Foldback - Posn A";
            Short[475] = "Zone Foldback - Posn B";
            Short[476] = "Zone Foldback TC";
            Short[477] = "*";
            Short[478] = "*";
            Short[479] = "*";
            Short[480] = "*";
            Short[481] = "*";
            Short[482] = "*";
            Short[483] = "*";
            Short[484] = "*";
            Short[485] = "*";
            Short[486] = "*";
            Short[487] = "*";
            Short[488] = "*";
            Short[489] = "*";
            Short[490] = "*";
            Short[491] = "*";
            Short[492] = "*";
            Short[493] = "*";
            Short[494] = "*";
            Short[495] = "*";
            Short[496] = "*";
            // Short names the incremental-distance acceleration limits at 497 to 499 but holds the
            // marker for the velocity limits at 494 to 496 just before them.
            Short[497] = "Incremental Distance Accel Limit 1";
            Short[498] = "Incremental Distance Accel Limit 2";
            Short[499] = "Incremental Distance Accel Limit 3";
            Short[500] = "*";
            Short[501] = "*";
            Short[502] = "*";
            Short[503] = "*";
            Short[504] = "*";
            Short[505] = "*";
            Short[506] = "*";
            Short[507] = "*";
            Short[508] = "*";
            Short[509] = "*";
            Short[510] = "*";
            // "MicroLoop Motor Status Reg" drops the word "Connected" from the Long text; it is
            // the only MicroLoop entry that Short names.
            Short[511] = "MicroLoop Motor Status Reg";
            Short[512] = "*";
            Short[513] = "*";
            Short[514] = "*";
            Short[515] = "*";
            Short[516] = "*";
            Short[517] = "*";
            Short[518] = "I/O TP 1";
            Short[519] = "Input Config Reg";
            Short[520] = "*";
            Short[521] = "*";
            // "Operation Mode" becomes "OP Mode", as at 543 and 544.
            Short[522] = "Internal OP Mode Override";
            Short[523] = "*";
            // Short writes "Application" as "App" and the signs as "+" and "-", so 525 is "+
            // Torque Limit App Display". Config is identical to Short at 524 to 526.
            Short[524] = "Torque Limit App Display";
            Short[525] = "+ Torque Limit App Display";
            Short[526] = "- Torque Limit App Display";
            Short[527] = "*";
            Short[528] = "Home Sensor Inverted App Display";
            Short[529] = "*";
            Short[530] = "*";
            Short[531] = "*";
            Short[532] = "*";
            Short[533] = "*";
            Short[534] = "*";
            // Index 535 is the only network setting that Short names.
            Short[535] = "Alt Name Server";
            Short[536] = "*";
            Short[537] = "*";
            Short[538] = "*";
            Short[539] = "*";
            Short[540] = "*";
            Short[541] = "In-Range Velocity Window TC";
            Short[542] = "In-Range Position Window TC";
            // "Current OP Mode" and "Requested OP Mode" at 543 and 544 differ only in their first
            // word.
            Short[543] = "Current OP Mode";
            Short[544] = "Requested OP Mode";
            Short[545] = "+ Torque Limit";
            Short[546] = "- Torque Limit";
            Short[547] = "*";
            Short[548] = "*";
            Short[549] = "*";
            Short[550] = "Following Error Window TC";
            Short[551] = "Decel Limit For Stopping";
            // Short uses one "Profile Move:" prefix for the deceleration, acceleration, position,
            // velocity and torque targets at 552 to 556, whatever the move type in the Long text.
            Short[552] = "Profile Move: Target Decel";
            Short[553] = "Profile Move: Target Accel";
            Short[554] = "Profile Move: Target Position";
            Short[555] = "Profile Move: Target Velocity";
            Short[556] = "Profile Move: Target Torque";
            Short[557] = "Homing Position Adjust/Offset";
            Short[558] = "*";
            Short[559] = "*";
            Short[560] = "*";
            Short[561] = "Behavior On Halt Cmd";
            Short[562] = "Behavior On Disable Cmd";
            // "(Last)" is what separates 563 to 566 from the targets at 552 to 555 in Short.
            Short[563] = "Profile Move: Target Position (Last)";
            Short[564] = "Profile Move: Target Velocity (Last)";
            Short[565] = "Profile Move: Target Accel (Last)";
            Short[566] = "Profile Move: Target Decel (Last)";
            Short[567] = "Touch Probe: Config Reg";
            Short[568] = "Touch Probe: Status Reg";
            // The touch probe edges are written "+ Edge" and "- Edge"; the colon after "Touch
            // Probe" stays in Short.
            Short[569] = "Touch Probe: + Edge Position Capture";
            Short[570] = "Touch Probe: + Edge Count";
            Short[571] = "Touch Probe: - Edge Position Capture";
            Short[572] = "Touch Probe: - Edge Count";
            Short[573] = "*";
            // "Encapsulation" becomes "Encap" here, and "Refinement" becomes "Refine" at 575, 576,
            // 579 and 580.
            Short[574] = "Encap Inactivity Timeout";
            Short[575] = "Index Refine Vector Adjust";
            Short[576] = "D-Current Refine Vector Adjust";
            Short[577] = "*";
            Short[578] = "*";
            Short[579] = "D-Current Refine RMS Headroom";
            Short[580] = "D-Current Refine Ramp-Up Time";
            // The sweep distances drop "Vector" and "Distance", and Short keeps the comma before
            // "Stepper" and "Servo".
            Short[581] = "Mag-Align Sweep, Stepper";
            Short[582] = "Mag-Align Sweep, Servo";
            Short[583] = "*";
            Short[584] = "*";
            Short[585] = "*";
            Short[586] = "*";
            Short[587] = "Status Reg";
            Short[588] = "PWM Output Freq Selection";
            Short[589] = "*";
            Short[590] = "*";
            Short[591] = "*";
            Short[592] = "Digital Input Value Reg";
            // Short holds the marker for every slot from 593 to 650. That range covers all
            // per-point I/O filter, PWM and analog entries and the M0 to M3 statuswords.
            Short[593] = "*";
            Short[594] = "*";
            Short[595] = "*";
            Short[596] = "*";
            Short[597] = "*";
            Short[598] = "*";
            Short[599] = "*";
            Short[600] = "*";
            Short[601] = "*";
            Short[602] = "*";
            Short[603] = "*";
            Short[604] = "*";
            Short[605] = "*";
            Short[606] = "*";
            Short[607] = "*";
            Short[608] = "*";
            Short[609] = "*";
            Short[610] = "*";
            Short[611] = "*";
            Short[612] = "*";
            Short[613] = "*";
            Short[614] = "*";
            Short[615] = "*";
            Short[616] = "*";
            Short[617] = "*";
            Short[618] = "*";
            Short[619] = "*";
            Short[620] = "*";
            Short[621] = "*";
            Short[622] = "*";
            Short[623] = "*";
            Short[624] = "*";
            Short[625] = "*";
            Short[626] = "*";
            Short[627] = "*";
            Short[628] = "*";
            Short[629] = "*";
            Short[630] = "*";
            Short[631] = "*";
            Short[632] = "*";
            Short[633] = "*";
            Short[634] = "*";
            Short[635] = "*";
            Short[636] = "*";
            Short[637] = "*";
            Short[638] = "*";
            Short[639] = "*";
            Short[640] = "*";
            Short[641] = "*";
            Short[642] = "*";
            Short[643] = "*";
            Short[644] = "*";
            Short[645] = "*";
            Short[646] = "*";
            Short[647] = "*";
            Short[648] = "*";
            Short[649] = "*";
            Short[650] = "*";
            // The per-motor I/O configuration registers sit at 651 + m and are the only named
            // entries in this per-motor group.
            Short[651] = "M0 I/O Config Reg";
            Short[652] = "M1 I/O Config Reg";
            Short[653] = "M2 I/O Config Reg";
            Short[654] = "M3 I/O Config Reg";
            Short[655] = "*";
            // This Short label repeats the one at 344, so two indices share it.
            Short[656] = "Homing Accel";
            Short[657] = "*";
            // Four blocks of per-motor registers follow: communication error, receive queue, send
            // queue and serial error info, at 658, 662, 666 and 670 plus the motor number.
            Short[658] = "M0 Communication Error Info Reg";
            Short[659] = "M1 Communication Error Info Reg";
            Short[660] = "M2 Communication Error Info Reg";
            Short[661] = "M3 Communication Error Info Reg";
            Short[662] = "M0 Receive Packet Queue Info Reg";
            Short[663] = "M1 Receive Packet Queue Info Reg";
            Short[664] = "M2 Receive Packet Queue Info Reg";
            Short[665] = "M3 Receive Packet Queue Info Reg";
            Short[666] = "M0 Send Packet Queue Info Reg";
            Short[667] = "M1 Send Packet Queue Info Reg";
            Short[668] = "M2 Send Packet Queue Info Reg";
            Short[669] = "M3 Send Packet Queue Info Reg";
            Short[670] = "M0 Serial Error Info Reg";
            Short[671] = "M1 Serial Error Info Reg";
            Short[672] = "M2 Serial Error Info Reg";
            Short[673] = "M3 Serial Error Info Reg";
            Short[674] = "Packet Info Reg";
            Short[675] = "*";
            // "Counter" becomes "Count" here, while the cycles-per-interrupt entry at 675 just
            // before holds the marker.
            Short[676] = "ISR Overrun Count";
            Short[677] = "Max ISR Cycle Time";
            Short[678] = "Min ISR Cycle Time";
            Short[679] = "*";
            Short[680] = "*";
            Short[681] = "*";
            Short[682] = "*";
            Short[683] = "*";
            Short[684] = "*";
            // Measured feedback periods sit at 685 + m, with "Measured" shortened to "Meas".
            Short[685] = "M0 Meas Feedback Period";
            Short[686] = "M1 Meas Feedback Period";
            Short[687] = "M2 Meas Feedback Period";
            Short[688] = "M3 Meas Feedback Period";
            Short[689] = "*";
            Short[690] = "*";
            Short[691] = "*";
            Short[692] = "*";
            Short[693] = "*";
            Short[694] = "*";
            Short[695] = "*";
            Short[696] = "*";
            Short[697] = "*";
            Short[698] = "*";
            Short[699] = "*";
            Short[700] = "*";
            Short[701] = "*";
            Short[702] = "*";
            Short[703] = "*";
            Short[704] = "*";
            Short[705] = "*";
            Short[706] = "*";
            Short[707] = "*";
            Short[708] = "*";
            // Only the clutch acceleration of each following group is named, so the names fall
            // every fourth slot: 709, 713, 717 and 721.
            Short[709] = "M0 Following Clutch Accel";
            Short[710] = "*";
            Short[711] = "*";
            Short[712] = "*";
            Short[713] = "M1 Following Clutch Accel";
            Short[714] = "*";
            Short[715] = "*";
            Short[716] = "*";
            Short[717] = "M2 Following Clutch Accel";
            Short[718] = "*";
            Short[719] = "*";
            Short[720] = "*";
            Short[721] = "M3 Following Clutch Accel";
            // The foreground update rate at 723, between these two named entries, holds the
            // marker.
            Short[722] = "Max Foreground Time";
            Short[723] = "*";
            Short[724] = "Max Slot Jitter";
            // "Diagnostic" becomes "Diag", "Fragmented" becomes "Frag" and "Counter" becomes
            // "Count" from here through 734.
            Short[725] = "Diag Bad Checksum Count";
            Short[726] = "Diag Frag Packet Count";
            Short[727] = "Diag Stray Packet Count";
            Short[728] = "Diag Buffer Overrun Count";
            Short[729] = "App Bad Checksum Count";
            Short[730] = "App Frag Packet Count";
            Short[731] = "App Stray Packet Count";
            Short[732] = "App Overrun Count";
            Short[733] = "App Tx Buffer Overrun Count";
            Short[734] = "App Rx Buffer Overrun Count";
            Short[735] = "*";
            Short[736] = "*";
            Short[737] = "*";
            Short[738] = "*";
            Short[739] = "*";
            Short[740] = "*";
            // Short writes "Requested Packet Interval" as "RPI".
            Short[741] = "Motor Feedback RPI";
            Short[742] = "App Rx FIFO Overrun Count";
            Short[743] = "App Rx FIFO Max";
            Short[744] = "App Rx Buffer Max";
            Short[745] = "App Tx Buffer Max";
            Short[746] = "*";
            // Channel utilization sits at 747 + m for Tx and 751 + m for Rx.
            Short[747] = "M0 Tx Max Channel Utilization";
            Short[748] = "M1 Tx Max Channel Utilization";
            Short[749] = "M2 Tx Max Channel Utilization";
            Short[750] = "M3 Tx Max Channel Utilization";
            Short[751] = "M0 Rx Max Channel Utilization";
            Short[752] = "M1 Rx Max Channel Utilization";
            Short[753] = "M2 Rx Max Channel Utilization";
            Short[754] = "M3 Rx Max Channel Utilization";
            Short[755] = "*";
            Short[756] = "*";
            Short[757] = "*";
            Short[758] = "*";
            Short[759] = "*";
            Short[760] = "*";
            Short[761] = "*";
            Short[762] = "*";
            Short[763] = "*";
            Short[764] = "*";
            Short[765] = "*";
            Short[766] = "*";
            Short[767] = "*";
            Short[768] = "*";
            Short[769] = "*";
            Short[770] = "*";
            Short[771] = "*";
            // The shared motor error recovery status register is named here, while the per-motor
            // packet counts at 773 to 780 hold the marker.
            Short[772] = "Motor Error Recovery Status Reg";
            Short[773] = "*";
            Short[774] = "*";
            Short[775] = "*";
            Short[776] = "*";
            Short[777] = "*";
            Short[778] = "*";
            Short[779] = "*";
            Short[780] = "*";
            // The bad-sequence counters are numbered 781 for App and 782 for Diag, the reverse of
            // the Diag-then-App order at 725 to 734.
            Short[781] = "App Bad Sequence Count";
            Short[782] = "Diag Bad Sequence Count";
            Short[783] = "*";
            Short[784] = "*";
            Short[785] = "*";
            Short[786] = "*";
            Short[787] = "*";
            Short[788] = "*";
            Short[789] = "*";
            Short[790] = "*";
            // Move-type acknowledgments sit at 791 + m, with "Acknowledgment" shortened to "Ack".
            Short[791] = "M0 Move Type Ack Clear On Read";
            Short[792] = "M1 Move Type Ack Clear On Read";
            Short[793] = "M2 Move Type Ack Clear On Read";
            Short[794] = "M3 Move Type Ack Clear On Read";
            Short[795] = "*";
            Short[796] = "*";
            Short[797] = "*";
            Short[798] = "*";
            Short[799] = "*";
            Short[800] = "*";
            Short[801] = "*";
            Short[802] = "*";
            Short[803] = "*";
            Short[804] = "*";
            Short[805] = "Ethernet Error Info Reg";
            // Short writes "Measured I/O Packet Interval" as "I/O MPI" for the average, minimum,
            // maximum and standard deviation at 806 to 809.
            Short[806] = "Average I/O MPI";
            Short[807] = "Min I/O MPI";
            Short[808] = "Max I/O MPI";
            Short[809] = "I/O MPI Standard Deviation";
            Short[810] = "*";
            Short[811] = "*";
            Short[812] = "*";
            Short[813] = "*";
            Short[814] = "*";
            Short[815] = "*";
            Short[816] = "*";
            Short[817] = "*";
            Short[818] = "*";
            // Digilog thresholds sit at 819 + 2n + k, with "Threshold" shortened to "Thresh".
            Short[819] = "I/O 00 Digilog Low Thresh";
            Short[820] = "I/O 00 Digilog High Thresh";
            Short[821] = "I/O 01 Digilog Low Thresh";
            Short[822] = "I/O 01 Digilog High Thresh";
            Short[823] = "I/O 02 Digilog Low Thresh";
            Short[824] = "I/O 02 Digilog High Thresh";
            Short[825] = "I/O 03 Digilog Low Thresh";
            Short[826] = "I/O 03 Digilog High Thresh";
            Short[827] = "I/O 04 Digilog Low Thresh";
            Short[828] = "I/O 04 Digilog High Thresh";
            Short[829] = "I/O 05 Digilog Low Thresh";
            Short[830] = "I/O 05 Digilog High Thresh";
            Short[831] = "I/O 06 Digilog Low Thresh";
            Short[832] = "I/O 06 Digilog High Thresh";
            Short[833] = "I/O 07 Digilog Low Thresh";
            Short[834] = "I/O 07 Digilog High Thresh";
            Short[835] = "I/O 08 Digilog Low Thresh";
            Short[836] = "I/O 08 Digilog High Thresh";
            Short[837] = "I/O 09 Digilog Low Thresh";
            Short[838] = "I/O 09 Digilog High Thresh";
            Short[839] = "I/O 10 Digilog Low Thresh";
            Short[840] = "I/O 10 Digilog High Thresh";
            Short[841] = "I/O 11 Digilog Low Thresh";
            Short[842] = "I/O 11 Digilog High Thresh";
            Short[843] = "I/O 12 Digilog Low Thresh";
            Short[844] = "I/O 12 Digilog High Thresh";
            // Every Short slot from 845 to 880 holds the marker, so the mode selection,
            // calibration and version entries have names only in Long.
            Short[845] = "*";
            Short[846] = "*";
            Short[847] = "*";
            Short[848] = "*";
            Short[849] = "*";
            Short[850] = "*";
            Short[851] = "*";
            Short[852] = "*";
            Short[853] = "*";
            Short[854] = "*";
            Short[855] = "*";
            Short[856] = "*";
            Short[857] = "*";
            Short[858] = "*";
            Short[859] = "*";
            Short[860] = "*";
            Short[861] = "*";
            Short[862] = "*";
            Short[863] = "*";
            Short[864] = "*";
            Short[865] = "*";
            Short[866] = "*";
            Short[867] = "*";
            Short[868] = "*";
            Short[869] = "*";
            Short[870] = "*";
            Short[871] = "*";
            Short[872] = "*";
            Short[873] = "*";
            Short[874] = "*";
            Short[875] = "*";
            Short[876] = "*";
            Short[877] = "*";
            Short[878] = "*";
            Short[879] = "*";
            // Short's highest assigned slot equals Long's, 880. Keeping the highest index the same
            // in all three blocks keeps Short[i] valid for every i that Long accepts.
            Short[880] = "*";

            ////////////////////////
            // Config strings (legacy nomencalture used by configuration scripts)
            Config = new string[881];
            // Config is filled last, again for every slot from 0 to 880, with entries free of
            // parentheses, colons and commas. Slot 0 holds the marker, as in Short.
            Config[0] = "*";
            // Config reduces each compensator gain to its bare symbol, so a key such as "Kp"
            // matches Config[3] exactly but neither Short[3] nor Long[3].
            Config[1] = "Kv";
            Config[2] = "Ki";
            Config[3] = "Kp";
            Config[4] = "Kfv";
            Config[5] = "Kfa";
            Config[6] = "Kfj";
            Config[7] = "Kip";
            Config[8] = "Kii";
            Config[9] = "Knp";
            Config[10] = "Knv";
            Config[11] = "Kb";
            Config[12] = "Kff";
            Config[13] = "*";
            Config[14] = "*";
            Config[15] = "Config Reg";
            Config[16] = "*";
            Config[17] = "*";
            Config[18] = "*";
            Config[19] = "*";
            Config[20] = "*";
            Config[21] = "*";
            Config[22] = "*";
            Config[23] = "*";
            Config[24] = "*";
            Config[25] = "Max Time @ 3x RMS Current Limit";
            Config[26] = "*";
            Config[27] = "R Channel TP";
            Config[28] = "S Channel TP";
            Config[29] = "*";
            Config[30] = "*";
            Config[31] = "*";
            Config[32] = "Digital Torque Max";
            Config[33] = "*";
            Config[34] = "Analog Input TP";
            Config[35] = "I/O TP";
            Config[36] = "*";
            Config[37] = "Vbus";
            Config[38] = "*";
            Config[39] = "Motor Electrical TC";
            Config[40] = "Max Output Current";
            // Config drops the parentheses that Short keeps at this index.
            Config[41] = "Motor Ke";
            Config[42] = "*";
            Config[43] = "*";
            Config[44] = "*";
            Config[45] = "*";
            Config[46] = "*";
            Config[47] = "Hard Stop Torque Thresh";
            Config[48] = "*";
            Config[49] = "*";
            Config[50] = "Torque Relax TC";
            Config[51] = "Torque Filter TC";
            Config[52] = "Monitor Filter TC";
            Config[53] = "Analog Velocity Max";
            Config[54] = "EE Update Ack";
            // Config names the LPB entries at 55 to 57, where Short holds the marker, and drops
            // the colon that Long uses after "LPB".
            Config[55] = "LPB Delay To Servo On";
            Config[56] = "LPB Delay To Ready Out";
            Config[57] = "LPB Recovery Window";
            Config[58] = "*";
            Config[59] = "*";
            Config[60] = "Max Drive RMS";
            Config[61] = "RMS TC";
            Config[62] = "Option Reg";
            Config[63] = "*";
            Config[64] = "*";
            Config[65] = "*";
            Config[66] = "*";
            // Config drops the comma that Short keeps, so "Position Cmd" here matches neither
            // Short[67], "Position, Cmd", nor Long[67].
            Config[67] = "Position Cmd";
            Config[68] = "Position Meas";
            Config[69] = "Velocity Cmd";
            Config[70] = "Velocity Meas";
            Config[71] = "*";
            Config[72] = "Status Accumulating Reg";
            Config[73] = "ADC Max";
            Config[74] = "Vbus Meas";
            Config[75] = "Torque Meas";
            Config[76] = "Torque Cmd";
            Config[77] = "Heatsink Temp";
            Config[78] = "16V TP";
            Config[79] = "5V TP";
            Config[80] = "- Torque Foldback Limit";
            Config[81] = "+ Torque Foldback Limit";
            Config[82] = "*";
            Config[83] = "- Torque Foldback Relax Time";
            Config[84] = "+ Torque Foldback Relax Time";
            Config[85] = "*";
            Config[86] = "*";
            Config[87] = "*";
            Config[88] = "Status RT Reg";
            Config[89] = "*";
            Config[90] = "LPB Entry Thresh";
            Config[91] = "*";
            Config[92] = "*";
            Config[93] = "*";
            Config[94] = "*";
            Config[95] = "Min Tracking Error";
            Config[96] = "Max Tracking Error";
            Config[97] = "*";
            Config[98] = "Analog Input Config Reg";
            Config[99] = "Config Reg 1";
            Config[100] = "Commutation/Encoder Config Reg";
            Config[101] = "*";
            Config[102] = "E-Stop Ramp Decel";
            // Config names index 103, "RMS Level Peak", where Short holds the marker.
            Config[103] = "RMS Level Peak";
            Config[104] = "Motor Temp Lockout";
            Config[105] = "*";
            Config[106] = "*";
            Config[107] = "*";
            Config[108] = "*";
            Config[109] = "*";
            Config[110] = "*";
            // Config holds the bare symbol "Kpl" where Short has "Gain [Kpl]".
            Config[111] = "Kpl";
            // Indices 112 and 113 are named only in Config, with the comma from the Long text
            // removed.
            Config[112] = "Position Motor";
            Config[113] = "Position Load";
            Config[114] = "*";
            Config[115] = "*";
            Config[116] = "*";
            Config[117] = "*";
            Config[118] = "Ambient Temp";
            Config[119] = "*";
            Config[120] = "*";
            Config[121] = "*";
            Config[122] = "*";
            Config[123] = "*";
            Config[124] = "*";
            Config[125] = "*";
            Config[126] = "Fan On Temp";
            Config[127] = "Ib TC";
            Config[128] = "Ib Shutdown Limit";
            Config[129] = "*";
            Config[130] = "Ib Level";
            Config[131] = "Ib Level Peak";
            Config[132] = "Ir/Is TP Filter";
            Config[133] = "Vbus Offset";
            Config[134] = "Vbus Cal";
            Config[135] = "Min Vbus";
            Config[136] = "*";
            Config[137] = "*";
            Config[138] = "Regen Power Max";
            Config[139] = "Regen Power TC";
            Config[140] = "Regen Dump Power Max";
            Config[141] = "Ib Offset";
            Config[142] = "Ib Cal";
            Config[143] = "Over Temp Warning Point";
            Config[144] = "Over Temp Shutdown Point";
            Config[145] = "*";
            Config[146] = "*";
            Config[147] = "Ib RMS Shutdown Limit";
            Config[148] = "Shutdown Reg Details";
            Config[149] = "Output Reg";
            Config[150] = "Input Reg";
            Config[151] = "*";
            Config[152] = "AC Phase Freq";
            Config[153] = "*";
            Config[154] = "*";
            Config[155] = "*";
            Config[156] = "*";
            Config[157] = "Min Motor Resistance";
            Config[158] = "*";
            Config[159] = "Accel Limit";
            Config[160] = "Decel Limit";
            Config[161] = "*";
            Config[162] = "*";
            Config[163] = "*";
            Config[164] = "*";
            // Config keeps the apostrophe in "Motor's" and "Load's"; only parentheses, colons and
            // commas are left out.
            Config[165] = "Position Motor's Index";
            Config[166] = "Position Load's Index";
            Config[167] = "*";
            Config[168] = "Tuning Config Reg";
            Config[169] = "Feature Config Reg";
            Config[170] = "Hardware Config Reg";
            Config[171] = "App Config Reg";
            Config[172] = "*";
            Config[173] = "*";
            Config[174] = "ROM Update Ack";
            Config[175] = "Alert Reg";
            Config[176] = "Warning RT Reg";
            Config[177] = "*";
            Config[178] = "Warning Accumulating Reg";
            Config[179] = "Software Status Accumulating Reg";
            Config[180] = "Status Accumulating Reg";
            Config[181] = "Status RT Reg";
            Config[182] = "Status/Attn Mask";
            Config[183] = "*";
            Config[184] = "*";
            Config[185] = "Status/Attn Rise Reg";
            Config[186] = "*";
            Config[187] = "Watchdog TC";
            Config[188] = "IEX Status Reg";
            // Config keeps "Clear On Read" as plain words at 189 and 190, where Short holds the
            // marker.
            Config[189] = "IEX Glitch Count Clear On Read";
            Config[190] = "IEX Glitch Count Peak Clear On Read";
            Config[191] = "IEX Input Reg";
            Config[192] = "IEX Input Rise Reg";
            Config[193] = "IEX Input Fall Reg";
            // Config repeats this label at 194 and 195, so a reverse lookup returns 194.
            Config[194] = "IEX Input Rise Reg Mask";
            Config[195] = "IEX Input Rise Reg Mask";
            Config[196] = "IEX Input Fall Reg Mask";
            Config[197] = "*";
            Config[198] = "IEX Output Reg";
            Config[199] = "IEX User Output Reg";
            Config[200] = "IEX Stop Output Reg";
            Config[201] = "Stepper Run Current";
            Config[202] = "Stepper Idle Current";
            Config[203] = "Stepper Accel Current";
            Config[204] = "*";
            Config[205] = "Max Velocity For Current RASâ„¢";
            Config[206] = "Stepper Torque Foldback TC";
            Config[207] = "Cmd Tuning Reg";
            Config[208] = "PLA Output Reg";
            // Config removes the colon after "Cmd Tuning" that Short keeps.
            Config[209] = "Cmd Tuning Attack";
            Config[210] = "Cmd Tuning g-Stopâ„¢";
            Config[211] = "Cmd Tuning Mode";
            Config[212] = "Cmd Tuning Delay";
            Config[213] = "*";
            Config[214] = "Jog Accel Limit";
            Config[215] = "*";
            Config[216] = "*";
            Config[217] = "*";
            Config[218] = "*";
            Config[219] = "*";
            Config[220] = "*";
            Config[221] = "*";
            Config[222] = "*";
            Config[223] = "*";
            Config[224] = "*";
            Config[225] = "*";
            Config[226] = "*";
            Config[227] = "*";
            // Config keeps only the symbol, "K-Zero", and drops the "Gain" word and brackets that
            // Short keeps.
            Config[228] = "K-Zero";
            Config[229] = "I-Zero";
            Config[230] = "Target Window";
            Config[231] = "Stability Window";
            Config[232] = "Kp Normal AutoTune";
            Config[233] = "Kp Soft AutoTune";
            Config[234] = "Ki Normal AutoTune";
            Config[235] = "Ki Soft AutoTune";
            Config[236] = "K-Out";
            Config[237] = "I-Out";
            Config[238] = "*";
            Config[239] = "*";
            Config[240] = "*";
            Config[241] = "*";
            Config[242] = "*";
            // Config keeps the direction as a plain trailing word.
            Config[243] = "Manual Velocity Max CW";
            Config[244] = "Manual Velocity Max CCW";
            Config[245] = "*";
            Config[246] = "*";
            Config[247] = "*";
            Config[248] = "*";
            Config[249] = "*";
            Config[250] = "*";
            Config[251] = "*";
            Config[252] = "Move To Switch Min Distance ";
            Config[253] = "*";
            // Config names all four velocity-follow entries, 254 to 257, while Short names only
            // 255 and 256.
            Config[254] = "Velocity Follow Deadband";
            Config[255] = "Velocity Follow Min Freq";
            Config[256] = "Velocity Follow Max Freq";
            Config[257] = "Velocity Follow Max Speed";
            Config[258] = "*";
            Config[259] = "Torque Follow Torque Max";
            Config[260] = "Torque Follow Over Speed TC";
            Config[261] = "Torque Follow Torque Filter TC";
            Config[262] = "Enable Input Filter TC";
            Config[263] = "Enable Pulse Filter TC";
            Config[264] = "Input B Filter TC";
            Config[265] = "*";
            Config[266] = "*";
            Config[267] = "*";
            Config[268] = "*";
            Config[269] = "1.65V TP";
            Config[270] = "*";
            Config[271] = "*";
            Config[272] = "*";
            Config[273] = "*";
            Config[274] = "*";
            Config[275] = "*";
            Config[276] = "*";
            Config[277] = "*";
            Config[278] = "*";
            Config[279] = "Vbus Max";
            Config[280] = "*";
            Config[281] = "PWM Input Freq Override";
            Config[282] = "*";
            Config[283] = "Step & Direction Velocity Adjust";
            Config[284] = "Step & Direction One-Time Adjust";
            Config[285] = "*";
            Config[286] = "*";
            Config[287] = "*";
            Config[288] = "Clamping Relax TC";
            Config[289] = "AutoTune Stroke Min";
            Config[290] = "AutoTune Stroke Max";
            Config[291] = "AutoTune Max Velocity";
            Config[292] = "AutoTune Max Accel";
            Config[293] = "AutoTune Max Torque";
            Config[294] = "AutoTune Max Voltage";
            // Config's "Kp-Zero" differs from "K-Zero" at 228 by one letter, so matching must be
            // exact.
            Config[295] = "Kp-Zero";
            Config[296] = "Kp-Out";
            Config[297] = "Ki-Zero";
            Config[298] = "Ki-Out";
            // Config names the AutoTune constants at 299 and 300, where Short holds the marker.
            Config[299] = "AutoTune Motor Kt";
            Config[300] = "AutoTune Nominal Kv";
            // A prefix match on "Kii" in Config finds index 8, indices 301 to 310 and "Kii Adjust"
            // at 374, so only an exact comparison picks out one slot. Kii(n) sits at 301 + n.
            Config[301] = "Kii0";
            Config[302] = "Kii1";
            Config[303] = "Kii2";
            Config[304] = "Kii3";
            Config[305] = "Kii4";
            Config[306] = "Kii5";
            Config[307] = "Kii6";
            Config[308] = "Kii7";
            Config[309] = "Kii8";
            Config[310] = "Kii9";
            Config[311] = "Kip0";
            Config[312] = "Kip1";
            Config[313] = "Kip2";
            Config[314] = "Kip3";
            Config[315] = "Kip4";
            Config[316] = "Kip5";
            Config[317] = "Kip6";
            Config[318] = "Kip7";
            Config[319] = "Kip8";
            Config[320] = "Kip9";
            Config[321] = "*";
            Config[322] = "Alt Speed Limit";
            Config[323] = "*";
            Config[324] = "PWM Input Cmd";
            Config[325] = "PWM Input Freq";
            Config[326] = "*";
            // Config writes R(n) as "R0" to "R9", at 327 + n.
            Config[327] = "R0";
            Config[328] = "R1";
            Config[329] = "R2";
            Config[330] = "R3";
            Config[331] = "R4";
            Config[332] = "R5";
            Config[333] = "R6";
            Config[334] = "R7";
            Config[335] = "R8";
            Config[336] = "R9";
            Config[337] = "Input A Filter TC";
            // Config keeps the input letter as a plain phrase, without the parentheses that Long
            // uses.
            Config[338] = "CW Velocity Limit Input A";
            Config[339] = "CCW Velocity Limit Input B";
            Config[340] = "Max Step Input Rate";
            Config[341] = "*";
            Config[342] = "Max Time @ 3x RMS Current Limit";
            Config[343] = "Max Allowed Travel From Home";
            Config[344] = "Homing Accel";
            Config[345] = "*";
            Config[346] = "Homing Decel";
            Config[347] = "Max Possible Travel Into Switch";
            Config[348] = "*";
            // Config names the fine-tuning entries 349 to 352 with the colon from Long removed.
            Config[349] = "Fine Tuning Kp Gain Factor";
            Config[350] = "Fine Tuning Kp-Zero Gain Factor";
            Config[351] = "Fine Tuning Ki Gain Factor";
            Config[352] = "Fine Tuning Slider Position";
            Config[353] = "Burst Mode Min Input Freq";
            Config[354] = "Kr";
            Config[355] = "*";
            // Config names this torque-follow speed, which Short leaves as the marker.
            Config[356] = "Torque Follow Max Speed";
            Config[357] = "Anti-Hunt Filter TC";
            Config[358] = "Valid OPal Modes";
            Config[359] = "Vbus @ Enable";
            Config[360] = "*";
            Config[361] = "*";
            Config[362] = "*";
            Config[363] = "*";
            Config[364] = "*";
            Config[365] = "*";
            Config[366] = "Hard Stop Alt Homing Torque Thresh";
            // Config removes both the comma and the parentheses that Short keeps here.
            Config[367] = "Velocity Meas Filtered";
            Config[368] = "*";
            Config[369] = "*";
            Config[370] = "*";
            Config[371] = "*";
            Config[372] = "*";
            Config[373] = "Kip Adjust";
            Config[374] = "Kii Adjust";
            Config[375] = "*";
            Config[376] = "*";
            Config[377] = "*";
            Config[378] = "*";
            Config[379] = "*";
            Config[380] = "*";
            Config[381] = "Voltage Mode Cmd";
            Config[382] = "Startup Max Motion";
            Config[383] = "Inductance Verify Max Motion";
            Config[384] = "Inductance Verify Min Motion";
            Config[385] = "*";
            Config[386] = "*";
            Config[387] = "*";
            Config[388] = "*";
            Config[389] = "Foldback Config Reg";
            Config[390] = "*";
            Config[391] = "*";
            Config[392] = "*";
            Config[393] = "*";
            Config[394] = "*";
            Config[395] = "*";
            Config[396] = "*";
            Config[397] = "*";
            Config[398] = "XPS Feature Attn 0";
            Config[399] = "XPS Feature Attn 1";
            Config[400] = "*";
            Config[401] = "XPS Feature + Torque Foldback";
            Config[402] = "XPS Feature - Torque Foldback";
            Config[403] = "XPS Feature In + Limit";
            Config[404] = "XPS Feature In - Limit";
            Config[405] = "*";
            Config[406] = "*";
            Config[407] = "*";
            Config[408] = "*";
            Config[409] = "*";
            Config[410] = "*";
            // Config drops the parentheses around "Driver Use Only" and keeps the words.
            Config[411] = "Attn Mask Driver Use Only";
            Config[412] = "*";
            Config[413] = "*";
            Config[414] = "*";
            Config[415] = "*";
            // Config names the captures at 416 and 417, with the comma before the input letter
            // removed.
            Config[416] = "High-Speed Position Capture Input A";
            Config[417] = "Position Capture Input B";
            Config[418] = "Min Operating Voltage";
            Config[419] = "*";
            Config[420] = "*";
            Config[421] = "VRS Torque Filter TC";
            Config[422] = "*";
            Config[423] = "*";
            Config[424] = "*";
            Config[425] = "*";
            Config[426] = "*";
            Config[427] = "*";
            Config[428] = "Power Status Reg";
            Config[429] = "*";
            Config[430] = "*";
            Config[431] = "*";
            Config[432] = "*";
            Config[433] = "Drive Temp";
            Config[434] = "Alerts Accumulating Reg";
            Config[435] = "Accel Alert Trip";
            Config[436] = "App Config Reg 1";
            Config[437] = "Input A PWM Cmd";
            Config[438] = "Input A PWM Freq";
            Config[439] = "*";
            Config[440] = "Alt Torque Limit";
            Config[441] = "*";
            Config[442] = "*";
            Config[443] = "*";
            Config[444] = "*";
            Config[445] = "Alt Torque TC";
            Config[446] = "Dual PWM Mode Max Velocity";
            Config[447] = "*";
            Config[448] = "Max Time @ 3x RMS Current Slow Limit";
            Config[449] = "*";
            Config[450] = "Vbus Max Adjust Rate";
            Config[451] = "Soft Start PWM Freq";
            Config[452] = "Input A Sw Cmd Override";
            Config[453] = "*";
            Config[454] = "*";
            Config[455] = "Position Recovery Accel";
            Config[456] = "Min Operating Voltage";
            // Config keeps the word "Unused" here and at 459 instead of the marker, so a marker
            // test on Config does not treat them as unused.
            Config[457] = "Power Event Shutdown Mask Unused";
            Config[458] = "AC Loss Exception TC";
            Config[459] = "AC Phase Loss Exception Time Unused";
            Config[460] = "Ib RMS Slow TC";
            Config[461] = "User Max Temperatue";
            Config[462] = "*";
            Config[463] = "*";
            // Config drops the parentheses around "User", and the word is what keeps this label
            // apart from "Ib Shutdown Limit" at 128.
            Config[464] = "Ib Shutdown Limit User";
            Config[465] = "*";
            Config[466] = "*";
            Config[467] = "*";
            // Config names the precision homing entries 468 and 469 with the colon removed.
            Config[468] = "Precision Homing Index Home Target";
            Config[469] = "Precision Homing Index Home Last";
            Config[470] = "Zone Foldback + Torque";
            Config[471] = "Zone Foldback - Torque";
            Config[472] = "Zone Foldback + Posn A";
            Config[473] = "Zone Foldback + Posn B";
            Config[474] = "Zone Foldback - Posn A";
            Config[475] = "Zone Foldback - Posn B";
            Config[476] = "Zone Foldback TC";
            Config[477] = "*";
            Config[478] = "*";
            Config[479] = "*";
            Config[480] = "*";
            Config[481] = "*";
            Config[482] = "*";
            Config[483] = "*";
            Config[484] = "*";
            Config[485] = "*";
            Config[486] = "*";
            Config[487] = "*";
            Config[488] = "*";
            Config[489] = "*";
            Config[490] = "*";
            Config[491] = "*";
            Config[492] = "*";
            Config[493] = "*";
            Config[494] = "*";
            Config[495] = "*";
            Config[496] = "*";
            Config[497] = "Incremental Distance Accel Limit 1";
            Config[498] = "Incremental Distance Accel Limit 2";
            Config[499] = "Incremental Distance Accel Limit 3";
            // With the colon removed, this Config label repeats the word "Switch".
            Config[500] = "Move To Switch Switch Count";
            Config[501] = "*";
            Config[502] = "*";
            Config[503] = "*";
            Config[504] = "*";
            Config[505] = "*";
            Config[506] = "*";
            Config[507] = "*";
            Config[508] = "*";
            // Config names the distance into the switch, which Short leaves as the marker.
            Config[509] = "Move To Switch Distance Into Switch";
            Config[510] = "*";
            Config[511] = "MicroLoop Motor Status Reg";
            Config[512] = "*";
            Config[513] = "*";
            Config[514] = "*";
            Config[515] = "*";
            Config[516] = "*";
            Config[517] = "*";
            Config[518] = "I/O TP 1";
            Config[519] = "Input Config Reg";
            Config[520] = "*";
            Config[521] = "*";
            Config[522] = "Internal OP Mode Override";
            Config[523] = "*";
            Config[524] = "Torque Limit App Display";
            Config[525] = "+ Torque Limit App Display";
            Config[526] = "- Torque Limit App Display";
            Config[527] = "*";
            Config[528] = "Home Sensor Inverted App Display";
            Config[529] = "*";
            Config[530] = "*";
            Config[531] = "*";
            Config[532] = "*";
            Config[533] = "*";
            Config[534] = "*";
            Config[535] = "Alt Name Server";
            Config[536] = "*";
            Config[537] = "*";
            Config[538] = "*";
            Config[539] = "*";
            // Config names the slow homing speed here and the fast one at 657, which sit far apart
            // in the numbering.
            Config[540] = "Target Homing Speed Slow";
            Config[541] = "In-Range Velocity Window TC";
            Config[542] = "In-Range Position Window TC";
            Config[543] = "Current OP Mode";
            Config[544] = "Requested OP Mode";
            Config[545] = "+ Torque Limit";
            Config[546] = "- Torque Limit";
            Config[547] = "*";
            Config[548] = "*";
            Config[549] = "*";
            Config[550] = "Following Error Window TC";
            Config[551] = "Decel Limit For Stopping";
            // Config uses one "Profile Move" prefix for 552 to 556, with no colon.
            Config[552] = "Profile Move Target Decel";
            Config[553] = "Profile Move Target Accel";
            Config[554] = "Profile Move Target Position";
            Config[555] = "Profile Move Target Velocity";
            Config[556] = "Profile Move Target Torque";
            Config[557] = "Homing Position Adjust/Offset";
            Config[558] = "*";
            Config[559] = "*";
            Config[560] = "*";
            Config[561] = "Behavior On Halt Cmd";
            Config[562] = "Behavior On Disable Cmd";
            // The trailing "Last" in 563 to 566 keeps these Config labels distinct from 552 to
            // 555.
            Config[563] = "Profile Move Target Position Last";
            Config[564] = "Profile Move Target Velocity Last";
            Config[565] = "Profile Move Target Accel Last";
            Config[566] = "Profile Move Target Decel Last";
            // Config keeps the "+" and "-" edge signs and removes the colon after "Touch Probe".
            Config[567] = "Touch Probe Config Reg";
            Config[568] = "Touch Probe Status Reg";
            Config[569] = "Touch Probe + Edge Position Capture";
            Config[570] = "Touch Probe + Edge Count";
            Config[571] = "Touch Probe - Edge Position Capture";
            Config[572] = "Touch Probe - Edge Count";
            Config[573] = "*";
            Config[574] = "Encap Inactivity Timeout";
            Config[575] = "Index Refine Vector Adjust";
            Config[576] = "D-Current Refine Vector Adjust";
            Config[577] = "*";
            Config[578] = "*";
            Config[579] = "D-Current Refine RMS Headroom";
            Config[580] = "D-Current Refine Ramp-Up Time";
            // Config removes the comma before "Stepper" and "Servo" that Short keeps.
            Config[581] = "Mag-Align Sweep Stepper";
            Config[582] = "Mag-Align Sweep Servo";
            Config[583] = "*";
            Config[584] = "*";
            Config[585] = "*";
            Config[586] = "*";
            Config[587] = "Status Reg";
            Config[588] = "PWM Output Freq Selection";
            Config[589] = "*";
            Config[590] = "*";
            Config[591] = "*";
            Config[592] = "Digital Input Value Reg";
            Config[593] = "*";
            Config[594] = "*";
            Config[595] = "*";
            Config[596] = "*";
            Config[597] = "*";
            Config[598] = "*";
            Config[599] = "*";
            Config[600] = "*";
            Config[601] = "*";
            Config[602] = "*";
            Config[603] = "*";
            Config[604] = "*";
            Config[605] = "*";
            Config[606] = "*";
            Config[607] = "*";
            Config[608] = "*";
            Config[609] = "*";
            Config[610] = "*";
            Config[611] = "*";
            Config[612] = "*";
            Config[613] = "*";
            Config[614] = "*";
            Config[615] = "*";
            Config[616] = "*";
            Config[617] = "*";
            Config[618] = "*";
            Config[619] = "*";
            Config[620] = "*";
            Config[621] = "*";
            Config[622] = "*";
            Config[623] = "*";
            Config[624] = "*";
            Config[625] = "*";
            Config[626] = "*";
            Config[627] = "*";
            Config[628] = "*";
            Config[629] = "*";
            Config[630] = "*";
            Config[631] = "*";
            Config[632] = "*";
            Config[633] = "*";
            Config[634] = "*";
            Config[635] = "*";
            Config[636] = "*";
            Config[637] = "*";
            Config[638] = "*";
            Config[639] = "*";
            Config[640] = "*";
            Config[641] = "*";
            Config[642] = "*";
            Config[643] = "*";
            Config[644] = "*";
            Config[645] = "*";
            Config[646] = "*";
            Config[647] = "*";
            Config[648] = "*";
            Config[649] = "*";
            Config[650] = "*";
            Config[651] = "M0 I/O Config Reg";
            Config[652] = "M1 I/O Config Reg";
            Config[653] = "M2 I/O Config Reg";
            Config[654] = "M3 I/O Config Reg";
            Config[655] = "*";
            Config[656] = "Homing Accel";
            // Config names the fast homing speed, which Short leaves as the marker.
            Config[657] = "Target Homing Speed Fast";
            Config[658] = "M0 Communication Error Info Reg";
            Config[659] = "M1 Communication Error Info Reg";
            Config[660] = "M2 Communication Error Info Reg";
            Config[661] = "M3 Communication Error Info Reg";
            Config[662] = "M0 Receive Packet Queue Info Reg";
            Config[663] = "M1 Receive Packet Queue Info Reg";
            Config[664] = "M2 Receive Packet Queue Info Reg";
            Config[665] = "M3 Receive Packet Queue Info Reg";
            Config[666] = "M0 Send Packet Queue Info Reg";
            Config[667] = "M1 Send Packet Queue Info Reg";
            Config[668] = "M2 Send Packet Queue Info Reg";
            Config[669] = "M3 Send Packet Queue Info Reg";
            Config[670] = "M0 Serial Error Info Reg";
            Config[671] = "M1 Serial Error Info Reg";
            Config[672] = "M2 Serial Error Info Reg";
            Config[673] = "M3 Serial Error Info Reg";
            Config[674] = "Packet Info Reg";
            Config[675] = "*";
            Config[676] = "ISR Overrun Count";
            Config[677] = "Max ISR Cycle Time";
            Config[678] = "Min ISR Cycle Time";
            Config[679] = "*";
            Config[680] = "*";
            Config[681] = "*";
            Config[682] = "*";
            Config[683] = "*";
            Config[684] = "*";
            Config[685] = "M0 Meas Feedback Period";
            Config[686] = "M1 Meas Feedback Period";
            Config[687] = "M2 Meas Feedback Period";
            Config[688] = "M3 Meas Feedback Period";
            Config[689] = "*";
            Config[690] = "*";
            Config[691] = "*";
            Config[692] = "*";
            Config[693] = "*";
            Config[694] = "*";
            Config[695] = "*";
            Config[696] = "*";
            Config[697] = "*";
            Config[698] = "*";
            Config[699] = "*";
            Config[700] = "*";
            Config[701] = "*";
            Config[702] = "*";
            Config[703] = "*";
            Config[704] = "*";
            Config[705] = "*";
            Config[706] = "*";
            Config[707] = "*";
            Config[708] = "*";
            // Config names only the clutch acceleration of each following group, every fourth slot
            // from 709.
            Config[709] = "M0 Following Clutch Accel";
            Config[710] = "*";
            Config[711] = "*";
            Config[712] = "*";
            Config[713] = "M1 Following Clutch Accel";
            Config[714] = "*";
            Config[715] = "*";
            Config[716] = "*";
            Config[717] = "M2 Following Clutch Accel";
            Config[718] = "*";
            Config[719] = "*";
            Config[720] = "*";
            Config[721] = "M3 Following Clutch Accel";
            Config[722] = "Max Foreground Time";
            Config[723] = "*";
            Config[724] = "Max Slot Jitter";
            Config[725] = "Diag Bad Checksum Count";
            Config[726] = "Diag Frag Packet Count";
            Config[727] = "Diag Stray Packet Count";
            Config[728] = "Diag Buffer Overrun Count";
            Config[729] = "App Bad Checksum Count";
            Config[730] = "App Frag Packet Count";
            Config[731] = "App Stray Packet Count";
            Config[732] = "App Overrun Count";
            Config[733] = "App Tx Buffer Overrun Count";
            Config[734] = "App Rx Buffer Overrun Count";
            Config[735] = "*";
            Config[736] = "*";
            Config[737] = "*";
            Config[738] = "*";
            Config[739] = "*";
            Config[740] = "*";
            Config[741] = "Motor Feedback RPI";
            Config[742] = "App Rx FIFO Overrun Count";
            Config[743] = "App Rx FIFO Max";
            Config[744] = "App Rx Buffer Max";
            Config[745] = "App Tx Buffer Max";
            Config[746] = "*";
            Config[747] = "M0 Tx Max Channel Utilization";
            Config[748] = "M1 Tx Max Channel Utilization";
            Config[749] = "M2 Tx Max Channel Utilization";
            Config[750] = "M3 Tx Max Channel Utilization";
            Config[751] = "M0 Rx Max Channel Utilization";
            Config[752] = "M1 Rx Max Channel Utilization";
            Config[753] = "M2 Rx Max Channel Utilization";
            Config[754] = "M3 Rx Max Channel Utilization";
            // Config names the high-priority receive queues at 755 + m and the low-priority ones
            // at 759 + m, without parentheses; the send queues at 763 + m hold the marker.
            Config[755] = "M0 Receive Queue Max Size High Priority";
            Config[756] = "M1 Receive Queue Max Size High Priority";
            Config[757] = "M2 Receive Queue Max Size High Priority";
            Config[758] = "M3 Receive Queue Max Size High Priority";
            Config[759] = "M0 Receive Queue Max Size Low Priority";
            Config[760] = "M1 Receive Queue Max Size Low Priority";
            Config[761] = "M2 Receive Queue Max Size Low Priority";
            Config[762] = "M3 Receive Queue Max Size Low Priority";
            Config[763] = "*";
            Config[764] = "*";
            Config[765] = "*";
            Config[766] = "*";
            Config[767] = "*";
            Config[768] = "*";
            Config[769] = "*";
            Config[770] = "*";
            Config[771] = "*";
            Config[772] = "Motor Error Recovery Status Reg";
            Config[773] = "*";
            Config[774] = "*";
            Config[775] = "*";
            Config[776] = "*";
            Config[777] = "*";
            Config[778] = "*";
            Config[779] = "*";
            Config[780] = "*";
            Config[781] = "App Bad Sequence Count";
            Config[782] = "Diag Bad Sequence Count";
            Config[783] = "*";
            Config[784] = "*";
            Config[785] = "*";
            Config[786] = "*";
            Config[787] = "*";
            Config[788] = "*";
            Config[789] = "*";
            Config[790] = "*";
            // Config matches Short for the move-type acknowledgments at 791 + m.
            Config[791] = "M0 Move Type Ack Clear On Read";
            Config[792] = "M1 Move Type Ack Clear On Read";
            Config[793] = "M2 Move Type Ack Clear On Read";
            Config[794] = "M3 Move Type Ack Clear On Read";
            Config[795] = "*";
            Config[796] = "*";
            Config[797] = "*";
            Config[798] = "*";
            Config[799] = "*";
            Config[800] = "*";
            Config[801] = "*";
            Config[802] = "*";
            Config[803] = "*";
            Config[804] = "*";
            Config[805] = "Ethernet Error Info Reg";
            Config[806] = "Average I/O MPI";
            Config[807] = "Min I/O MPI";
            Config[808] = "Max I/O MPI";
            Config[809] = "I/O MPI Standard Deviation";
            Config[810] = "*";
            Config[811] = "*";
            Config[812] = "*";
            Config[813] = "*";
            Config[814] = "*";
            Config[815] = "*";
            Config[816] = "*";
            Config[817] = "*";
            Config[818] = "*";
            // Config matches Short for all 26 digilog thresholds at 819 + 2n + k.
            Config[819] = "I/O 00 Digilog Low Thresh";
            Config[820] = "I/O 00 Digilog High Thresh";
            Config[821] = "I/O 01 Digilog Low Thresh";
            Config[822] = "I/O 01 Digilog High Thresh";
            Config[823] = "I/O 02 Digilog Low Thresh";
            Config[824] = "I/O 02 Digilog High Thresh";
            Config[825] = "I/O 03 Digilog Low Thresh";
            Config[826] = "I/O 03 Digilog High Thresh";
            Config[827] = "I/O 04 Digilog Low Thresh";
            Config[828] = "I/O 04 Digilog High Thresh";
            Config[829] = "I/O 05 Digilog Low Thresh";
            Config[830] = "I/O 05 Digilog High Thresh";
            Config[831] = "I/O 06 Digilog Low Thresh";
            Config[832] = "I/O 06 Digilog High Thresh";
            Config[833] = "I/O 07 Digilog Low Thresh";
            Config[834] = "I/O 07 Digilog High Thresh";
            Config[835] = "I/O 08 Digilog Low Thresh";
            Config[836] = "I/O 08 Digilog High Thresh";
            Config[837] = "I/O 09 Digilog Low Thresh";
            Config[838] = "I/O 09 Digilog High Thresh";
            Config[839] = "I/O 10 Digilog Low Thresh";
            Config[840] = "I/O 10 Digilog High Thresh";
            Config[841] = "I/O 11 Digilog Low Thresh";
            Config[842] = "I/O 11 Digilog High Thresh";
            Config[843] = "I/O 12 Digilog Low Thresh";
            Config[844] = "I/O 12 Digilog High Thresh";
            // Every Config slot from 845 to 880 holds the marker, as in Short.
            Config[845] = "*";
            Config[846] = "*";
            Config[847] = "*";
            Config[848] = "*";
            Config[849] = "*";
            Config[850] = "*";
            Config[851] = "*";
            Config[852] = "*";
            Config[853] = "*";
            Config[854] = "*";
            Config[855] = "*";
            Config[856] = "*";
            Config[857] = "*";
            Config[858] = "*";
            Config[859] = "*";
            Config[860] = "*";
            Config[861] = "*";
            Config[862] = "*";
            Config[863] = "*";
            Config[864] = "*";
            Config[865] = "*";
            Config[866] = "*";
            Config[867] = "*";
            Config[868] = "*";
            Config[869] = "*";
            Config[870] = "*";
            Config[871] = "*";
            Config[872] = "*";
            Config[873] = "*";
            Config[874] = "*";
            Config[875] = "*";
            Config[876] = "*";
            Config[877] = "*";
            Config[878] = "*";
            Config[879] = "*";
            // Config's highest assigned slot is 880, the same as Long and Short, so the three
            // arrays accept the same range of indices.
            Config[880] = "*";
        }
    }
}
