/*
 * Stand-in for the I/O hub device (a plain simulation, not the device's firmware). One hub keeps its
 * CIP attributes in memory: Identity (class 1), Ethernet Link MAC (0xF6/1/3), TCP/IP Interface
 * configuration control and interface configuration (0xF5/1/3 and /5), the hub name (0x69/1/10)
 * and its T2O assembly (class 4, attribute 3) holding per-motor status, shutdown and warning
 * registers. It answers EtherNet/IP encapsulation over TCP on a loopback address: RegisterSession,
 * UnRegisterSession, ListIdentity and SendRRData with Get/Set_Attribute_Single, Reset and the
 * hub's configuration service. A new static address takes effect at once by moving the listener;
 * only loopback addresses are accepted.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IoHubStandIn;

public class SimulatedHub : IDisposable
{
    // CIP services and status codes.
    private const byte GET_ATTRIBUTE_SINGLE = 0x0E;
    private const byte SET_ATTRIBUTE_SINGLE = 0x10;
    private const byte RESET = 0x05;
    /// <summary>The hub's configuration message service (vendor-specific range).</summary>
    public const byte SET_PARAMETER_SERVICE = 0x4B;
    /// <summary>The hub's LED blink service (vendor-specific range).</summary>
    public const byte BLINK_LEDS_SERVICE = 0x4C;
    private const byte STATUS_SERVICE_NOT_SUPPORTED = 0x08;
    private const byte STATUS_INVALID_VALUE = 0x09;
    private const byte STATUS_STATE_CONFLICT = 0x0C;
    private const byte STATUS_ATTRIBUTE_NOT_SUPPORTED = 0x14;
    // Configuration messages and replies.
    private const byte CONFIG_END = 0xFF;
    private const byte CONFIG_RETRY = 0xC1;
    /// <summary>Bit index of the "full access taken by another tool" flag in a motor warning register.</summary>
    public const int CV_FULL_ACCESS_BIT = 9;

    private readonly object m_lock = new();
    private readonly Dictionary<(int Class, int Instance, int Attribute), byte[]> m_attributes = new();
    private readonly List<TcpClient> m_connections = [];
    private TcpListener? m_listener;
    private uint m_nextSession = 0x1000;
    private int m_endRetriesLeft;
    private bool m_disposed;

    public SimulatedHub(string name, ushort productCode, byte[] macAddress, uint serialNumber,
        string productName = "IO-HUB Stand-in", IPAddress? address = null, int port = 0)
    {
        ProductCode = productCode;
        SerialNumber = serialNumber;
        ProductName = productName;
        MacAddress = macAddress;
        AssemblyInstance = productCode switch { 11 => 104, 12 => 106, _ => 102 };
        MotorCount = productCode == 12 ? 2 : 4;
        FirstMotorOffset = AssemblyInstance == 102 ? 36 : 0;

        var shortName = Encoding.ASCII.GetBytes(productName);
        Set(1, 1, 1, U16(0x01A8));
        Set(1, 1, 2, U16(0x000C));
        Set(1, 1, 3, U16(productCode));
        Set(1, 1, 4, [2, 1]);
        Set(1, 1, 5, U16(0));
        Set(1, 1, 6, U32(serialNumber));
        Set(1, 1, 7, [(byte)shortName.Length, .. shortName]);
        Set(0xF6, 1, 3, macAddress);
        Set(0x69, 1, 10, Encoding.ASCII.GetBytes(name));
        Set(0xF5, 1, 3, U32(0));
        Set(4, AssemblyInstance, 3, new byte[FirstMotorOffset + 44 * MotorCount]);

        Address = address ?? IPAddress.Loopback;
        Port = port;
        var config = new byte[22];
        WriteAddress(config, 0, Address);
        WriteAddress(config, 4, IPAddress.Parse("255.0.0.0"));
        Set(0xF5, 1, 5, config);
        Listen(Address);
    }

    #region State seen by tests and the console

    public ushort ProductCode { get; }
    public uint SerialNumber { get; }
    public string ProductName { get; }
    public byte[] MacAddress { get; }
    public int AssemblyInstance { get; }
    public int MotorCount { get; }
    public int FirstMotorOffset { get; }

    /// <summary>The address the hub listens on now.</summary>
    public IPAddress Address { get; private set; }

    /// <summary>The TCP port of the hub, reported in its ListIdentity reply.</summary>
    public int Port { get; private set; }

    public string Name
    {
        get { lock (m_lock) return Encoding.ASCII.GetString(m_attributes[(0x69, 1, 10)]).TrimEnd('\0'); }
    }

    public bool DhcpUsed
    {
        get { lock (m_lock) return (m_attributes[(0xF5, 1, 3)][0] & 0x0F) == 2; }
    }

    public IPAddress NetworkMask
    {
        get { lock (m_lock) return ReadAddress(m_attributes[(0xF5, 1, 5)], 4); }
    }

    public IPAddress GatewayAddress
    {
        get { lock (m_lock) return ReadAddress(m_attributes[(0xF5, 1, 5)], 8); }
    }

    /// <summary>Every configuration message received, in order, repeats included.</summary>
    public List<byte[]> ConfigMessages { get; } = [];

    /// <summary>How many "still in progress" replies the end-of-configuration message gets.</summary>
    public int EndInProgressReplies { get; set; } = 2;

    public int ResetCount { get; private set; }

    /// <summary>Writes one motor's status, shutdown and warning registers into the T2O assembly.</summary>
    public void SetMotorRegisters(int motor, uint status, uint shutdown, uint warning)
    {
        lock (m_lock)
        {
            var data = m_attributes[(4, AssemblyInstance, 3)].ToArray();
            var offset = FirstMotorOffset + 44 * motor;
            BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(offset), status);
            BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(offset + 4), shutdown);
            BinaryPrimitives.WriteUInt32LittleEndian(data.AsSpan(offset + 8), warning);
            m_attributes[(4, AssemblyInstance, 3)] = data;
        }
    }

    #endregion

    /// <summary>The ListIdentity reply of this hub (encapsulation header included).</summary>
    public byte[] ListIdentityReply(uint session = 0)
    {
        var name = Encoding.ASCII.GetBytes(ProductName);
        var item = new List<byte>();
        item.AddRange(U16(1));
        item.AddRange(BE16(2));
        item.AddRange(BE16((ushort)Port));
        item.AddRange(Address.GetAddressBytes());
        item.AddRange(new byte[8]);
        item.AddRange(U16(0x01A8));
        item.AddRange(U16(0x000C));
        item.AddRange(U16(ProductCode));
        item.AddRange([2, 1]);
        item.AddRange(U16(0));
        item.AddRange(U32(SerialNumber));
        item.Add((byte)name.Length);
        item.AddRange(name);
        item.Add(3);
        var data = new List<byte>();
        data.AddRange(U16(1));
        data.AddRange(U16(0x0C));
        data.AddRange(U16((ushort)item.Count));
        data.AddRange(item);
        return Packet(0x63, session, 0, data.ToArray());
    }

    #region Connections

    private void Listen(IPAddress address)
    {
        var listener = new TcpListener(address, Port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Address = address;
        m_listener = listener;
        _ = AcceptLoop(listener);
    }

    private async Task AcceptLoop(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            lock (m_lock) m_connections.Add(client);
            _ = Task.Run(() => Serve(client));
        }
    }

    /// <summary>Stops listening and drops every connection, as a restart or an address change does.</summary>
    private void DropAll()
    {
        m_listener?.Stop();
        List<TcpClient> connections;
        lock (m_lock)
        {
            connections = [.. m_connections];
            m_connections.Clear();
        }
        connections.ForEach(c => c.Dispose());
    }

    private void Serve(TcpClient client)
    {
        uint session = 0;
        try
        {
            var stream = client.GetStream();
            var header = new byte[24];
            while (true)
            {
                stream.ReadExactly(header);
                var command = BinaryPrimitives.ReadUInt16LittleEndian(header);
                var data = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2))];
                stream.ReadExactly(data);
                var requestSession = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
                Action? afterReply = null;

                byte[] reply;
                switch (command)
                {
                    case 0x63:
                        reply = ListIdentityReply();
                        break;
                    case 0x65:
                        lock (m_lock) session = m_nextSession++;
                        reply = Packet(0x65, session, 0, data);
                        break;
                    case 0x66:
                        return;
                    case 0x6F when requestSession == session && session != 0:
                        reply = Packet(0x6F, session, 0, SendRRData(data, out afterReply));
                        break;
                    case 0x6F:
                        reply = Packet(0x6F, requestSession, 0x64, []);
                        break;
                    default:
                        reply = Packet(command, requestSession, 0x01, []);
                        break;
                }
                stream.Write(reply);
                afterReply?.Invoke();
            }
        }
        catch (Exception)
        {
            // Connection closed or broken.
        }
        finally
        {
            lock (m_lock) m_connections.Remove(client);
            client.Dispose();
        }
    }

    #endregion

    #region CIP

    private byte[] SendRRData(byte[] data, out Action? afterReply)
    {
        afterReply = null;
        var p = 6;
        int count = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(p)); p += 2;
        byte[] request = [];
        for (var i = 0; i < count; i++)
        {
            var type = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(p));
            int length = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(p + 2));
            p += 4;
            if (type == 0x00B2) request = data[p..(p + length)];
            p += length;
        }

        var service = request[0];
        var pathEnd = 2 + request[1] * 2;
        int cls = 0, inst = 0, attr = 0;
        for (var q = 2; q < pathEnd;)
        {
            var segment = request[q];
            int value;
            if ((segment & 1) == 0) { value = request[q + 1]; q += 2; }
            else { value = BinaryPrimitives.ReadUInt16LittleEndian(request.AsSpan(q + 2)); q += 4; }
            switch (segment & 0xFC)
            {
                case 0x20: cls = value; break;
                case 0x24: inst = value; break;
                case 0x30: attr = value; break;
            }
        }
        var body = request[pathEnd..];

        var (status, replyData) = Service(service, cls, inst, attr, body, out afterReply);
        var cip = new List<byte> { (byte)(service | 0x80), 0, status, 0 };
        cip.AddRange(replyData);

        var rr = new List<byte>();
        rr.AddRange(new byte[6]);
        rr.AddRange(U16(2));
        rr.AddRange(U16(0));
        rr.AddRange(U16(0));
        rr.AddRange(U16(0xB2));
        rr.AddRange(U16((ushort)cip.Count));
        rr.AddRange(cip);
        return rr.ToArray();
    }

    private (byte Status, byte[] Data) Service(byte service, int cls, int inst, int attr, byte[] body, out Action? afterReply)
    {
        afterReply = null;
        lock (m_lock)
        {
            switch (service)
            {
                case GET_ATTRIBUTE_SINGLE:
                    return m_attributes.TryGetValue((cls, inst, attr), out var value)
                        ? ((byte)0, value)
                        : (STATUS_ATTRIBUTE_NOT_SUPPORTED, []);

                case SET_ATTRIBUTE_SINGLE:
                    if (!m_attributes.ContainsKey((cls, inst, attr)))
                        return (STATUS_ATTRIBUTE_NOT_SUPPORTED, []);
                    if ((cls, inst, attr) == (0x69, 1, 10) && FullAccessTaken())
                        return (STATUS_STATE_CONFLICT, []);
                    if ((cls, inst, attr) == (0xF5, 1, 5))
                    {
                        if ((m_attributes[(0xF5, 1, 3)][0] & 0x0F) == 2)
                            return (STATUS_STATE_CONFLICT, []);
                        var newAddress = ReadAddress(body, 0);
                        if (body.Length < 12 || !IPAddress.IsLoopback(newAddress))
                            return (STATUS_INVALID_VALUE, []);
                        if (!newAddress.Equals(Address))
                            afterReply = () => MoveTo(newAddress);
                    }
                    if ((cls, inst, attr) == (0xF5, 1, 3) && (body[0] & 0x0F) == 2)
                    {
                        // DHCP: the lease keeps the hub on its current loopback address.
                        var config = m_attributes[(0xF5, 1, 5)].ToArray();
                        WriteAddress(config, 0, Address);
                        WriteAddress(config, 4, IPAddress.Parse("255.0.0.0"));
                        WriteAddress(config, 8, IPAddress.Any);
                        m_attributes[(0xF5, 1, 5)] = config;
                    }
                    m_attributes[(cls, inst, attr)] = body;
                    return (0, []);

                case RESET when cls == 1:
                    ResetCount++;
                    afterReply = () => { DropAll(); Listen(Address); };
                    return (0, []);

                case SET_PARAMETER_SERVICE when cls == 1:
                    return (0, Configure(body));

                case BLINK_LEDS_SERVICE when cls == 1:
                    return (0, []);

                default:
                    return (STATUS_SERVICE_NOT_SUPPORTED, []);
            }
        }
    }

    /// <summary>
    /// One configuration message: [command, ...]. Save-parameter messages (commands 0x00-0x04) carry
    /// bank, number and value; bank 4 number 0 is the hub name. The end message reports "in
    /// progress" a few times before it completes.
    /// </summary>
    private byte[] Configure(byte[] message)
    {
        ConfigMessages.Add(message);
        var command = message[0];
        if (command == CONFIG_END)
        {
            if (m_endRetriesLeft == 0) m_endRetriesLeft = EndInProgressReplies + 1;
            return --m_endRetriesLeft > 0 ? [CONFIG_RETRY] : [0];
        }
        if (command <= 0x04 && message.Length >= 3 && message[1] == 4 && message[2] == 0)
            m_attributes[(0x69, 1, 10)] = message[3..];
        return [0];
    }

    private bool FullAccessTaken()
    {
        var data = m_attributes[(4, AssemblyInstance, 3)];
        for (var m = 0; m < MotorCount; m++)
        {
            var warning = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(FirstMotorOffset + 44 * m + 8));
            if ((warning & (1u << CV_FULL_ACCESS_BIT)) != 0) return true;
        }
        return false;
    }

    private void MoveTo(IPAddress address)
    {
        DropAll();
        Listen(address);
    }

    #endregion

    #region Encoding

    private void Set(int cls, int inst, int attr, byte[] value) => m_attributes[(cls, inst, attr)] = value;

    /// <summary>Addresses are UDINTs with the first octet in the high byte, sent little-endian.</summary>
    private static void WriteAddress(byte[] buffer, int offset, IPAddress address)
        => BinaryPrimitives.WriteUInt32LittleEndian(buffer.AsSpan(offset), BinaryPrimitives.ReadUInt32BigEndian(address.GetAddressBytes()));

    private static IPAddress ReadAddress(byte[] buffer, int offset)
    {
        var bytes = new byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(bytes, BinaryPrimitives.ReadUInt32LittleEndian(buffer.AsSpan(offset)));
        return new IPAddress(bytes);
    }

    private static byte[] U16(ushort v) => BitConverter.GetBytes(v);
    private static byte[] U32(uint v) => BitConverter.GetBytes(v);
    private static byte[] BE16(ushort v) => [(byte)(v >> 8), (byte)v];

    private static byte[] Packet(ushort command, uint session, uint status, byte[] data)
    {
        var packet = new byte[24 + data.Length];
        BinaryPrimitives.WriteUInt16LittleEndian(packet, command);
        BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(2), (ushort)data.Length);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(4), session);
        BinaryPrimitives.WriteUInt32LittleEndian(packet.AsSpan(8), status);
        data.CopyTo(packet, 24);
        return packet;
    }

    #endregion

    public void Dispose()
    {
        if (m_disposed) return;
        m_disposed = true;
        DropAll();
    }
}
