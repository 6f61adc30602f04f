using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EditableCombobox.xaml
    /// </summary>
    public partial class EditableComboBox : ComboBox
    {
        private readonly string m_lastValue = string.Empty;

        /// <summary>
        /// This Constructor will handle the initialization of the UI controls.
        /// </summary>
        public EditableComboBox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// On Close it forces the bindings to issue an update, which
        /// allows the binding system to recognize if it should be invalid.
        /// This prevents opening and closing from removing the error.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            var expression = BindingOperations.GetBindingExpressionBase(this, ComboBox.TextProperty);
            if (expression != null)
                expression.UpdateSource();
        }
        /// <summary>
        /// This method checks for key inputs and performs some updates based on the input if applicable.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            double factor;
            bool success;
            Key key = e.Key;
            if (key == Key.System) key = e.SystemKey; // get the real key if alt key is pressed

            double currentTextValue;

            if (Text.Equals("OFF", StringComparison.InvariantCultureIgnoreCase))
            {
                currentTextValue = 0;
                success = true;
            }
            else
            {
                success = Double.TryParse(Text, out currentTextValue);
            }
            try
            {
                if (key == Key.Enter)
                {
                    var expression2 = BindingOperations.GetBindingExpressionBase(this, ComboBox.TextProperty);
                    expression2.UpdateSource();
                    e.Handled = true;
                }
                else if (key == Key.PageUp || key == Key.PageDown)
                {
                    if (!success)
                    {
                        // if invalid text, reset the text value from the binding
                        var expression2 = BindingOperations.GetBindingExpressionBase(this, ComboBox.TextProperty);
                        expression2.UpdateTarget();
                        e.Handled = true;
                    }
                    else
                    {
                        switch (Keyboard.Modifiers)
                        {
                            case ModifierKeys.Alt | ModifierKeys.Shift:
                                factor = 0.1;
                                break;
                            case ModifierKeys.Shift:
                                factor = 10;
                                break;
                            case ModifierKeys.Control:
                                factor = 100;
                                break;
                            case ModifierKeys.Alt:
                                factor = 1000;
                                break;
                            case ModifierKeys.Control | ModifierKeys.Shift:
                                factor = 10000;
                                break;
                            default:
                                factor = 1d;
                                break;
                        }
                        if (key == Key.PageUp)
                        {
                            Text = (currentTextValue + factor).ToString();
                        }
                        else if (key == Key.PageDown)
                        {
                            Text = (currentTextValue - factor).ToString();
                        }
                        // update the source with the new text value
                        var expression2 = BindingOperations.GetBindingExpressionBase(this, ComboBox.TextProperty);
                        expression2.UpdateSource();
                        e.Handled = true;
                    }
                }
                else if (key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // revert the toolbox text to the bound source value.
                    var expression2 = BindingOperations.GetBindingExpressionBase(this, ComboBox.TextProperty);
                    expression2.UpdateTarget();
                    e.Handled = true;
                }
            }
            catch
            {
            }
            
        }
    } // end class EditableComboBox 
}
