/*
 * Code-behind for a PersistedLocationWindow subclass. It adds no members,
 * so its behavior is whatever the base class provides.
 */
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for MultiCommandToolWindow.xaml
    /// </summary>
    public partial class MultiCommandToolWindow : PersistedLocationWindow
    {
        #region Constructor

        /// <summary>
        /// Constructor for the MultiCommandToolWindow
        /// </summary>
        public MultiCommandToolWindow()
        {
            // Builds the window's content from the paired XAML.
            InitializeComponent();
        }

        #endregion
    }
}
