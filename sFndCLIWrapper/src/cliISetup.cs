/*
 * Declares a node's setup section: loading a configuration file with an optional reset, saving
 * one, the delay before disabling, a full-access check and extended settings.
 */
using System;

namespace sFndCLIWrapper
{
    /// <summary>
    /// A ClearPath Configuration sections hold items that change little once set for an application.
    /// </summary>
    public interface cliISetup : IDisposable
    {
        void ConfigLoad(string filePath, bool doReset);
        void ConfigSave(string filePath);
        cliIValue<double> DelayToDisableMsecs { get; }
        cliISetupEx Ex { get; }
        cliINode Node { get; }
        bool AccessLevelIsFull();
    }
}
