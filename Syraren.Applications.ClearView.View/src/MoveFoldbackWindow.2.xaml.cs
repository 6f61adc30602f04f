/*
 * Builds a window on the PersistedLocationWindow base from its XAML markup, adding nothing beyond
 * loading that content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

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
