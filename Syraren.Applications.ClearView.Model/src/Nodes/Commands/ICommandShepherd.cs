/*
 * Declares a lookup of node commands by CommandKeysEnum, with plain, typed, relay and two-type
 * variants, plus static factories for no-operation commands.
 */
using System;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Nodes.Commands
{
	public interface ICommandShepherd : IDisposable
	{
		INodeCommand TryGetCommand(CommandKeysEnum key);
		INodeCommand<T> TryGetCommand<T>(CommandKeysEnum key);
		IRelayCommand TryGetCommandAsRelay(CommandKeysEnum key);
		IRelayCommand<T> TryGetCommandAsRelay<T>(CommandKeysEnum key);
		ICommand<T, U> TryGetCommand<T, U>(CommandKeysEnum key);

		static INodeCommand CreateNoOperation() => new NoOperation();

		static INodeCommand<T> CreateNoOperation<T>() => new NoOperation<T>();
	}

	/// <summary>
	/// Its CanExecute is always false, and Execute and Dispose do nothing; this class creates its
	/// events but never raises them.
	/// </summary>
	internal class Invalid : INodeCommand
	{
		public IWeakEvent<EventArgs> Executing { get; } = new WeakEvent<EventArgs>();

		public bool CanExecute()
		{
			return false;
		}

		public void Dispose()
		{
		}

		public void Execute()
		{
		}

		public IWeakEvent<EventArgs> CanExecuteChanged { get; } = new WeakEvent<EventArgs>();
		public IWeakEvent<EventArgs> Executed { get; } = new WeakEvent<EventArgs>();
	}
}
