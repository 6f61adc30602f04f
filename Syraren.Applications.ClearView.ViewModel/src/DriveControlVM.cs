/*
 * Backs the drive-control panel for the active node. It offers clear-exceptions and e-stop-all
 * commands, a motion-generator view-model, an access warning with its tooltip, and a flag for when
 * an exception keeps the drive from enabling. The constructor reads the active node once, wraps
 * the enable-request, disabled and shutdown fields, and hooks access-level and field changes to
 * handlers that raise notifications. The active node may be null, so every use of the node is
 * guarded. Dispose detaches the handlers and disposes everything the object holds, including the
 * MotionGeneratorVM it was given.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class DriveControlVM : ObservableObject, IRebindToActiveNode
	{
		private readonly INode m_node;
		private bool m_disposed;
		private readonly IFieldVM m_enableRequest;
		private readonly IFieldVM m_statusDisabled;
		private readonly IFieldVM m_statusShutdown;
		private readonly NodeCommand m_exceptionsClear;
		private readonly NetworkTreeCommand m_eStopAll;

		public DriveControlVM()
			: this(
				ClearView.Instance.NetworkTree,
				new MotionGeneratorVM(),
				FieldVMFactory.Instance)
		{
		}

		public DriveControlVM(
			INetworkTree networkTree,
			MotionGeneratorVM motionGeneratorVM,
			IFieldVMFactory fieldVmFactory)
		{
			m_node = networkTree.ActiveNode;
			// EStopAll is given the whole network tree rather than the active node.
			m_exceptionsClear = new ExceptionsClear(m_node);
			m_eStopAll = new EStopAll(networkTree);
			MotionGeneratorVM = motionGeneratorVM;

			m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(Update_ShowAccessWarning);
			m_node?.NodeAccessLevel.AccessLevelChanged.AddHandler(Update_FullAccessTT);

			if (m_node != null)
			{
				// The IP-native drive takes its enable request from a different parameter key than
				// the other motors.
				if (m_node.NodeID == cliNodeIds.NODEID_IP_NATIVE)
				{
					(_, m_enableRequest) =
						fieldVmFactory.TryCreate(
							m_node,
							ParameterKeys.PNID_IP_CONTROLWORD,
							"Enable Request");
				}
				else
				{
					(_, m_enableRequest) =
						fieldVmFactory.TryCreate(
							m_node,
							ParameterKeys.OutputRegister,
							"EnableReq");
				}

				(_, m_statusDisabled) =
					fieldVmFactory.TryCreate(
						m_node,
						ParameterKeys.Status1Rt,
						"Disabled");

				(_, m_statusShutdown) =
					fieldVmFactory.TryCreate(
						m_node,
						ParameterKeys.Status1Rt,
						"ShutdownState");

				// A change in any of the three fields re-raises ExceptionPreventingEnable.
				m_enableRequest?.ValueChanged.AddHandler(IsEnabled_ValueChanged);
				m_statusDisabled?.ValueChanged.AddHandler(IsEnabled_ValueChanged);
				m_statusShutdown?.ValueChanged.AddHandler(IsEnabled_ValueChanged);
			}

			// Called directly once, so both properties hold values before any access-level change.
			Update_ShowAccessWarning(this, EventArgs.Empty);
			Update_FullAccessTT(this, EventArgs.Empty);
		}

		public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

		public IRelayCommand ClearExceptions => m_exceptionsClear;
		public IRelayCommand EStopAll => m_eStopAll;
		public MotionGeneratorVM MotionGeneratorVM { get; }
		/// <summary>
		/// These are plain auto-properties, so the update handlers raise their change notifications
		/// by hand.
		/// </summary>
		public bool ShowAccessWarning { get; private set; }

		public string FullAccessTT { get; private set; }

		private void Update_ShowAccessWarning(object sender, EventArgs args)
		{
			if (m_node != null)
			{
				// On the application net the warning shows when access is Monitor, and on the
				// diagnostic net when it is Full or higher. Any other source keeps the previous
				// value, which starts as false.
				switch (m_node.NetworkSource)
				{
					case cliNodeNetSource.APP_NET:
						ShowAccessWarning =
							m_node.NodeAccessLevel.Current == cliNodeAccessLevel.READ_ONLY;
						break;
					case cliNodeNetSource.DIAG_NET:
						ShowAccessWarning =
							m_node.NodeAccessLevel.Current >= cliNodeAccessLevel.FULL;
						break;
				}

				OnPropertyChanged(nameof(ShowAccessWarning));
			}
		}

		/// <summary>
		/// Both branches assign the tooltip, which the attribute records. The IP-native text
		/// differs from the one used for every other node and for no node.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(FullAccessTT))]
		private void Update_FullAccessTT(object sender, EventArgs args)
		{
			if (m_node != null && m_node.NodeID == cliNodeIds.NODEID_IP_NATIVE)
			{
				FullAccessTT =
					"While ClearView has Full Access, the motor will\n" +
					"ignore commands from the EtherNet/IP controller.";
			}
			else
			{
				FullAccessTT =
					"If your software sends commands while the\n" +
					"diagnostic port (rear USB) has Full Access,\n" +
					"it will get error responses.";
			}

			OnPropertyChanged(nameof(FullAccessTT));
		}

		/// <summary>
		/// True only when enable is requested while the drive reports both disabled and shutdown. A
		/// field that failed to load counts as false, so the flag stays false.
		/// </summary>
		public bool ExceptionPreventingEnable =>
			(m_enableRequest?.ValueBool ?? false)
			&& (m_statusDisabled?.ValueBool ?? false)
			&& (m_statusShutdown?.ValueBool ?? false);

		private void IsEnabled_ValueChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(ExceptionPreventingEnable));
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Update_ShowAccessWarning);
					m_node?.NodeAccessLevel.AccessLevelChanged.RemoveHandler(Update_FullAccessTT);
					m_enableRequest?.ValueChanged.RemoveHandler(IsEnabled_ValueChanged);
					m_statusDisabled?.ValueChanged.RemoveHandler(IsEnabled_ValueChanged);
					m_statusShutdown?.ValueChanged.RemoveHandler(IsEnabled_ValueChanged);

					// The MotionGeneratorVM is disposed here even when it came from the caller, so
					// it must not be shared with another owner.
					m_enableRequest?.Dispose();
					m_statusDisabled?.Dispose();
					m_statusShutdown?.Dispose();
					m_exceptionsClear?.Dispose();
					m_eStopAll?.Dispose();
					MotionGeneratorVM?.Dispose();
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
