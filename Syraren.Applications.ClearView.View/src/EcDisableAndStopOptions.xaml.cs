/*
 * Builds a window on the PersistedLocationWindow base from its XAML markup, doing no setup beyond
 * loading that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EcDisableAndStopOptions.xaml
    /// </summary>
    public partial class EcDisableAndStopOptions : PersistedLocationWindow
    {
        public EcDisableAndStopOptions()
        {
            InitializeComponent();

            

        }
    }
}
