/*
 * Code-behind for a user control whose markup is a single Grid. The constructor loads that markup,
 * and the class declares no state or handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpHubStatusControl.xaml
    /// </summary>
    public partial class IpHubStatusControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor for the IpHubStatusControl
        /// </summary>
        public IpHubStatusControl()
        {
            // Loads the paired XAML.
            InitializeComponent();
        }

        #endregion
    }
}
