/*
 * Derives from PersistedLocationWindow and only loads its markup in the constructor, so any
 * behaviour beyond the base class comes from the markup.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EtherDisableAndStopOptionsWindow.xaml
    /// </summary>
    public partial class EtherDisableAndStopOptionsWindow : PersistedLocationWindow
    {
        public EtherDisableAndStopOptionsWindow()
        {
            InitializeComponent();
        }
    }
}
