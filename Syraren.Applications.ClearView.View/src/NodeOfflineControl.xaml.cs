/*
 * Code-behind for a user control whose markup holds a single named Image in a StackPanel. The
 * constructor only loads that markup, and the class adds no handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for NodeOfflineControl.xaml
    /// </summary>
    public partial class NodeOfflineControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor for the NodeOfflineControl
        /// </summary>
        public NodeOfflineControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
