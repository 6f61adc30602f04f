/*
 * Wraps one node's clear-alerts command as a UI command. Lookup, availability and background
 * execution all come from NodeCommand.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Node.Commands
{
    public class AlertsClear : NodeCommand
    {
        public AlertsClear(IEventCollection eventCollection, INode node) : base(eventCollection, node, CommandKeysEnum.ClearAlertsCmd) { }
    }
}
