/*
 * Extended node setup: network watchdog time plus application and hardware configuration
 * registers, each a cached value.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliISetupEx : IDisposable
    {
        cliIValue<double> NetWatchdogMsec { get; }
        cliIValue<cliMNAppConfigReg> App { get; }
        cliIValue<cliMNHwConfigReg> HW { get; }
        cliINode Node { get; }
    }
}
