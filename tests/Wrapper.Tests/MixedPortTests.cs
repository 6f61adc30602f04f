/*
 * Tests of the wrapper over the simulated library's third port, which holds one node of each kind other
 * than the ClearPath-SC motors: an EtherNet/IP hub, an EtherCAT drive, an EtherNet/IP native drive
 * and an EtherNet/IP drive. The three ports are hubbed by name and opened together, as
 * CliSystemManager.ConfigureNetworkPorts does; the EtherCAT drive's dictionary is used as
 * EcParamGenerator and EcParameterBase use it.
 */
using sFndCLIWrapper;
using Xunit;

namespace Wrapper.Tests
{
    [Collection("Device")]
    public class MixedPortTests : IDisposable
    {
        private readonly cliSystemManager m_mgr;
        private readonly cliIPort m_port;

        public MixedPortTests()
        {
            m_mgr = new cliSystemManager();
            for (uint port = 0; port < sFnd.Sim.PortMax; port++)
            {
                m_mgr.ComPortHub(port, "COM" + (3 + port), cliNetworkRates.MN_BAUD_12X);
            }
            m_port = m_mgr.Ports(2);
            m_mgr.PortsOpen(sFnd.Sim.PortMax);
        }

        public void Dispose()
        {
            m_mgr.PortsClose();
            m_mgr.Dispose();
        }

        [Fact]
        public void EtherCatParameter_WriteReadsBackFromTheNode()
        {
            cliINode node = m_port.Nodes(1);
            // As EcParamGenerator: walk the dictionary by position; find the max motor speed (0x6080:0).
            cliIEtherCatParameter speed = Enumerable.Range(0, (int)node.Info.Ex.GetEtherCatParamCount())
                .Select(i => node.Info.Ex.GetEtherCatParameter((ushort)i))
                .Single(p => p.Index == 0x6080 && p.Subindex == 0);
            Assert.Equal(4, speed.Size);

            // As EcParameterBase.ValueSetRequest: write the bytes, then refresh.
            speed.Value = BitConverter.GetBytes(12345u);
            speed.Refresh();
            Assert.Equal(12345, speed.ValueDouble);
            Assert.Equal(12345u, node.Info.Ex.GetEtherCatParamValue(0x6080, 0));
        }
    }
}
