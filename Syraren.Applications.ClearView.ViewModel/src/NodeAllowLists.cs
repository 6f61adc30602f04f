/*
 * Two fixed, read-only lists of node IDs, of the kind the rebinder checks a view model's
 * AllowedNodes against when the active node changes.
 */
using System.Collections.Generic;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public static class NodeAllowLists
    {
        public static readonly IReadOnlyCollection<cliNodeIds> AllNodes = new List<cliNodeIds>
        {
            cliNodeIds.NODEID_IP_HUB,
            cliNodeIds.NODEID_CS,
            cliNodeIds.NODEID_CP,
            cliNodeIds.NODEID_EC,
            cliNodeIds.NODEID_IP,
            cliNodeIds.NODEID_IP_NATIVE,
        };
        /// <summary>
        /// Same as AllNodes without NODEID_IP_HUB.
        /// </summary>
        public static readonly IReadOnlyCollection<cliNodeIds> AllMotors = new List<cliNodeIds>
        {
            cliNodeIds.NODEID_CS,
            cliNodeIds.NODEID_CP,
            cliNodeIds.NODEID_EC,
            cliNodeIds.NODEID_IP,
            cliNodeIds.NODEID_IP_NATIVE,
        };
    }

    
}
