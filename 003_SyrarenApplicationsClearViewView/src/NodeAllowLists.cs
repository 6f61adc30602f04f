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
            cliNodeIds.IO_HUB_IN,
            cliNodeIds.NODEID_CS,
            cliNodeIds.DRIVE_ML,
            cliNodeIds.NODEID_EC,
            cliNodeIds.NODEID_IP,
            cliNodeIds.IO_HUB_OUT,
        };
        /// <summary>
        /// Same as AllNodes without IO_HUB_IN.
        /// </summary>
        public static readonly IReadOnlyCollection<cliNodeIds> AllMotors = new List<cliNodeIds>
        {
            cliNodeIds.NODEID_CS,
            cliNodeIds.DRIVE_ML,
            cliNodeIds.NODEID_EC,
            cliNodeIds.NODEID_IP,
            cliNodeIds.IO_HUB_OUT,
        };
    }

    
}
