/*
 * View-model jobs driven as the View drives them, over the first motor of the device stand-in: a
 * parameter edit committed to the node, the drive status following the node from Disabled into
 * Enabled by the port's polling alone, an input action written to the node and taken back by
 * Cancel, the tracking-error dialog's Cancel leaving the node's value, the polling statistics'
 * toggle cancelling the port's poller, a homing request homing the drive, the motion panel's setup
 * on the motor and its move, and the soft-limits warning for limits written with group separators.
 */
using System.Threading;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.NetworkTree;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Xunit;

namespace ViewModel.Tests
{
    public class ViewModelJobTests
    {
        [Fact]
        public void ParameterEditIsWrittenToTheNodeOnCommit()
        {
            using var standIn = new StandIn();
            Assert.True(standIn.Node.TryGetParam(ParameterKeys.TorqueBias, out INodeParameter<double> parameter));
            var edit = StandIn.ParamFactory(new PersistentAppSettings()).CreateShadow(standIn.Node, parameter);

            edit.Value = "250";
            Assert.Equal(0, parameter.Value);
            edit.CommitValue();
            parameter.Refresh();

            Assert.Equal(250, parameter.Value);
        }

        [Fact]
        public void DriveStatusFollowsTheNodeFromDisabledIntoEnabledByPolling()
        {
            using var standIn = new StandIn();
            var status = new DriveStatusVM(standIn.Node, FieldVMFactory.Instance);
            Assert.Equal(DriveStates.Disabled, status.DriveState);

            // Enabled on the device; only the port's poller reads the status register.
            standIn.CliNode.EnableReq(true);

            Assert.True(SpinWait.SpinUntil(() => status.DriveState == DriveStates.Enabled, 5000));
        }

        [Fact]
        public void InputActionEditGoesToTheNodeAndCancelRestoresIt()
        {
            using var standIn = new StandIn();
            var vm = new InputActionsVM(standIn.Node, StandIn.ParamFactory(new PersistentAppSettings()), FieldVMFactory.Instance);
            Assert.True(standIn.Node.TryGetBitFieldParam(ParameterKeys.InputActions, out IBitFieldParam register));
            Assert.True(register.TryGetField("Input A as Trigger", out IParamField trigger));

            vm.InputATrigger.ValueBool = true;
            register.Refresh();
            Assert.Equal(1u, trigger.Value);

            vm.CancelClick.Execute(null);
            register.Refresh();

            Assert.Equal(0u, trigger.Value);
            Assert.False(vm.DialogResult);
        }

        [Fact]
        public void TrackingErrorDialogCancelLeavesTheNodeValue()
        {
            using var standIn = new StandIn();
            var vm = new TrackingErrorLimitVM(standIn.Node, StandIn.ParamFactory(new PersistentAppSettings()), FieldVMFactory.Instance);
            Assert.True(standIn.Node.TryGetParam(ParameterKeys.TrackingErrorLimit, out INodeParameter<int> limit));
            var before = limit.Value;

            vm.TrackingErrorLimit.Value = (before + 234).ToString();
            vm.CancelClick.Execute(null);
            limit.Refresh();

            Assert.Equal(before, limit.Value);
            Assert.False(vm.DialogResult);
        }

        [Fact]
        public void PollingToggleCancelsThePortPoller()
        {
            using var standIn = new StandIn();
            using var statistics = new NetworkPollingStatistics(standIn.Port.Poller);
            Assert.Equal("Active", statistics.Status);

            statistics.TogglePolling.Execute(null);

            Assert.True(standIn.Port.Poller.IsCancelled);
            Assert.Equal("Canceled", statistics.Status);
        }

        [Fact]
        public void HomingRequestHomesTheDrive()
        {
            using var standIn = new StandIn();
            INode node = standIn.Node;
            node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            node.CommandFactory.TryGetCommand<double>(CommandKey.AddToPosition).Execute(700);
            Assert.True(node.TryGetParam(ParameterKeys.CHA_LIMIT_OFFSET, out IParameter<double> offset));
            offset.ValueSetRequest(500);
            // HomingActionsVM's fields as it creates them (its parameter views name the view's
            // unit settings); its StartHoming writes the request field.
            IFieldVM active = FieldVMFactory.Instance.Create(node, ParameterKeys.Status1Rt, "Homing");
            IFieldVM homed = FieldVMFactory.Instance.Create(node, ParameterKeys.Status1Rt, "WasHomed");

            FieldVMFactory.Instance.Create(node, ParameterKeys.SetFlags, "Homing Request").ValueUInt = 1;

            Assert.True(SpinWait.SpinUntil(() => active.ValueBool, 5000));
            Assert.True(SpinWait.SpinUntil(() => homed.ValueBool && !active.ValueBool, 5000));
            standIn.CliNode.Motion.PosnMeasured.Refresh();
            Assert.Equal(0, standIn.CliNode.Motion.PosnMeasured.Value(), 3);
        }

        [Fact]
        public void MotionPanelSetupOnTheMotorMovesIt()
        {
            using var standIn = new StandIn();
            INode node = standIn.Node;
            // MotionGeneratorVM's constructor up to its parameter views (which name the view's unit
            // settings): the node's parameters it needs, and the generator seeded from saved settings.
            Assert.True(node.TryGetParamBase(ParameterKeys.NV_COMMUTATION_ENCODER_TYPE, out IParameterBase _));
            Assert.True(node.TryGetParam(ParameterKeys.NV_NODE_CONTROLLER_TYPE, out IParameter<int> _));
            MotionGenerator generator = node.MotionGenerator;
            generator.InitializeMotionParams(new PersistedMotionSettings());
            node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            generator.Distance.ValueSetRequest(400);

            // The panel's MoveCommand, once the polled status lets it run.
            Assert.True(SpinWait.SpinUntil(() => generator.CanExecute(MotionGeneratorVM.PositiveParam), 5000));
            generator.Execute(MotionGeneratorVM.PositiveParam);

            Assert.True(SpinWait.SpinUntil(() => standIn.CliNode.Motion.MoveIsDone(), 5000));
            standIn.CliNode.Motion.PosnCommanded.Refresh();
            Assert.Equal(400, standIn.CliNode.Motion.PosnCommanded.Value(), 3);
        }

        [Fact]
        public void SoftLimitsOnOneSideOfHomeGiveTheWarning()
        {
            using var standIn = new StandIn();
            var vm = new SoftLimitsVM(standIn.Node, StandIn.ParamFactory(new PersistentAppSettings()), FieldVMFactory.Instance);

            vm.SoftLimitPosn1Shadow.Value = "1000";
            vm.SoftLimitPosn2Shadow.Value = "20000";

            Assert.Equal(SoftLimitsVM.SOFT_LIMIT_MSG_WARN, vm.SoftLimitMessage);
        }
    }
}
