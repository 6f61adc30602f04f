/*
 * Lists stop styles without explicit values, so they are numbered 0 to 4 in declaration order, the
 * same numbers the first five cliNodeStopCodes members carry, with RAMP at 1 in both.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliMGStopStyles enumeration contains values that specify the stop mode.
    /// </summary>
    public enum cliMGStopStyles
    {
        MG_STOP_STYLE_ABRUPT,                  // cut power to the Move Engine and assume 0 torque
        MG_STOP_STYLE_RAMP,                    // use reg_stpRmpRate to reach 0 velocity 
        MG_STOP_STYLE_AFTER_CYCLE,             // stop like MG_STOP_STYLE_RAMP after cyc_n cycles done
        MG_STOP_STYLE_IGNORE,                  // stop command has no effect now
        MG_STOP_STYLE_RAMP_AT_DECEL,           // use decel rate for ramp limit, servo reaches 0 velocity ramping down
    };
}
