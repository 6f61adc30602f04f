/*
 * Creates the EcEepromWindow and loads its XAML-defined content in the constructor.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class EcEepromWindow : PersistedLocationWindow
    {
        public EcEepromWindow()
        {
            InitializeComponent();
        }
    }
}
