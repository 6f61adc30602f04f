/*
 * Code-behind for a user control whose markup is a single Grid. Construction loads that markup,
 * and the class adds no state or handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.View;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for EcStatusControl.xaml
    /// </summary>
    public partial class EcStatusControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor for the EcStatusControl
        /// </summary>
        public EcStatusControl()
        {
            // Loads the paired XAML.
            InitializeComponent();
        }

        #endregion
    }
}
