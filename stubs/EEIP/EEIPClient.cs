/*
 * Stand-in for the EtherNet/IP client library (Sres.Net.EEIP), which is not served: a small working
 * client with the members the program calls. It speaks EtherNet/IP encapsulation for real:
 * ListIdentity (0x63) as one UDP datagram to IPAddress:TargetUDPPort, collecting every reply for a
 * short window; RegisterSession (0x65) and UnRegisterSession (0x66) over TCP to the same address and
 * port; and SendRRData (0x6F) carrying unconnected explicit CIP requests (Get_Attribute_Single 0x0E
 * and any other service through RunService). Requests on one client are serialized.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Sres.Net.EEIP.Encapsulation;

namespace Sres.Net.EEIP;

/// <summary>
/// Identity attributes of the device the session is open to, read from the Identity object (class 1,
/// instance 1) when asked for.
/// </summary>
public class CIPIdentityObject
{
    private readonly EEIPClient m_client;

    internal CIPIdentityObject(EEIPClient client) => m_client = client;

    /// <summary>Attribute 3, product code (UINT).</summary>
    public ushort ProductCode => BinaryPrimitives.ReadUInt16LittleEndian(m_client.GetAttributeSingle(1, 1, 3));

    /// <summary>Attribute 7, product name (SHORT_STRING: one length byte, then the characters).</summary>
    public string ProductName
    {
        get
        {
            var bytes = m_client.GetAttributeSingle(1, 1, 7);
            return bytes.Length == 0 ? "" : Encoding.ASCII.GetString(bytes, 1, Math.Min(bytes[0], bytes.Length - 1));
        }
    }
}

public class EEIPClient
{
    private const ushort LIST_IDENTITY = 0x63;
    private const ushort REGISTER_SESSION = 0x65;
    private const ushort UNREGISTER_SESSION = 0x66;
    private const ushort SEND_RR_DATA = 0x6F;
    private const byte GET_ATTRIBUTE_SINGLE = 0x0E;
    private const int HEADER_LENGTH = 24;
    private const int TIMEOUT_MS = 3000;
    private const int LIST_IDENTITY_WINDOW_MS = 1000;

    private readonly object m_lock = new();
    private TcpClient? m_tcp;
    private NetworkStream? m_stream;
    private uint m_sessionHandle;

    /// <summary>Address of the device; for ListIdentity, the address the request is sent to.</summary>
    public string IPAddress { get; set; }

    /// <summary>Encapsulation port of the device (TCP for the session, UDP for ListIdentity).</summary>
    public ushort TargetUDPPort { get; set; } = 44818;

    public CIPIdentityObject IdentityObject => new(this);

    /// <summary>
    /// Opens the TCP connection and registers a session. Returns the session handle, or 0 when the
    /// device refuses the registration. An unreachable device throws.
    /// </summary>
    public uint RegisterSession()
    {
        lock (m_lock)
        {
            if (m_sessionHandle != 0) return m_sessionHandle;

            var tcp = new TcpClient();
            if (!tcp.ConnectAsync(System.Net.IPAddress.Parse(IPAddress), TargetUDPPort).Wait(TIMEOUT_MS))
            {
                tcp.Dispose();
                throw new TimeoutException($"No answer from {IPAddress}:{TargetUDPPort}");
            }
            m_tcp = tcp;
            m_stream = tcp.GetStream();
            m_stream.ReadTimeout = TIMEOUT_MS;
            m_stream.WriteTimeout = TIMEOUT_MS;

            // Protocol version 1, option flags 0.
            var (status, session, _) = Exchange(REGISTER_SESSION, 0, [1, 0, 0, 0]);
            if (status != 0)
            {
                CloseConnection();
                return 0;
            }
            m_sessionHandle = session;
            return m_sessionHandle;
        }
    }

    /// <summary>
    /// Ends the session and closes the connection. The device sends no reply; a connection that is
    /// already gone is ignored.
    /// </summary>
    public void UnRegisterSession()
    {
        lock (m_lock)
        {
            try
            {
                if (m_stream is not null && m_sessionHandle != 0)
                    m_stream.Write(BuildHeader(UNREGISTER_SESSION, m_sessionHandle, []));
            }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException)
            {
            }
            CloseConnection();
        }
    }

    /// <summary>Reads one attribute; throws when the device answers with an error status.</summary>
    public byte[] GetAttributeSingle(int classId, int instanceId, int attributeId)
        => RunService(GET_ATTRIBUTE_SINGLE, classId, instanceId, attributeId, []);

    /// <summary>
    /// Sends any CIP service to class/instance, and to the attribute when attributeId is not 0, with
    /// the given request data, and returns the reply data. Throws when the device answers with an
    /// error status.
    /// </summary>
    public byte[] RunService(byte service, int classId, int instanceId, int attributeId, byte[] data)
    {
        var path = new List<byte>();
        AddSegment(path, 0x20, classId);
        AddSegment(path, 0x24, instanceId);
        if (attributeId != 0) AddSegment(path, 0x30, attributeId);

        var request = new List<byte> { service, (byte)(path.Count / 2) };
        request.AddRange(path);
        request.AddRange(data ?? []);

        // Interface handle 0, timeout 10 s, two items: null address and unconnected data.
        var rr = new List<byte>();
        rr.AddRange(new byte[4]);
        rr.AddRange(BitConverter.GetBytes((ushort)10));
        rr.AddRange(BitConverter.GetBytes((ushort)2));
        rr.AddRange(BitConverter.GetBytes((ushort)0x0000));
        rr.AddRange(BitConverter.GetBytes((ushort)0));
        rr.AddRange(BitConverter.GetBytes((ushort)0x00B2));
        rr.AddRange(BitConverter.GetBytes((ushort)request.Count));
        rr.AddRange(request);

        byte[] reply;
        lock (m_lock)
        {
            if (m_stream is null || m_sessionHandle == 0)
                throw new InvalidOperationException("No session is registered");
            var (status, _, payload) = Exchange(SEND_RR_DATA, m_sessionHandle, rr.ToArray());
            if (status != 0)
                throw new InvalidOperationException($"Encapsulation error 0x{status:X}");
            reply = payload;
        }

        // Skip interface handle and timeout, then walk the items to the unconnected data item.
        var p = 6;
        int count = BinaryPrimitives.ReadUInt16LittleEndian(reply.AsSpan(p)); p += 2;
        for (var i = 0; i < count; i++)
        {
            var type = BinaryPrimitives.ReadUInt16LittleEndian(reply.AsSpan(p));
            int length = BinaryPrimitives.ReadUInt16LittleEndian(reply.AsSpan(p + 2));
            p += 4;
            if (type == 0x00B2)
            {
                var generalStatus = reply[p + 2];
                var additionalWords = reply[p + 3];
                if (generalStatus != 0)
                    throw new InvalidOperationException($"CIP error 0x{generalStatus:X2} for service 0x{service:X2} on {classId:X}/{instanceId}/{attributeId}");
                var start = p + 4 + additionalWords * 2;
                return reply[start..(p + length)];
            }
            p += length;
        }
        throw new InvalidDataException("Reply holds no unconnected data item");
    }

    /// <summary>
    /// Sends one ListIdentity request by UDP to IPAddress:TargetUDPPort and gathers the identity
    /// items of every reply that arrives within a short window.
    /// </summary>
    public List<CIPIdentityItem> ListIdentity()
    {
        if (string.IsNullOrEmpty(IPAddress))
            throw new InvalidOperationException("No discovery address is set");

        var result = new List<CIPIdentityItem>();
        using var udp = new UdpClient(new IPEndPoint(System.Net.IPAddress.Any, 0));
        udp.Send(BuildHeader(LIST_IDENTITY, 0, []), new IPEndPoint(System.Net.IPAddress.Parse(IPAddress), TargetUDPPort));

        var watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < LIST_IDENTITY_WINDOW_MS)
        {
            var receive = udp.ReceiveAsync();
            if (!receive.Wait(LIST_IDENTITY_WINDOW_MS - (int)Math.Min(watch.ElapsedMilliseconds, LIST_IDENTITY_WINDOW_MS)))
                break;
            var datagram = receive.Result.Buffer;
            if (datagram.Length < HEADER_LENGTH + 2 || BinaryPrimitives.ReadUInt16LittleEndian(datagram) != LIST_IDENTITY)
                continue;
            var p = HEADER_LENGTH;
            int count = BinaryPrimitives.ReadUInt16LittleEndian(datagram.AsSpan(p)); p += 2;
            for (var i = 0; i < count; i++)
            {
                var item = CIPIdentityItem.Parse(datagram, ref p);
                if (item.ItemTypeCode == 0x0C) result.Add(item);
            }
        }
        return result;
    }

    private static void AddSegment(List<byte> path, byte eightBitSegment, int value)
    {
        if (value <= 0xFF)
        {
            path.Add(eightBitSegment);
            path.Add((byte)value);
        }
        else
        {
            path.Add((byte)(eightBitSegment | 1));
            path.Add(0);
            path.AddRange(BitConverter.GetBytes((ushort)value));
        }
    }

    private static byte[] BuildHeader(ushort command, uint session, byte[] data)
    {
        var packet = new byte[HEADER_LENGTH + data.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(packet, command);
        BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(2), (ushort)data.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(4), session);
        data.CopyTo(packet, HEADER_LENGTH);
        return packet;
    }

    /// <summary>Sends one encapsulation packet on the session connection and reads its reply.</summary>
    private (uint Status, uint Session, byte[] Data) Exchange(ushort command, uint session, byte[] data)
    {
        try
        {
            m_stream!.Write(BuildHeader(command, session, data));
            var header = new byte[HEADER_LENGTH];
            m_stream.ReadExactly(header);
            var payload = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2))];
            m_stream.ReadExactly(payload);
            return (BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8)),
                    BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4)),
                    payload);
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException)
        {
            // The connection is unusable after a failed exchange.
            CloseConnection();
            throw;
        }
    }

    private void CloseConnection()
    {
        m_stream?.Dispose();
        m_tcp?.Dispose();
        m_stream = null;
        m_tcp = null;
        m_sessionHandle = 0;
    }
}
