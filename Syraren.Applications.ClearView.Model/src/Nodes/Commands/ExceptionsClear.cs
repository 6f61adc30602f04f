using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// Clears both the StopStatusClear and AlertsClear commands. The execution order of these
    /// commands is not specified.
    /// </summary>
    public class ExceptionsClear : CompoundCommand
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="stopStatusClear">INode.StopStatusClear command.</param>
        /// <param name="alertsClear">INode.AlertsClear command.</param>
        public ExceptionsClear(INodeCommand stopStatusClear, INodeCommand alertsClear)
            : base(new List<INodeCommand> {stopStatusClear, alertsClear}) { }
    }
}
