/*
 * Builds a WPF window from XAML, with a constructor that only loads its declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for TrackingErrorLimit.xaml
    /// </summary>
    public partial class TrackingErrorLimit : Window
    {
        public TrackingErrorLimit()
        {
            InitializeComponent();

        }
    }
}
