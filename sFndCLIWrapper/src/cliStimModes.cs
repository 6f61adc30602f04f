/*
 * Stimulus modes with explicit values 0 through 7, each naming what the stimulus register drives,
 * followed by a bound entry.
 */
namespace sFndCLIWrapper
{
    public enum cliStimModes
    {
        STIM_OFF = 0,               // no operation
        STIM_VEL = 1,               // stim reg is commanded velocity
        STIM_TRQ = 2,               // stim reg is commanded current
        STIM_POSN = 3,              // commanded position is set equal to reg value
        STIM_CAL = 4,               // stim reg is encoder count
        STIM_MOVE_ONCE = 5,         // start one move to location in register at speed reg, accel decel in regs
        STIM_MOVE_RECP = 6,         // start reciprocating moves;
        STIM_MOVE_REPEAT = 7,       // repeat same move n cycles
        /// <summary>
        /// STIM_REF_MAX equals the number of real modes, 8, so a mode m is in range when 0 &lt;= m
        /// &lt; STIM_REF_MAX.
        /// </summary>
        STIM_REF_MAX = 8            // not a mode, just a bounding checker value
    }
    //--------------------------------------------------
}
