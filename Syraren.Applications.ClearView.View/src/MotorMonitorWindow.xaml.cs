/*
 * Code-behind for a window derived from PersistedLocationWindow. Construction just loads its
 * markup and every other behavior comes from the base class.
 */
using System.Windows;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MotorMonitorWindow.xaml
    /// </summary>
    public partial class MotorMonitorWindow : PersistedLocationWindow
    {
        #region Constructor

        /// <summary>
        /// Constructor for the MotorMonitorWindow
        /// </summary>
        public MotorMonitorWindow()
        {
            InitializeComponent();
        }

        #endregion
    }
}
