/*
 * Builds a WPF window from XAML; the constructor only loads the content declared in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MoveStatusIndicators.xaml
    /// </summary>
    public partial class MoveStatusIndicators : Window
    {

        public MoveStatusIndicators()
        {
            InitializeComponent();
        }

    }
}
