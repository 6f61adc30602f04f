/*
 * Node contract for a hub that returns two byte lists and applies network settings.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    public interface IIpHubNode : INode
    {
        (List<byte>, List<byte>) GetAssemblies();
        bool ApplyNetSettings();
    }
}
