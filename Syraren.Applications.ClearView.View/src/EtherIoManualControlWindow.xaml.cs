/*
 * Manual I/O control dialog that derives from PersistedLocationWindow and only loads its
 * markup-defined component in the constructor.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EtherIoManualControlWindow.xaml
    /// </summary>
    public partial class EtherIoManualControlWindow : PersistedLocationWindow
    {
        public EtherIoManualControlWindow()
        {
            InitializeComponent();
        }

    }
}
