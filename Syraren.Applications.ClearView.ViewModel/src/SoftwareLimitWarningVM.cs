/*
 * Decides whether to warn that software limits are in force on a node that has not been homed. The
 * constructor looks up the was-homed flag, the limit-mode field and the two limit parameters, any
 * of which may be missing, and subscribes to whichever exist. ShowWarning re-evaluates them on
 * each read, and any change raises its notification.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class SoftwareLimitWarningVM : ObservableObject, IRebindToActiveNode
	{
		private readonly cliNodeIds m_nodeID;
		private readonly IParamField m_wasHomed;
		private readonly IParamField m_limitMode;
		private readonly IParameterBase m_swLimit1;
		private readonly IParameterBase m_swLimit2;
		private bool m_disposed;

		public SoftwareLimitWarningVM()
			: this(
				ClearView.Instance.NetworkTree.ActiveNode)
		{
		}

		internal SoftwareLimitWarningVM(
			INode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			m_nodeID = node.NodeID;

			// TryGetField may leave either field null, and every later use goes through a null
			// check.
			node.TryGetField(ParameterKeys.Status1Rt, "WasHomed", out m_wasHomed);
			node.TryGetField(ParameterKeys.ConfigApp, "LimitMode", out m_limitMode);

			// EtherCAT nodes give the limits as sub-indices 1 and 2 of object 0x607D, and
			// IP-native nodes give them by parameter key; any other node leaves both null.
			if (node is IEcNode ecNode)
			{
				ecNode.TryGetParamBase(0x607D, 1, out m_swLimit1);
				ecNode.TryGetParamBase(0x607D, 2, out m_swLimit2);
			}
			else if (node is IIpNativeNode ipNode)
			{
				ipNode.TryGetParamBase(ParameterKeys.SoftLimitPosition1, out m_swLimit1);
				ipNode.TryGetParamBase(ParameterKeys.SoftLimitPosition2, out m_swLimit2);
			}

			m_wasHomed?.ValueChanged.AddHandler(ShowWarning_ValueChanged);
			m_limitMode?.ValueChanged.AddHandler(ShowWarning_ValueChanged);
			m_swLimit1?.ValueChanged.AddHandler(ShowWarning_ValueChanged);
			m_swLimit2?.ValueChanged.AddHandler(ShowWarning_ValueChanged);
		}

		public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
			new List<cliNodeIds>
			{
				cliNodeIds.NODEID_CP,
				cliNodeIds.NODEID_CS,
				cliNodeIds.NODEID_IP_NATIVE,
				cliNodeIds.NODEID_EC,
			};

		private void ShowWarning_ValueChanged(object sender, EventArgs args)
		{
			OnPropertyChanged(nameof(ShowWarning));
		}

		public bool ShowWarning
		{
			get
			{
				// Without a was-homed flag there is never a warning.
				if (m_wasHomed == null)
				{
					return false;
				}

				if (m_nodeID == cliNodeIds.NODEID_EC)
				{
					// On EtherCAT nodes the limits must be double parameters, and on IP-native nodes
					// int parameters; any other type gives no warning. In both cases the warning
					// needs the node unhomed and the two limits unequal, so limits of 0 and 0 give
					// none.
					if (!(m_swLimit1 is IParameter<double> swLimit1)
					    || !(m_swLimit2 is IParameter<double> swLimit2))
					{
						return false;
					}

					return m_wasHomed.Value == 0
					       && !swLimit1.Value.Equals(swLimit2.Value);
				}
				else if (m_nodeID == cliNodeIds.NODEID_IP_NATIVE)
				{
					if (!(m_swLimit1 is IParameter<int> swLimit1)
					    || !(m_swLimit2 is IParameter<int> swLimit2))
					{
						return false;
					}

					return m_wasHomed.Value == 0
					       && !swLimit1.Value.Equals(swLimit2.Value);
				}
				else
				{
					// Other nodes use the limit-mode bit instead: with mode 4 and WasHomed 0 the
					// warning shows. A missing limit-mode field makes the masked value null, which
					// never equals the mask.
					return (m_limitMode?.Value & SoftLimitsVM.SOFT_LIMITS_MASK)
						 == (SoftLimitsVM.SOFT_LIMITS_MASK)
						   && m_wasHomed.Value == 0;
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					m_wasHomed?.ValueChanged.RemoveHandler(ShowWarning_ValueChanged);
					m_limitMode?.ValueChanged.RemoveHandler(ShowWarning_ValueChanged);
					m_swLimit1?.ValueChanged.RemoveHandler(ShowWarning_ValueChanged);
					m_swLimit2?.ValueChanged.RemoveHandler(ShowWarning_ValueChanged);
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
