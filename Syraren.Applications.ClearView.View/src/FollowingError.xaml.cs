/*
 * Builds a window on the PersistedLocationWindow base from XAML, with no constructor work past
 * loading it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for FollowingError.xaml
    /// </summary>
    public partial class FollowingError : PersistedLocationWindow
    {
        public FollowingError()
        {
            InitializeComponent();

        }
    }
}
