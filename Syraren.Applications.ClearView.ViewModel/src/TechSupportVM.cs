/*
 * Drives the tech-support screen for the active node and its network. It shows either the
 * real-time status or its software-accumulated copy, sends raw text commands and shows the
 * replies, offers a node reset and exposes polling statistics. Both status view models and their
 * field lists are built in the constructor, and UseStatusAccum only changes which pair
 * StatusViewModel and StatusFields return. Replies arrive through a handler on the command object,
 * which also persists the last command text. Dispose unhooks that handler before disposing every
 * view model, field and command created here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TkUtil = Syraren.Utilities.MvvmToolKit;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.NetworkTree;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Node.Commands;

using sFndCLIWrapper;
using Syraren.Applications.ClearView.ViewModel.Settings;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class TechSupportVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		#region Members
		private readonly PersistentAppSettings m_settings;

		private readonly IParameterVM m_statusRTViewModel;
		private readonly IParameterVM m_statusSwAccumViewModel;
		private bool m_useStatusAccum;
		private readonly ObservableCollection<IFieldVM> m_statusRtFields;
		private readonly ObservableCollection<IFieldVM> m_statusAccumFields;

		/// <summary>
		/// This may be null when the node offers no command tool. Every use checks for that.
		/// </summary>
		private readonly ICommand<String, String> m_cmdTool;
		private String m_commandResponse;

        private readonly String m_comName;
		private readonly NodeCommand m_resetNode;
        #endregion

        #region C'Tors / D'Tor
        public static NetworkTreeVM NetworkTreeVM => ClearView.Instance.NetworkTreeVM;

        public TechSupportVM()
			: this(ClearView.Instance.NetworkTree.ActiveNode,
				ClearView.Instance.NetworkTree.ActiveNetwork,
				ParamVMFactory.Instance,
				ClearView.Instance.Settings)
		{
		}

		internal TechSupportVM(INode node, INetwork network, IParamVMFactory parameterViewModelFactory, PersistentAppSettings settings)
		{
			m_settings = settings;

			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			if (network == null)
			{
				throw new ArgumentNullException("network");
			}

			// Assign VMs
			NetworkPollingStatistics = new NetworkPollingStatistics(network.Poller);
            m_comName = network.Name;

            // Set up Command Tool
            CommandToolCommand = m_settings.TechSupportLastCommandToolCmd;

			// Create node commands
			m_resetNode = new ViewModel.Node.Commands.ResetNode(node);
			m_cmdTool = node.CommandFactory.TryGetCommand<String, String>(CommandKey.CmdTool);
			// The wrapper is created even when m_cmdTool is null.
			CommandTool = new NodeCommand<string>(node, m_cmdTool);

			if (m_cmdTool != null)
			{
				// The same method group is removed in Dispose, which keeps the handler pair
				// matched.
				m_cmdTool.ResponseReceived.AddHandler(CommandTool_ResponseReceived);
			}

			m_commandResponse = String.Empty;

			// Set up Node Status fields
			var (_, statusRTVm) = parameterViewModelFactory.TryCreate(node, ParameterKeys.Status1Rt);
			m_statusRTViewModel = statusRTVm;

			var (_, statusSwAccVm) = parameterViewModelFactory.TryCreate(node, ParameterKeys.Status1SwAccum);
			m_statusSwAccumViewModel = statusSwAccVm;

			// Field lists are taken once here. Switching views swaps collections and does not
			// rebuild them.
			m_statusRtFields = new ObservableCollection<IFieldVM>(m_statusRTViewModel.GetAllFields());
			m_statusAccumFields = new ObservableCollection<IFieldVM>(m_statusSwAccumViewModel.GetAllFields());
			ClearAccumulatedStatus = new TkUtil.RelayCommandWrapper(() => { ClearSwStatusAccum(); });
			// This is set last because the setter calls ClearSwStatusAccum, which needs the
			// accumulator view model. A stored false equals the default, so nothing is cleared or
			// raised. A stored true clears the accumulator and raises both status properties.
			UseStatusAccum = m_settings.TechSupportUseStatusAccum;
		}
		#endregion

		#region Node Control/Configuration Properties
		public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;
		#endregion

		#region Node Status Properties
		public IParameterVM StatusViewModel => m_useStatusAccum ? m_statusSwAccumViewModel : m_statusRTViewModel;

		public IRelayCommand ResetNode => m_resetNode;

        public String ComName => "_" + m_comName;
		public ObservableCollection<IFieldVM> StatusFields => m_useStatusAccum ? m_statusAccumFields : m_statusRtFields;

		public bool UseStatusAccum
		{
			get => m_useStatusAccum;
			set
			{
				if (SetProperty(ref m_useStatusAccum, value))
				{
					m_settings.TechSupportUseStatusAccum = m_useStatusAccum;
					// Switching in either direction zeroes the accumulator, so the accumulated
					// view starts empty each time it is shown.
					ClearSwStatusAccum();

					OnPropertyChanged(nameof(StatusViewModel));
					OnPropertyChanged(nameof(StatusFields));
				}
			}
		}

		public IRelayCommand ClearAccumulatedStatus { get; }

		private void ClearSwStatusAccum()
		{
			// Resets the accumulated status by writing "0" to its parameter value.
			m_statusSwAccumViewModel.Value = "0";
		}

		#endregion

		#region Command Tool Properties
		public NodeCommand<String> CommandTool { get; }
		/// <summary>
		/// This has no change notification. It is saved to settings only in the response handler,
		/// so only commands that got a reply are restored.
		/// </summary>
		public String CommandToolCommand { get; set; }

		public String CommandToolResponse
		{
			get => m_commandResponse;
			private set => SetProperty(ref m_commandResponse, value);
		}
        #endregion

        #region Network Properties
        public NetworkPollingStatistics NetworkPollingStatistics { get; }
        #endregion

        // Event handlers
        private void CommandTool_ResponseReceived(object sender, String args)
		{
			// Save command
			m_settings.TechSupportLastCommandToolCmd = CommandToolCommand;
			// Sets the reply shown on screen, raising a change through SetProperty.
			CommandToolResponse = args;
		}

		#region IDispose

		// Track whether Dispose has been called.
		private bool m_disposed;

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Remove event handlers
					if (m_cmdTool != null)
					{
						// The handler is removed before anything is disposed, so a late reply
						// cannot reach disposed view models or settings.
						m_cmdTool.ResponseReceived.RemoveHandler(CommandTool_ResponseReceived);
					}

					// Free managed resources
					m_statusRTViewModel.Dispose();
					m_statusSwAccumViewModel.Dispose();

					// Fields are disposed one by one and the collections cleared, as they were
					// built from GetAllFields and are held here.
					foreach (var item in m_statusRtFields)
					{
						item.Dispose();
					}
					m_statusRtFields.Clear();
					foreach (var item in m_statusAccumFields)
					{
						item.Dispose();
					}
					m_statusAccumFields.Clear();

					CommandTool.Dispose();
					NetworkPollingStatistics.Dispose();
					m_resetNode.Dispose();

                    // The null-conditional is needed because the node may have offered no command
                    // tool.
                    m_cmdTool?.Dispose();
				}

				m_disposed = true;
			}
		}

		/// <summary>
		/// Clean up all resources being used, namely the member containing Weak events
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
        #endregion
    }
}
