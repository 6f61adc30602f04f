/*
 * Immutable record of one discovered EtherNet/IP device: product identity, address and port, MAC
 * address and user-facing hub name. It can be built empty, from an address with MAC and name, or
 * from an EEIP CIPIdentityItem returned by discovery. With derives changed copies, which
 * IHub.CreateFromInfo uses to add looked-up identity fields.
 */
using Sres.Net.EEIP.Encapsulation;

namespace Syraren.Applications.IOHubEthernetConfig.Model.EIP;

public class EipDeviceInfo
{
    public static readonly int MAX_NAME_LENGTH = 10;
    /// <summary>
    /// Shared instance with the placeholder address, port 0 and product code 0; IHub.CreateFromInfo
    /// refuses to build a hub from it.
    /// </summary>
    public static readonly EipDeviceInfo Empty = new();

    public EipDeviceInfo()
    {
        ProductName = "Unknown";
        IpAddress = "0.0.0.0";
        MacAddress = "00:00:00:00:00:00";
        HubName = "Unknown";
    }

    /// <summary>
    /// Identity fields other than the product name stay 0 here, so IHub.CreateFromInfo looks the
    /// product code up over the network for such a record.
    /// </summary>
    public EipDeviceInfo(string ip, string macAddress, string hubName)
    {
        ProductName = "Unknown";
        IpAddress = ip;
        Port = 44818;
        MacAddress = macAddress;
        HubName = hubName;
    }

    /// <summary>
    /// Copies every identity field from the discovery reply and converts its socket address into an
    /// address string and port.
    /// </summary>
    public EipDeviceInfo(CIPIdentityItem identityItem, string macAddress, string hubName)
    {
        ProductName = identityItem.ProductName1;
        IpAddress = CIPIdentityItem.getIPAddress(identityItem.SocketAddress.SIN_Address);
        Port = identityItem.SocketAddress.SIN_port;
        Vendor = identityItem.VendorID1;
        ProductCode = identityItem.ProductCode1;
        TypeCode = identityItem.DeviceType1;
        SerialNumber = identityItem.SerialNumber1;
        MacAddress = macAddress;
        HubName = hubName;
    }

    private EipDeviceInfo(string productName, string ipAddress, ushort port, ushort vendor, ushort productCode,
        ushort typeCode, uint serialNumber, string macAddress, string hubName)
    {
        ProductName = productName;
        IpAddress = ipAddress;
        Port = port;
        Vendor = vendor;
        ProductCode = productCode;
        TypeCode = typeCode;
        SerialNumber = serialNumber;
        MacAddress = macAddress;
        HubName = hubName;
    }

    public string DisplayName
    {
        get
        {
            // A blank or whitespace hub name falls back to the product name. A longer name is cut
            // to its first 20 characters plus "...", so a 25-character name shows as 23
            // characters.
            var name = string.IsNullOrWhiteSpace(HubName) ? ProductName : HubName;
            if (name.Length > 20)
            {
                name = name.Substring(0, 20) + "...";
            }

            return name ?? "";
        }
    }

    public string DisplayMacAddress => MacAddress.Replace(":", "-");

    public string ProductName { get; }
    public string IpAddress { get; }
    public string MacAddress { get; }
    public string HubName { get; }
    public ushort Port { get; }
    public ushort Vendor { get; }
    public ushort ProductCode { get; }
    public ushort TypeCode { get; }
    public uint SerialNumber { get; }

    /// <summary>
    /// Each null argument keeps the current value, so With cannot set a field to null; pass only
    /// the fields to change.
    /// </summary>
    public EipDeviceInfo With(string? productName = null, string? ipAddress = null, ushort? port = null,
        ushort? vendor = null, ushort? productCode = null, ushort? typeCode = null, uint? serialNumber = null,
        string? macAddress = null, string? hubName = null)
    {
        return new EipDeviceInfo(productName ?? ProductName,
            ipAddress ?? IpAddress,
            port ?? Port,
            vendor ?? Vendor,
            productCode ?? ProductCode,
            typeCode ?? TypeCode,
            serialNumber ?? SerialNumber,
            macAddress ?? MacAddress,
            hubName ?? HubName);
    }
}
