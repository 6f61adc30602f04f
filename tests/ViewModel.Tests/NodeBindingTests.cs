/*
 * The node types each view-model binds on, read as NodeViewRebinder reads them when the active node
 * changes (AllowedNodes against the active node's id), over the node ids the stand-in's three ports
 * report: every view-model that rebinds allows a node that exists, and the main window's drive
 * panel, hub panel and status controls bind on every node type there is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.ViewModel;
using Xunit;

namespace ViewModel.Tests
{
    public class NodeBindingTests
    {
        /// <summary>
        /// AllowedNodes of a view-model type. The rebinder builds the view-model through its
        /// parameterless constructor, which reaches the WPF application here, so the list is read
        /// from an instance whose constructor has not run; a list set in the constructor reads null.
        /// </summary>
        internal static IReadOnlyCollection<cliNodeIds> Allowed(Type type) =>
            ((IRebindToActiveNode)RuntimeHelpers.GetUninitializedObject(type)).AllowedNodes;

        [Fact]
        public void EveryReboundViewModelAndMainWindowPanelBindsOnNodesTheNetworkReports()
        {
            using var standIn = new StandIn(3);
            HashSet<cliNodeIds> reported = standIn.Nodes.Select(node => node.NodeID).ToHashSet();
            Type[] types;
            try
            {
                types = typeof(NodeAllowLists).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The types that derive from WPF classes don't load here; none of them rebinds.
                types = e.Types.Where(type => type != null).ToArray();
            }

            var allowNone = types
                .Where(type => !type.IsAbstract && typeof(IRebindToActiveNode).IsAssignableFrom(type))
                .Where(type => Allowed(type) is { } allowed && !allowed.Any(reported.Contains))
                .Select(type => type.Name);
            Assert.Empty(allowNone);

            foreach (cliNodeIds id in reported)
            {
                bool isHub = id == cliNodeIds.NODEID_IP_HUB;
                Assert.True(Allowed(isHub ? typeof(IpHubControlVM) : typeof(DriveControlVM)).Contains(id), $"panel for {id}");
                Assert.True(NodeAllowLists.AllNodes.Contains(id), $"AllNodes lacks {id}");
            }
            Assert.Contains(cliNodeIds.NODEID_IP_HUB, Allowed(typeof(IpHubStatusControlVM)));
            Assert.Contains(cliNodeIds.NODEID_EC, Allowed(typeof(EcStatusControlVM)));
            Assert.Contains(cliNodeIds.NODEID_IP_NATIVE, Allowed(typeof(IpStatusControlVM)));
        }
    }
}
