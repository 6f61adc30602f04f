/*
 * Tests of the model's tuning jobs on the device stand-in, on the first motor as the program
 * builds it: the fine-tune setting turned into gain factors and effective gains by the node's
 * tuning adjuster, the rotor-offset setup stepping through its moves and captures, and the
 * accuracy-enhancement setup spinning the motor into its coarse phase sweep. Both setups'
 * StartSetup names WPF message box types, so the tests run the polling loop's step (Update) as
 * that loop does, with the status registers refreshed as the node poller would.
 */
using System.Diagnostics;
using System.Reflection;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Nodes.Tuning;
using Syraren.Applications.ClearView.Model.Parameters;
using Xunit;

namespace Model.Tests
{
    [Collection("Device")]
    public class TuningJobsTests : IDisposable
    {
        private readonly StandInNetwork m_net = new StandInNetwork();

        public void Dispose() => m_net.Dispose();

        [Fact]
        public void FineTune_ScalesTheGains_AndDisablingPutsTheFactorsBack()
        {
            Assert.NotNull(m_net.Node.TuningAdjuster);
            Assert.True(m_net.Node.TryGetParam(ParameterKeys.DriveFineTune, out INodeParameter<uint> fineTune));
            Assert.True(m_net.Node.TryGetParam(ParameterKeys.EffKpout, out INodeParameter<int> effKp));
            Assert.True(m_net.Node.TryGetField(ParameterKeys.ConfigTune, "EnableFineTuning", out IParamField enable));

            enable.ValueSetRequest(1);
            fineTune.ValueSetRequest(25);

            // Kp 300 with KpZero 0: six steps above 19 at 0.15 each give a factor of 1.9.
            Assert.Equal(1.9, m_net.CliNode.Info.Ex.Parameter((uint)ParameterKeys.DriveKpFactor), 6);
            Assert.Equal(570, effKp.Value);

            enable.ValueSetRequest(0);

            Assert.Equal(1.0, m_net.CliNode.Info.Ex.Parameter((uint)ParameterKeys.DriveKpFactor), 6);
            Assert.Equal(300, effKp.Value);
        }

        [Fact]
        public void RoSetup_MovesBothWays_AndWritesTheFirstRefinedRo()
        {
            ITuningSetup setup = m_net.Node.RORefinementSetup;
            MethodInfo update = setup.GetType().GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(m_net.Node.TryGetBitFieldParam(ParameterKeys.Status1Rt, out INodeBitFieldParam status));

            Stopwatch time = Stopwatch.StartNew();
            do
            {
                status.Refresh();
                update.Invoke(setup, null);
                Thread.Sleep(10);
            }
            while (setup.Running && time.ElapsedMilliseconds < 15000);

            // The initial RO from the one-step move is 0 here; after a forward and a backward
            // capture the first refinement steps 5 degrees from it. The stand-in's motor gives no
            // D-axis voltage, so the next refinement finds no difference and the setup stops.
            Assert.False(setup.Running);
            Assert.Equal(-5, m_net.CliNode.Info.Ex.Parameter((uint)ParameterKeys.Ro), 6);
        }

        [Fact]
        public void RoSetup_AbortAfterASlowerRetry_PutsBackTheUsersLimits()
        {
            var setup = (ROSetup)m_net.Node.RORefinementSetup;
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            MethodInfo update = setup.GetType().GetMethod("Update", hidden);
            FieldInfo runState = setup.GetType().GetField("m_runState", hidden);
            Assert.True(m_net.Node.TryGetBitFieldParam(ParameterKeys.Status1Rt, out INodeBitFieldParam status));
            m_net.Node.MotionGenerator.VelLimit.ValueSetRequest(500);
            double velLimitBefore = m_net.Node.MotionGenerator.VelLimit.Value;
            // StartSetup's result, which AbortSetup requires.
            setup.GetType().GetField("m_result", hidden).SetValue(setup, ROSetup.ROSetupResult.Running);

            void TickWhile(Func<bool> condition)
            {
                Stopwatch time = Stopwatch.StartNew();
                while (condition() && time.ElapsedMilliseconds < 15000)
                {
                    status.Refresh();
                    update.Invoke(setup, null);
                    Thread.Sleep(10);
                }
            }

            // The forward move outlasts its 3 s timeout, so the setup retries at half speed.
            TickWhile(() => (ROSetup.ROSetupState)runState.GetValue(setup) != ROSetup.ROSetupState.WaitForPosMove);
            Thread.Sleep(3100);
            TickWhile(() => (ROSetup.ROSetupState)runState.GetValue(setup) == ROSetup.ROSetupState.WaitForPosMove);
            Assert.Equal(ROSetup.ROSetupState.StartPosMove, (ROSetup.ROSetupState)runState.GetValue(setup));
            Assert.NotEqual(velLimitBefore, m_net.Node.MotionGenerator.VelLimit.Value);

            setup.AbortSetup();

            Assert.False(setup.Running);
            Assert.Equal(velLimitBefore, m_net.Node.MotionGenerator.VelLimit.Value);
            Assert.NotEqual((ushort)ScopeVariable.VoltsD, m_net.Node.Scope.GetMonitorState(0).MonitorVariable);
        }

        [Fact]
        public void AeSetup_SpinsTheMotor_StartsTheCoarseSweep_AndAbortDisables()
        {
            var setup = (AccuracyEnhancementSetup)m_net.Node.AccuracyEnhancementSetup;
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            MethodInfo update = setup.GetType().GetMethod("Update", hidden);
            Assert.True(m_net.Node.TryGetBitFieldParam(ParameterKeys.Status1Rt, out INodeBitFieldParam status));
            Assert.True(m_net.Node.TryGetBitFieldParam(ParameterKeys.Status1AttnRise, out INodeBitFieldParam statusRise));
            double Read(ParameterKeys key) => m_net.CliNode.Info.Ex.Parameter((uint)key);

            // StartSetup's steps: enable, VoltsD on channel 0, a capture of 512 samples twice over
            // at the stand-in's 1 ms planner period, then the Enabling state.
            m_net.Node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            m_net.Node.Scope.ChangeMonState(0, ScopeVariable.VoltsD, 100.0, 0.0);
            setup.GetType().GetField("m_captureTime", hidden).SetValue(setup, 1025);
            setup.GetType().GetProperty("SetupResult").SetValue(setup, AccuracyEnhancementSetup.AccEnhResults.Running);
            setup.GetType().GetMethod("SetRunState", hidden).Invoke(setup, new object[] { AccuracyEnhancementSetup.AccEnhStates.Enabling });

            // Stops when the coarse sweep has set its amplitude; the sweep's next step plots the
            // capture with WPF types, which do not load here.
            Stopwatch time = Stopwatch.StartNew();
            while (Read(ParameterKeys.AccEnhAmpl) != 40 && time.ElapsedMilliseconds < 10000)
            {
                status.Refresh();
                statusRise.Refresh();
                update.Invoke(setup, new object[] { null });
                Thread.Sleep(10);
            }

            // The rate 0.75 * 20000 / 6400 * 1000 / 60 = 39.06 (speed limit over resolution) is
            // cut to 39 whole steps of the capture's 500/511 Hz frequency step.
            Assert.Equal(40, Read(ParameterKeys.AccEnhAmpl));
            Assert.Equal(39 * 500.0 / 511, setup.TargetFreq, 6);
            Assert.NotEqual(0, Read(ParameterKeys.VelocityMeas));
            // The capture runs while the motor turns at its steady speed.
            Assert.True(((Task)setup.GetType().GetField("m_dataAcqTask", hidden).GetValue(setup)).Wait(5000));

            setup.AbortSetup();

            Assert.False(setup.Running);
            Assert.False(m_net.CliNode.EnableReq());
            Assert.Equal(-1, Read(ParameterKeys.AccEnhPhase));
            Assert.Equal(-1, Read(ParameterKeys.AccEnhAmpl));
            Assert.NotEqual((ushort)ScopeVariable.VoltsD, m_net.Node.Scope.GetMonitorState(0).MonitorVariable);
        }
    }
}
