/*
 * Tests of the motor library wrapper, called as the model calls it: a cliSystemManager with the
 * model's network-changed handler, each port hubbed by name and wrapped, then opened; nodes taken
 * from the port, their units set, then a refused parameter write, enable, moves and status used
 * through the node's sections. The library's simulated device answers.
 */
using sFndCLIWrapper;
using Xunit;

namespace Wrapper.Tests
{
    /// <summary>
    /// Shares the xUnit "Device" collection with MixedPortTests, so the two classes' tests run one
    /// after another and never hold two system managers at once.
    /// </summary>
    [Collection("Device")]
    public class WrapperTests : IDisposable
    {
        private readonly cliSystemManager m_mgr;
        /// <summary>
        /// Each (address, online) pair the manager reports, in order; after the constructor's open
        /// it holds at least the (0, 1) pair that OpenPort_ListsItsNodes looks for.
        /// </summary>
        private readonly List<(ushort address, ushort online)> m_netChanges = new List<(ushort, ushort)>();
        private readonly cliIPort m_port;

        /// <summary>Opens one port as CliSystemManager.ConfigureNetworkPorts does.</summary>
        public WrapperTests()
        {
            m_mgr = new cliSystemManager();
            // Registered before the port opens, so the network change raised by opening is
            // recorded.
            m_mgr.NetworkChangedHandler(delegate (ushort address, ushort online) { m_netChanges.Add((address, online)); });
            m_mgr.ComPortHub(0, "COM3", cliNetworkRates.MN_BAUD_12X);
            m_port = m_mgr.Ports(0);
            // Opens only the one port hubbed above; the hub call has to come first.
            m_mgr.PortsOpen(1);
        }

        public void Dispose()
        {
            // The handler is cleared before the ports close, the reverse of the constructor's
            // order.
            m_mgr.NetworkChangedHandler(null);
            m_mgr.PortsClose();
            m_mgr.Dispose();
        }

        /// <summary>A node as CliPort.UpdateNodes takes it: counts units.</summary>
        private cliINode Node(int index)
        {
            // The units are set again on each call, so every test reads velocity in counts per
            // second, acceleration in counts per second squared and torque in percent of maximum;
            // the 1200 target below is in counts.
            cliINode node = m_port.Nodes(index);
            node.VelUnit(cliNodeVelocityUnits.COUNTS_PER_SEC);
            node.AccUnit(cliNodeAccelerationUnits.COUNTS_PER_SEC2);
            node.TrqUnit(cliNodeTorqueUnits.PCT_MAX);
            return node;
        }

        /// <summary>
        /// Polls every 5 ms; once five seconds pass, the failing Assert throws with "timed out" and
        /// ends the loop.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void OpenPort_ListsItsNodes()
        {
            Assert.True(m_mgr.UserSettingsXmlLoaded());
            Assert.Equal(cliPortOpenStates.OPENED_ONLINE, m_port.OpenState());
            Assert.Contains(((ushort)0, (ushort)1), m_netChanges);
            Assert.Equal(2, m_port.NodeCount());
            Assert.Equal(cliIInfo._nodeTypes.CLEARPATH_SC_ADV, Node(0).Info.NodeType());
            Assert.Equal(cliIInfo._nodeTypes.CLEARPATH_SC, Node(1).Info.NodeType());
            for (int i = 0; i < m_port.NodeCount(); i++)
            {
                cliINode node = Node(i);
                // The ADV and plain SC nodes report the same NodeID, and each address equals its
                // index on the port.
                Assert.Equal(cliNodeIds.NODEID_CS, node.Info.Ex.NodeID);
                Assert.Equal((ushort)i, (ushort)node.Info.Ex.Addr);
                Assert.Equal(0, node.Port.NetNumber());
            }
        }

        [Fact]
        public void Parameter_RefusedWrite_ThrowsCnExceptionWithItsCode()
        {
            cliINode node = Node(0);
            double serial = node.Info.Ex.Parameter((uint)ParameterKeys.SerialNumber);
            // Assert.Throws wants exactly cliCNErrCmdAccessLvl, not a subclass; it is held as
            // cnException to read the shared ErrorCode.
            cnException ex = Assert.Throws<cliCNErrCmdAccessLvl>(() => node.Info.Ex.Parameter((uint)ParameterKeys.SerialNumber, 1));
            Assert.Equal(cliCNErrCode.MN_ERR_CMD_ACCESS_LVL, ex.ErrorCode);
            // The refused write leaves the serial number as it was read before.
            Assert.Equal(serial, node.Info.Ex.Parameter((uint)ParameterKeys.SerialNumber));
        }

        [Fact]
        public void EnabledNode_PositionalMove_ReachesItsTarget()
        {
            cliINode node = Node(0);
            node.EnableReq(true);
            Assert.True(node.Status.IsReady());
            node.Motion.MovePosnStart(1200, true, false);
            // Waits for the move to finish, then refreshes before reading, so the measured
            // position is the value after the move.
            WaitFor(() => node.Motion.MoveWentDone());
            node.Motion.PosnMeasured.Refresh();
            Assert.Equal(1200, node.Motion.PosnMeasured.Value());
        }

        [Fact]
        public void DisabledNode_RefusesMove()
        {
            cliINode node = Node(0);
            // No enable request was made, so the drive refuses the move with the shutdown code;
            // ThrowsAny accepts any cnException subtype.
            cnException ex = Assert.ThrowsAny<cnException>(() => node.Motion.MovePosnStart(100, false, false));
            Assert.Equal(cliCNErrCode.MN_ERR_CMD_MV_SHUTDOWN, ex.ErrorCode);
        }

        [Fact]
        public unsafe void StatusAndAlertBits_ReadAndClear()
        {
            cliINode node = Node(0);
            node.EnableReq(true);
            // The drive trips: the simulated node raises a tracking alert.
            sFnd.Sim.RaiseAlert(sFnd.SysManager.Current->NodeGet(0), sFnd.Sim.AlTrackingShutdown);

            // The alert register holds exactly the raised bit and no other alert.
            Assert.Equal(sFnd.Sim.AlTrackingShutdown, (ulong)node.Info.Ex.Parameter((uint)ParameterKeys.AlertRegister));
            ulong rt = (ulong)node.Info.Ex.Parameter((uint)ParameterKeys.Status1Rt);
            Assert.NotEqual(0UL, rt & sFnd.Sim.StAlert);
            Assert.False(node.Status.IsReady());

            // Alerts are cleared and the node enabled again before it is expected ready.
            node.Status.AlertsClear();
            node.EnableReq(true);
            Assert.Equal(0, node.Info.Ex.Parameter((uint)ParameterKeys.AlertRegister));
            Assert.Equal(0UL, (ulong)node.Info.Ex.Parameter((uint)ParameterKeys.Status1Rt) & sFnd.Sim.StAlert);
            Assert.True(node.Status.IsReady());
        }
    }
}
