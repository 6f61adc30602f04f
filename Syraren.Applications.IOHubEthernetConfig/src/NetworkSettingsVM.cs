/*
 * Holds the selected hub's DHCP flag, IP address, network mask and gateway as editable values. It
 * also keeps a second set recording what the device last reported or accepted, and the Apply
 * command is enabled only while the two sets differ. Selecting a hub reads its settings on the
 * async task runner and loads both sets. Applying either writes static settings through the device
 * manager or switches DHCP on and then polls until the hub reports an address. Any failure hooks
 * the manager's refresh-end event and keeps reconnecting by the stored hardware address, and all
 * shared fields are guarded by one lock because UI and background threads both touch them.
 */
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using Syraren.Applications.IOHubEthernetConfig.Model;
using Syraren.Applications.IOHubEthernetConfig.Model.Hub;
using Syraren.Applications.IOHubEthernetConfig.Model.Events;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;
using System;

namespace Syraren.Applications.IOHubEthernetConfig.ViewModel
{
    public class NetworkSettingsVM : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IDisposable
    {
        /// <summary>
        /// Caps the chained refresh-and-reconnect rounds in RefreshEnd_ApplySettingsFailure.
        /// </summary>
        private static readonly int MAX_RECONNECT_ATTEMPTS = 5;
        /// <summary>
        /// Replaced in OnDeviceSelected and passed to ConnectToDeviceFromMac when reconnecting.
        /// </summary>
        private string m_macAddress = "0:0:0:0";

        #region Private Fields

        private readonly IDeviceManager m_deviceManager;
        private readonly DeviceVM m_deviceVM;
        private bool m_disposed;
        /// <summary>
        /// Set true in Refresh once the hub confirms DHCP, which is how the polling loop signals
        /// success.
        /// </summary>
        private bool m_dhcpSuccess;
        /// <summary>
        /// Edited values bound to the UI; NetworkSettingsChanged compares them with the m_current*
        /// set below.
        /// </summary>
        private bool m_dhcpUsed;
        private IPAddress m_ipAddress;
        private IPAddress m_networkMask;
        private IPAddress m_gatewayAddress;

        /// <summary>
        /// Last known device state, updated only after a successful read or apply, never by the
        /// property setters.
        /// </summary>
        private bool m_currentlyUsingDhcp;
        private IPAddress m_currentIpAddress;
        private IPAddress m_currentNetworkMask;
        private IPAddress m_currentGatewayAddress;

        private int m_reconnectAttempts;

        /// <summary>
        /// System.Threading.Lock lets the same thread enter again, which the setters rely on when
        /// called inside an already-held scope.
        /// </summary>
        private readonly Lock m_lock = new();

        #endregion

        public NetworkSettingsVM(IDeviceManager deviceManager, DeviceVM deviceVM)
        {
            m_deviceManager = deviceManager;
            m_deviceVM = deviceVM;
            m_deviceManager.DeviceSelected.AddHandler(OnDeviceSelected);
            m_deviceManager.DeviceUnSelected.AddHandler(OnDeviceUnSelected);
            // Apply is enabled only while NetworkSettingsChanged is true;
            // NotifyUserChangedSettings makes the command re-query it.
            ApplyNetworkSettingsCommand = new RelayCommandWrapper(ApplySettings, () => NetworkSettingsChanged);

            // Both sets start as IPAddress.Any, so Apply stays disabled until a hub is loaded or
            // the user edits a value.
            m_ipAddress = IPAddress.Any;
            m_networkMask = IPAddress.Any;
            m_gatewayAddress = IPAddress.Any;
            m_currentIpAddress = m_ipAddress;
            m_currentNetworkMask = m_networkMask;
            m_currentGatewayAddress = m_gatewayAddress;
        }

        #region Private Methods

        /// <summary>
        /// Runs only inside the apply task after DHCP was switched on. It waits for the hub to
        /// confirm DHCP, reads the leased address, mask and gateway into both value sets, and
        /// always ends through RefreshComplete, which starts a reconnection if a step failed.
        /// </summary>
        private void Refresh()
        {
            bool isOperationSuccessful = true;
            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();
                // With a 1000 ms pause per pass the hub is checked about ten times; clearing
                // DhcpUsed meanwhile ends the loop early.
                while (watch.ElapsedMilliseconds < 10000 && m_dhcpUsed)
                {
                    IHub hub;
                    m_deviceManager.GetSelectedDevice(out (IHub, Model.EIP.EipDeviceInfo)? selectedDeviceInfo);
                    if (selectedDeviceInfo.HasValue)
                    {
                        hub = selectedDeviceInfo.Value.Item1;

                        if (hub.GetDhcpUsed(immediate: true).Result == true)
                        {
                            using Lock.Scope s = m_lock.EnterScope();
                            m_dhcpSuccess = true;
                            break;
                        }
                    }
                    Task.Delay(1000).Wait();

                }

                using (Lock.Scope s = m_lock.EnterScope())
                {
                    // Reaching here without the flag means the 10-second window ran out or
                    // DhcpUsed was cleared. The flag is then cleared so that it is set again only
                    // from the values read below.
                    if (!m_dhcpSuccess)
                    {
                        isOperationSuccessful = false;
                        return;
                    }

                    m_dhcpSuccess = false;
                }

                m_deviceManager.GetSelectedDevice(out (IHub, Model.EIP.EipDeviceInfo)? optionalDeviceInfo);
                if (!optionalDeviceInfo.HasValue)
                {
                    isOperationSuccessful = false;
                    return;
                }

                var selectedHub = optionalDeviceInfo.Value.Item1;

                IPAddress ipAddress = selectedHub.GetIpAddress(immediate: true).Result;
                int attemptCounter = 0;
                // A freshly leased address may not be reported yet. With the counter starting at
                // 0, the hub is re-read six more times 100 ms apart, seven reads in about 600 ms,
                // before the attempt counts as failed.
                while (ipAddress.Equals(IPAddress.Any))
                {
                    if (attemptCounter > 5)
                    {
                        isOperationSuccessful = false;
                        return;
                    }
                    Task.Delay(100).Wait();
                    ipAddress = selectedHub.GetIpAddress(immediate: true).Result;
                    attemptCounter++;
                }

                IPAddress networkMask = selectedHub.GetNetworkMask(immediate: true).Result;
                IPAddress gatewayAddress = selectedHub.GetGatewayAddress(immediate: true).Result;
                bool isDhcpUsed = selectedHub.GetDhcpUsed(immediate: true).Result;
                using (Lock.Scope scope = m_lock.EnterScope())
                {
                    IpAddress = ipAddress.ToString();
                    NetworkMask = networkMask.ToString();
                    GatewayAddress = gatewayAddress.ToString();
                    DhcpUsed = isDhcpUsed;

                    // Copying edited into current makes NetworkSettingsChanged false, so Apply is
                    // disabled once the notification below runs.
                    m_currentlyUsingDhcp = m_dhcpUsed;
                    m_currentIpAddress = m_ipAddress;
                    m_currentGatewayAddress = m_gatewayAddress;
                    m_currentNetworkMask = m_networkMask;
                    // Written to the field directly; the DhcpSuccess notification is raised later
                    // by RefreshComplete.
                    m_dhcpSuccess = m_dhcpUsed;

                    NotifyUserChangedSettings();
                }
                m_deviceVM.IsChangingNetworkSettings = false;
            }
            finally
            {
                RefreshComplete(isOperationSuccessful);
            }
        }

        /// <summary>
        /// Always raises DhcpSuccess, removes the loading cursor and clears the busy flag; only a
        /// failed refresh goes on to start the reconnect chain.
        /// </summary>
        private void RefreshComplete(bool successful)
        {
            OnPropertyChanged("DhcpSuccess");
            ConfigApplication.Instance.RemoveCursor();
            m_deviceVM.IsChangingNetworkSettings = false;
            if (!successful) 
            {
                ReattemptConnection();
                return;
            }
        }

        private void OnDeviceUnSelected(object? sender, HubEventArgs e)
        {
            DhcpSuccess = false;
            DhcpUsed = false;

            IpAddress = IPAddress.Any.ToString();
            NetworkMask = IPAddress.Any.ToString();
            GatewayAddress = IPAddress.Any.ToString();
            NotifyUserChangedSettings();
        }

        /// <summary>
        /// Saves the hardware address under the lock so a later reconnection targets this hub, then
        /// reads its settings in a queued task with immediate false. A failure while copying
        /// the values starts ReattemptConnection, while a failure during the reads reaches the
        /// runner's errorHandler, which sets the loading cursor again and returns false.
        /// </summary>
        private void OnDeviceSelected(object? sender, HubEventArgs e)
        {
            IHub? hub = e.Hub;
            if (hub == null)
                return;

            using (Lock.Scope s = m_lock.EnterScope())
            {
                m_macAddress = e.DeviceInfo.MacAddress;
            }
            ConfigApplication.Instance.SetLoadingCursor();

            //Requesting these values from the device can take a while. By placing it in a task, the ui won't hang.
            ConfigApplication.Instance.AsyncTaskRunner.QueueTask(() =>
            {
                try 
                {
                    bool isDhcpUsed = hub.GetDhcpUsed(false).Result;
                    IPAddress ipAddress = hub.GetIpAddress(false).Result;
                    IPAddress networkMask = hub.GetNetworkMask(false).Result;
                    IPAddress gatewayAddress = hub.GetGatewayAddress(false).Result;

                    using (Lock.Scope scope = m_lock.EnterScope())
                    {
                        try
                        {
                            DhcpUsed = isDhcpUsed;
                            IpAddress = ipAddress.ToString();
                            NetworkMask = networkMask.ToString();
                            GatewayAddress = gatewayAddress.ToString();

                            m_currentlyUsingDhcp = m_dhcpUsed;
                            m_currentIpAddress = m_ipAddress;
                            m_currentGatewayAddress = m_gatewayAddress;
                            m_currentNetworkMask = m_networkMask;
                            DhcpSuccess = m_dhcpUsed;

                            NotifyUserChangedSettings();
                        }
                        catch (Exception)
                        {
                            ReattemptConnection();
                        }
                        
                    }
                }
                finally
                {
                    ConfigApplication.Instance.RemoveCursor();
                }
            },
            TaskCategory.NETWORK,
            () => !hub.Disposed,
            errorHandler: _ => { ConfigApplication.Instance.SetLoadingCursor(); return false; } );
        }

        #endregion

        #region Public Commands

        public IRelayCommand ApplyNetworkSettingsCommand { get; }

        #endregion

        #region Public Properties

        public bool DhcpSuccess
        {
            get { using Lock.Scope s = m_lock.EnterScope(); return m_dhcpSuccess; }
            private set
            {
                using (Lock.Scope s = m_lock.EnterScope())
                {
                    SetProperty(ref m_dhcpSuccess, value);
                    NotifyUserChangedSettings();
                }
            }
        }

        public bool DhcpUsed
        {
            get { using Lock.Scope s = m_lock.EnterScope(); return m_dhcpUsed; }

            set
            {
                using (Lock.Scope s = m_lock.EnterScope())
                {
                    SetProperty(ref m_dhcpUsed, value);
                    NotifyUserChangedSettings();
                }
            }
        }

        private void NotifyUserChangedSettings()
        {
            // Setters also run on background tasks, so CanExecuteChanged is queued onto the UI
            // dispatcher with BeginInvoke instead of being raised on the calling thread.
            Application.Current.Dispatcher.BeginInvoke(() => ApplyNetworkSettingsCommand.NotifyCanExecuteChanged());
        }

        public string IpAddress
        {
            get { using Lock.Scope s = m_lock.EnterScope(); return m_ipAddress.ToString(); }
            set 
            {
                // Text that does not parse is ignored: TryParse leaves parsedIp null and the
                // previous address stays, so typing abc keeps the old value.
                IPAddress.TryParse(value, out IPAddress? parsedIp);
                if (parsedIp == null)
                    return;

                using (Lock.Scope s = m_lock.EnterScope())
                {
                    SetProperty(ref m_ipAddress, parsedIp);
                    NotifyUserChangedSettings();
                }
            }
        }

        public string NetworkMask
        {
            get { using Lock.Scope s = m_lock.EnterScope(); return m_networkMask.ToString(); }
            set 
            {
                IPAddress.TryParse(value, out IPAddress? parsedMask);
                if (parsedMask == null)
                    return;

                using (Lock.Scope s = m_lock.EnterScope())
                {
                    SetProperty(ref m_networkMask, parsedMask);
                    NotifyUserChangedSettings();
                }
            }
        }

        public string GatewayAddress
        {
            get { using Lock.Scope s = m_lock.EnterScope(); return m_gatewayAddress.ToString(); }
            set 
            {
                IPAddress.TryParse(value, out IPAddress? parsedGateway);
                if (parsedGateway == null)
                    return;

                using (Lock.Scope s = m_lock.EnterScope())
                {
                    SetProperty(ref m_gatewayAddress, parsedGateway);
                    NotifyUserChangedSettings();
                }
            }
        }

        public bool NetworkSettingsChanged 
        {
            get
            {
                using Lock.Scope s = m_lock.EnterScope();
                return m_dhcpUsed != m_currentlyUsingDhcp ||
                !m_ipAddress.Equals(m_currentIpAddress) ||
                !m_gatewayAddress.Equals(m_currentGatewayAddress) ||
                !m_networkMask.Equals(m_currentNetworkMask);
            }
        }

        /// <summary>
        /// Runs when a device refresh started by ReattemptConnection ends. It unhooks itself first
        /// so that one refresh leads to one attempt, then connects by hardware address on the async
        /// runner after passing through the UI runner. On failure it hooks again and refreshes
        /// again. With the counter at 4, a failure raises it to 5 and refreshes once more; the next
        /// failure resets it to 0 and stops.
        /// </summary>
        private void RefreshEnd_ApplySettingsFailure(object? source, EventArgs args)
        {
            ConfigApplication.Instance.AppTaskRunner.QueueTask(() =>
                {
                    ConfigApplication.Instance.AsyncTaskRunner.QueueTask(() =>
                    {
                        m_deviceManager.DevicesRefreshEnd.RemoveHandler(RefreshEnd_ApplySettingsFailure);

                        if (!m_deviceManager.ConnectToDeviceFromMac(m_macAddress.ToString(), true).Result && m_reconnectAttempts < MAX_RECONNECT_ATTEMPTS)
                        {
                            m_reconnectAttempts++;
                            m_deviceManager.DevicesRefreshEnd.AddHandler(RefreshEnd_ApplySettingsFailure);
                            m_deviceManager.Refresh();
                        }
                        else
                        {
                            m_reconnectAttempts = 0;
                        }
                    },
                    TaskCategory.NETWORK,
                    () => true);
                }, 
                TaskCategory.UI,
                () => true);
        }


        public void ReattemptConnection()
        {
            // Attached before Refresh is called so that the scan's end event reaches the handler.
            m_deviceManager.DevicesRefreshEnd.AddHandler(RefreshEnd_ApplySettingsFailure);
            m_deviceManager.Refresh();
        }

        /// <summary>
        /// Sends the edited settings to the selected hub on the async runner and does nothing when
        /// nothing changed or no hub is selected. DHCP is written only if the hub's value differs.
        /// With DHCP off, the static values go through the device manager and are verified by
        /// re-reading the DHCP flag. With DHCP on, Refresh runs only if DHCP was just switched on,
        /// so edited addresses are not sent in that case.
        /// </summary>
        private void ApplySettings()
        {
            if (!NetworkSettingsChanged)
                return;

            m_deviceManager.GetSelectedDevice(out (IHub, Model.EIP.EipDeviceInfo)? device);
            if (!device.HasValue)
                return;



            var hub = device.Value.Item1;

            m_deviceVM.IsChangingNetworkSettings = true;
            ConfigApplication.Instance.SetLoadingCursor();
            //This can take a while. To prevent the UI from "hanging", we run it in the async runner.
            ConfigApplication.Instance.AsyncTaskRunner.QueueTask(() =>
            {
                try
                {
                    bool isCurrentlyDhcpUsed = hub.GetDhcpUsed(immediate: true).Result;
                    if (isCurrentlyDhcpUsed != m_dhcpUsed)
                    {
                        hub.SetDhcpUsed(m_dhcpUsed, immediate: true);
                    }
                    bool dhcpIsUsed = m_dhcpUsed;
                    if (!dhcpIsUsed)
                    {
                        //Following code entirely takes Dhcp out of the equation
                        m_dhcpSuccess = false;
                        OnPropertyChanged("DhcpSuccess");
                        // A failed write or a hub that is no longer connected hands over to the
                        // reconnect chain, which finds the hub again by hardware address.
                        if (!m_deviceManager.SetSelectedDeviceNetworkSettings(m_ipAddress, m_networkMask, m_gatewayAddress, true).Result || !hub.IsConnected)
                        {
                            ConfigApplication.Instance.RemoveCursor();
                            ReattemptConnection();
                            return;
                        }

                        //Connection succeeded
                        bool dhcpStillUsed = hub.GetDhcpUsed(immediate: true).Result;
                        // The hub still reporting DHCP means the static settings did not take
                        // effect, so the same reconnect path is used.
                        if (dhcpStillUsed)
                        {
                            ConfigApplication.Instance.RemoveCursor();
                            ReattemptConnection();
                            return;
                        }

                        m_currentIpAddress = m_ipAddress;
                        m_currentNetworkMask = m_networkMask;
                        m_currentGatewayAddress = m_gatewayAddress;
                        m_currentlyUsingDhcp = m_dhcpUsed;
                        NotifyUserChangedSettings();
                        ConfigApplication.Instance.RemoveCursor();
                    }
                    else
                    {
                        //DHCP was changed, so refresh the values
                        if (isCurrentlyDhcpUsed != dhcpIsUsed)
                        {
                            Refresh();
                        }
                    }
                }
                catch (Exception)
                {
                    // Result wraps task failures in an exception, so a failed read or write ends
                    // up here.
                    ConfigApplication.Instance.RemoveCursor();
                    ReattemptConnection();
                }
                finally
                {
                    m_deviceVM.IsChangingNetworkSettings = false;
                }

            }, TaskCategory.NETWORK, () => !hub.Disposed);
        }

        /// <summary>
        /// Detaches the device manager handlers once; m_disposed makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_deviceManager.DeviceSelected.RemoveHandler(OnDeviceSelected);
                    m_deviceManager.DeviceUnSelected.RemoveHandler(OnDeviceUnSelected);
                }
                m_disposed = true;
            }
        }

        
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
