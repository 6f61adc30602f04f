/*
 * Backs a dialog that clears a precision-home calibration on the active node. The constructor
 * wraps the home-distance parameter and the homing-invalid field in view-models. The clear command
 * writes both and then closes the dialog, and Dispose releases those two view-models.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;
using CommunityToolkit.Mvvm.Input;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class PrecisionHomingVM : ObservableObject, IRebindToActiveNode
	{
		private readonly IRelayCommand m_cancelCmd;
		private bool? m_dialogResult;
		private bool m_disposed;
		private readonly IParameterVM m_precisionHomeTarget;
		private readonly IFieldVM m_invalidateHoming;

		public PrecisionHomingVM()
			: this(
				ClearView.Instance.NetworkTree.ActiveNode,
				ParamVMFactory.Instance,
				FieldVMFactory.Instance)
		{
		}

		public PrecisionHomingVM(
			INode node,
			IParamVMFactory paramVmFactory,
			IFieldVMFactory fieldVmFactory)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			// Cancel only sets DialogResult to false and writes nothing to the node.
			m_cancelCmd = new RelayCommandWrapper(() => { DialogResult = false; });

			(_, m_precisionHomeTarget) = paramVmFactory.TryCreate(
				node,
				ParameterKeys.PrecisionHomePosition,
				ParamNameFormat.DisplayLong);

			m_invalidateHoming = fieldVmFactory.Create(
				node,
				ParameterKeys.SetFlags,
				"Homing Invalid");

			ClearCalibrationCommand = new RelayCommandWrapper(ClearCalibration);
		}

		/// <summary>
		/// A new list is built on each read, and only NODEID_CP and NODEID_CS are allowed.
		/// </summary>
		public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
			new List<cliNodeIds>
			{
				cliNodeIds.NODEID_CP,
				cliNodeIds.NODEID_CS
			};

		public IRelayCommand ClearCalibrationCommand { get; }

		private void ClearCalibration()
		{
			// Writes -1 as the precision-home target and sets the homing-invalid flag, then closes
			// with false, so DialogResult alone does not tell a clear from a Cancel.
			m_precisionHomeTarget.Value = "-1";
			m_invalidateHoming.ValueBool = true;
			DialogResult = false;
		}

		/// <summary>
		/// After Dispose this returns null, so a bound button has no command to run.
		/// </summary>
		public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd;

		public bool? DialogResult
		{
			get => m_dialogResult;
			private set => SetProperty(ref m_dialogResult, value);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_precisionHomeTarget.Dispose();
					m_invalidateHoming.Dispose();
				}

				m_disposed = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
