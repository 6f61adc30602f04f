/*
 * Code-behind for a plain WPF Window that loads its XAML layout and closes itself when a close
 * command executes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.View
{
    /// precisionhomingwindow.xaml에 대한 상호 작용 논리
    public partial class PrecisionHomingWindow : Window
    {
        public PrecisionHomingWindow()
        {
            InitializeComponent();
        }

        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e) => Close();
    }
}
