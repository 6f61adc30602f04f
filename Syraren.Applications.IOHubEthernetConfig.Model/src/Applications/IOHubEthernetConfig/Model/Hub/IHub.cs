/*
 * Defines the contract every hub model implements, plus a factory that turns a discovered device
 * record into the right hub object. CreateFromInfo rejects the placeholder address. It fills in a
 * missing product code by querying the device's identity object, then picks Hub4R, Hub2R or Hub4E
 * by that code. Each hub is built around a shared IAsyncTaskRunner, which is also exposed on the
 * hub and on IDeviceManager, and the async getters, setters, Connect and Disconnect take an
 * immediate flag. Connection changes reach listeners through weak events carrying HubEventArgs.
 */
using Sres.Net.EEIP;
using Syraren.Applications.IOHubEthernetConfig.Model.EIP;
using Syraren.Applications.IOHubEthernetConfig.Model.Threading;
using Syraren.IoHub.EthernetComms;
using Syraren.IoHub.EthernetComms.EIP;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Hub;

public interface IHub : IDisposable
{
    /// <summary>
    /// Returns false with a null result only for the placeholder address. Every other input yields
    /// a hub and true, because unknown product codes fall through to Hub4E.
    /// </summary>
    public static bool CreateFromInfo(EipDeviceInfo info, IAsyncTaskRunner taskRunner, out IHub? result)
    {
        if (info.IpAddress == "0.0.0.0")
        {
            result = null;
            return false;
        }

        if (info.ProductCode == 0)
        {
            // If we weren't given a product code, then EIP didn't fill it in,
            // which means we need to look it up ourselves
            var client = new EEIPClient();

            // The session is opened synchronously on the caller's thread. Nothing here catches a
            // failure, so an unreachable device makes this method throw rather than return false.
            client.IPAddress = info.IpAddress;
            client.TargetUDPPort = info.Port;
            client.RegisterSession();
            try
            {
                var productCode = client.IdentityObject.ProductCode;
                var productName = client.IdentityObject.ProductName;

                // EipDeviceInfo is immutable, so With builds a copy carrying the looked-up name and
                // code. Only that code is used below to choose the hub class.
                info = info.With(productName: productName, productCode: productCode);
            }
            finally
            {
                client.UnRegisterSession();
            }
        }

        // For example, a device reporting product code 12 becomes a Hub2R, while a looked-up code
        // of 0 or any unlisted code becomes a Hub4E.
        if (info.ProductCode == 11)
        {
            result = new Hub4R(info.IpAddress, info.Port, taskRunner, 200);
        }
        else if (info.ProductCode == 12)
        {
            result = new Hub2R(info.IpAddress, info.Port, taskRunner, 200);
        }
        else // Depend on Hub4E as the default
        {
            result = new Hub4E(info.IpAddress, info.Port, taskRunner, 200);
        }

        return true;
    }

    EEIPClient Client { get; }

    IAsyncTaskRunner TaskRunner { get; }

    /// <summary>
    /// Fires when the hub has connected to the target device
    /// </summary>
    WeakEvent<Model.Events.HubEventArgs> HubConnected { get; }

    /// <summary>
    /// Fires when the hub has disconnected from the target device
    /// </summary>
    WeakEvent<Model.Events.HubEventArgs> HubDisconnected { get; }

    int FatalError { get; }

    /// <summary>
    /// Attempt to establish a connection with the hub
    /// </summary>
    /// <param name="immediate">
    /// Queue this operation in a separate lane to be run before any commands in progress, such as if the E-stop button is pressed
    /// </param>
    /// <returns>
    /// True if a connection was successfully established. False if not.
    /// </returns>
    Task<bool> Connect(bool immediate = false);

    /// <summary>
    /// Attempt to cleanly disconnect from the hub.
    /// Fails silently if not connected.
    /// </summary>
    /// <param name="immediate">
    /// Queue this operation in a separate lane to be run before any commands in progress, such as if the E-stop button is pressed
    /// </param>
    Task Disconnect(bool immediate = false);

    /// <summary>
    /// Tests one HubFeatures value; because the enum is a flags type, an implementation can report
    /// several features combined with bitwise or.
    /// </summary>
    bool HasFeature(HubFeatures flag);

    /// <summary>
    /// True if this hub is in the process of loading a configuration
    /// and we shouldn't accept any new instructions that aren't directly related to the load
    /// </summary>
    bool IsLoadingConfig { get; set; }

    /// <summary>
    /// Current connection state of this hub
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Whether or not this hub is currently the selected hub
    /// </summary>
    /// <remarks>
    /// Mostly pertains to UI elements, such as graph tabs, etc. Hence, it's not thread-safe.
    /// </remarks>
    bool IsSelected { get; set; }

    int Rpi { get; set; }


    /// <summary>
    /// Settable, unlike most members, so a caller can replace the record with a copy made through
    /// EipDeviceInfo.With.
    /// </summary>
    EipDeviceInfo DeviceInfo { get; set; }

    bool AnyMotorHasWarning(MotorWarningBits warning);

    EipAssembly Assembly { get; }

    /// <summary>
    /// Updates the IP address, subnet mask, and gateway address of the hub as a unit.
    /// This should be atomic; the client should not have a connection attempted
    /// with an IP address that doesn't have its proper mask and gateway assigned.
    /// </summary>
    /// <remarks>
    /// Implementation should make sure new settings are in effect before proceeding.
    /// </remarks>
    Task SetNetworkSettings(System.Net.IPAddress ipAddress, System.Net.IPAddress mask, System.Net.IPAddress gatewayAddress, bool immediate = false);

    /// <summary>
    /// Each network field has a paired getter and setter with the same immediate flag as Connect.
    /// SetNetworkSettings is the combined form for changing address, mask and gateway together.
    /// </summary>
    Task<System.Net.IPAddress> GetIpAddress(bool immediate = false);
    Task SetIpAddress(System.Net.IPAddress address, bool immediate = false);

    Task<System.Net.IPAddress> GetNetworkMask(bool immediate = false);
    Task SetNetworkMask(System.Net.IPAddress address, bool immediate = false);

    Task<System.Net.IPAddress> GetGatewayAddress(bool immediate = false);
    Task SetGatewayAddress(System.Net.IPAddress address, bool immediate = false);

    Task<bool> GetDhcpUsed(bool immediate = false);
    Task SetDhcpUsed(bool value, bool immediate = false);

    Task<string> GetDeviceName(bool immediate = false);
    Task SetDeviceName(string name, bool immediate = false);

    Task ResetDevice();

    bool CanSendConfig();

    (string, Exception?) SendConfig(Utils.GroupConfig config, bool modifyNetworkSettings, Utils.ProgressTracker progressTracker);

    (string, Exception?) SendConfig(string fileName, bool modifyNetworkSettings, Utils.ProgressTracker progressTracker);

    bool Disposed { get; }
}

/// <summary>
/// Each value is a distinct bit so features combine with |. A new feature needs the next unused
/// power of two, and NONE must stay 0 so an empty set tests as having no feature.
/// </summary>
[Flags]
public enum HubFeatures
{
    NONE = 0,
    EIP_CONFIG = 1 << 0,
}
