/*
 * Reports a node's application, diagnostic and current access levels, takes requests to set the
 * diagnostic level, and raises a weak event when the level changes.
 */
using sFndCLIWrapper;
using System;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.AccessLevel
{
    public interface INodeAccessLevel
    {
        IWeakEvent<EventArgs> AccessLevelChanged { get; }
        cliNodeAccessLevel Application { get; }
        cliNodeAccessLevel Diagnostic { get; }
        cliNodeAccessLevel Current { get; }

        void RequestSetDiagnosticAccessLevel(cliNodeAccessLevel accessLevel);
        void Refresh();
    }
}
