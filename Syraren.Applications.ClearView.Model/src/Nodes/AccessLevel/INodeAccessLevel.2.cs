using System;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.AccessLevel
{
    public interface INodeAccessLevel
    {
        IWeakEvent<EventArgs> AccessLevelChanged { get; }
        /// <summary>
        /// The current access level of the drive for Application level access.
        /// </summary>
        cliNodeAccessLevel Application { get; }
        /// <summary>
        /// The current access level of the drive for Diagnostic level access.
        /// </summary>
        cliNodeAccessLevel Diagnostic { get; }
        /// <summary>
        /// The current access level of the drive for all access levels.
        /// </summary>
        cliNodeAccessLevel Current { get; }

        /// <summary>
        /// Request an elevated access level to a Node.
        /// </summary>
        /// <param name="accessLevel"></param>
        void RequestSetDiagnosticAccessLevel(cliNodeAccessLevel accessLevel);
        /// <summary>
        /// Refresh the current node-based access level. 
        /// </summary>
        void Refresh();
    }
}
