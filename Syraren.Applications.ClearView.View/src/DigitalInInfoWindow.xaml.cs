/*
 * Digital-input info window built on PersistedLocationWindow; its constructor only loads the XAML.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for DigitalInInfoWindow.xaml
    /// </summary>
    public partial class DigitalInInfoWindow : PersistedLocationWindow
    {
        public DigitalInInfoWindow()
        {
            InitializeComponent();
        }
    }
}
