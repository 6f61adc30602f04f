/*
 * Contract for the object that holds the discovered hubs, tracks which one is selected and routes
 * connect, disconnect and network-setting requests. Devices pairs each hub with its EipDeviceInfo.
 * SelectedDeviceIndex holds NO_SELECTION_INDEX when nothing is selected. Weak events report
 * selection, deselection, clearing, refresh start and end, and updates to the selected device.
 * Operations with an immediate flag follow the same two-lane queuing as IHub, and the shared task
 * runner is exposed as TaskRunner.
 */
using System.Net;
using Sres.Net.EEIP;
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Applications.IOHubEthernetConfig.Model.Events;
using Syraren.Applications.IOHubEthernetConfig.Model.Hub;
using Syraren.Applications.IOHubEthernetConfig.Model.Threading;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.IOHubEthernetConfig.Model;

public interface IDeviceManager : IDisposable
{
    /// <summary>
    /// -1 can never be a list position, so it serves as the no-selection value of
    /// SelectedDeviceIndex.
    /// </summary>
    public const int NO_SELECTION_INDEX = -1;

    /// <summary>
    /// Removes all current devices from the list of available hubs.
    /// Disposes all hubs that are automatically handled (i.e., ones whose targets have a fixed IP address)
    /// </summary>
    /// <param name="immediate">
    /// Queue this operation in a separate lane to be run before any commands in progress, such as if the E-stop button is pressed
    /// </param>
    /// <returns>A task that can be awaited on to block until the command finishes. Careful: Don't await this from within your callback argument</returns>
    Task ClearDevices(bool immediate = false);

    /// <summary>
    /// Run the registered discovery function, if available.
    /// Only one of these actions can be run at a time.
    /// </summary>
    void Refresh();

    /// <summary>
    /// Attempt to connect to a device with the given MAC address
    /// </summary>
    /// <param name="macAddress">The MAC address to look for</param>
    /// <param name="immediate">
    /// Queue this operation in a separate lane to be run before any commands in progress, such as if the E-stop button is pressed
    /// </param>
    /// <returns>
    /// True if a device was found and connected to. False otherwise.
    /// </returns>
    Task<bool> ConnectToDeviceFromMac(string macAddress, bool immediate = false);

    /// <summary>
    /// Attempt to connect to a device with the given IP address
    /// </summary>
    /// <param name="ip">The IP address to look for</param>
    /// <param name="immediate">
    /// Queue this operation in a separate lane to be run before any commands in progress, such as if the E-stop button is pressed
    /// </param>
    /// <returns>
    /// True if a device was found and connected to. False otherwise.
    /// </returns>
    Task<bool> ConnectToDeviceFromIp(string ip, bool immediate = false);

    Task<bool> ConnectToDevice(int index, bool immediate = false);


    /// <summary>
    /// Each entry pairs a hub with the record it was created from, as a read-only list to callers.
    /// </summary>
    IReadOnlyList<(IHub Hub, EipDeviceInfo Info)> Devices { get; }

    Task<bool> DisconnectFromDevice(bool immediate = false);

    bool GetSelectedDevice(out (IHub hub, EipDeviceInfo deviceInfo)? result);

    /// <summary>
    /// EipDeviceInfo is immutable, so the editor must return a new record, such as one built with
    /// With, rather than change the one it receives.
    /// </summary>
    bool EditSelectedDevice(Func<EipDeviceInfo, EipDeviceInfo> editor, out EipDeviceInfo? finalResult);

    /// <summary>
    /// Sets the network settings of the currently connected device.
    /// </summary>
    /// <param name="ipAddress">The new IP address. If null, this field is skipped</param>
    /// <param name="mask">The new Network Mask. If null, this field is skipped</param>
    /// <param name="gatewayAddress">The new Gateway Address. If null, this field is skipped</param>
    /// <param name="immediate">
    /// Queue this operation in a separate lane to be run before any commands in progress, such as if the E-stop button is pressed
    /// </param>
    /// <returns>False if no device was connected, otherwise true</returns>
    Task<bool> SetSelectedDeviceNetworkSettings(IPAddress ipAddress, IPAddress mask, IPAddress gatewayAddress,
        bool immediate = false);

    IAsyncTaskRunner TaskRunner { get; }

    int SelectedDeviceIndex { get; set; }

    bool Refreshing { get; }

    IWeakEvent<HubEventArgs> DeviceSelected { get; }

    IWeakEvent<HubEventArgs> DeviceUnSelected { get; }

    IWeakEvent<EventArgs> DevicesCleared { get; }

    IWeakEvent<EventArgs> DevicesRefreshBegin { get; }

    IWeakEvent<EventArgs> DevicesRefreshEnd { get; }

    IWeakEvent<EventArgs> SelectedDeviceUpdated { get; }

    EEIPClient Client { get; }
}
