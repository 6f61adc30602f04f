/*
 * Tests of the wrapper over the stand-in's third port, which holds one node of each kind other
 * than the ClearPath-SC motors: an EtherNet/IP hub, an EtherCAT drive, an EtherNet/IP native drive
 * and an EtherNet/IP drive. The three ports are hubbed by name and opened together, as
 * CliSystemManager.ConfigureNetworkPorts does; the nodes are read as the model's NodeFactory reads
 * them and their EtherCAT dictionary as EcParamGenerator and EcParameterBase use it.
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
            for (uint port = 0; port < 3; port++)
            {
                m_mgr.ComPortHub(port, "COM" + (3 + port), cliNetworkRates.MN_BAUD_12X);
            }
            m_port = m_mgr.Ports(2);
            m_mgr.PortsOpen(3);
        }

        public void Dispose()
        {
            m_mgr.PortsClose();
            m_mgr.Dispose();
        }

        [Fact]
        public void ThirdPort_ListsTheOtherNodeKinds()
        {
            var kinds = Enumerable.Range(0, m_port.NodeCount())
                .Select(i => m_port.Nodes(i))
                .Select(n => (n.Info.NodeType(), n.Info.Ex.NodeID, n.Info.Ex.HardwarePlatform))
                .ToList();

            Assert.Equal(new[]
            {
                (cliIInfo._nodeTypes.ntIP, cliNodeIds.NODEID_IP_HUB, cliMNOptionReg._hwPlatforms.HW_IP_HUB),
                (cliIInfo._nodeTypes.CLEARPATH_SC_ADV, cliNodeIds.NODEID_EC, cliMNOptionReg._hwPlatforms.HW_ETHERCAT),
                (cliIInfo._nodeTypes.ntIP, cliNodeIds.NODEID_IP_NATIVE, cliMNOptionReg._hwPlatforms.HW_ETHERNET_IP_NATIVE),
                (cliIInfo._nodeTypes.ntIP, cliNodeIds.NODEID_IP, cliMNOptionReg._hwPlatforms.HW_CLEARPATH),
            }, kinds);
        }

        [Fact]
        public void IpHub_GivesItsAssembliesAndAppliesNetSettings_OtherNodesRefuse()
        {
            cliINode hub = m_port.Nodes(0);
            // As IpHubNode.GetAssemblies: prepare the run assembly, then read it and the idle one by chunk.
            hub.AsmGet(true, true, 0);
            byte[] run = Enumerable.Range(0, 9).SelectMany(c => hub.AsmGet(true, false, (uint)c)).ToArray();
            byte[] idle = Enumerable.Range(0, 6).SelectMany(c => hub.AsmGet(false, false, (uint)c)).ToArray();
            Assert.Equal(sFnd.Sim.AsmT2OSize, run.Length);
            Assert.Equal(sFnd.Sim.AsmO2TSize, idle.Length);

            Assert.Equal(cliCNErrCode.MN_OK, cliHub.ApplyNetSettings((ushort)hub.Info.Ex.Addr));
            Assert.Equal(cliCNErrCode.MN_ERR_WRONG_NODE_TYPE, cliHub.ApplyNetSettings((ushort)m_port.Nodes(1).Info.Ex.Addr));
            Assert.Throws<cliCNErrWrongNodeType>(() => m_port.Nodes(1).AsmGet(true, true, 0));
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
