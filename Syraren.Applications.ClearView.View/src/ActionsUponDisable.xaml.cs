/*
 * Builds a WPF window from its XAML markup; the constructor does nothing beyond loading that
 * declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for ActionsUponDisable.xaml
    /// </summary>
    public partial class ActionsUponDisable : Window
    {

        public ActionsUponDisable()
        {
            InitializeComponent();

            

        }
    }
}
