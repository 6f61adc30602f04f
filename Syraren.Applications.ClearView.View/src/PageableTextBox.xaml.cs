/*
 * Extends a text box bound to a parameter view model so values can be stepped with Page Up and
 * Page Down, committed with Enter or when keyboard focus leaves, and undone with Ctrl+Z. The
 * constructor hooks Loaded and DataContextChanged; Loaded attaches the focus, mouse and view-model
 * handlers, and Unloaded detaches them and re-arms Loaded, so the control can be unloaded and
 * reloaded repeatedly without piling up handlers. Text is selected entirely on focus and after
 * every commit, so typing replaces it. Undo works by watching the view model's Value: each change
 * moves the previous value into m_lastValue.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.View
{
    public partial class PageableTextBox
    {
        /// <summary>
        /// View model taken from DataContext; null when the context is not an IParameterVM, in
        /// which case undo tracking is off.
        /// </summary>
        IParameterVM m_parameterVM;
        /// <summary>
        /// m_currValue is the last Value seen from the view model and m_lastValue the one before
        /// it; Ctrl+Z writes m_lastValue back.
        /// </summary>
        string m_lastValue = string.Empty;
        string m_currValue = string.Empty;

        public PageableTextBox()
        {
            InitializeComponent();
            Loaded += PageableTextBox_Loaded;
            DataContextChanged += PageableTextBox_DataContextChanged;
        }

        #region WindowsEvents

        private void PageableTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded removes itself and Unloaded adds it back, so each handler set is attached
            // once per load cycle.
            Loaded -= PageableTextBox_Loaded;
            Unloaded += PageableTextBox_Unloaded;
            GotFocus += PageableTextBox_SelectAll;
            MouseDoubleClick += PageableTextBox_SelectAll;
            PreviewMouseLeftButtonDown += PageableTextBox_PreviewMouseLeftButtonDown;
            LostKeyboardFocus += PageableTextBox_LostKeyboardFocus;
            if (m_parameterVM != null)
            {
                // Removing before adding leaves exactly one subscription, since DataContextChanged
                // may already have subscribed to this view model before the load.
                m_parameterVM.PropertyChanged -= ParamVm_PropertyChanged;
                m_parameterVM.PropertyChanged += ParamVm_PropertyChanged;
            }            
        }

        private void PageableTextBox_Unloaded(object sender, RoutedEventArgs args)
        {
            Unloaded -= PageableTextBox_Unloaded;
            Loaded += PageableTextBox_Loaded;
            GotFocus -= PageableTextBox_SelectAll;
            MouseDoubleClick -= PageableTextBox_SelectAll;            
            PreviewMouseLeftButtonDown -= PageableTextBox_PreviewMouseLeftButtonDown;
            LostKeyboardFocus -= PageableTextBox_LostKeyboardFocus;
            // Detaching on unload keeps the view model's event from referencing this control while
            // it is out of the tree.
            if (m_parameterVM != null)
                m_parameterVM.PropertyChanged -= ParamVm_PropertyChanged;
        }

        private void PageableTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Commits only while the box still holds logical focus, that is, when keyboard focus
            // has left but logical focus has not, so the typed text is not left pending.
            if (IsFocused)
            {
                var binding = System.Windows.Data.BindingOperations.GetBindingExpressionBase(this, TextProperty);
                // A box with no Text binding has nothing to commit.
                if (binding == null) return;
                if (binding.IsDirty)
                {
                    binding.UpdateSource();
                }
            }
        }

        private void PageableTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as PageableTextBox;
            // The first click on an unfocused box is consumed and turned into a focus change, so
            // the click does not place the caret and the full selection made by GotFocus survives.
            if (tb != null && !tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }

        private void PageableTextBox_SelectAll(object sender, RoutedEventArgs e)
        {
            var tb = sender as PageableTextBox;
            tb?.SelectAll();
        }

        private void PageableTextBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (m_parameterVM != null)
                m_parameterVM.PropertyChanged -= ParamVm_PropertyChanged;
            // Unhooking the old view model first means only the current DataContext can update the
            // undo values.
            m_parameterVM = DataContext as IParameterVM;
            if (m_parameterVM != null)
            {
                m_parameterVM.PropertyChanged += ParamVm_PropertyChanged;
                // On a new context both values start equal, so Ctrl+Z before any change rewrites
                // the current value.
                m_lastValue = new string(m_parameterVM.Value);
                m_currValue = new string(m_parameterVM.Value);
            }
        }

        private void ParamVm_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Trace: Value "5" gives last "5", current "5"; PageUp commits 6 and, when the view
            // model reports it, last becomes "5" and current "6"; Ctrl+Z writes "5" and commits,
            // giving last "6", current "5", so a second Ctrl+Z toggles back to 6.
            if (args.PropertyName == nameof(m_parameterVM.Value))
            {
                if (m_parameterVM != null)
                {
                    m_lastValue = new string(m_currValue);
                    m_currValue = m_parameterVM.Value;
                }
            }
        }

        /// <summary>
        /// An override to allow custom processing of page keys.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            double currentValue;
            double delta;
            bool isNumeric;

            // Get the virtual key for this keyboard event
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            // Get the current value for keyboard increment input
            if (Text.Equals("OFF", StringComparison.OrdinalIgnoreCase))
            {
                currentValue = 0;
                isNumeric = true;
            }
            else
            {
                // This overload uses the current culture with float and thousands styles, so
                // unlike the combo box it also accepts an exponent: "1e3" is read as 1000.
                isNumeric = double.TryParse(Text, out currentValue);
            }

            // Any exception inside is swallowed; if it occurs before e.Handled is set, the key
            // gets normal text-box handling.
            try
            {
                // Get the current binding for this control
                var binding = System.Windows.Data.BindingOperations.GetBindingExpressionBase(this, TextProperty);

                switch (key)
                {
                    // Update the value manually on release of the enter key
                    case Key.Enter:
                        if (binding.IsDirty)
                        {
                            binding.UpdateSource();
                            // UpdateTarget right after UpdateSource reloads Text from the source,
                            // so any formatting or correction applied on the way back shows at
                            // once.
                            binding.UpdateTarget();
                        }
                        // Selecting all after a commit lets the next typed digit replace the whole
                        // value.
                        SelectAll();
                        e.Handled = true;

                        break;

                    // Page up
                    case Key.PageUp:
                    // Page down
                    case Key.PageDown:

                        // Currently non-numeric value
                        if (!isNumeric)
                        {
                            // Non-numeric text cannot be stepped, so the source value is reloaded,
                            // discarding the edit.
                            binding.UpdateTarget();
                            SelectAll();
                            e.Handled = true;
                            break;
                        }

                        // Select the increment from the pressed modifier keys
                        switch (Keyboard.Modifiers)
                        {
                            // Modifiers must match exactly; example: Text "250" with Ctrl+PageDown
                            // gives "150", Alt+Shift+PageUp gives "250.1", and Ctrl+Alt+PageUp
                            // matches no case and gives "251".
                            case (ModifierKeys.Alt | ModifierKeys.Shift):
                                delta = 0.1;
                                break;
                            case ModifierKeys.Shift:
                                delta = 10;
                                break;
                            case ModifierKeys.Control:
                                delta = 100;
                                break;
                            case ModifierKeys.Alt:
                                delta = 1000;
                                break;
                            case (ModifierKeys.Control | ModifierKeys.Shift):
                                delta = 10000;
                                break;
                            default:
                                delta = 1;
                                break;
                        }

                        if (key == Key.PageUp)
                        {
                            Text = (currentValue + delta).ToString(CultureInfo.CurrentCulture);
                        }
                        else if (key == Key.PageDown)
                        {
                            Text = (currentValue - delta).ToString(CultureInfo.CurrentCulture);
                        }

                        // Update this value immediately
                        if (binding.IsDirty)
                        {
                            binding.UpdateSource();
                            binding.UpdateTarget();
                        }
                        SelectAll();
                        e.Handled = true;

                        break;

                    // Revert to the original backing value
                    case Key.Z:
                        if (Keyboard.Modifiers == ModifierKeys.Control && m_parameterVM != null)
                        {
                            Text = m_lastValue;
                            SelectionStart = Text.Length;
                            SelectionLength = 0;

                            // Update this value immediately
                            if (binding.IsDirty)
                            {
                                binding.UpdateSource();
                                binding.UpdateTarget();
                            }

                            SelectAll();
                            e.Handled = true;
                        }
                        break;
                }
            }
            catch
            {
                //Don't Care
            }
        }
        #endregion
    }
}
