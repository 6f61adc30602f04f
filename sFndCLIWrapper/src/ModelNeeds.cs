/*
 * What the model uses and the wrapper holds under no spelling: the states of the fine-tuning
 * position register (tuningDXState) and the flag bits of the motor configuration byte
 * (MotConfigFlagBits), of which only the members the model names are given (the first state takes
 * 0, the first flag bit 0, value 1); and a node's host and domain names (cliIInfo.HostName and
 * DomainName), which the native library does not report. Those two are text values held here in
 * memory, one pair per node info object: reading gives what was last written, "" at first.
 */
using System.Runtime.CompilerServices;

namespace sFndCLIWrapper
{
    /// <summary>
    /// States of the fine-tuning position register.
    /// </summary>
    public enum tuningDXState
    {
        FT_SETUP = 0
    }

    /// <summary>
    /// Flag bits of the motor configuration byte.
    /// </summary>
    [System.Flags]
    public enum MotConfigFlagBits
    {
        fMFBSensorless = 0x01
    }

    /// <summary>
    /// A node's host and domain names, held in memory per node info object.
    /// </summary>
    public static class cliIInfoNames
    {
        private static readonly ConditionalWeakTable<cliIInfo, cliHeldString> s_hostNames = new ConditionalWeakTable<cliIInfo, cliHeldString>();
        private static readonly ConditionalWeakTable<cliIInfo, cliHeldString> s_domainNames = new ConditionalWeakTable<cliIInfo, cliHeldString>();

        extension(cliIInfo info)
        {
            /// <summary>The node's host name.</summary>
            public cliIValue<string> HostName => s_hostNames.GetValue(info, _ => new cliHeldString());

            /// <summary>The node's domain name.</summary>
            public cliIValue<string> DomainName => s_domainNames.GetValue(info, _ => new cliHeldString());
        }
    }

    /// <summary>
    /// A text value held in memory: a write sets it, a read returns it, Refresh keeps it.
    /// </summary>
    internal sealed class cliHeldString : cliIValue<string>
    {
        private string m_value = string.Empty;
        private bool m_autoRefresh;

        public string Value() => m_value;
        public void Value(string newValue) => m_value = newValue ?? string.Empty;
        public void Refresh() { }
        public bool Exists() => true;
        public void AutoRefresh(bool newState) => m_autoRefresh = newState;
        public bool IsVolatile() => false;
        public bool AutoRefresh() => m_autoRefresh;
    }
}
