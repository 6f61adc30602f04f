/*
 * Builds a window on the PersistedLocationWindow base from its XAML markup; the constructor does
 * nothing past loading that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for PowerTemperatureSettings.xaml
    /// </summary>
    public partial class PowerTemperatureSettings : PersistedLocationWindow
    {
        public PowerTemperatureSettings()
        {
            InitializeComponent();



        }

    }
}
