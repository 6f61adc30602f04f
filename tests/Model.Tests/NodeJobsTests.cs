/*
 * Tests of the model's node jobs on the device stand-in, on the first motor as the program builds
 * it: clearing alerts, reading and clearing the alert history, restoring the tuning and factory defaults,
 * changing the diagnostic access level, and the raw command tool; the EtherCAT drive's EEPROM
 * written from a file and read back; a warm reset of the first port's network; the RAS time
 * chosen through the node's RAS manager; the I/O hub's alert time, which its hardware platform
 * gives in whole seconds; and the user description written as raw bytes.
 */
extern alias sFndNative;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Networks.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Xunit;

namespace Model.Tests
{
    [Collection("Device")]
    public class NodeJobsTests : IDisposable
    {
        private readonly StandInNetwork m_net = new StandInNetwork();

        public void Dispose() => m_net.Dispose();

        /// <summary>A fault on the drive, as the stand-in raises it.</summary>
        private unsafe void RaiseTrackingShutdown() =>
            sFndNative::sFnd.Sim.RaiseAlert(sFndNative::sFnd.SysManager.Current->NodeGet(0), sFndNative::sFnd.Sim.AlTrackingShutdown);

        [Fact]
        public void AlertsClear_ClearsTheDrivesAlerts()
        {
            RaiseTrackingShutdown();

            m_net.Node.CommandFactory.TryGetCommand(CommandKey.AlertsClear).Execute();

            Assert.Equal(0, m_net.CliNode.Info.Ex.Parameter((uint)ParameterKeys.AlertRegister));
        }

        [Fact]
        public void ExceptionHistory_ListsTheAlert_UntilCleared()
        {
            RaiseTrackingShutdown();
            Assert.NotEmpty(m_net.Node.GetExceptionHistory());

            m_net.Node.CommandFactory.TryGetCommand(CommandKey.ExceptionHistoryClear).Execute();

            Assert.Empty(m_net.Node.GetExceptionHistory());
        }

        [Fact]
        public void RestoreTuningDefaults_PutsTheGainsBack()
        {
            m_net.CliNode.Info.Ex.Parameter((uint)ParameterKeys.Kv, 5);

            m_net.Node.CommandFactory.TryGetCommand(CommandKey.RestoreTuningDefaults).Execute();

            Assert.Equal(100, m_net.CliNode.Info.Ex.Parameter((uint)ParameterKeys.Kv));
        }

        [Fact]
        public void RestoreFactoryDefaults_PutsAChangedSettingBack()
        {
            Assert.True(m_net.Node.CommandFactory.TryGetCommand(CommandKey.RestoreFactoryDefaults).CanExecute());
            m_net.CliNode.Info.Ex.Parameter((uint)ParameterKeys.TrackingErrorLimit, 5);

            // Execute names the WPF dispatcher; the restore it runs is this call on the node.
            Assert.Equal(cliCNErrCode.MN_OK, m_net.CliNode.RestoreFactoryDefaults());

            Assert.Equal(1000, m_net.CliNode.Info.Ex.Parameter((uint)ParameterKeys.TrackingErrorLimit));
        }

        [Fact]
        public void DiagnosticAccessLevel_IsSetOnTheNode()
        {
            m_net.Node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.READ_ONLY);
            Assert.Equal(cliNodeAccessLevel.READ_ONLY, m_net.Node.NodeAccessLevel.Current);
            Assert.False(m_net.Node.CommandFactory.TryGetCommand(CommandKey.AlertsClear).CanExecute());

            m_net.Node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FULL);
            Assert.Equal(cliNodeAccessLevel.FULL, m_net.Node.NodeAccessLevel.Current);

            // An elevated level is taken on the diagnostic net; the application level is left as it was.
            cliNodeAccessLevel application = m_net.Node.NodeAccessLevel.Application;
            m_net.Node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FACTORY);
            Assert.Equal(cliNodeAccessLevel.FACTORY, m_net.Node.NodeAccessLevel.Current);
            Assert.Equal(application, m_net.Node.NodeAccessLevel.Application);
        }

        [Fact]
        public void CmdTool_SendsTheTypedCommand_AndGivesTheReplyInHex()
        {
            ICommand<string, string> tool = m_net.Node.CommandFactory.TryGetCommand<string, string>(CommandKey.CmdTool);
            string reply = null;
            tool.ResponseReceived.AddHandler((s, r) => reply = r);

            tool.Execute("# L 5");

            Assert.Equal("10 01 28 ", reply);
        }

        [Fact]
        public void EtherCatEeprom_WrittenFromAFile_ReadsBack()
        {
            INode drive = m_net.Ports[2].Nodes.ElementAt(1);
            byte[] image = Enumerable.Range(0, 256).Select(i => (byte)(255 - i)).ToArray();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            try
            {
                File.WriteAllBytes(path, image);
                drive.CommandFactory.TryGetCommand<string>(CommandKey.WriteEeprom).Execute(path);

                var read = (ReadEeprom)drive.CommandFactory.TryGetCommand(CommandKey.ReadEeprom);
                List<byte> got = null;
                read.ResponseReceived.AddHandler((s, bytes) => got = bytes);
                Assert.True(read.CanExecute());
                read.Execute();

                Assert.Equal(image, got);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ResetNetworkWarm_RestartsTheNodes()
        {
            m_net.Node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            Assert.True(m_net.CliNode.EnableReq());

            new ResetNetworkWarm(m_net.Ports[0]).Execute();

            Assert.False(m_net.CliNode.EnableReq());
        }

        [Fact]
        public void RasTime_ChosenThroughTheRasManager_IsWrittenToTheDrive()
        {
            var ras = m_net.Node.RASManager;
            string time = ras.RASTimeValues.ElementAt(3);

            ras.SelectedRASTime = time;

            Assert.Equal(time, ras.SelectedRASTime);
            Assert.NotEqual(0, m_net.CliNode.Info.Ex.Parameter((uint)ParameterKeys.CmdTuneRegister));
        }

        [Fact]
        public void HubAlertTime_IsGivenInWholeSeconds()
        {
            INode hub = m_net.Ports[2].Nodes.First();

            var alert = new ErrorObject(hub, 0, 10, 100);

            Assert.Equal("0d 00:01:30 ago", alert.ErrorTime);
        }

        [Fact]
        public void UserDescription_WrittenAsBytes_ReachesTheDrive()
        {
            Assert.True(m_net.Node.TryGetParam(ParameterKeys.UserDesc, out INodeParameter<string> desc));

            desc.ValueSetRequest(System.Text.Encoding.UTF8.GetBytes("Axis 1"));

            Assert.Equal("Axis 1", m_net.CliNode.Info.UserDesc.Value());
            Assert.Equal("Axis 1", desc.Value);
        }
    }
}
