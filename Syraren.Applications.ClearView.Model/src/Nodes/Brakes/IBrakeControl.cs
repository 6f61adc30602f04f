/*
 * Exposes a node's two brake outputs: callers check Available, read or set each brake's control
 * state by BrakeNumber, and learn about changes through a weak event.
 */
using System;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using CliBrakeControl = sFndCLIWrapper.cliIBrakeControl;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Nodes.Brakes
{
    public enum BrakeNumber
    {
        Brake_0,
        Brake_1,
    }
    public interface IBrakeControl : IDisposable
    {
        IWeakEvent<EventArgs> BrakeControlChanged { get; }
        bool Available { get; }
        /// <summary>
        /// The return is nullable, so callers must handle having no state for the requested brake.
        /// </summary>
        CliBrakeControl._BrakeControls? GetControlState(BrakeNumber brakeNum);
        void SetControlState(BrakeNumber brakeNum, CliBrakeControl._BrakeControls brakeControl);
    }
}
