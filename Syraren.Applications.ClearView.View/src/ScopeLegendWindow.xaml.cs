/*
 * Code-behind for a PersistedLocationWindow subclass. The constructor loads its
 * markup, and the class declares nothing else.
 */
using System.Windows;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.View;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for ScopeLegendWindow.xaml
    /// </summary>
    public partial class ScopeLegendWindow : PersistedLocationWindow
    {
        #region Constructor

        /// <summary>
        /// Constructor for ScopeLegendWindow
        /// </summary>
        public ScopeLegendWindow()
        {
            // Builds the window's content from the paired XAML.
            InitializeComponent();
        }

        #endregion
    }
}
