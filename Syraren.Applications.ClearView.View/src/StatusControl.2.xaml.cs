/*
 * A user control that, when it is unloaded, closes the detailed exceptions tool window through
 * that window's shared close command.
 */
using System.Windows.Controls;
using Syraren.Applications.ClearView.Helper;
using Syraren.Applications.ClearView.Properties;
using Syraren.Applications.ClearView.View;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.Logging;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// Interaction logic for StatusControl.xaml
    /// </summary>
    public partial class StatusControl : UserControl
    {
        #region Constructor

        public StatusControl()
        {
            InitializeComponent();

            Unloaded += CloseSubforms;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Passes itself as the command parameter. This runs on every Unloaded event, which can
        /// fire again if the control is removed and added back.
        /// </summary>
        private void CloseSubforms(object sender, System.Windows.RoutedEventArgs e)
        {
            DetailedExceptionsWindowCommand.Close.Execute(this);
        }

        #endregion
    }
}
