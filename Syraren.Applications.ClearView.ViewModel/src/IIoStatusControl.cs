/*
 * Read-only status of two inputs, A and B. Each input has a label, an on/off state, a set-up flag,
 * a message, and an override flag with its InputStimFilter state. A software command mode flag
 * completes the contract, which is also disposable.
 */
using System;

namespace Syraren.Applications.ClearView.ViewModel
{
    public interface IIoStatusControl : IDisposable
    {
        #region Input A
        string IoALabel { get; }
        bool IoA { get; }
        bool IoAIsSetUp { get; }
        string IoAMessage { get; }

        bool InputAOverrideActive { get; }
        InputStimFilter InputAOverrideState { get; }
        #endregion

        #region Input B
        string IoBLabel { get; }
        bool IoB { get; }
        bool IoBIsSetUp { get; }
        string IoBMessage { get; }

        bool InputBOverrideActive { get; }
        InputStimFilter InputBOverrideState { get; }
        #endregion

        bool SwCommandMode { get; }
    }
}
