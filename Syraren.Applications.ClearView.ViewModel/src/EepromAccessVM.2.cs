/*
 * Exposes a node's EEPROM to the view: it reads the contents through the EEPROM_Read node command,
 * writes a chosen .bin file through the LoadEepromHex command, and saves the last read bytes to a
 * .bin file. The read command's Response event replaces Data, and its Executing and Executed
 * events drive Processing, which also switches the wait cursor. A write started from the file
 * prompt is followed by a read, so Data shows the newly loaded contents. Dispose detaches every
 * handler the constructor attached.
 */
namespace Syraren.Applications.ClearView.ViewModel;

#region Using Statements

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;

#endregion

public class EepromAccessVM : ObservableObject, IRebindToActiveNode
{
	#region Fields

	private readonly NodeCommand m_readEeprom;
	private readonly ICommand<object, List<byte>> m_readCommand;
	private readonly INodeCommand<string> m_writeCommand;
	private readonly RelayCommand m_writeEeprom;
	private readonly IRecentFileManager m_recentFileManager;
	private readonly RelayCommand m_saveCommand;
	private ObservableCollection<byte> m_data = new();
	private bool m_processing;
	private const string FileExtension = ".bin";

	#endregion

	#region Construction

	public EepromAccessVM()
		: this(ClearView.Instance.NetworkTree.ActiveNode)
	{
	}

	public EepromAccessVM(INode node)
	{
		if (node == null)
			throw new ArgumentNullException(nameof(node));

		m_readEeprom = new NodeCommand(Model.Events.EventCollection.Instance, node, CommandKeysEnum.EEPROM_Read);
		// The cast yields null when the wrapped command does not return a byte list; every later
		// use is null-conditional, so no handlers attach and Data is never filled by a read.
		m_readCommand = m_readEeprom.Command as ICommand<object, List<byte>>;
		m_readCommand?.Response.AddHandler(EepromUpdated);
		m_readCommand?.Executing.AddHandler(ExecutionStarted);
		m_readCommand?.Executed.AddHandler(ExecutionFinished);

		// A null result makes CanWriteEE report false, so the write command stays disabled.
		m_writeCommand = node.CommandShepherd.TryGetCommand<string>(CommandKeysEnum.LoadEepromHex);
		m_writeCommand?.CanExecuteChanged.AddHandler(AccessChangedHandler);
		m_writeEeprom = new RelayCommand(LoadFilePrompt, CanWriteEE);

		m_recentFileManager = new RecentFileManager(FileFilter, "Syraren.Applications.ClearView", "Syraren_ClearPathEC_eeprom",
			1, Environment.SpecialFolder.CommonApplicationData, true);
		// Saving is enabled only after a response has delivered at least one byte; EepromUpdated
		// re-queries this after each response.
		m_saveCommand = new RelayCommand(_SavePrompt, () => Data.Count > 0);

		// Reads once on construction, so Data is populated without user action whenever the
		// command can currently execute.
		if (m_readCommand?.CanExecute() ?? false) m_readCommand?.Execute();
	}

	#endregion

	#region ICommands

	public ICommand SavePrompt => m_saveCommand;

	private void _SavePrompt()
	{
		if (m_recentFileManager.PromptSave(string.Empty, FileExtension) == Result.Canceled)
			return;

		if (m_recentFileManager.ActiveFile != null)
		{
			m_recentFileManager.SaveBinary(Data.ToList().ToArray());
			return;
		}

		// Reached when the prompt was not cancelled yet left no active file, so the caller sees an
		// exception instead of a silent no-op.
		throw new InvalidOperationException("EEPROM data could not be saved");
	}

	#endregion

	private void ExecutionFinished(object sender, EventArgs args)
	{
		Processing = false;
	}

	private void ExecutionStarted(object sender, EventArgs args)
	{
		Processing = true;
	}

	private readonly static string[] FileFilter = new[] { "EEPROM binary file (*.bin)|*.bin" };
	private void LoadFilePrompt()
	{
		// Any result other than OK, or a null path, returns before Processing changes.
		if (m_recentFileManager.Browse(out string filePath) != Result.OK || filePath == null) return;

		// Processing spans both the write and the follow-up read; the finally block clears it even
		// if either command throws.
		Processing = true;
		try
		{
			m_writeCommand?.Execute(filePath);
			m_readCommand?.Execute();
		}
		finally
		{
			Processing = false;
		}
	}

	private void AccessChangedHandler(object sender, EventArgs args)
	{
		m_writeEeprom.NotifyCanExecuteChanged();
	}

	private bool CanWriteEE() => m_writeCommand?.CanExecute() ?? false;

	private void EepromUpdated(object sender, List<byte> args)
	{
		// Replaces the whole collection instead of mutating it, so bindings get one Data change
		// notification rather than one per byte.
		Data = new ObservableCollection<byte>(args);
		m_saveCommand?.NotifyCanExecuteChanged();
	}

	#region Events



	#endregion

	#region Properties

	public IRelayCommand ReadEeprom => m_readEeprom;
	public IRelayCommand WriteEeprom => m_writeEeprom;

	public ObservableCollection<byte> Data
	{
		get => m_data;
		private set
		{
			m_data = value;
			OnPropertyChanged();
		}
	}

	public bool Processing
	{
		get => m_processing;
		private set
		{
			// The cursor changes only when the flag actually flips, and the update goes through
			// the application dispatcher so it runs on the UI thread whichever thread raised the
			// command event.
			if (SetProperty(ref m_processing, value))
				Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = m_processing ? Cursors.Wait : null);
		}
	}

	#endregion

	#region Methods


	#endregion

	#region Implementation


	protected override void Dispose(bool disposing)
	{
		if (IsDisposed) return;
		base.Dispose(disposing);

		// Handlers are removed only on explicit disposal; the disposing-false path stops after the
		// base call.
		if (!disposing) return;

		m_readCommand?.Response.RemoveHandler(EepromUpdated);
		m_readCommand?.Executing.RemoveHandler(ExecutionStarted);
		m_readCommand?.Executed.RemoveHandler(ExecutionFinished);
		m_writeCommand?.CanExecuteChanged.RemoveHandler(AccessChangedHandler);

		// Child Dispose
		m_readEeprom.Dispose();
		m_writeEeprom.Dispose();
		m_saveCommand.Dispose();
	}


	#endregion
}
