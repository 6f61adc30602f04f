/*
 * Exposes a node's tuning setup to a dialog: two relay commands start and abort the setup, Enabled
 * follows the node's access level and isRunning mirrors the setup's Running flag. The constructor
 * subscribes to the access-level and running-state events, so each change raises PropertyChanged
 * for the matching property. Dispose removes those handlers, disposes both commands and also
 * disposes the setup object taken from the node.
 */
using System;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class ROSetupVM : ObservableObject, IRebindToActiveNode
	{
		private readonly Syraren.Applications.ClearView.Model.Nodes.Tuning.ITuningSetup m_roSetup;
		private readonly Syraren.Applications.ClearView.Model.Nodes.AccessLevel.INodeAccessLevel m_accessLevel;

		private bool? m_dialogResult;

		private readonly RelayCommand m_configureClick;
		private readonly RelayCommand m_abortClick;

		/// <summary>
		/// The parameterless form binds to whichever node is active in the application's network
		/// tree when the view model is built.
		/// </summary>
		public ROSetupVM():this(ClearView.Instance.NetworkTree.ActiveNode)
		{ }

		internal ROSetupVM(INode node)
		{
			// A null node throws at once, so every field set below is non-null afterward.
			if (null == node)
				throw new ArgumentNullException(nameof(node));

			m_roSetup = node.RORefinementSetup;
			m_accessLevel = node.NodeAccessLevel;

			// StartSetup receives App.ShowMessageBox as a callback it can use while the setup
			// runs.
			m_configureClick = new RelayCommand(() => m_roSetup.StartSetup(App.ShowMessageBox));
			m_abortClick = new RelayCommand(() => m_roSetup.AbortSetup());

			m_accessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);
			m_roSetup.RunningStateChanged.AddHandler(IsRunningChanged);
		}

		private void AccessLevelChanged(object sender, EventArgs args)
		{
			OnPropertyChanged(nameof(Enabled));
		}

		private void IsRunningChanged(object sender, EventArgs args)
		{
			OnPropertyChanged(nameof(isRunning));
		}

		/// <summary>
		/// True when the numeric access level is 2 or higher; the AccessLevelChanged handler
		/// re-raises this property.
		/// </summary>
		public bool Enabled { get { return (int)m_accessLevel.Current >= 2; } }

		public bool isRunning { get { return m_roSetup.Running; } }

		/// <summary>
		/// After disposal these return null rather than the disposed commands.
		/// </summary>
		public IRelayCommand ConfigureClick { get { return IsDisposed ? (IRelayCommand)null : m_configureClick; } }
		public IRelayCommand AbortClick { get { return IsDisposed ? (IRelayCommand)null : m_abortClick; } }

		public bool? DialogResult { get { return m_dialogResult; } set { SetProperty(ref m_dialogResult, value); } }

		protected override void Dispose(bool disposing)
		{
			// The IsDisposed check makes a repeated call return before anything is released again.
			if (IsDisposed)
				return;

			base.Dispose(disposing);
			if (!disposing)
				return;

			m_roSetup.RunningStateChanged.RemoveHandler(IsRunningChanged);
			m_accessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);

			m_configureClick.Dispose();
			m_abortClick.Dispose();
			m_roSetup.Dispose();
		}
	}
}
