/*
 * Tests of the model's scope jobs on the device stand-in: the first motor's scope, as the node
 * builds it, set to the measured position and capturing points while the motor moves, and its
 * second channel set to the measured velocity on the device.
 */
using DataAcquisition;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Xunit;

namespace Model.Tests
{
    [Collection("Device")]
    public class ScopeJobsTests : IDisposable
    {
        private readonly StandInNetwork m_net = new StandInNetwork();

        public void Dispose() => m_net.Dispose();

        [Fact]
        public void Scope_CapturesTheMeasuredPosition()
        {
            ISwScope scope = m_net.Node.Scope;
            Assert.NotNull(scope);
            scope.ChangeMonState(0, ScopeVariable.PosnMeas, 1000);

            List<IDataAcqPoint> points = scope.StartDataAcqTask(50, new Progress<bool>(), false).Result;

            Assert.NotEmpty(points);
            Assert.Equal((ushort)ScopeVariable.PosnMeas, scope.GetMonitorState(0).MonitorVariable);
        }

        [Fact]
        public void Scope_NewCaptureGetsItsOwnPoints_AfterAnEarlierOneIsReplaced()
        {
            ISwScope scope = m_net.Node.Scope;
            scope.ChangeMonState(0, ScopeVariable.PosnMeas, 1000);

            // The second capture cancels the first; the first capture's handler must not fill or
            // complete the second one.
            Task<List<IDataAcqPoint>> first = scope.StartDataAcqTask(20, new Progress<bool>(), false);
            Task<List<IDataAcqPoint>> second = scope.StartDataAcqTask(60, new Progress<bool>(), false);

            Assert.True(second.Wait(10000));
            Assert.True(first.IsCanceled);
            Assert.Equal((int)(60 / scope.SampleTimeMs), second.Result.Count);
        }

        [Fact]
        public void Scope_SecondChannelTakesItsVariable()
        {
            ISwScope scope = m_net.Node.Scope;
            Assert.Equal(AcqMode.DualChannel, scope.AcquisitionMode);

            scope.ChangeMonState(1, ScopeVariable.VelMeas, 100);

            // The state is read back from the device after it is set.
            Assert.Equal((ushort)ScopeVariable.VelMeas, scope.GetMonitorState(1).MonitorVariable);
        }
    }
}
