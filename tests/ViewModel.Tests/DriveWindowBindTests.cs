/*
 * Drive windows built on the stand-in's nodes of the types they allow (all three ports: the SC
 * motors, the MicroLoop, the EtherCAT drive, the EtherNet/IP native drive and the EtherNet/IP drive): each
 * window's view-model builds on every stand-in node its AllowedNodes names, the shunt dialog on
 * every motor, the move-done/foldback, homing-actions and homing windows on the drives they serve
 * (the homing window on the EtherCAT and the EtherNet/IP drive),
 * and the flags the windows take from the node type (the plain IP drive's lower access in the
 * power dialog, the Ethernet layout of the torque-limit and move-done windows, the fan wording of
 * the cooling dialog on a motor that is not on the AC platform, the tuning alert preselecting no
 * auto-tune on the MicroLoop, which cannot auto-tune); the EtherCAT I/O setup reading
 * the input map the model writes, and the hub's motor I/O controls writing their soft limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Io;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Units;
using Xunit;

namespace ViewModel.Tests
{
    public class DriveWindowBindTests
    {
        private static INode NodeOf(StandIn standIn, cliNodeIds id) => standIn.Nodes.First(n => n.NodeID == id);

        /// <summary>
        /// Builds the view-model on each stand-in node its AllowedNodes names (read as
        /// NodeBindingTests reads it) and returns the ids it was built on.
        /// </summary>
        private static List<cliNodeIds> BuildOnAllowed<T>(StandIn standIn, Func<INode, T> create) where T : IRebindToActiveNode
        {
            IReadOnlyCollection<cliNodeIds> allowed = NodeBindingTests.Allowed(typeof(T));
            var built = new List<cliNodeIds>();
            foreach (INode node in standIn.Nodes.GroupBy(n => n.NodeID).Select(g => g.First()).Where(n => allowed.Contains(n.NodeID)))
            {
                (create(node) as IDisposable)?.Dispose();
                built.Add(node.NodeID);
            }
            return built;
        }

        [Fact]
        public void EachWindowBuildsOnTheStandInNodesItAllows()
        {
            using var standIn = new StandIn(3);
            var paramFactory = StandIn.ParamFactory(new PersistentAppSettings());

            Assert.Equal(new[] { cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP_NATIVE },
                BuildOnAllowed(standIn, n => new FollowingErrorVM(n, paramFactory)));
            Assert.Equal(new[] { cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP_NATIVE },
                BuildOnAllowed(standIn, n => new EtherSoftLimitsVM(n, paramFactory, FieldVMFactory.Instance)));
            Assert.Equal(new[] { cliNodeIds.NODEID_CS, cliNodeIds.NODEID_CP, cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP_NATIVE },
                BuildOnAllowed(standIn, n => new InputFilteringSetupVM(n, paramFactory)));
            Assert.Equal(new[] { cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP_NATIVE, cliNodeIds.NODEID_IP },
                BuildOnAllowed(standIn, n => new CombinedTorqueLimitWindowVM(n)));
            Assert.Equal(new[] { cliNodeIds.NODEID_CS, cliNodeIds.NODEID_CP, cliNodeIds.NODEID_IP },
                BuildOnAllowed(standIn, n => new TrackingErrorLimitVM(n, paramFactory, FieldVMFactory.Instance)));
            Assert.Equal(new[] { cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP_NATIVE, cliNodeIds.NODEID_IP },
                BuildOnAllowed(standIn, n => new MoveFoldbackVM(n, FieldVMFactory.Instance, paramFactory)));
            Assert.Equal(new[] { cliNodeIds.NODEID_CS, cliNodeIds.NODEID_CP, cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP_NATIVE, cliNodeIds.NODEID_IP },
                BuildOnAllowed(standIn, n => new VectorRegenShuntVM(n, FieldVMFactory.Instance)));
        }

        [Fact]
        public void EtherHomingWindowsBuildOnTheEtherCatDrive()
        {
            using var standIn = new StandIn(3);
            INode ec = NodeOf(standIn, cliNodeIds.NODEID_EC);
            var settings = new PersistentAppSettings();

            using var actions = new EtherHomingActionsVM(ec, FieldVMFactory.Instance);
            using var homing = new EtherHomingVM(ec, StandIn.ParamFactory(settings), FieldVMFactory.Instance,
                new UnitDisplayStyleDefault(settings));

            Assert.False(actions.HomingError);
            Assert.Equal("Cyclic Synchronous Position (CSP)", homing.OpMode);
        }

        [Fact]
        public void EtherHomingWindowBuildsOnTheEtherNetIpDrive()
        {
            using var standIn = new StandIn(3);
            var settings = new PersistentAppSettings();

            using var homing = new EtherHomingVM(NodeOf(standIn, cliNodeIds.NODEID_IP), StandIn.ParamFactory(settings),
                FieldVMFactory.Instance, new UnitDisplayStyleDefault(settings));

            Assert.True(homing.IsScIp);
            Assert.NotNull(homing.HomingAcceleration);
        }

        [Fact]
        public void EtherCatIoSetupReadsTheInputMapTheModelWrites()
        {
            using var standIn = new StandIn(3);
            INode ec = NodeOf(standIn, cliNodeIds.NODEID_EC);
            Assert.True(ec.TryGetField(ParameterKeys.InputMapReg, "HomeSensorSrc", out IParamField homeSensorSrc));
            homeSensorSrc.ValueSetRequest(2);

            var setup = new EtherIOSetupVM(ec, StandIn.ParamFactory(new PersistentAppSettings()), FieldVMFactory.Instance);

            Assert.Equal(2u, setup.HomeSensor.ValueUInt);
        }

        [Fact]
        public void HubMotorSoftLimitsAreWrittenToTheHub()
        {
            using var standIn = new StandIn(3);
            INode hub = NodeOf(standIn, cliNodeIds.NODEID_IP_HUB);
            using var usage = new IoHubUsageManager((IIpHubNode)hub);
            // The window's constructor names the view's factories; the one it hands on takes the
            // stand-in's instead.
            ConstructorInfo create = typeof(IoHubMotorConfigControlVM).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(c => c.GetParameters().Length == 5);
            var paramFactory = StandIn.ParamFactory(new PersistentAppSettings());

            foreach (MotorNum motor in new[] { MotorNum.Motor0, MotorNum.Motor1, MotorNum.Motor2, MotorNum.Motor3 })
            {
                using var control = (IoHubMotorConfigControlVM)create.Invoke(new object[] { hub, motor, usage, paramFactory, FieldVMFactory.Instance });
                control.SoftLim1.Value = "250";
                Assert.True(hub.TryGetParam((ParameterKeys)(699 + 2 * (int)motor), out IParameter<double> softLimit1));
                softLimit1.Refresh();
                Assert.Equal(250, softLimit1.Value);
            }
        }

        [Fact]
        public void TuningAlertOnTheMicroLoopOffersNoAutoTune()
        {
            using var standIn = new StandIn(3);

            using var alert = new ClearPathTuningAlertVM(NodeOf(standIn, cliNodeIds.NODEID_CP), FieldVMFactory.Instance);

            Assert.False(alert.AutoTuningEnabled);
            Assert.Equal(TuningOptions.Cancel, alert.TuningOption);
        }

        [Fact]
        public void WindowFlagsFollowTheNodeType()
        {
            using var standIn = new StandIn(3);
            var paramFactory = StandIn.ParamFactory(new PersistentAppSettings());

            using (var power = new PowerTemperatureSettingsVM(NodeOf(standIn, cliNodeIds.NODEID_IP), paramFactory, FieldVMFactory.Instance))
                Assert.True(power.IsIpDrive);
            using (var power = new PowerTemperatureSettingsVM(NodeOf(standIn, cliNodeIds.NODEID_EC), paramFactory, FieldVMFactory.Instance))
                Assert.False(power.IsIpDrive);

            using (var torque = new CombinedTorqueLimitWindowVM(NodeOf(standIn, cliNodeIds.NODEID_IP_NATIVE)))
                Assert.True(torque.IsEtherDrive);

            using (var foldback = new MoveFoldbackVM(NodeOf(standIn, cliNodeIds.NODEID_IP_NATIVE), FieldVMFactory.Instance, paramFactory))
                Assert.True(foldback.IsIpNative && !foldback.IsIp);

            using (var cooling = new BlowerKitSetupVM(NodeOf(standIn, cliNodeIds.NODEID_CS), paramFactory, FieldVMFactory.Instance))
                Assert.Equal("fan", cooling.CoolingDevice);
        }
    }
}
