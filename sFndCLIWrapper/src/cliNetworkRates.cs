/*
 * Names link speeds by multiples of 9600 baud, each value being the actual rate: MN_BAUD_12X is 12
 * × 9600 = 115200.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliNetworkRates enumeration contains values that represent network communication link speeds.
    /// </summary>
    public enum cliNetworkRates
    {
        MN_BAUD_1X = 9600,
        MN_BAUD_12X = 115200,
        MN_BAUD_24X = 230400,
        MN_BAUD_48X = 460800,
        MN_BAUD_96X = 921600,
        MN_BAUD_108X = 1036800,
    };
}
