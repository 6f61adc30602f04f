/*
 * Code-behind for ScopeLegendWindow, a PersistedLocationWindow whose constructor only builds the
 * content declared in its XAML.
 */
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for ScopeLegendWindow.xaml
    /// </summary>
    public partial class ScopeLegendWindow : PersistedLocationWindow
    {
        public ScopeLegendWindow()
        {
            InitializeComponent();
        }
    }
}
