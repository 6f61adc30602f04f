/*
 * Clears both stop status and alerts as one compound command, running the stop status clear first
 * and then the alerts clear.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    public class ExceptionsClear : CompoundCommand
    {
        #region Constructor

        public ExceptionsClear(INodeCommand stopStatusClear, INodeCommand alertsClear)
            : base(new List<INodeCommand> { stopStatusClear, alertsClear })
        {
        }

        #endregion
    }
}
