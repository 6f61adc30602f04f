using System.ComponentModel;
using System.Windows;

namespace Syraren.Applications.ClearView.View
{
    /// <summary>
    /// This window will open when the Pair Motor button is pushed on the Overview page. It has text to 
    /// guide the user through the pairing procedure, and has a graph of the tracking residual data. 
    /// </summary>
    public partial class MotorPairingWindow : Window
    {
        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MotorPairingWindow()
        {
            InitializeComponent();
            Closing += this.MotorPairingWindow_Closing;
        }
        #endregion

        #region Private Methods
        private void MotorPairingWindow_Closing (object sender, CancelEventArgs e)
        {
            if (DataContext is ViewModel.MicroLoopPairingVM VM)
            {
                VM.CloseClick?.Execute (this);
                if (!VM.DialogResult.HasValue)
                    e.Cancel = !e.Cancel;   // Even pairing dialogs cannot be closed
            }
        }

        private void CloseButton_Click (object sender, RoutedEventArgs e)
        {
            Close ();
        }
        #endregion
    }
}
