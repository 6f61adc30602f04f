/*
 * Code-behind for FactorySetupShipOutWindow, a PersistedLocationWindow whose constructor only
 * loads the content declared in its XAML.
 */
using Syraren.Applications.ClearView.Model;
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for FactorySetupShipOutWindow.xaml
    /// </summary>
    public partial class FactorySetupShipOutWindow : PersistedLocationWindow
    {
        public FactorySetupShipOutWindow()
        {
            InitializeComponent();
        }
    }
}
