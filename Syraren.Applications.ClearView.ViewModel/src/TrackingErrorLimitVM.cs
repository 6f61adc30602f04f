/*
 * Backs the tracking-error-limit dialog, which uses a live Enabled field, a shadowed
 * velocity-compensator option and a shadowed tracking distance limit. On IP nodes the constructor
 * reads the MotorVelocityMovesOnly bit once into VelocityOnly. VelocityOnly and the compensator
 * shadow together decide TrackingLimitsEnabled, which is re-raised whenever the shadow changes. OK
 * commits both shadows and sets DialogResult to true, Cancel only sets it to false, and Enabled is
 * a plain field that takes no part in SaveChanges.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class TrackingErrorLimitVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		private readonly IRelayCommand m_okCmd, m_cancelCmd;
		private bool? m_dialogResult;
		private readonly INodeAccessLevel m_accessLevel;
		private bool m_disposed;

		public TrackingErrorLimitVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance) { }
		public TrackingErrorLimitVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
		{
			if (node is null) throw new ArgumentNullException(nameof(node));
			m_accessLevel = node.NodeAccessLevel;
			// Only IP nodes are checked, and only when the bit exists; otherwise VelocityOnly
			// keeps its default of false. The node is cast to IParameterTable here, so a node that
			// is not one throws InvalidCastException.
			if (node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP &&
				((IParameterTable)node).TryGetField(sFndCLIWrapper.ParameterKeys.OptionRegister, "MotorVelocityMovesOnly", out IParamField f))
			{
				// Any nonzero field value counts as velocity-only.
				VelocityOnly = f.Value != 0;
			}
			// Commits before setting DialogResult, so anything reacting to DialogResult becoming
			// true already sees the saved values.
			m_okCmd = new RelayCommandWrapper(() =>
			{
				SaveChanges();
				DialogResult = true;
			});
			m_cancelCmd = new RelayCommandWrapper(() =>
			{
				DialogResult = false;
			});
			m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);
			(_, Enabled) = fieldVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.kParamTrkOptions, "Enabled");
			(_, VelCompensator) = fieldVmFactory.TryCreateShadow(node, sFndCLIWrapper.ParameterKeys.ConfigTune, "UseVelocityController");
			(_, TrackingErrorLimit) = paramVmFactory.TryCreateShadow(node, sFndCLIWrapper.ParameterKeys.TrackingErrorLimit, ParamNameFormat.DisplayLong);
			// This direct subscription is removed in Dispose before the shadow is disposed.
			VelCompensator.PropertyChanged += VelCompensator_PropertyChanged;
		}

		private void VelCompensator_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OnPropertyChanged(nameof(TrackingLimitsEnabled));
		}

		/// <inheritdoc/>
		public System.Collections.Generic.IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => new System.Collections.Generic.List<sFndCLIWrapper.cliNodeIds>()
		{
			sFndCLIWrapper.cliNodeIds.NODEID_CS,
			sFndCLIWrapper.cliNodeIds.NODEID_CP,
			sFndCLIWrapper.cliNodeIds.NODEID_IP
		};

		private void Node_AccessLevelChanged(object s, EventArgs e)
		{
			OnPropertyChanged(nameof(HasTuneAccess));
		}

		/// <summary>
		/// Any level below TuneAccess yields false; Node_AccessLevelChanged re-raises it.
		/// </summary>
		public bool HasTuneAccess => m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.TUNE;
		public bool VelocityOnly { get; }
		public IFieldVM Enabled { get; }
		public IFieldShadowVM VelCompensator { get; }
		/// <summary>
		/// For example, VelocityOnly true with the compensator on gives false, and VelocityOnly
		/// true with it off gives true. When VelocityOnly is false the result is always true.
		/// </summary>
		public bool TrackingLimitsEnabled => VelocityOnly ? !VelCompensator.ValueBool : true;
		public IParamShadowVM TrackingErrorLimit { get; }
		/// <summary>
		/// Checks if the tracking limit error is too small and adjusts it to its minimum. Returns the adjusted value.
		/// </summary>
		/// <param name="trackingError"></param>
		/// <returns>Adjusted tracking error limit</returns>
		public int ValidateTrackingError(int trackingError)
		{
			// Only a TrkErrLimParamShadowVM can enforce a minimum. Any other shadow type returns
			// the input unchanged, so 5 goes in and 5 comes out.
			if (TrackingErrorLimit is TrkErrLimParamShadowVM logic)
			{
				return logic.MinDistanceCheck(trackingError);
			}
			return trackingError;
		}
		/// <summary>
		/// Commits the limit first and then the compensator option.
		/// </summary>
		public void SaveChanges()
		{
			TrackingErrorLimit.CommitValue();
			VelCompensator.CommitValue();
		}
		/// <summary>
		/// Returns null once disposed, so bindings can no longer run a command whose shadows have
		/// been disposed.
		/// </summary>
		public IRelayCommand OkClick => (!m_disposed) ? m_okCmd : null;

		public IRelayCommand CancelClick => (!m_disposed) ? m_cancelCmd : null;

		public bool? DialogResult
		{
			get => m_dialogResult;
			private set => SetProperty(ref m_dialogResult, value);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The m_disposed guard makes a second Dispose call a no-op.
			if (!m_disposed)
			{
				if (disposing)
				{
					VelCompensator.PropertyChanged -= VelCompensator_PropertyChanged;
					m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
					TrackingErrorLimit.Dispose();
					VelCompensator.Dispose();
				}
				m_disposed = true;
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
