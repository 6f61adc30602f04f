/*
 * Stand-in for the EtherNet/IP client library (Sres.Net.EEIP), which is not served. One CIP Identity
 * item as carried in a ListIdentity (0x63) reply: item type code, the device's socket address
 * (family, port and address in network byte order) and the identity fields the program reads.
 */
using System.Buffers.Binary;
using System.Text;

namespace Sres.Net.EEIP.Encapsulation;

/// <summary>
/// The device's socket address from a ListIdentity reply; port and address are in host order here.
/// </summary>
public class SocketAddress
{
    public ushort SIN_port { get; internal set; }
    public uint SIN_Address { get; internal set; }
}

public class CIPIdentityItem
{
    public ushort ItemTypeCode { get; private set; }
    public SocketAddress SocketAddress { get; } = new();
    public ushort VendorID1 { get; private set; }
    public ushort DeviceType1 { get; private set; }
    public ushort ProductCode1 { get; private set; }
    public uint SerialNumber1 { get; private set; }
    public string ProductName1 { get; private set; } = "";

    /// <summary>
    /// Formats an address held with its first octet in the high byte: 0x7F000001 gives "127.0.0.1".
    /// </summary>
    public static string getIPAddress(uint address)
        => $"{(address >> 24) & 0xFF}.{(address >> 16) & 0xFF}.{(address >> 8) & 0xFF}.{address & 0xFF}";

    /// <summary>
    /// Reads one item starting at its type code; returns the item and the offset just past it.
    /// </summary>
    internal static CIPIdentityItem Parse(byte[] data, ref int offset)
    {
        var item = new CIPIdentityItem();
        item.ItemTypeCode = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset));
        var length = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset + 2));
        var p = offset + 4;
        var end = p + length;
        p += 2; // encapsulation protocol version
        p += 2; // sin_family (big-endian)
        item.SocketAddress.SIN_port = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(p)); p += 2;
        item.SocketAddress.SIN_Address = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(p)); p += 4;
        p += 8; // sin_zero
        item.VendorID1 = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(p)); p += 2;
        item.DeviceType1 = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(p)); p += 2;
        item.ProductCode1 = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(p)); p += 2;
        p += 2; // revision major, minor
        p += 2; // status
        item.SerialNumber1 = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(p)); p += 4;
        int nameLength = data[p]; p += 1;
        item.ProductName1 = Encoding.ASCII.GetString(data, p, nameLength);
        offset = end;
        return item;
    }
}
