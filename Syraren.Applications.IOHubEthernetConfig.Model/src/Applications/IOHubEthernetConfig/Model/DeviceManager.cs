/*
 * Keeps the list of IO-HUB devices found on the network and the one currently selected, and
 * connects to, disconnects from and reconfigures that hub. A DeviceRefresher drives discovery. Its
 * begin event empties the list, and its execute event, run on the task runner, gathers network
 * identities, reads each hub's MAC and name over a short session, and stores the result sorted.
 * Public operations either run at once or are queued on the NETWORK category of the shared
 * IAsyncTaskRunner. Every read or write of the device list and the selected index goes through
 * m_deviceLock. Because the selection is an index into that list, any clear resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Sres.Net.EEIP;
using Sres.Net.EEIP.Encapsulation;
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Applications.IOHubEthernetConfig.Model.Events;
using Syraren.Applications.IOHubEthernetConfig.Model.Hub;
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;
using Syraren.Applications.IOHubEthernetConfig.Model.Protocol;
using Syraren.Applications.IOHubEthernetConfig.Model.Utils;
using Syraren.Applications.IOHubEthernetConfig.Model.Threading;
using Syraren.Utilities.WeakEvents;
using Lock = System.Threading.Lock;

namespace Syraren.Applications.IOHubEthernetConfig.Model;

public class DeviceManager : IDeviceManager, IDisposable
{
    /// <summary>
    /// This is also the value List.FindIndex returns when nothing matches, so the lookups below
    /// compare against it directly.
    /// </summary>
    public const int NO_SELECTION_INDEX = -1;

    public EEIPClient Client { get; } = new();
    public IAsyncTaskRunner TaskRunner { get; }

    public DeviceManager(IAsyncTaskRunner taskRunner)
    {
        TaskRunner = taskRunner;
        m_refresher = new DeviceRefresher(taskRunner);
        m_refresher.DevicesRefreshExecute.AddHandler(Refresher_DoWork);
        m_refresher.DevicesRefreshBegin.AddHandler(OnRefreshBegin);
    }

    /// <summary>
    /// With immediate set, the list is cleared on the caller's thread. Otherwise the clear is
    /// queued on the runner, with ValidState as its state check.
    /// </summary>
    public async Task ClearDevices(bool immediate)
    {
        if (immediate)
        {
            ClearDevicesNow();
            return;
        }
        await TaskRunner.QueueTask(ClearDevicesNow, TaskCategory.NETWORK,  ValidState);
    }

    private void ClearDevicesNow()
    {
        // System.Threading.Lock lets the same thread enter again, so DisconnectFromDevice and
        // GetSelectedDevice can take the lock while it is held here.
        using (m_deviceLock.EnterScope())
        {
            // Disconnects the selected hub and resets the selection index before the list that
            // index points into is emptied.
            DisconnectFromDevice(true);
            m_devices.ForEach(x => x.Hub.Disconnect(true));
            m_devices.Clear();
        }
        m_devicesCleared.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Runs on the task runner for each refresh. A responder is kept only when its identity product
    /// name contains "IO-HUB" and a session to it can be registered. Its MAC and name are then read
    /// and the session is closed.
    /// </summary>
    private void Refresher_DoWork(object? sender, EventArgs e)
    {
        ClearDevicesNow();

        var identities = Client.ListIdentity();
        foreach (var identity in identities)
        {
            if (!identity.ProductName1.Contains("IO-HUB")) continue;
            
            var eipClient = new EEIPClient();
            eipClient.IPAddress = CIPIdentityItem.getIPAddress(identity.SocketAddress.SIN_Address);
            eipClient.TargetUDPPort = identity.SocketAddress.SIN_port;
            var sessionHandle = eipClient.RegisterSession();
            // A zero session handle means registration failed, so that responder is skipped.
            if (sessionHandle == 0) continue;

            EipDeviceInfo info;
            try
            {
            // These attribute bytes become the MAC string used for sorting and by
            // ConnectToDeviceFromMac.
            var macAddress = EIPUtil.ConvertBytesToMacAddress(eipClient.GetAttributeSingle((int)ClassIds.EthernetLinkObject, 1, 3));
            string hubName;
            // If the name read fails, the name stays empty, and ordinal sorting then puts that hub
            // before all named ones.
            try
            {
                var nameBytes = eipClient.GetAttributeSingle((int)ClassIds.BoardObject, 1, (int)AttributeIds.BoardObject.UserId);
                hubName = StringUtils.SanitizeString(Encoding.UTF8.GetString(nameBytes));
            }
            catch (Exception)
            {
                hubName = "";
            }

            info = new EipDeviceInfo(identity, macAddress, hubName);
            }
            finally
            {
                eipClient.UnRegisterSession();
            }

            // The lock is taken per identity and released at the end of each loop pass, so other
            // callers can read the list between network reads.
            using var _ = m_deviceLock.EnterScope();
            // If doesn't already exist then create new device to be stored in device list.
            if (!m_devices.Any(mv => mv.Info.IpAddress == info.IpAddress
                                     && mv.Info.SerialNumber == info.SerialNumber))
            {
                // An identity repeated with the same IP and serial number is stored only once. A
                // hub that CreateFromInfo leaves null is dropped.
                IHub.CreateFromInfo(info, TaskRunner, out var device);
                if (device is not null) m_devices.Add((device, info));
            }
        }

        using var __ = m_deviceLock.EnterScope();

        // Sorts by hub name, then by MAC when names are equal. For example, two hubs named "A"
        // with MACs ending 02 and 01 are ordered with the 01 hub first.
        m_devices.Sort((x, y) =>
        {
            var nameOrder = string.Compare(x.Info.HubName, y.Info.HubName, StringComparison.Ordinal);

            if (nameOrder != 0)
                return nameOrder;

            return string.Compare(x.Info.MacAddress,
                y.Info.MacAddress, StringComparison.Ordinal);
        });
    }

    /// <summary>
    /// Clearing happens on the begin event, which Refresh raises synchronously, so listeners see an
    /// empty list and no selection while discovery runs.
    /// </summary>
    private void OnRefreshBegin(object? sender, EventArgs args)
    {
        ClearDevicesNow();
    }

    public void Refresh()
    {
        m_refresher.Refresh();
    }

    /// <summary>
    /// Unless immediate, the index is found and the connect runs in one queued task, so a refresh
    /// cannot reorder the list in between. ConnectToDeviceNow still rechecks the count.
    /// </summary>
    public async Task<bool> ConnectToDeviceFromMac(string macAddress, bool immediate)
    {
        if (!immediate)
            return await TaskRunner.QueueAndAwaitResult(
                () => ConnectToDeviceFromMac(macAddress, true).Result, TaskCategory.NETWORK, ValidState);

        int index;
        using (m_deviceLock.EnterScope())
        {
            index = m_devices.FindIndex(x =>
                string.Equals(x.Info.MacAddress, macAddress, StringComparison.Ordinal));
            if (index == NO_SELECTION_INDEX) return false;
        }

        return await ConnectToDevice(index, immediate);
    }

    public async Task<bool> ConnectToDeviceFromIp(string ip, bool immediate)
    {
        if (!immediate)
            return await TaskRunner.QueueAndAwaitResult(
                () => ConnectToDeviceFromIp(ip, true).Result, TaskCategory.NETWORK, ValidState);

        int index;
        using (m_deviceLock.EnterScope())
        {
            index = m_devices.FindIndex(x =>
                string.Equals(x.Info.IpAddress, ip, StringComparison.Ordinal));
            if (index == NO_SELECTION_INDEX) return false;
        }

        return await ConnectToDevice(index, immediate);
    }

    public async Task<bool> ConnectToDevice(int index, bool immediate)
    {
        if (index < 0) return false;

        if (immediate)
            return ConnectToDeviceNow(index);

        return await TaskRunner.QueueAndAwaitResult(
            () => ConnectToDeviceNow(index), TaskCategory.NETWORK, ValidState);
    }

    /// <summary>
    /// Always drops the current connection first, so at most one hub is connected through this
    /// manager. If anything fails after that, the selection stays unset.
    /// </summary>
    private bool ConnectToDeviceNow(int index)
    {
        if (index < 0) return false;

        DisconnectFromDevice(true);

        using (m_deviceLock.EnterScope())
        {
            // The index came from an earlier lookup or from the caller, so it is checked again
            // against the current list.
            if (index >= m_devices.Count)
            {
                SelectedDeviceIndex = NO_SELECTION_INDEX;
                return false;
            }

            var (hub, info) = m_devices[index];

            if (info.IpAddress == "0.0.0.0") return false;

            // If device was not refreshed before connecting to it.
            // Make sure we load the product code into the info object.
            if (info.ProductCode == 0)
            {
                // A product code of 0 means this entry's identity was never read. A short session
                // fetches the product name and code before connecting.
                var eipClient = new EEIPClient();
                eipClient.IPAddress = info.IpAddress;
                eipClient.TargetUDPPort = info.Port;
                eipClient.RegisterSession();

                try
                {
                    info = info.With(eipClient.IdentityObject.ProductName, null, null, null,
                        eipClient.IdentityObject.ProductCode, null, null, null, null);
                }
                finally
                {
                    eipClient.UnRegisterSession();
                }
            }

            if (info.IpAddress != "0.0.0.0")
            {
                hub.DeviceInfo = info;
                
                // Connect is waited on synchronously while the lock is held, so other readers of
                // the list wait until the attempt ends.
                if (!hub.Connect(true).Result) return false;
                // The selection is set and DeviceSelected is raised only after a successful
                // connect.
                SelectedDeviceIndex = index;
                m_deviceSelected.Invoke(this, new(hub, info));
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can enumerate it while a refresh changes the
    /// real list. The hubs inside are the same objects.
    /// </summary>
    public IReadOnlyList<(IHub Hub, EipDeviceInfo Info)> Devices
    {
        get
        {
            using (m_deviceLock.EnterScope())
            {
                return new List<(IHub Hub, EipDeviceInfo Info)>(m_devices);
            }
        }
    }

    /// <summary>
    /// Always returns true and always raises DeviceUnSelected, passing a null hub and info when
    /// nothing was selected.
    /// </summary>
    public async Task<bool> DisconnectFromDevice(bool immediate = false)
    {
        GetSelectedDevice(out var selected);

        using (m_deviceLock.EnterScope())
        {
            SelectedDeviceIndex = NO_SELECTION_INDEX;
            if (selected is null)
            {
                m_deviceUnSelected.Invoke(this, new(null, null));
                return true;
            }
        }
        var (hub, deviceInfo) = selected.Value;
        // A null info in the stored tuple is replaced with EipDeviceInfo.Empty before being set on
        // the hub.
        deviceInfo ??= EipDeviceInfo.Empty;
        hub.DeviceInfo = deviceInfo;
        await hub.Disconnect(immediate);

        m_deviceUnSelected.Invoke(this, new(hub, deviceInfo));
        return true;
    }

    /// <summary>
    /// Returns false with a null result when the index is -1 or past the end of the list, for
    /// example after ClearDevicesNow.
    /// </summary>
    public bool GetSelectedDevice(out (IHub hub, EipDeviceInfo deviceInfo)? result)
    {
        using (m_deviceLock.EnterScope())
        {
            if (SelectedDeviceIndex is < 0 || SelectedDeviceIndex >= m_devices.Count)
            {
                result = null;
                return false;
            }

            result = m_devices[SelectedDeviceIndex];
        }
        return true;
    }

    /// <summary>
    /// Applies editor to the selected entry's info and writes the result into both the list and the
    /// hub, so lookups by IP or MAC agree with the hub. The whole step holds the lock.
    /// </summary>
    public bool EditSelectedDevice(Func<EipDeviceInfo, EipDeviceInfo> editor, out EipDeviceInfo? finalResult)
    {
        using (m_deviceLock.EnterScope())
        {
            if (!GetSelectedDevice(out var oldDevice) || oldDevice is null)
            {
                finalResult = null;
                return false;
            }
            finalResult = editor(oldDevice.Value.deviceInfo);
            m_devices[SelectedDeviceIndex] = (oldDevice.Value.hub, finalResult);
            oldDevice.Value.hub.DeviceInfo = finalResult;
            m_selectedDeviceUpdated.Invoke(this, EventArgs.Empty);
        }

        return true;
    }

    public async Task<bool> SetSelectedDeviceNetworkSettings(
        System.Net.IPAddress ipAddress,
        System.Net.IPAddress mask,
        System.Net.IPAddress gatewayAddress,
        bool immediate = false)
    {
        if (immediate)
            return SetSelectedDeviceNetworkSettingsNow(ipAddress, mask, gatewayAddress);

        return await TaskRunner.QueueAndAwaitResult(
            () => SetSelectedDeviceNetworkSettingsNow(ipAddress, mask, gatewayAddress),
            TaskCategory.NETWORK, ValidState);
    }

    /// <summary>
    /// Sends the new settings to the hub first, then stores the new IP in the list entry so
    /// ConnectToDeviceFromIp finds the hub at its new address.
    /// </summary>
    private bool SetSelectedDeviceNetworkSettingsNow(System.Net.IPAddress ipAddress,
        System.Net.IPAddress mask, System.Net.IPAddress gatewayAddress)
    {
        if (!GetSelectedDevice(out var result) || result is null)
            return false;

        result.Value.hub.SetNetworkSettings(ipAddress, mask, gatewayAddress,
            true).Wait();

        return EditSelectedDevice(info => info.With(null, ipAddress.ToString(), null, null,
            null, null, null, null, null), out _);
    }

    /// <summary>
    /// Locked so that it changes together with the list it indexes.
    /// </summary>
    public int SelectedDeviceIndex
    {
        get
        {
            using (m_deviceLock.EnterScope())
            {
                return m_selectedDeviceIndex;
            }
        }
        set
        {
            using (m_deviceLock.EnterScope())
            {
                m_selectedDeviceIndex = value;
            }
        }
    }
    private bool m_disposed;
    public bool Refreshing => m_refresher.Refreshing;

    private readonly DeviceRefresher m_refresher;

    #region events
    private readonly WeakEvent<HubEventArgs> m_deviceSelected = new();
    private readonly WeakEvent<HubEventArgs> m_deviceUnSelected = new();
    private readonly WeakEvent<EventArgs> m_selectedDeviceUpdated = new();
    private readonly WeakEvent<EventArgs> m_devicesCleared = new();
    public IWeakEvent<HubEventArgs> DeviceSelected => m_deviceSelected;
    public IWeakEvent<HubEventArgs> DeviceUnSelected => m_deviceUnSelected;
    public IWeakEvent<EventArgs> DevicesCleared => m_devicesCleared;
    public IWeakEvent<EventArgs> DevicesRefreshBegin => m_refresher.DevicesRefreshBegin;
    public IWeakEvent<EventArgs> DevicesRefreshEnd => m_refresher.DevicesRefreshEnd;
    public IWeakEvent<EventArgs> SelectedDeviceUpdated => m_selectedDeviceUpdated;
    #endregion

    /// <summary>
    /// Passed to the task runner with every queued task. It turns false once Dispose has run.
    /// </summary>
    private bool ValidState() => !m_disposed;

    private readonly List<(IHub Hub, EipDeviceInfo Info)> m_devices = [];
    private readonly Lock m_deviceLock = new();
    private int m_selectedDeviceIndex = NO_SELECTION_INDEX;

    /// <summary>
    /// Unsubscribes from the refresher before disposing it and the events, then marks the manager
    /// disposed so ValidState returns false.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!m_disposed)
        {
            if (disposing)
            {
                m_refresher.DevicesRefreshBegin.RemoveHandler(OnRefreshBegin);
                m_refresher.Dispose();

                m_deviceSelected.Dispose();
                m_deviceUnSelected.Dispose();
                m_devicesCleared.Dispose();
            }
            m_disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
