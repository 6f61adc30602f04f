/*
 * Defines the keys for a node's user commands and the command contracts behind them. Each command
 * reports whether it can run, runs with or without an input of type T, and raises weak events when
 * its CanExecute state changes and around execution. ICommand adds a typed Response event.
 */
using sFndCLIWrapper;
using System;
using System.ComponentModel;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
    /// <summary>
    /// The display texts hold line breaks for button layout. Values are numbered implicitly, so
    /// adding a member anywhere except the end renumbers the later ones; ICommonCommandsFactory
    /// uses these keys as dictionary keys.
    /// </summary>
    public enum CommandKeysEnum
    {
        [Description("Jog Motors\nStart")] JogStart,
        [Description("Jog Motors\nStop")] JogStop,
        [Description("Clear Alerts")] AlertsClear,
        [Description("Clear Stop Status")] StopStatusClear,
        [Description("Clear Exceptions")] ExceptionsClear,
        [Description("Clear\nException History")] ExceptionHistoryClear,
        [Description("E-Stop Motor")] EStop,
        [Description("Enable Servos\nRequest-Toggle")] EnableRequestToggle,
        [Description("Enable Servos\nRequest-Set")] EnableRequestSet,
        [Description("Enable Servos\nRequest-Clear")] EnableRequestClear,
        [Description("Send Command")] CmdTool,
        [Description("Set Position\nto Zero")] PositionZero,
        [Description("Calculate\nRMS Current")] ResetRmsPeak,
        [Description("Reset Node")] ResetNode,
        [Description("Stim Generator")] MotionGenerator,
        [Description("Factory\nDefaults")] RestoreFactoryDefaults,
        [Description("Tuning\nDefaults")] RestoreTuningDefaults,
        [Description("Stop Motor")] NodeStop,
        [Description("Add Steps")] AddToPosition,
        [Description("Absolute Move")] AbsolutePositionMove,
        [Description("Relative Move")] RelativePositionMove,
        [Description("Sync Position")] SyncPosition,
        [Description("Reset\nNetwork")] ResetNet,
        [Description("Set As Home")] SetAsHome,
        [Description("Read EEPROM")] ReadEeprom,
        [Description("Write EEPROM")] WriteEeprom
    }
    /// <summary>
    /// T is the input type passed to Execute and CanExecute; U is the argument type of the Response
    /// event.
    /// </summary>
    public interface ICommand<T, U> : INodeCommand<T>
    {
        IWeakEvent<U> Response { get; }

    }
    public interface INodeCommand : IDisposable
    {
        IWeakEvent<EventArgs> CanExecuteChanged { get; }
        IWeakEvent<EventArgs> Executing { get; }
        IWeakEvent<EventArgs> Executed { get; }
        bool CanExecute();
        void Execute();
    }
    /// <summary>
    /// Adds typed overloads; implementers still have to provide the parameterless Execute and
    /// CanExecute inherited from INodeCommand.
    /// </summary>
    public interface INodeCommand<T> : INodeCommand
    {
        void Execute(T input);
        bool CanExecute(T input);
    }
}
