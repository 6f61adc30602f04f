/*
 * Extends an editable ComboBox so that its bound Text is pushed to the source on demand instead of
 * waiting for the binding's own trigger: when the drop-down closes, when Enter is pressed, and
 * after each keyboard step. Page Up and Page Down parse the current text as a number, add or
 * subtract a step chosen from the held modifier keys, write the result back to Text and commit it
 * at once. Ctrl+Z reloads Text from the bound source. The text OFF, in any letter case,
 * counts as zero so stepping can start from it.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// An editable combo box with enhancements for keyboard input processing.
    /// </summary>
    public partial class EditableComboBox : ComboBox
    {
        #region Fields

        /// <summary>
        /// Last value placeholder; being readonly, it keeps this initial value for the
        /// life of the control.
        /// </summary>
        readonly string m_lastValue = string.Empty;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes an instance of an editable combo box control.
        /// </summary>
        public EditableComboBox()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the underlying source value so edits are committed.
        /// </summary>
        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);

            // Choosing an item changes Text; if the binding has not yet pushed that change
            // (IsDirty), it is committed here so the source matches the visible choice.
            var binding = System.Windows.Data.BindingOperations.GetBindingExpressionBase(this, ComboBox.TextProperty);

            if (binding.IsDirty)
            {
                binding.UpdateSource();
            }
        }

        /// <summary>
        /// Overrides keyboard input events to allow custom processing.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // currentValue and isNumeric come from parsing Text before any key is examined; delta
            // is set only on the page-key path.
            double currentValue;
            double delta;
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so
            // Alt+PageUp is still handled as PageUp below.
            bool isNumeric;

            // Get the virtual key for this keyboard event
            var key = e.Key == Key.System ? e.SystemKey : e.Key;

            // Get the current value for keyboard increment input
            if (Text.Equals("OFF", StringComparison.OrdinalIgnoreCase))
            {
                // OFF counts as zero, so PageUp from OFF gives 1 and Shift+PageDown gives -10.
                currentValue = 0;
                isNumeric = true;
            }
            else
            {
                // NumberStyles.Number with the current culture accepts group separators and a
                // leading or trailing sign but no exponent; in an en-US culture "1,000" parses to
                // 1000, and a PageUp writes "1001" without the separator.
                System.Globalization.NumberStyles ns = System.Globalization.NumberStyles.Number;
                isNumeric = double.TryParse(Text, ns, System.Globalization.CultureInfo.CurrentCulture, out currentValue);
            }

            // Any exception inside is swallowed; if it comes before e.Handled is set, the key
            // keeps its default handling.
            try
            {
                // Get the current binding for this control
                var binding = System.Windows.Data.BindingOperations.GetBindingExpressionBase(this, ComboBox.TextProperty);

                switch (key)
                {
                    // Update the value manually on release of the enter key
                    case Key.Enter:
                        // Enter is marked handled whether or not anything was dirty, so the combo
                        // box never processes it further.
                        if (binding.IsDirty)
                        {
                            binding.UpdateSource();
                        }

                        e.Handled = true;

                        break;

                    // Page up
                    case Key.PageUp:
                    // Page down
                    case Key.PageDown:

                        // Currently non-numeric value
                        if (!isNumeric)
                        {
                            // Text that is not a number cannot be stepped, so it is reloaded from
                            // the source instead, discarding what was typed.
                            binding.UpdateTarget();
                            e.Handled = true;
                            break;
                        }

                        // Select the increment from the pressed modifier keys
                        switch (Keyboard.Modifiers)
                        {
                            // Modifiers must match exactly: Ctrl+Alt or Ctrl+Alt+Shift match no
                            // case and step by 1.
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

                        // Example: Text "12.5" with Shift+PageUp gives 22.5, and with
                        // Ctrl+PageDown gives -87.5.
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
                        }

                        e.Handled = true;

                        break;

                    // Ctrl+Z
                    case Key.Z:
                        // Revert to the original backing value
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                        {
                            // Text is reloaded from the bound source, discarding uncommitted edits.
                            binding.UpdateTarget();

                            // Update this value immediately
                            if (binding.IsDirty)
                            {
                                binding.UpdateSource();
                            }

                            e.Handled = true;
                        }
                        break;
                }
            }
            catch
            {
                // Don't care
            }
        }

        #endregion
    }
}
