/*
 * Tests of the model's auto-tune job on the device stand-in: the first motor's auto-tuner, as the
 * node builds it, prepared and started as the tuning wizard does (the drive enabled by the user).
 * Every tuning stage analyses its scope captures and then plots them with WPF colours, which do not
 * load here, so the runs below choose no stage: the first state positions the axis with its offset
 * and home moves, and the run then completes, or is stopped. Saving the tuning puts back the
 * other settings changed while tuning writes were volatile.
 */
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.Model.Parameters;
using sFndCLIWrapper;
using Xunit;

namespace Model.Tests
{
    [Collection("Device")]
    public class AutoTuneJobsTests : IDisposable
    {
        private readonly StandInNetwork m_net = new StandInNetwork();
        private readonly IAutoTuner m_tuner;
        private readonly INodeParameter<double> m_velLimit;
        private readonly INodeBitFieldParam m_status, m_statusRise;

        public AutoTuneJobsTests()
        {
            m_net.Node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            // The poller refreshes the status registers; here they are read by hand.
            Assert.True(m_net.Node.TryGetBitFieldParam(ParameterKeys.Status1Rt, out m_status));
            Assert.True(m_net.Node.TryGetBitFieldParam(ParameterKeys.Status1AttnRise, out m_statusRise));
            m_status.Refresh();
            Assert.True(m_net.Node.TryGetParam(ParameterKeys.VelocityLimit, out m_velLimit));

            m_tuner = m_net.Node.AutoTuner;
            Assert.NotNull(m_tuner);
            m_tuner.SetupForAutoTune();
            Inputs inputs = m_tuner.Inputs;
            inputs.TuneTrqBias = inputs.TuneKvKp = inputs.TuneResonanceStroke = inputs.TuneKiKnv = false;
            inputs.TuneKfa = inputs.TuneKfv = inputs.TuneKfj = false;
        }

        public void Dispose() => m_net.Dispose();

        [Fact]
        public void StartTuning_RunsTheFirstStateMoves_ThenCompletesAndRestoresTheLimits()
        {
            double velLimitBefore = m_velLimit.Value;

            m_tuner.StartTuning();

            Assert.Equal(AutoTuneRunState.Running, m_tuner.State);
            Assert.Equal("INIT", m_tuner.Inputs.MajorState);
            Assert.NotEqual(velLimitBefore, m_velLimit.Value);
            Assert.True(SpinWait.SpinUntil(() =>
            {
                m_status.Refresh();
                m_statusRise.Refresh();
                return m_tuner.Inputs.MajorState == "COMPLETE";
            }, 30000), $"{m_tuner.State} {m_tuner.Inputs.MajorState}/{m_tuner.Inputs.MinorState}");
            Assert.Equal(AutoTuneRunState.Complete, m_tuner.State);
            Assert.Equal(100, m_tuner.ProgressPercent);
            m_velLimit.Refresh();
            Assert.Equal(velLimitBefore, m_velLimit.Value);
        }

        [Fact]
        public void StopTuning_AbortsTheRun_BackToIdleWithTheLimitsRestored()
        {
            double velLimitBefore = m_velLimit.Value;
            m_tuner.StartTuning();

            m_tuner.StopTuning();

            Assert.Equal(AutoTuneRunState.Idle, m_tuner.State);
            Assert.Equal("IDLE", m_tuner.Inputs.MajorState);
            m_velLimit.Refresh();
            Assert.Equal(velLimitBefore, m_velLimit.Value);
        }

        [Fact]
        public void StopTuning_CancelsAContinuousCapture_AndReleasesTheScopeWait()
        {
            m_tuner.ContinuousScopeProcessingTime = 1000;
            m_tuner.ContinuousScopeProcessingWaitForMove = true;
            // On, then off: the loop ends once its pending capture is over.
            m_tuner.ContinuouslyProcessScopeData();
            Assert.True(SpinWait.SpinUntil(() => m_net.Node.Scope.DataAcqRunning, 5000));
            m_tuner.ContinuouslyProcessScopeData();

            // The motor stays still, so the capture waits for its trigger until the stop cancels it.
            m_tuner.StopTuning();

            Assert.True(SpinWait.SpinUntil(() => !m_tuner.Inputs.WaitForScope, 5000));
        }

        [Fact]
        public void SaveTuning_PutsBackARegisterChangedDuringTuning()
        {
            // A register the drive keeps no stored copy of, changed while tuning writes are volatile.
            Assert.True(m_net.Node.TryGetBitFieldParam(ParameterKeys.XpsUserOutRegister, out INodeBitFieldParam userOut));
            byte[] before = userOut.ValueRaw;
            byte[] changed = userOut.ValueRaw;
            changed[0] ^= 1;
            userOut.ValueSetRequest(changed);
            Assert.Equal(changed, userOut.ValueRaw);

            m_tuner.SaveTuning();

            Assert.Equal(before, userOut.ValueRaw);
        }
    }
}
