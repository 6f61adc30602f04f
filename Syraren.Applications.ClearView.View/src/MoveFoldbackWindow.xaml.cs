/*
 * Foldback dialog that derives from PersistedLocationWindow; its constructor only loads the
 * markup, so no other behaviour is added here.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MoveFoldbackWindow.xaml
    /// </summary>
    public partial class MoveFoldbackWindow : PersistedLocationWindow
    {
        public MoveFoldbackWindow()
        {
            InitializeComponent();
        }

    }
}
