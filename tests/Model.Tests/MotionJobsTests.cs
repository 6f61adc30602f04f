/*
 * Tests of the model's motion jobs on the device stand-in, through the commands the node's
 * command factory gives, on the first motor as the program builds it: jog, jog velocity under
 * the velocity limit, absolute move, node and network e-stop, setting the position (zero, home),
 * a test motion of the motion generator and its position stimulus.
 */
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Parameters;
using Xunit;

namespace Model.Tests
{
    [Collection("Device")]
    public class MotionJobsTests : IDisposable
    {
        private readonly StandInNetwork m_net = new StandInNetwork();

        public MotionJobsTests()
        {
            // Every test starts with the first motor's enable request set through its own command,
            // so the moves and jogs below act on an enabled drive.
            m_net.Node.CommandFactory.TryGetCommand(CommandKey.EnableRequestSet).Execute();
            // The poller refreshes the status register; here it is read once by hand.
            Assert.True(m_net.Node.TryGetBitFieldParam(ParameterKeys.Status1Rt, out INodeBitFieldParam status));
            status.Refresh();
        }

        public void Dispose() => m_net.Dispose();

        [Fact]
        public void JogStart_RunsAtTheJogVelocity_UntilJogStop()
        {
            INodeCommand<int> jog = m_net.Node.CommandFactory.TryGetCommand<int>(CommandKey.JogStart);
            // The sign of the argument picks the jog direction.
            Assert.True(jog.CanExecute(1));
            jog.Execute(-1);

            Assert.False(m_net.CliNode.Motion.MoveIsDone());
            m_net.CliNode.Motion.VelCommanded.Refresh();
            Assert.Equal(-1000, m_net.CliNode.Motion.VelCommanded.Value(), 3);

            m_net.Node.CommandFactory.TryGetCommand(CommandKey.JogStop).Execute();
            // The jog stop takes time, so the wait must come before MoveIsDone can be true.
            m_net.WaitMoveDone();
            Assert.True(m_net.CliNode.Motion.MoveIsDone());
        }

        [Fact]
        public void JogVelocity_SetUnderTheVelocityLimit_ReadsBackAndJogsForward()
        {
            Assert.True(m_net.Node.TryGetParam(ParameterKeys.VelocityLimit, out INodeParameter<double> velocityLimit));
            Assert.True(m_net.Node.TryGetParam(ParameterKeys.JogVelocityLimit, out INodeParameter<double> jogVelocity));
            // The velocity limit is raised first, so the 500 written next stays under it and reads
            // back unchanged.
            velocityLimit.ValueSetRequest(1234.5);
            jogVelocity.ValueSetRequest(500);
            Assert.Equal(500, jogVelocity.Value, 3);

            m_net.Node.CommandFactory.TryGetCommand<int>(CommandKey.JogStart).Execute(1);
            m_net.CliNode.Motion.VelCommanded.Refresh();
            // A forward jog now commands exactly the jog velocity just written.
            Assert.Equal(500, m_net.CliNode.Motion.VelCommanded.Value(), 3);
        }

        [Fact]
        public void AbsolutePositionMove_EndsAtThePosition()
        {
            // The argument is the target position itself, not a distance, so the commanded
            // position must end at -700 and not at the start plus -700.
            m_net.Node.CommandFactory.TryGetCommand<int>(CommandKey.AbsolutePositionMove).Execute(-700);
            m_net.WaitMoveDone();

            m_net.CliNode.Motion.PosnCommanded.Refresh();
            Assert.Equal(-700, m_net.CliNode.Motion.PosnCommanded.Value(), 3);
        }

        [Fact]
        public void NodeEStop_StopsTheMove_AndBlocksMotionUntilCleared()
        {
            m_net.Node.CommandFactory.TryGetCommand<int>(CommandKey.JogStart).Execute(1);
            m_net.Node.CommandFactory.TryGetCommand<EStopType>(CommandKey.EStop).Execute(EStopType.Abrupt);

            // An abrupt e-stop leaves the move done at once, with no wait, unlike the ramped stop
            // below.
            Assert.True(m_net.CliNode.Motion.MoveIsDone());
            // While the stop status stands, any new move throws a cnException.
            Assert.ThrowsAny<cnException>(() => m_net.CliNode.Motion.MoveVelStart(100));
            m_net.Node.CommandFactory.TryGetCommand(CommandKey.StopStatusClear).Execute();
            // This test has no assert here: the move passes if it no longer throws after
            // StopStatusClear.
            m_net.CliNode.Motion.MoveVelStart(100);
        }

        [Fact]
        public void NetworkEStop_StopsEveryNodeOfThePort()
        {
            m_net.Node.CommandFactory.TryGetCommand<int>(CommandKey.JogStart).Execute(1);

            // The e-stop goes through the port, not the node command. Its ramp takes time, hence
            // the wait.
            m_net.Ports[0].EStop(EStopType.Ramp);
            m_net.WaitMoveDone();

            Assert.True(m_net.CliNode.Motion.MoveIsDone());
            Assert.ThrowsAny<cnException>(() => m_net.CliNode.Motion.MoveVelStart(100));
        }

        [Theory]
        [InlineData(CommandKey.PositionZero)]
        [InlineData(CommandKey.SetAsHome)]
        public void ZeroAndSetAsHome_MakeTheMeasuredPositionZero(CommandKey key)
        {
            // The 300-count move leaves the axis away from zero, so a zero reading afterwards
            // shows the command's effect.
            m_net.Node.CommandFactory.TryGetCommand<int>(CommandKey.RelativePositionMove).Execute(300);
            m_net.WaitMoveDone();
            Assert.True(m_net.Node.TryGetParam(ParameterKeys.PositionMeas, out INodeParameter<int> measured));
            measured.Refresh();

            INodeCommand command = m_net.Node.CommandFactory.TryGetCommand(key);
            Assert.True(command.CanExecute());
            command.Execute();

            m_net.CliNode.Motion.PosnMeasured.Refresh();
            // Both commands must bring the refreshed measured position to 0.
            Assert.Equal(0, m_net.CliNode.Motion.PosnMeasured.Value(), 3);
        }

        [Fact]
        public void MotionGenerator_SingleProfiledMove_MovesByTheDistance()
        {
            MotionGenerator generator = m_net.Node.MotionGenerator;
            generator.MotionType = MotionTypes.SingleProfiled;
            // Distance is a model parameter, set through ValueSetRequest like the node's own
            // parameters.
            generator.Distance.ValueSetRequest(400);
            Assert.True(generator.CanExecute(1));

            generator.Execute(1);
            m_net.WaitMoveDone();

            m_net.CliNode.Motion.PosnCommanded.Refresh();
            // Only the size of the move is checked, so the direction picked by the argument 1 does
            // not matter.
            Assert.Equal(400, Math.Abs(m_net.CliNode.Motion.PosnCommanded.Value()), 3);
        }

        [Fact]
        public void MotionGenerator_PositionStimulusReversedWhileRunning_PutsTheTrackingErrorLimitBack()
        {
            MotionGenerator generator = m_net.Node.MotionGenerator;
            Assert.True(m_net.Node.TryGetParam(ParameterKeys.TrackingErrorLimit, out INodeParameter<int> limit));
            limit.Refresh();
            // The user's limit is kept before the stimulus runs, for the comparison at the end.
            int userLimit = limit.Value;
            generator.MotionType = MotionTypes.Position;

            // The stimulus is started with 1, reversed with -1 while it runs, and then given 0.
            // After that, the refreshed limit must equal the user's value again.
            generator.Execute(1);
            generator.Execute(-1);
            generator.Execute(0);

            limit.Refresh();
            Assert.Equal(userLimit, limit.Value);
        }
    }
}
