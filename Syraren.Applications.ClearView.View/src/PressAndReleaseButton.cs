/*
 * Turns a button into a hold control: pressing the left mouse button or the space bar runs
 * PressCommand, and releasing runs ReleaseCommand, both with CommandParameter. Input handlers are
 * attached on Loaded and detached on Unloaded. The enabled state is recomputed whenever either
 * command, its CanExecute or the parameter changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAcquisition;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Syraren.Applications.ClearView.View
{
	internal class PressAndReleaseButton : Button
	{
		public static readonly DependencyProperty PressCommandProperty = DependencyProperty.Register("PressCommand", typeof(ICommand), typeof(PressAndReleaseButton));

		public ICommand PressCommand
		{
			get { return (ICommand) GetValue(PressCommandProperty); }
			set { SetValue(PressCommandProperty, value); }
		}

		public static readonly DependencyProperty ReleaseCommandProperty = DependencyProperty.Register("ReleaseCommand", typeof(ICommand), typeof(PressAndReleaseButton));

		public ICommand ReleaseCommand
		{
			get { return (ICommand) GetValue(ReleaseCommandProperty); }
			set { SetValue(ReleaseCommandProperty, value); }
		}

		#region Methods

		public PressAndReleaseButton()
		{
			Loaded += PressAndReleaseButton_Loaded;
			// No commands are set at construction, so this starts the button disabled until they
			// are supplied.
			UpdateProperties();
		}

		private void PressAndReleaseButton_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= PressAndReleaseButton_Loaded;
			Unloaded += PressAndReleaseButton_Unloaded;

			PreviewMouseLeftButtonDown += RunPressCommand;
			PreviewMouseLeftButtonUp += RunReleaseCommand;
			PreviewKeyDown += SpaceBarPressed;
			PreviewKeyUp += SpaceBarReleased;
		}

		private void PressAndReleaseButton_Unloaded(object sender, RoutedEventArgs e)
		{
			Unloaded -= PressAndReleaseButton_Unloaded;
			// Re-arming Loaded lets the handlers return when the control is loaded again after
			// being unloaded.
			Loaded += PressAndReleaseButton_Loaded;


			PreviewMouseLeftButtonDown -= RunPressCommand;
			PreviewMouseLeftButtonUp -= RunReleaseCommand;
			PreviewKeyDown -= SpaceBarPressed;
			PreviewKeyUp -= SpaceBarReleased;
		}

		private void RunPressCommand(object sender, System.EventArgs e)
		{
			// Taking keyboard focus on press lets later space-bar events route to this button.
			this.Focus();
			if (PressCommand.CanExecute(CommandParameter))
				PressCommand.Execute(CommandParameter);
		}

		private void RunReleaseCommand(object sender, System.EventArgs e)
		{
			if (ReleaseCommand.CanExecute(CommandParameter))
				ReleaseCommand.Execute(CommandParameter);
		}

		private void SpaceBarPressed(object sender, KeyEventArgs e)
		{
			// Auto-repeat key-downs are ignored, so holding the space bar fires PressCommand once.
			if (e.Key != Key.Space || e.IsRepeat) return;
			RunPressCommand(sender, e);
		}

		private void SpaceBarReleased(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Space || e.IsRepeat) return;
			RunReleaseCommand(sender, e);
		}

		private void Command_CanExecuteChanged(object sender, System.EventArgs args)
		{
			UpdateProperties();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property.Name == "CommandParameter")
				UpdateProperties();
			if (e.Property.Name == "PressCommand" || e.Property.Name == "ReleaseCommand")
			{
				// The CanExecuteChanged subscription moves from the old command to the new one, so
				// IsEnabled follows whichever command is currently set.
				if (e.OldValue is ICommand oldCommand)
					oldCommand.CanExecuteChanged -= Command_CanExecuteChanged;
				if (e.NewValue is ICommand newCommand)
					newCommand.CanExecuteChanged += Command_CanExecuteChanged;
				UpdateProperties();
			}
		}

		private void UpdateProperties()
		{
			// The button is enabled only when both commands and the parameter are set and both
			// commands can execute. For example, press true and release false gives true & false =
			// false, which disables the button; a null CommandParameter always disables it.
			if (PressCommand == null || ReleaseCommand == null || CommandParameter == null)
			{
				IsEnabled = false;
				return;
			}

			var canExecute = true;
			canExecute &= PressCommand.CanExecute(CommandParameter);
			canExecute &= ReleaseCommand.CanExecute(CommandParameter);

			IsEnabled = canExecute;
		}

		#endregion
	}
}
