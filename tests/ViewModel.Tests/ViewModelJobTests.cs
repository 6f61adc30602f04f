/*
 * View-model jobs driven as the View drives them, over the first motor of the device stand-in: a
 * parameter edit committed to the node, the drive status following the node into Enabled, an input
 * action written to the node and taken back by Cancel, the input-actions dialog opening for editing
 * once the node is in software-command mode (its OK path names WPF types, so it is not run here), the
 * limit-switch dialog reading the polarity and direction the node holds, the tracking-error dialog's
 * Cancel leaving the node's value, and the polling statistics' toggle cancelling the port's poller.
 */
using sFndCLIWrapper;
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
        public void DriveStatusFollowsTheNodeIntoEnabled()
        {
            using var standIn = new StandIn();
            var status = new DriveStatusVM(standIn.Node, FieldVMFactory.Instance);
            Assert.NotEqual(DriveStates.Enabled, status.DriveState);

            standIn.Node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            Assert.True(standIn.Node.TryGetBitFieldParam(ParameterKeys.Status1Rt, out IBitFieldParam statusRegister));
            statusRegister.Refresh();

            Assert.Equal(DriveStates.Enabled, status.DriveState);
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
        public void InputActionsDialogOpensForEditingInSoftwareCommandMode()
        {
            using var standIn = new StandIn();
            var vm = new InputActionsVM(standIn.Node, StandIn.ParamFactory(new PersistentAppSettings()), FieldVMFactory.Instance);
            Assert.False(vm.Enabled);
            Assert.True(standIn.Node.TryGetField(ParameterKeys.ConfigApp, "Mode", out IParamField mode));

            mode.ValueSetRequest((uint)OperatingMode.SoftwareCommand);

            Assert.True(vm.Enabled);
        }

        [Fact]
        public void LimitSwitchDialogReadsThePolarityTheNodeHolds()
        {
            using var standIn = new StandIn();
            // Input A stops positive motion when it turns off: the limit-hit output source and the
            // input's "Not" bit in the positive limit feature.
            Assert.True(standIn.Node.TryGetField(ParameterKeys.OutputRegister, "PosLimitHit", out IParamField posLimitHit));
            Assert.True(standIn.Node.TryGetField(ParameterKeys.XpsFeatInPosLimit, "Not Input A", out IParamField posLimitNotA));
            posLimitHit.ValueSetRequest(1);
            posLimitNotA.ValueSetRequest(1);

            var vm = new LimitSwitchVM(standIn.Node, FieldVMFactory.Instance);

            Assert.True(vm.InputAInverted);
            Assert.Equal(LimitSwitchDirection.Ccw, vm.InputADirection);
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
    }
}
