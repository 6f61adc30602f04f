/*
 * Following error dialog that derives from PersistedLocationWindow and does nothing in code beyond
 * loading the component defined in its markup.
 */
using Syraren.Applications.ClearView.ViewModel;
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for FollowingErrorWindow.xaml
    /// </summary>
    public partial class FollowingErrorWindow : PersistedLocationWindow
    {
        public FollowingErrorWindow()
        {
            InitializeComponent();
        }
    }
}
