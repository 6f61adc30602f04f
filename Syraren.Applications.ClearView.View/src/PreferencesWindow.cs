/*
 * Plain WPF window whose constructor only loads its markup.
 */
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    public partial class PreferencesWindow : Window
    {
        public PreferencesWindow()
        {
            InitializeComponent();
        }
    }
}
