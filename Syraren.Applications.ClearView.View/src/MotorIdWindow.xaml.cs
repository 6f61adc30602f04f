/*
 * Loads the motor identity dialog and, on the text box's first load, forces a layout pass by
 * briefly replacing the description text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    public partial class MotorIdWindow : Window
    {
        public MotorIdWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Guards the redraw workaround so it runs once per window, since WPF can raise Loaded more
        /// than once.
        /// </summary>
        private bool m_loaded;

        // XAML was having issues drawing on initial open. Forcing a layout update fixes at the expense of a
        // fraction of a second delay when opening.
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (!m_loaded)
            {
                m_loaded = true;
                var savedText = MotorDescTextBox.Text;
                MotorDescTextBox.Text = "Hack";
                MotorDescTextBox.UpdateLayout();
                MotorDescTextBox.Text = savedText;
            }
        }
    }
}
