/*
 * Network source values returned by cliIPort.GetNetworkSource, numbered 0 to 2 with UNKNOWN_NET
 * last of those. LocalSource, which the brake control compares with, and nnsNETWORK_TYPE_CNT,
 * the source a disposed node reports, follow.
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
        LocalSource,
        nnsNETWORK_TYPE_CNT,
    };
}
