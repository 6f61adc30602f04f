/*
 * Both the Close button and the title-bar close go through Closing. When the DataContext is a
 * MicroLoopPairingVM, Closing runs its CloseClick command and reverts the close while DialogResult
 * is still unset.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Syraren.Applications.ClearView.ViewModel;

namespace Syraren.Applications.ClearView.View
{
	public partial class MotorPairingWindow
	{
		#region Constructors and Destructors

		public MotorPairingWindow()
		{
			InitializeComponent();
			Closing += MotorPairingWindow_Closing;
		}

		//If the close button is used, check to see if Microloop was completed before the window is closed.
		private void MotorPairingWindow_Closing(object sender, CancelEventArgs e)
		{
			if (DataContext is MicroLoopPairingVM viewModel)
			{
				viewModel.CloseClick?.Execute(this);
				if (!viewModel.DialogResult.HasValue)
				{
					//Microloop tuning was not completed go back to motor pairing.
					e.Cancel = !e.Cancel;
				}
			}
		}

		/// <summary>
		/// Goes through Close, so the same Closing check applies.
		/// </summary>
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		#endregion
	}
}
