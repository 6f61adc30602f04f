/*
 * Window that builds its layout from markup and closes itself when its close command is executed.
 */
using System.Windows;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for PrecisionHomingWindow.xaml
    /// </summary>
    public partial class PrecisionHomingWindow : Window
    {
        public PrecisionHomingWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs when the close command fires; calling Close here is what actually ends the window.
        /// </summary>
        private void WindowClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
