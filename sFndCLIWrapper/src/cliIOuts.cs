/*
 * Declares a node's output section: two cached output register values, User and Out, plus the
 * enable request and a link back to the node.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// A ClearPath Outs holds a single Output image register. A ClearPath can have 2 subsystems of ClearPath Outs.
    /// </summary>
    public interface cliIOuts : IDisposable
    {
        cliIValue<cliMNOutReg> User { get; }
        cliIValue<cliMNOutReg> Out { get; }
        cliINode Node { get; }
        bool EnableReq();
        void EnableReq(bool newState);
    }
}
