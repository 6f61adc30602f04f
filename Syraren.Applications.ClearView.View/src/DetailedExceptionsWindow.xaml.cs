/*
 * Code-behind for a PersistedLocationWindow subclass. Its constructor only loads markup that
 * places two FrameworkElements, c2 then c1, in one Grid cell.
 */
using System.Windows;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for DetailedExceptionsWindow.xaml
    /// </summary>
    public partial class DetailedExceptionsWindow : PersistedLocationWindow
    {
        #region Constructor

        /// <summary>
        /// Constructor for the DetailedExceptionsWindow
        /// </summary>
        public DetailedExceptionsWindow()
        {
            // Creates c2 and c1 in declaration order, so c1, declared later, is drawn above c2 in
            // the shared cell.
            InitializeComponent();
        }

        #endregion
    }
}
