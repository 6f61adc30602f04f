/*
 * Code-behind for a PersistedLocationWindow subclass. The constructor loads its
 * markup and nothing else, so all behavior is inherited.
 */
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.Model;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for TouchProbeWindow.xaml
    /// </summary>
    public partial class TouchProbeWindow : PersistedLocationWindow
    {
        #region Constructor

        /// <summary>
        /// Constructor for TouchProbeWindow
        /// </summary>
        public TouchProbeWindow()
        {
            // Builds the content from the paired XAML.
            InitializeComponent();
        }

        #endregion
    }
}
