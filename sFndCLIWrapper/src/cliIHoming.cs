/*
 * Declares disposable homing for one node: start it, poll its progress and result, and mark it
 * complete or invalid.
 */
using System;

namespace sFndCLIWrapper
{
    public interface cliIHoming : System.IDisposable
    {
        cliINode Node { get; }
        void Initiate();
        bool IsHoming();
        bool WasHomed();

        void SignalComplete();
        void SignalInvalid();
        bool HomingValid();
    }
}
