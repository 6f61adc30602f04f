/*
 * Derives from PersistedLocationWindow and only loads its markup in the constructor.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class PowerTemperatureSettingsWindow : PersistedLocationWindow
    {
        public PowerTemperatureSettingsWindow()
        {
            InitializeComponent();
        }
    }
}
