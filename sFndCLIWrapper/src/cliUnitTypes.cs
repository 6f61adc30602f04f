/*
 * Unit tags reported by cliIParamInfo.UnitType, all with explicit values. The groups follow
 * meaning rather than number, so values within a group jump: CURRENT is 7 but CURRENT_2 is 39, and
 * TIME_MIN is 35 while the other time units sit at 8 to 11. The values run from 0 to 47 with 45
 * unused, and U_AMP is not the last one declared; the further unit tags the program names follow
 * from 48.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliUnitTypes enumeration contains values that specify parameter unit types.
    /// </summary>
    public enum cliUnitTypes 
    {
        NO_UNIT = 0,            // counts/undefined
        BIT_FIELD = 1,          // Bit Field (binary bit parts)

        // Distance Types
        DX_TICK = 2,            // count (ticks)
        DX_INCH = 3,            // inch
        DX_MM = 4,              // millimeter
        DX_REV = 5,             // revolution

        // Electrical Type
        VOLT = 6,               // volt
        CURRENT = 7,            // amps
        /// <summary>
        /// CURRENT_2 sits with the electrical units but takes 39, so a range test such as VOLT
        /// &lt;= u &lt;= CURRENT does not cover it.
        /// </summary>
        CURRENT_2 = 39,
        M_VOLT = 46,            // mVoltage
        U_AMP = 47,             // uAmps

        // Time Types
        TIME_S = 8,             // second
        TIME_MSEC = 9,          // millisecond
        TIME_USEC = 10,         // microsecond
        TIME_MIN = 35,          // minute

        /// <summary>
        /// At 50 microseconds per sample, one second is 1,000,000 / 50 = 20,000 samples and one
        /// millisecond is 20 samples.
        /// </summary>
        TIME_SAMPLE = 11,       // 50 usecond sample rate

        // Velocity Types (remember these are changed during a reinterpretation)
        VEL_TICK_MSEC = 12,     // counts/msec /msec
        VEL_TICK_MSEC2 = 13,    // (counts/msec)/msec    - accel uses this
        /// <summary>
        /// One count per 50 microsecond sample equals 20,000 counts per second in VEL_TICKS_S
        /// terms.
        /// </summary>
        VEL_TICK_SAMPLE = 14,   // counts/50 usec
        VEL_TICK_SAMPLE2 = 15,  // counts/sample/sample - accel uses this
        VEL_RPM = 16,           // RPM
        VEL_RPS = 17,           // RPS
        VEL_IPS = 18,           // inch/s
        VEL_MMPS = 19,          // mm/s
        VEL_TICKS_S = 32,       // counts/s
        VEL_TICKS_S2 = 33,      // counts/s/s

        //string
        STRING8 = 20,
        OSTRING = 21,

        // versions
        FW_VERS = 22,
        HW_VERS = 23,
        SHIPOUT_VERS = 38, 

        DEV_ID = 24,            // opaque, meaningless integer ID, type depends on usage
        // loop frequency
        IOC_HZ = 25,            // control loop frequency
        UNIT_HZ = 26,           // end unit controller loop, 100% load when calc time = loop period.
        // temperature
        DEG_C = 27,             // temperature
        VOLTS_PER_KRPM = 28,    // RMS volts/1000 rpm
        VPEAK_PER_KRPM = 42,    // Peak Velocity(in Volts)/1000 rpm
        HOURS = 29,
        STRING = 30,
        TORQUE_LIMIT = 36,
        // angle
        DEGREES = 31,           // degree
        PERCENT_MAX = 34,       // in percent of max
        OHM = 37,
        // jerk
        JERK = 40,              // counts per second cubed, normally

        // torque limit straping
        PCNT_TRQ_LIM = 41,      // torque limit setting on byte of binary bits (0..255)

        // kt values
        CNTS_PER_REV = 43,      // counts per revolution

        //Percent of shutdown
        PCNT_SHUTDOWN = 44,
        Accel = 48,
        COUNTS_PER_S_3 = 49,
        CPU_CLICON_NUM_NA = 50,
        CPU_CLICON_NUM_NUL = 51,
        DISTANCE = 52,
        INERTIA = 53,
        PERCENT_SIX_4 = 54,
        PER_MILLISECOND = 55,
        Ratio = 56,
        SERVO = 57,
        SHIFTED_32 = 58,
        TIME = 59,
        TORQUE = 60,
        TORQUECONST = 61,
        UNIT_RPM_SEC = 62,
        UNIT_TIME_SQUARE = 63,
        VELOCITY = 64,
        VOLTAGE_PER_S = 65,
        cli_ML_CurrentPeak = 66,
    }
    //---------------------------------------------------------------------------
}
