/*
 * Declares the hub object that cliHub implements. The hub's only call, applying a node's network
 * settings, is static on cliHub.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIHub : IDisposable
    {
    }
}
