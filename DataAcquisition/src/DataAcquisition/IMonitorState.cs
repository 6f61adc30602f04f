/*
 * Monitor settings for one channel: watched variable, gain, filter time constant.
 */
using System.Security.Permissions;

namespace DataAcquisition
{
    public interface IMonitorState
    {
        double Gain { get; set; }

        double FilterTC { get; set; }

        ushort MonitorVariable { get; set; }
    }
}
