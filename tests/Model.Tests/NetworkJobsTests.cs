/*
 * Tests of the model's main jobs on the device stand-in. The program reaches the ports through
 * CliSystemManager, whose constructor names WPF types, so each test starts one class down, as
 * ConfigureNetworkPorts does it: every named port is hubbed on the wrapper's system manager and
 * wrapped in a CliPort, the ports are opened, and each port then handles its network change as
 * the manager's network-changed handler makes it do, which builds the nodes through NodeFactory.
 * The stand-in's first port holds two ClearPath-SC motors; its third port holds an I/O hub, an
 * EtherCAT drive, an EtherNet/IP native drive and an EtherNet/IP drive. On the nodes built:
 * enable, enable on every drive once the active node has full access, a relative move, a node
 * reset, configuration save and load, and the hub's net settings and assemblies. The port also
 * writes its trace and hub dump files, and the message window log is saved as text.
 */
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Ports.Syraren;
using Xunit;

namespace Model.Tests
{
    [Collection("Device")]
    public class NetworkJobsTests : IDisposable
    {
        private readonly StandInNetwork m_net = new StandInNetwork();
        private List<CliPort> m_ports => m_net.Ports;
        private cliSystemManager m_mgr => m_net.Manager;

        public void Dispose() => m_net.Dispose();

        [Fact]
        public void Ports_GoOnline_AndBuildOneNodeClassPerNodeKind()
        {
            Assert.All(m_ports, p => Assert.True(p.Online));
            Assert.All(m_ports[0].Nodes, n => Assert.IsAssignableFrom<IScNode>(n));

            INode[] mixed = m_ports[2].Nodes.ToArray();
            Assert.IsAssignableFrom<IIpHubNode>(mixed[0]);
            Assert.IsAssignableFrom<IEcNode>(mixed[1]);
            Assert.IsAssignableFrom<IIpNativeNode>(mixed[2]);
            Assert.IsAssignableFrom<IIpNode>(mixed[3]);
        }

        [Fact]
        public void EnableRequestSet_EnablesTheDrive()
        {
            INode node = m_ports[0].Nodes.First();
            INodeCommand enable = node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet);

            Assert.True(enable.CanExecute());
            enable.Execute();

            Assert.True(m_mgr.Ports(0).Nodes(0).EnableReq());
        }

        [Fact]
        public void RelativePositionMove_MovesTheCommandedPositionByTheDistance()
        {
            INode node = m_ports[0].Nodes.First();
            node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            cliIValue<double> commanded = m_mgr.Ports(0).Nodes(0).Motion.PosnCommanded;
            double before = commanded.Value();

            INodeCommand<int> move = node.CommandFactory.TryGetCommand<int>(CommandKey.RelativePositionMove);
            Assert.True(move.CanExecute(1000));
            move.Execute(1000);

            // The move takes its profiled time; the value object holds its last read until refreshed.
            SpinWait.SpinUntil(() => m_mgr.Ports(0).Nodes(0).Motion.MoveIsDone(), 5000);
            commanded.Refresh();
            Assert.Equal(before + 1000, commanded.Value(), 3);
        }
            [Fact]
        public void TraceAndHubDumpFiles_AreWrittenForThePort()
        {
            string trace = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".trace.txt");
            string hub = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".hub.txt");
            try
            {
                m_ports[0].CreateTraceDumpFile(trace);
                m_ports[0].CreateHubDumpFile(hub);

                string[] traceLines = File.ReadAllLines(trace);
                Assert.StartsWith("trace net 0 port COM3", traceLines[0]);
                Assert.Contains("node 1 address 1 serial 1001", traceLines);
                Assert.StartsWith("hub net 0 port COM3", File.ReadAllLines(hub)[0]);
            }
            finally
            {
                File.Delete(trace);
                File.Delete(hub);
            }
        }

        [Fact]
        public void MessageLog_IsSavedAsText()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            try
            {
                MessageWindowLogger.LogMessage("message log test line", m_ports[0].Name);
                MessageWindowLogger.Save(path);

                Assert.Contains("message log test line", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
            [Fact]
        public void ResetNode_ResetsTheDriveBetweenItsEvents()
        {
            INode node = m_ports[0].Nodes.First();
            node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            var events = new List<string>();
            node.ResetExecuting.AddHandler((s, e) => events.Add("executing, enabled " + m_mgr.Ports(0).Nodes(0).EnableReq()));
            node.ResetExecuted.AddHandler((s, e) => events.Add("executed, enabled " + m_mgr.Ports(0).Nodes(0).EnableReq()));

            node.ResetNode();

            Assert.Equal(new[] { "executing, enabled True", "executed, enabled False" }, events);
        }

        [Fact]
        public void Configuration_SavedToFile_LoadsBack()
        {
            INode node = m_ports[0].Nodes.First();
            cliINode cliNode = m_mgr.Ports(0).Nodes(0);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mtr");
            try
            {
                cliNode.Info.Ex.Parameter((uint)ParameterKeys.TrackingErrorLimit, 1234);
                node.ConfigurationSave(path);
                cliNode.Info.Ex.Parameter((uint)ParameterKeys.TrackingErrorLimit, 5);

                node.ConfigurationLoad(path);

                Assert.Equal(1234, cliNode.Info.Ex.Parameter((uint)ParameterKeys.TrackingErrorLimit));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EnableAll_RunsOnEveryNode_OnceTheActiveNodeHasFullAccess()
        {
            // MainWindowVM builds EnableAll (a NetworkTreeCommand) on the tree, whose constructor
            // takes a WPF dispatcher, so this starts one class down with what it runs: the active
            // node's level against FULL, then each node's EnableRequestSet that can execute.
            INode active = m_net.Node;
            INode[] nodes = m_ports.SelectMany(p => p.Nodes).ToArray();

            active.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.READ_ONLY);
            Assert.False(active.NodeAccessLevel.Current >= cliNodeAccessLevel.FULL);
            active.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FULL);
            Assert.True(active.NodeAccessLevel.Current >= cliNodeAccessLevel.FULL);

            foreach (INode node in nodes)
            {
                INodeCommand enable = node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet);
                if (enable != null && enable.CanExecute())
                    enable.Execute();
                enable?.Dispose();
            }

            // The I/O hub has no enable (its command is a placeholder that cannot execute); the
            // EtherNet/IP native drive's enable request is the first bit of its controlword.
            for (int p = 0; p < 3; p++)
                for (int n = 0; n < m_ports[p].Nodes.Count(); n++)
                {
                    cliINode node = m_mgr.Ports(p).Nodes(n);
                    if (node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_HUB)
                        continue;
                    bool requested = node.Info.Ex.NodeID == cliNodeIds.NODEID_IP_NATIVE
                        ? ((long)node.Info.Ex.Parameter((uint)ParameterKeys.PNID_IP_CONTROLWORD) & 1) != 0
                        : node.EnableReq();
                    Assert.True(requested, $"port {p} node {n}");
                }
        }

        [Fact]
        public void IpHub_AppliesNetSettings_AndGivesItsAssemblies()
        {
            IIpHubNode hub = Assert.IsAssignableFrom<IIpHubNode>(m_ports[2].Nodes.First());

            Assert.True(hub.ApplyNetSettings());
            (List<byte> run, List<byte> idle) = hub.GetAssemblies();
            Assert.NotEmpty(run);
            Assert.NotEmpty(idle);
        }
    }
}
