/*
 * Stop codes passed to cliIPort.NodeStop as an int. Codes 0x00 to 0x04 match the cliMGStopStyles
 * numbering, and the e-stop and disable variants add 0x10 and 0x80 to their base style; for
 * example, STOP_TYPE_ESTOP_DISABLE_RAMP is 0x80 | 0x10 | 0x01 = 0x91.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliNodeStopCodes enumeration contains values that specify the stop mode.
    /// </summary>
    public enum cliNodeStopCodes 
    {
        STOP_TYPE_ABRUPT = 0x00,
        STOP_TYPE_RAMP = 0x01,
        STOP_TYPE_AFTER_CYCLE = 0x02,
        STOP_TYPE_IGNORE = 0x03,
        STOP_TYPE_RAMP_AT_DECEL = 0x04,
        STOP_TYPE_ESTOP_ABRUPT = 0x10,
        STOP_TYPE_ESTOP_RAMP = 0x11,
        STOP_TYPE_ESTOP_RAMP_AT_DECEL = 0X14,
        STOP_TYPE_QUIET = 0x40,
        STOP_TYPE_DISABLE_ABRUPT = 0x80,
        STOP_TYPE_DISABLE_RAMP = 0x81,
        STOP_TYPE_DISABLE_RAMP_AT_DECEL = 0x84,
        STOP_TYPE_ESTOP_DISABLE_RAMP = 0x91,
        STOP_TYPE_CLR_ESTOP = 0x18,
        STOP_TYPE_CLR_CTRLD = 0x28,
        STOP_TYPE_CLR_DISABLE = 0x88,
        STOP_TYPE_CLR_ALL = 0xF8
    };
}
