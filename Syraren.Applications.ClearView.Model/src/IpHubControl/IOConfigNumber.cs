/*
 * Numbers the I/O hub uses for the mode of one I/O point, as written into its I/O mode
 * registers. They follow the order of the hub's I/O mode field states, NPN input at 0 to analog
 * output at 7, with IO-Link next.
 */
namespace Syraren.Applications.ClearView.Model.IpHubControl
{
    /// <summary>
    /// I/O point mode numbers of the I/O hub.
    /// </summary>
    public enum IOConfigNumber : uint
    {
        enNpnDigitalIn = 0,
        enPnpDigitalIn = 1,
        enPushPullDigitalOut = 2,
        enOpenDigitalOut = 3,
        enPushPullPwmDigitalOut = 4,
        enOpenPwmDigitalOut = 5,
        enAnalogIn = 6,
        enAnalogOut = 7,
        enIOLink = 8
    }
}
