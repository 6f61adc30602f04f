/*
 * Converts raw attribute bytes into typed values. UInt24 holds a three-byte unsigned quantity,
 * padded to four bytes so it can be read as a uint, and can be built from bytes or a decimal
 * string. ConvertBytesToData picks the conversion from the requested type, and GetTypeSize reports
 * widths for 16- and 32-bit integers.
 */
using System.Globalization;
using System.Text;

namespace Syraren.Applications.IOHubEthernetConfig.Model.EIP;

public class UInt24
{
    private readonly byte[] m_bytes;

    private UInt24(byte[] bytes)
    {
        // The fourth byte stays zero so AsUInt32 can hand four bytes to BitConverter. On a
        // little-endian host, bytes 01 02 03 read back as 0x030201, which is 197121.
        m_bytes = new byte[4];
        for (var i = 0; i < 3; i++)
        {
            m_bytes[i] = bytes[i];
        }

        m_bytes[3] = 0;
    }

    public static UInt24 FromBytes(byte[] bytes)
    {
        if (bytes.Length != 3)
        {
            throw new ArgumentException("uint24 must be exactly 3 bytes");
        }

        return new UInt24(bytes);
    }

    public static UInt24 FromString(string value)
    {
        return new UInt24(BytesFromString(value));
    }

    public static byte[] BytesFromString(string value)
    {
        // A minus sign anywhere in the text selects signed parsing; otherwise the text must fit a
        // uint.
        return BytesFromString(value, value.Contains('-', StringComparison.InvariantCultureIgnoreCase));
    }

    public static byte[] BytesFromString(string value, bool isSigned)
    {
        byte[] bytes;
        if (isSigned)
        {
            bytes = BitConverter.GetBytes(Convert.ToInt32(value, CultureInfo.InvariantCulture));
        }
        else
        {
            bytes = BitConverter.GetBytes(Convert.ToUInt32(value, CultureInfo.InvariantCulture));
        }

        // Only the three low-order bytes survive on a little-endian host. "70000" gives 70 11 01
        // in hex, "16777216" becomes 00 00 00, and "-1" becomes FF FF FF, which reads back as
        // 16777215.
        var ret = new byte[3];
        for (var i = 0; i < 3; i++)
        {
            ret[i] = bytes[i];
        }

        return ret;
    }

    public override string ToString()
    {
        return AsUInt32().ToString(CultureInfo.InvariantCulture);
    }

    public uint AsUInt32()
    {
        return BitConverter.ToUInt32(m_bytes);
    }
};

public static class EipType
{
    public static T ConvertBytesToData<T>(byte[] data)
    {
        try
        {
            object? retVal;
            // Aliases such as byte[] and Byte[] are the same type, so each pair is one case. The
            // caller's array is returned itself, without copying.
            if (typeof(T) == typeof(byte[]) || typeof(T) == typeof(Byte[]))
            {
                retVal = data;
            }
            else if (typeof(T) == typeof(UInt24))
            {
                retVal = UInt24.FromBytes(data);
            }
            else if (typeof(T) == typeof(string))
            {
                retVal = Encoding.UTF8.GetString(data);
            }
            else if (typeof(T) == typeof(UInt16) || typeof(T) == typeof(ushort))
            {
                // BitConverter reads from the start of the array in host byte order and ignores
                // extra trailing bytes; fewer bytes than the type needs makes it throw.
                retVal = BitConverter.ToUInt16(data);
            }
            else if (typeof(T) == typeof(UInt32) || typeof(T) == typeof(uint))
            {
                retVal = BitConverter.ToUInt32(data);
            }
            else if (typeof(T) == typeof(bool))
            {
                // Any nonzero byte means true; an empty array gives false.
                retVal = data.Any(x => x > 0);
            }
            else if (typeof(T) == typeof(byte))
            {
                // Only the first byte is read, and an empty array throws.
                retVal = data[0];
            }
            else if (typeof(T) == typeof(sbyte))
            {
                retVal = (sbyte)data[0];
            }
            else if (typeof(T) == typeof(Int16) || typeof(T) == typeof(short))
            {
                retVal = BitConverter.ToInt16(data);
            }
            else if (typeof(T) == typeof(Int32) || typeof(T) == typeof(int))
            {
                retVal = BitConverter.ToInt32(data);
            }
            else
            {
                // Types not listed, such as long or float, end up here.
                throw new ArgumentException($"Unknown type {typeof(T)}");
            }


            return (T)retVal;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Reports 2 for 16-bit integers, 4 for 32-bit integers and 1 for every other type.
    /// </summary>
    public static int GetTypeSize<T>()
    {
        if (typeof(T) == typeof(Int16) || typeof(T) == typeof(UInt16))
        {
            return 2;
        }
        else if (typeof(T) == typeof(Int32) || typeof(T) == typeof(UInt32))
        {
            return 4;
        }
        else
        {
            return 1;
        }
    }
}
