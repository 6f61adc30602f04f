/*
 * Code-behind for a window derived from PersistedLocationWindow; it loads its XAML layout and
 * closes itself when a close command executes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.View
{
    /// echomingwindow.xaml에 대한 상호 작용 논리
    public partial class EcHomingWindow : PersistedLocationWindow
    {
        public EcHomingWindow()
        {
            // Must run first so that the XAML-declared elements exist.
            InitializeComponent();
        }

        private void CloseCommandHandler(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) => Close();
    }
}
