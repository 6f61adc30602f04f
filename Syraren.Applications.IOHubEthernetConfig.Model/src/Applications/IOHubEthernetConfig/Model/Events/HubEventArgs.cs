/*
 * Carries the hub and its device record to event handlers; a null record becomes
 * EipDeviceInfo.Empty, so handlers never receive null.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Applications.IOHubEthernetConfig.Model.Hub;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Events;

public class HubEventArgs : EventArgs
{
    public HubEventArgs(IHub hub, EipDeviceInfo? deviceInfo)
    {
        Hub = hub;
        DeviceInfo = deviceInfo ?? EipDeviceInfo.Empty;
    }

    public IHub Hub { get; }
    public EipDeviceInfo DeviceInfo { get; }
}
