/*
 * Builds a WPF window from XAML and, on the first load of its description text box, briefly swaps
 * in temporary text and forces a layout pass before restoring the text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MotorIdWindow.xaml
    /// </summary>
    public partial class MotorIdWindow : Window
    {
        /// <summary>
        /// Set on the first load so the temporary text swap runs only once, even if the box loads
        /// again.
        /// </summary>
        private bool m_loaded;
        public MotorIdWindow()
        {
            InitializeComponent();
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_loaded == false)
            {
                m_loaded = true;

                string oldText = MotorDescTextBox.Text;
                MotorDescTextBox.Text = "Hack";

                // Measure and arrange run with the temporary text before the earlier text is put
                // back.
                MotorDescTextBox.UpdateLayout();
                MotorDescTextBox.Text = oldText;
            }
        }
    }
}
