/*
 * Tests of the model's I/O jobs on the device stand-in: a point of the I/O hub on the third port,
 * as the hub node builds its I/O control, set to a digital output and driven on; the same point
 * whose mode the hub reports outside the known modes, which changes it to Brake; the hub's option
 * register, read with the hub's own fields (the motors available); a brake point of the first
 * motor's I/O control set to prevent motion, which sets that brake output of the port.
 */
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.IpHubControl;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;
using Xunit;

namespace Model.Tests
{
    [Collection("Device")]
    public class IoJobsTests : IDisposable
    {
        private readonly StandInNetwork m_net = new StandInNetwork();

        public void Dispose() => m_net.Dispose();

        [Fact]
        public void HubIoPoint_SetToOutput_DrivesTheHubsOutputBit()
        {
            INode hub = m_net.Ports[2].Nodes.First();
            Assert.Equal(13, hub.IoControl.GetAllIoPoints().Count);
            Assert.True(hub.IoControl.TryGetIoPoint(IoPointName.Io3, out IIoPoint point));

            point.Config = IoPointConfig.PushPullDigitalOut;
            point.Value = 1;

            cliIInfoEx hubInfo = m_net.Manager.Ports(2).Nodes(0).Info.Ex;
            Assert.Equal((double)IOConfigNumber.enPushPullDigitalOut, ((long)hubInfo.Parameter((uint)ParameterKeys.kIoModes0) >> 12) & 0xF);
            Assert.Equal(1, ((long)hubInfo.Parameter((uint)ParameterKeys.kGPIO_GPOState) >> 3) & 1);
        }

        [Fact]
        public void HubIoPoint_ModeOutsideTheKnownModes_ChangesToBrake()
        {
            INode hub = m_net.Ports[2].Nodes.First();
            Assert.True(hub.IoControl.TryGetIoPoint(IoPointName.Io3, out IIoPoint point));
            point.Config = IoPointConfig.PushPullDigitalOut;
            ValueChangedEventArgs<IoPointConfig>? changed = null;
            point.ConfigChanged.AddHandler((s, e) => changed = e);

            m_net.Manager.Ports(2).Nodes(0).Info.Ex.Parameter((uint)ParameterKeys.kIoModes0, 0xF << 12);
            Assert.True(hub.TryGetBitFieldParam(ParameterKeys.kIoModes0, out INodeBitFieldParam modes));
            modes.Refresh();

            Assert.NotNull(changed);
            Assert.Equal(IoPointConfig.Brake, changed.NewValue);
            Assert.Equal(IoPointConfig.PushPullDigitalOut, changed.OldValue);
        }

        [Fact]
        public void HubOptionRegister_ReadsTheMotorsAvailable()
        {
            INode hub = m_net.Ports[2].Nodes.First();
            m_net.Manager.Ports(2).Nodes(0).Info.Ex.Parameter((uint)ParameterKeys.OptionRegister, 3 << 16);

            Assert.True(hub.TryGetBitFieldParam(ParameterKeys.OptionRegister, out INodeBitFieldParam options));
            options.Refresh();

            Assert.True(options.TryGetField("MotorsAvail", out IParamField motorsAvail));
            Assert.Equal(3u, motorsAvail.Value);
        }

        [Fact]
        public void BrakePoint_SetToPreventMotion_SetsThePortsBrake()
        {
            Assert.True(m_net.Node.IoControl.TryGetIoPoint(IoPointName.Brake1, out IIoPoint brake));

            brake.Value = (uint)cliIBrakeControl._BrakeControls.BRAKE_PREVENT_MOTION;

            Assert.Equal(cliIBrakeControl._BrakeControls.BRAKE_PREVENT_MOTION, m_net.Manager.Ports(0).BrakeControl.BrakeSetting(1));
        }
    }
}
