/*
 * Network source values returned by cliIPort.GetNetworkSource, numbered 0 to 2 with UNKNOWN_NET
 * last of those; the further sources the program names follow from 3.
 */
namespace sFndCLIWrapper
{
    /// <summary>
    /// The cliNodeNetSource enumeration contains values that describe the network socket proxy settings.
    /// </summary>
    public enum cliNodeNetSource
    {
        APP_NET,
        DIAG_NET,
        UNKNOWN_NET,
        ADDRESSING_GLOBALSET,
        CLI_NET_SOURCE_SERIAL,
        DRIVE,
        DriveBus,
        FpgaGeneral,
        IpBus,
        LocalSource,
        nnsNETWORK_TYPE_CNT,
    };
}
