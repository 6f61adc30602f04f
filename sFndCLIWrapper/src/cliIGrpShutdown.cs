/*
 * Declares disposable group shutdown: per-node conditions set and read by node index, a trigger,
 * and a global-stop query.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIGrpShutdown : System.IDisposable
    {
        void ShutdownWhen(uint nodeIndex, cliShutdownInfo theInfo);
        cliShutdownInfo ShutdownWhenGet(uint nodeIndex);
        void ShutdownInitiate();
        bool GetGlobalStop();
    }
}
