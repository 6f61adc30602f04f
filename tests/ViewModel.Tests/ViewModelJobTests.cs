/*
 * View-model jobs driven as the View drives them, over the first motor of the device stand-in: a
 * parameter edit committed to the node (also typed with the decimal comma of the culture it is
 * shown in, and shown in the drive format in the drive view), the MicroLoop's stepper pole count typed in the
 * drive view written as a count, the drive status following the node from Disabled into
 * Enabled by the port's polling alone, an input action written to the node and taken back by
 * Cancel, the input-actions dialog opening for editing once the node is in software-command mode
 * (its OK path names WPF types, so it is not run here), the limit-switch dialog and the input status
 * control reading the polarity and direction the node holds, the limit-switch dialog taking up a
 * limit the node gets while it is open, the tracking-error dialog's Cancel
 * leaving the node's value, a rename
 * becoming the node's name, the auto-tune progress page following a run, the
 * auto-tune velocity page setting the tuning maximum and not the velocity limit, the torque-limit control
 * showing the override, the polling statistics' toggle cancelling the port's poller, a homing
 * request homing the drive, the motion panel's setup on the motor and its move, the soft-limits
 * warning for limits written with group separators, soft limits turned on in the dialog reaching
 * the node, and the regen-shunt dialog's OK leaving the thresholds when only write access changed.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.NetworkTree;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune;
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
        public void ParameterEditTypedWithTheCultureDecimalCommaIsWrittenToTheNode()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var standIn = new StandIn();
                Assert.True(standIn.Node.TryGetParam(ParameterKeys.TorqueBias, out INodeParameter<double> parameter));
                var edit = StandIn.ParamFactory(new PersistentAppSettings()).CreateShadow(standIn.Node, parameter);

                edit.Value = "2,5";
                edit.CommitValue();
                parameter.Refresh();

                Assert.Equal(2.5, parameter.Value);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ParameterEditInTheDriveViewShowsTheDriveFormat()
        {
            using var standIn = new StandIn();
            Assert.True(standIn.Node.TryGetParam(ParameterKeys.TorqueBias, out INodeParameter<double> parameter));
            var edit = StandIn.ParamFactory(new PersistentAppSettings()).CreateShadow(standIn.Node, parameter);
            edit.ParamViewMode = ParamViewMode.Drive;

            edit.Value = "1250.5";

            Assert.Equal(string.Format(CultureInfo.CurrentCulture, "{0:#,##0.####}", 1250.5), edit.Value);
        }

        [Fact]
        public void PoleCountTypedInTheDriveViewOfTheStepperIsWrittenAsACount()
        {
            using var standIn = new StandIn(3);
            INode node = standIn.Nodes.First(n => n.NodeID == cliNodeIds.NODEID_CP);
            Assert.True(node.TryGetField(ParameterKeys.ConfigHardware, "MotorType", out IParamField motorType));
            motorType.ValueSetRequest(1u);
            Assert.True(node.TryGetParam(ParameterKeys.Poles, out INodeParameter<int> poles));
            var edit = StandIn.ParamFactory(new PersistentAppSettings()).Create(node, poles);
            edit.ParamViewMode = ParamViewMode.Drive;

            edit.Value = "100";
            poles.Refresh();

            Assert.Equal(100, poles.Value);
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
        public void LimitSwitchDialogAndInputStatusReadTheLimitTheNodeHolds()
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
            using var status = new InputStatusControl(standIn.Node, StandIn.ParamFactory(new PersistentAppSettings()), FieldVMFactory.Instance);
            Assert.Equal("Limit CCW motion when Input turns off", status.IoAMessage);
        }

        [Fact]
        public void LimitSwitchDialogTakesUpAPlainLimitTheNodeGetsWhileItIsOpen()
        {
            using var standIn = new StandIn();
            Assert.True(standIn.Node.TryGetField(ParameterKeys.InputActions, "Input A as Limit Sensor", out IParamField limitSensorA));
            Assert.True(standIn.Node.TryGetField(ParameterKeys.XpsFeatInNegLimit, "Input A", out IParamField negLimitA));
            limitSensorA.ValueSetRequest(1);
            var vm = new LimitSwitchVM(standIn.Node, FieldVMFactory.Instance);
            Assert.Null(vm.InputAInverted);

            // Input A stops negative motion when it turns on.
            negLimitA.ValueSetRequest(1);

            Assert.False(vm.InputAInverted);
            Assert.Equal(LimitSwitchDirection.Cw, vm.InputADirection);
            Assert.NotNull(vm.SummaryA);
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
        public void MotorRenameBecomesTheNodeNameTheTreeAndReportsShow()
        {
            using var standIn = new StandIn();
            var vm = new MotorIdVM(standIn.Node, StandIn.ParamFactory(new PersistentAppSettings()), FieldVMFactory.Instance);
            Assert.Equal("Axis 0", vm.MotorName.Value);

            vm.MotorName.Value = "Feeder";
            vm.OkClick.Execute(null);

            // The parameter NodeVM (the network tree, ConfigReportVM, EcReportVM) requires and shows.
            Assert.True(standIn.Node.TryGetParam(ParameterKeys.MotorName, out IParameter<string> name));
            name.Refresh();
            Assert.Equal("Feeder", name.Value);
        }

        [Fact]
        public void AutoTuneProgressPageFollowsTheRunOnTheScMotor()
        {
            using var standIn = new StandIn();
            IAutoTuner tuner = standIn.Node.AutoTuner;
            // Built as AutoTuneVM builds it; AutoTuneVM's own constructor names WPF types further on,
            // and disposing the page touches the sounds, which do not load here.
            var progress = new ProgressVM(standIn.Node, tuner);
            standIn.Node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            Assert.True(standIn.Node.TryGetBitFieldParam(ParameterKeys.Status1Rt, out IBitFieldParam status));
            status.Refresh();
            tuner.SetupForAutoTune();
            tuner.Inputs.TuneTrqBias = tuner.Inputs.TuneKvKp = tuner.Inputs.TuneResonanceStroke = tuner.Inputs.TuneKiKnv = false;
            tuner.Inputs.TuneKfa = tuner.Inputs.TuneKfv = tuner.Inputs.TuneKfj = false;

            tuner.StartTuning();
            Assert.False(progress.BackEnabled);
            Assert.True(progress.PauseAutoTune.CanExecute(null));
            tuner.StopTuning();

            Assert.True(progress.BackEnabled);
            Assert.True(progress.RunAutoTune.CanExecute(null));
        }

        [Fact]
        public void AutoTuneVelocityPageSetsTheTuningMaximumAndLeavesTheVelocityLimit()
        {
            using var standIn = new StandIn();
            Assert.True(standIn.Node.TryGetParam(ParameterKeys.VelocityLimit, out INodeParameter<double> velocityLimit));
            Assert.True(standIn.Node.TryGetParam(ParameterKeys.AutoTuneMaxVelocity, out INodeParameter<double> tuningMaximum));
            var before = velocityLimit.Value;
            using var page = new VelocityLimitsVM(standIn.Node, StandIn.ParamFactory(new PersistentAppSettings()));

            page.MaxVelocity.Value = "300";
            velocityLimit.Refresh();
            tuningMaximum.Refresh();

            Assert.Equal(300, tuningMaximum.Value);
            Assert.Equal(before, velocityLimit.Value);
        }

        [Fact]
        public void TorqueLimitOverrideShowsWhenTheStartPositiveFoldbackIsOnOnTheScMotor()
        {
            using var standIn = new StandIn();
            using var vm = new TorqueLimitControlVM(standIn.Node, StandIn.ParamFactory(new PersistentAppSettings()), FieldVMFactory.Instance);
            Assert.Equal("100.0", vm.TorqueLimit.Value);
            Assert.False(vm.TorqueLimitOverrideActive);
            Assert.True(standIn.Node.TryGetField(ParameterKeys.OutputRegister, "StartPosTrqFldBk", out IParamField startPositive));

            Assert.True(standIn.Node.TryGetParam(ParameterKeys.TRQ_LIMIT_Positive, out INodeParameter<double> positive));
            positive.ValueSetRequest(40);
            startPositive.ValueSetRequest(1u);

            Assert.Equal("40", vm.PosTorqueLimit.Value);
            Assert.True(vm.TorqueLimitOverrideActive);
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
            Assert.True(node.TryGetParam(ParameterKeys.HomingOffset, out IParameter<double> offset));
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
            Assert.True(node.TryGetParamBase(ParameterKeys.IMax, out IParameterBase _));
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

        [Fact]
        public void RegenShuntOkAfterAnAccessChangeLeavesTheThresholds()
        {
            using var standIn = new StandIn();
            INode node = standIn.Node;
            Assert.True(node.TryGetField(ParameterKeys.ConfigHardware, "VRSEnable", out IParamField vrsEnable));
            vrsEnable.ValueSetRequest(1);
            using var vm = new VectorRegenShuntVM(node, FieldVMFactory.Instance);
            Assert.True(node.TryGetParam(ParameterKeys.RegenTripVoltage, out INodeParameter<double> onLevel));
            onLevel.ValueSetRequest(60);
            onLevel.Refresh();
            var before = onLevel.Value;

            // Write access goes and comes back; the user changes nothing and presses OK.
            node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.READ_ONLY);
            node.NodeAccessLevel.RequestSetDiagnosticAccessLevel(cliNodeAccessLevel.FULL);
            vm.OkClick.Execute(null);
            onLevel.Refresh();

            Assert.Equal(before, onLevel.Value);
        }

        [Fact]
        public void SoftLimitsTurnedOnInTheDialogAreOnInTheNode()
        {
            using var standIn = new StandIn();
            var vm = new SoftLimitsVM(standIn.Node, StandIn.ParamFactory(new PersistentAppSettings()), FieldVMFactory.Instance);
            Assert.True(standIn.Node.TryGetField(ParameterKeys.ConfigApp, "LimitMode", out IParamField limitMode));

            // The second set finds the bit already on and must leave it on.
            vm.EnableSoftLimitsShadow = true;
            vm.EnableSoftLimitsShadow = true;
            vm.OkClick.Execute(null);
            limitMode.Refresh();

            Assert.Equal(SoftLimitsVM.SOFT_LIMITS_MASK, limitMode.Value & SoftLimitsVM.SOFT_LIMITS_MASK);
        }
    }
}
