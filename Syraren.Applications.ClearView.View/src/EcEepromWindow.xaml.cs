/*
 * A window whose constructor only loads its markup, so its content and behaviour come from the
 * XAML and its base class.
 */
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EcEepromWindow.xaml
    /// </summary>
    public partial class EcEepromWindow : PersistedLocationWindow
    {
        public EcEepromWindow()
        {
            InitializeComponent();
        }
    }
}
