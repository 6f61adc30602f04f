/*
 * Code-behind for a user control whose markup is a single Grid. Construction loads that markup,
 * and nothing else is declared.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for IpStatusControl.xaml
    /// </summary>
    public partial class IpStatusControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor for the IpStatusControl
        /// </summary>
        public IpStatusControl()
        {
            // Loads the paired XAML.
            InitializeComponent();
        }

        #endregion
    }
}
