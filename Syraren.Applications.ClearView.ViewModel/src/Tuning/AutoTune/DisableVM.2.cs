/*
 * Offers a disable-drive command and a jog view model for the auto-tune disable step. The
 * command's CanExecute and the MotorDisabled property both follow the shared drive-status view
 * model. DriveState changes there re-raise MotorDisabled and re-query the command. Dispose removes
 * that handler and disposes the command and the jog view model.
 */
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
	public class DisableVM : ObservableObject
	{
		private readonly DriveStatusVM m_driveStatusVM;

		public DisableVM(INode node, IParamVMFactory parameterFactory, DriveStatusVM driveStatusVM)
		{
			m_driveStatusVM = driveStatusVM;
			m_driveStatusVM.PropertyChanged += DriveStatusVM_PropertyChanged;

			DisableMotor = new RelayCommand(() =>
			{
				// Runs on a background task so the wait of up to 10000 does not block the caller;
				// Execute returns before the drive has been disabled.
				Task.Run(() =>
				{
					var action = new NodeCommand(EventCollection.Instance, node, CommandKeysEnum.DisableDrive);
					action.Execute(this);
					action.WaitForExecution(10000);
					action.Dispose();
				});
			}, () => !MotorDisabled);

			// The jog view model uses the default unit display selector.
			JogVM = new JogVM(node, UnitDisplayStyleDefault.Selector, parameterFactory);
		}


		private void DriveStatusVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("DriveState"))
			{
				OnPropertyChanged("MotorDisabled");
				DisableMotor.NotifyCanExecuteChanged();
			}
		}


		#region bindable properties

		public bool MotorDisabled
		{
			get { return m_driveStatusVM.DriveState == DriveStates.DISABLED; }
		}

		public IRelayCommand DisableMotor { get; }

		public JogVM JogVM { get; }

		/// <summary>
		/// Plain auto-properties with no change notification.
		/// </summary>
		public bool PositiveJogEnabled { get; set; }

		public bool NegativeJogEnabled { get; set; }

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			base.Dispose(disposing);
			if (!disposing)
				return;

			// Removing the handler keeps the drive-status view model from calling into this
			// instance after disposal.
			m_driveStatusVM.PropertyChanged -= DriveStatusVM_PropertyChanged;

			DisableMotor.Dispose();
			JogVM.Dispose();
		}
	}
}
