/*
 * The device stand-in's three ports as ConfigureNetworkPorts builds them: each named port is
 * hubbed on the wrapper's system manager and wrapped in a CliPort, the ports are opened, and each
 * port handles its network change, which builds its nodes. The stand-in's first port holds two
 * ClearPath-SC motors; its third port holds an I/O hub, an EtherCAT drive, an EtherNet/IP native
 * drive and an EtherNet/IP drive. Fewer ports open the first ones alone.
 */
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Ports.Syraren;

namespace Model.Tests
{
    internal sealed class StandInNetwork : IDisposable
    {
        public cliSystemManager Manager { get; } = new cliSystemManager();
        public List<CliPort> Ports { get; } = new List<CliPort>();
        private readonly CancellationTokenSource m_polling = new CancellationTokenSource();

        public StandInNetwork(int portCount = 3)
        {
            for (uint i = 0; i < portCount; i++)
            {
                string name = "COM" + (3 + i);
                Manager.ComPortHub(i, name, PortProvider.DEFAULT_NETWORK_RATE);
                Ports.Add(new CliPort(name, Manager.Ports((int)i), m_polling.Token));
            }
            Manager.PortsOpen(portCount);
            foreach (CliPort port in Ports)
            {
                port.ProcessNetChangedEvent();
            }
        }

        /// <summary>The first motor of the first port, in the model and in the wrapper.</summary>
        public INode Node => Ports[0].Nodes.First();
        public cliINode CliNode => Manager.Ports(0).Nodes(0);

        /// <summary>Waits for the first motor's move to end, as a poll of the node would see it.</summary>
        public void WaitMoveDone() => SpinWait.SpinUntil(() => CliNode.Motion.MoveIsDone(), 5000);

        public void Dispose()
        {
            m_polling.Cancel();
            Manager.PortsClose();
            foreach (CliPort port in Ports)
            {
                // A port going offline disposes its nodes (CliPort.ProcessNetChangedEvent, whose
                // offline branch waits on the view's message boxes), which stops their scopes' loops.
                foreach (INode node in port.Nodes)
                {
                    node.Dispose();
                }
                port.Dispose();
            }
            Manager.Dispose();
        }
    }
}
