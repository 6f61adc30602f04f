/*
 * Ends tuning by disabling the motor. DisableMotor runs on a thread-pool task: it issues the
 * ClearFaultsDisableEnable node command, waits for it, then has the auto tuner reset its tracking
 * error and finish optimizing. The command is available only while the drive is not disabled, and
 * drive state changes re-raise MotorDisabled and the command's can-execute state. The class also
 * owns a JogVM for the node, which it disposes along with its drive-status subscription.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.AutoTune;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
	/// <summary>
	/// ViewModel for the Disable sub view
	/// </summary>
	public class DisableVM : ObservableObject, IDisposable
	{
		private readonly DriveStatusVM m_driveStatusVM;

		public DisableVM(INode node, Parameter.IParamVMFactory parameterFactory, DriveStatusVM driveStatusVM, IAutoTuner autoTuner)
		{
			m_driveStatusVM = driveStatusVM;
			m_driveStatusVM.PropertyChanged += DriveStatusVM_PropertyChanged;

			DisableMotor = new RelayCommandWrapper(() =>
				{
					// Runs off the calling thread so waiting for the node command does not block
					// the UI; the command object is disposed only after both auto tuner calls
					// return.
					Task.Run(() =>
					{
						var motorDisableCmd = new NodeCommand(node, Model.Nodes.Commands.CommandKey.EnableRequestClear);
						motorDisableCmd.Execute(this);
						motorDisableCmd.WaitForExecution();

						// don't use the escape command since we want to disable DPN immediately rather than going to safetorque off mode
						autoTuner.ResetTrackingError();

						autoTuner.DoneOptimizing();

						// normal driver cleanup upon exit
						motorDisableCmd.Dispose();
					});
				},
			() => !MotorDisabled);

			// Created with the default unit display selector; this instance owns it and disposes
			// it in Dispose.
			JogVM = new JogVM(node, UnitDisplayStyleDefault.Selector, parameterFactory);
		}

		/// <summary>
		/// Listen for drive state changes
		/// </summary>
		private void DriveStatusVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Other property changes on DriveStatusVM are ignored.
			if (e.PropertyName.Equals(nameof(DriveStatusVM.DriveState), StringComparison.OrdinalIgnoreCase))
			{
				OnPropertyChanged(nameof(MotorDisabled));
				DisableMotor.NotifyCanExecuteChanged();
			}
		}

		/// <summary>
		/// Get the motor disabled state
		/// </summary>
		public bool MotorDisabled => m_driveStatusVM.DriveState == DriveStates.Disabled;

		/// <summary>
		/// Command to disable the motor
		/// </summary>
		public IRelayCommand DisableMotor { get; }

		/// <summary>
		/// Get the Jog VM
		/// </summary>
		public JogVM JogVM { get; }

		/// <summary>
		/// Enables the positive jog command
		/// </summary>
		public bool PositiveJogEnabled { get; set; }

		/// <summary>
		/// Enables the negative jog command
		/// </summary>
		public bool NegativeJogEnabled { get; set; }

		#region Disposable

		private bool m_disposed;
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_driveStatusVM.PropertyChanged -= DriveStatusVM_PropertyChanged;
					JogVM.Dispose();
				}

				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
