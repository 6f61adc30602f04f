/*
 * Stand-in for I/O hubs on the network (a plain simulation). Holds a set of SimulatedHub devices and
 * answers EtherNet/IP ListIdentity (0x63) requests that arrive by UDP on its discovery endpoint,
 * sending one reply datagram per hub, as separate devices answering a broadcast would. The
 * endpoint is a loopback address; port 0 takes a free port.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace IoHubStandIn;

public class HubStandIn : IDisposable
{
    private readonly UdpClient m_udp;
    private readonly List<SimulatedHub> m_hubs = [];

    public HubStandIn(IPAddress discoveryAddress, int discoveryPort = 0)
    {
        if (!IPAddress.IsLoopback(discoveryAddress))
            throw new ArgumentException("The stand-in answers on loopback addresses only", nameof(discoveryAddress));
        m_udp = new UdpClient(new IPEndPoint(discoveryAddress, discoveryPort));
        DiscoveryEndPoint = (IPEndPoint)m_udp.Client.LocalEndPoint!;
        _ = AnswerDiscovery();
    }

    public IPEndPoint DiscoveryEndPoint { get; }

    public IReadOnlyList<SimulatedHub> Hubs
    {
        get { lock (m_hubs) return [.. m_hubs]; }
    }

    public SimulatedHub AddHub(SimulatedHub hub)
    {
        lock (m_hubs) m_hubs.Add(hub);
        return hub;
    }

    private async Task AnswerDiscovery()
    {
        while (true)
        {
            UdpReceiveResult request;
            try
            {
                request = await m_udp.ReceiveAsync();
            }
            catch (Exception)
            {
                return;
            }
            if (request.Buffer.Length < 24 || BinaryPrimitives.ReadUInt16LittleEndian(request.Buffer) != 0x63)
                continue;
            foreach (var hub in Hubs)
            {
                try
                {
                    await m_udp.SendAsync(hub.ListIdentityReply(), request.RemoteEndPoint);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }
    }

    public void Dispose()
    {
        m_udp.Dispose();
        Hubs.ToList().ForEach(h => h.Dispose());
    }
}
