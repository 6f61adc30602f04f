/*
 * Loads the disable actions dialog from its markup and inherits everything else from
 * PersistedLocationWindow.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class ActionsUponDisableWindow : PersistedLocationWindow
    {
        public ActionsUponDisableWindow()
        {
            InitializeComponent();
        }
    }
}
