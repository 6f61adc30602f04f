/*
 * Builds a WPF window from its XAML markup, with a constructor that only loads the declared
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EStopDecRateSetup.xaml
    /// </summary>
    public partial class EStopDecRateSetup : Window
    {
        public EStopDecRateSetup()
        {
            InitializeComponent();

        }
    }
}
