/*
 * Code-behind for a user control whose markup stacks two named ComboBoxes vertically. It adds no
 * logic of its own beyond loading that markup.
 */
using System.Windows.Controls;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for TouchProbeSetupControl.xaml
    /// </summary>
    public partial class TouchProbeSetupControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor for the TouchProbeSetupControl
        /// </summary>
        public TouchProbeSetupControl()
        {
            // Assigns the two ComboBox fields, which are null until this call runs.
            InitializeComponent();
        }

        #endregion
    }
}
