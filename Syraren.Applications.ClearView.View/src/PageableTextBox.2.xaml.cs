/*
 * A text box for a numeric parameter: Page Up and Page Down step its value, Enter or loss of focus
 * commits the text, and Ctrl+Z writes back the previous value. It follows the IParameterVM found
 * in its DataContext, and each Value change that model reports shifts the current value into the
 * last value, giving a one-step history. Focus, mouse and model handlers are attached on Loaded
 * and detached on Unloaded. A DataContext change moves the model subscription to the new model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for PageableTextBox.xaml
	/// </summary>
	public partial class PageableTextBox : TextBox
	{
		/// <summary>
		/// Null whenever the DataContext is not an IParameterVM, and every use checks for that.
		/// </summary>
		private IParameterVM m_parameterVM;
		/// <summary>
		/// Value before the most recent Value change; Ctrl+Z restores this.
		/// </summary>
		private string m_lastValue = string.Empty;
		private string m_currValue = string.Empty;

		public PageableTextBox()
		{
			InitializeComponent();

			Loaded += PageableTextBox_Loaded;
			Unloaded += PageableTextBox_Unloaded;
			DataContextChanged += OnDataContextChanged;
		}

		private void PageableTextBox_Loaded(object sender, RoutedEventArgs e)
		{
			GotFocus += PageableTextBox_SelectAll;
			MouseDoubleClick += PageableTextBox_SelectAll;
			PreviewMouseLeftButtonDown += PageableTextBox_PreviewMouseLeftButtonDown;
			LostKeyboardFocus += PageableTextBox_LostKeyboardFocus;

			if (m_parameterVM != null)
			{
				// Remove before adding, because OnDataContextChanged may already have subscribed
				// and a reload after Unloaded runs this again. Either way there ends up one
				// subscription.
				m_parameterVM.PropertyChanged -= OnValuePropertyChanged;
				m_parameterVM.PropertyChanged += OnValuePropertyChanged;
			}
		}

		private void PageableTextBox_Unloaded(object sender, RoutedEventArgs args)
		{
			GotFocus -= PageableTextBox_SelectAll;
			MouseDoubleClick -= PageableTextBox_SelectAll;
			PreviewMouseLeftButtonDown -= PageableTextBox_PreviewMouseLeftButtonDown;
			LostKeyboardFocus -= PageableTextBox_LostKeyboardFocus;

			// Only the Loaded-time handlers are dropped; the DataContextChanged handler from the
			// constructor stays attached.
			if (m_parameterVM != null) m_parameterVM.PropertyChanged -= OnValuePropertyChanged;
		}

		private void PageableTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Commits the typed text to the source only if IsFocused is still true when the event
			// runs.
			if (IsFocused) BindingOperations.GetBindingExpressionBase(this, TextBox.TextProperty)?.UpdateSource();
		}

		private void PageableTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var textBoxSender = sender as PageableTextBox;
			// The first click on an unfocused box is swallowed and turned into focus. The GotFocus
			// handler then selects all, instead of the click placing the caret and clearing the
			// selection.
			if (textBoxSender != null && !textBoxSender.IsKeyboardFocusWithin)
			{
				e.Handled = true;
				textBoxSender.Focus();
			}
		}

		private void PageableTextBox_SelectAll(object sender, RoutedEventArgs e)
		{
			var textBoxSender = sender as PageableTextBox;
			if (textBoxSender != null) textBoxSender.SelectAll();
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			// Unhitch if necessary
			if (m_parameterVM != null) m_parameterVM.PropertyChanged -= OnValuePropertyChanged;

			m_parameterVM = DataContext as IParameterVM;

			if (m_parameterVM != null)
			{
				m_parameterVM.PropertyChanged += OnValuePropertyChanged;
				// Both values start equal, so a Ctrl+Z before any change rewrites the same text.
				m_lastValue = new string(m_parameterVM.Value);
				m_currValue = new string(m_parameterVM.Value);
			}
		}

		private void OnValuePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(IParameterVM.Value) && m_parameterVM != null)
			{
				// Example: Value goes A, then B, then C, leaving last = B and current = C. Ctrl+Z
				// writes B, and if that write raises a Value change, last becomes C, so a second
				// Ctrl+Z switches back to C.
				m_lastValue = new string(m_currValue);
				m_currValue = m_parameterVM.Value;
			}
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Alt-modified keys arrive as Key.System with the real key in SystemKey, so Alt+PageUp
			// is still seen as PageUp.
			Key key = (e.Key == Key.System ? e.SystemKey : e.Key);
			double oldNum, factor;
			bool isNum;

			// "OFF" in any letter case counts as 0, so Page Up turns it into 1.
			if (this.Text.Equals("OFF", System.StringComparison.InvariantCultureIgnoreCase))
			{
				oldNum = 0;
				isNum = true;
			}
			else
			{
				isNum = double.TryParse(this.Text, out oldNum);
			}
			
			// Screen ultra fast keys
			try
			{  
				switch (key)
				{
					case Key.Enter:
						// Confirm entry on enter
						TextBox textBox = this;
						BindingExpressionBase enterBinding = BindingOperations.GetBindingExpressionBase(textBox, TextBox.TextProperty);

						if (enterBinding != null)
						{
							// Send the control's value to the source
							enterBinding.UpdateSource();
						}

						// Selecting all lets the next typed value replace the whole entry.
						SelectAll();
						e.Handled = true;
						break;

					case Key.PageUp:
					case Key.PageDown:
						// Non-numeric text is discarded by reloading the text from the source.
						if (!isNum)
						{
							// Non-numeric entered, ignore key and revert to previous
							// Cast to base to avoid the possible cycle of errors if the text field
							//	is shared across multiple Updown controls
							BindingExpressionBase expr = BindingOperations.GetBindingExpressionBase(this, TextBox.TextProperty);
							expr.UpdateTarget();
							SelectAll();
							e.Handled = true;
						}
						else
						{
							ModifierKeys modifier = Keyboard.Modifiers;

							// Only these exact modifier sets pick a step, and any other
							// combination steps by 1. Example: text "5" with Ctrl+Page Down
							// becomes "-95", and with Alt+Shift+Page Up becomes "5.1".
							if (modifier == (ModifierKeys.Alt | ModifierKeys.Shift))
							{
								factor = (double)0.1;
							}
							else if (modifier == ModifierKeys.Shift)
							{
								factor = (double)10;
							}
							else if (modifier == ModifierKeys.Control)
							{
								factor = (double)100;
							}
							else if (modifier == ModifierKeys.Alt)
							{
								factor = (double)1000;
							}
							else if (modifier == (ModifierKeys.Control | ModifierKeys.Shift))
							{
								factor = (double)10000;
							}
							else
							{
								factor = (double)1;
							}

							if (key == Key.PageUp)
							{
								this.Text = (oldNum + factor).ToString();
							}
							else if (key == Key.PageDown)
							{
								this.Text = (oldNum - factor).ToString();
							}

							BindingExpressionBase binding = BindingOperations.GetBindingExpressionBase(this, TextBox.TextProperty);
							binding.UpdateSource();
							SelectAll();
							e.Handled = true;
						}
						break;
					case Key.Z:
						if (Keyboard.Modifiers == ModifierKeys.Control)
						{
							// Writes the remembered value, commits it, and marks the key handled
							// so the TextBox's own undo does not also run. Without Control alone
							// held, Z falls through and types normally.
							Text = m_lastValue;
							SelectionStart = Text.Length;
							SelectionLength = 0;
							BindingExpressionBase binding = BindingOperations.GetBindingExpressionBase(this, TextBox.TextProperty);
							binding.UpdateSource();
							SelectAll();
							e.Handled = true;
						}
						break;
				}
			}
			catch (System.Exception exc)
			{
				// Exceptions from key handling go only to debug output; the key event then
				// proceeds with whatever Handled value was already set.
				System.Diagnostics.Debug.WriteLine("Error caught in PageableTextBox: " + exc.Message);
			}
		}
	}
}
