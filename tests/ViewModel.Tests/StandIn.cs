/*
 * Motors on the device library stand-in, reached the way the program reaches them: the port is
 * hubbed on the wrapper's system manager and wrapped in a CliPort (as
 * CliSystemManager.ConfigureNetworkPorts does), opened, and its network change handled, which
 * builds the model nodes through NodeFactory (the model tests' StandInNetwork, whose file this
 * project compiles too). Nothing here touches a WPF type, so the view models built on these nodes
 * run under the test host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Tests;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Ports.Syraren;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Applications.ClearView.ViewModel.Units.Conversion;
using Syraren.Applications.ClearView.ViewModel.Units.Display;
using Xunit;

// The device library reaches nodes by address through its one current system manager, the last one
// made, so two stand-ins built by test classes running side by side would answer for each other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ViewModel.Tests
{
    /// <summary>
    /// The stand-in's first port, or all three of its ports, online, with their nodes built.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly StandInNetwork m_net;

        public StandIn(int portCount = 1)
        {
            m_net = new StandInNetwork(portCount);
        }

        public List<CliPort> Ports => m_net.Ports;

        /// <summary>   The first port. </summary>
        public CliPort Port => Ports[0];

        /// <summary>   The nodes of every open port. </summary>
        public IEnumerable<INode> Nodes => Ports.SelectMany(port => port.Nodes);

        /// <summary>   The first motor of the port. </summary>
        public INode Node => Port.Nodes.First();

        /// <summary>   The wrapper's node behind the first motor. </summary>
        public cliINode CliNode => m_net.CliNode;

        /// <summary>
        /// The parameter view-model factory with the collaborators ParamVMFactory.Instance uses,
        /// the unit style read from the given settings instead of ClearView.Instance.Settings.
        /// </summary>
        public static ParamVMFactory ParamFactory(PersistentAppSettings settings) =>
            new ParamVMFactory(new DefaultParamNames(), new UnitDisplayStyleDefault(settings),
                               new UnitConverterFactoryDefault(), new UnitDisplayFactoryDefault());

        public void Dispose() => m_net.Dispose();
    }
}
