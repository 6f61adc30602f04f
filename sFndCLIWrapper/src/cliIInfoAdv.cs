/*
 * Declares a disposable advanced-information view that exposes only a link back to its node.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIInfoAdv : System.IDisposable
    {
        cliINode Node { get; }
    }
}
