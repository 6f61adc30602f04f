/*
 * Describes a guided tuning setup routine: StartSetup runs it with prompts from the given
 * MessageBoxCreator, AbortSetup ends it, and weak events report the initial move, Running changes
 * and completion.
 */
using System;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Tuning
{
    public interface ITuningSetup : IDisposable
    {
        IWeakEvent<EventArgs> InitialMoveComplete { get; }
        IWeakEvent<EventArgs> RunningStateChanged { get; }
        IWeakEvent<EventArgs> SetupComplete { get; }
        bool Running { get; }

        void StartSetup(MessageBoxCreator msgBoxCreator);
        void AbortSetup();
    }
}
