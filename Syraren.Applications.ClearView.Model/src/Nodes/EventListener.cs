/*
 * Watches a node's alert register and its move-cancelled status field and writes a line to the
 * message window whenever they report something active. Handlers are attached in the constructor
 * and removed on disposal. Each change is handled on a thread-pool task, so the raising thread is
 * never blocked by logging.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Parameters;
using cliNodeIds = sFndCLIWrapper.cliNodeIds;
using ParameterKeys = sFndCLIWrapper.ParameterKeys;

namespace Syraren.Applications.ClearView.Model.Nodes
{
	internal class EventListener : IDisposable
	{
		private const string MOVE_CANCELLED_KEY = "MoveCancelled";
		private readonly NodeAddress m_nodeAddress;
		private readonly IParameterTable m_parameterTable;
		/// <summary>
		/// Either field stays null when the parameter table lacks the key, and every use below is
		/// null-guarded.
		/// </summary>
		private readonly IParamField? m_moveCanceledField;
		private readonly IBitFieldParam? m_alertReg;
		private readonly cliNodeIds m_nodeID;
		private bool m_isDisposed;

		public EventListener(NodeAddress address, IParameterTable paramTable, cliNodeIds nodeID)
		{
			m_nodeAddress = address;
			m_parameterTable = paramTable;
			m_nodeID = nodeID;

			// Alert Reg
			paramTable.TryGetBitFieldParam(ParameterKeys.AlertRegister, out m_alertReg);
			m_alertReg?.ValueChanged.AddHandler(AlertReg_ValueChanged);
			// Runs the handler once at construction so alerts already set before subscription are
			// still logged.
			AlertReg_ValueChanged(this, EventArgs.Empty); // handle case where the value has already been updated

			// Move Cancelled
			paramTable.TryGetField(ParameterKeys.Status1SwAccum, MOVE_CANCELLED_KEY, out m_moveCanceledField);
			m_moveCanceledField?.ValueChanged.AddHandler(MoveCancelled_ValueChanged);
		}

		private void AlertReg_ValueChanged(object? sender, EventArgs args)
		{
			// Work is queued to the thread pool, so several alert messages can be logged in any
			// order relative to one another.
			Task.Run(() =>
			{
				if (m_alertReg == null)
				{
					return;
				}

				var fields = m_alertReg.GetAllFields();

				if (fields.Count == 0)
				{
					return;
				}

				AlertStrings alertStrings = m_nodeID switch
				{
					cliNodeIds.NODEID_CP => MlAlertStrings.Instance,
					cliNodeIds.NODEID_EC => EcAlertStrings.Instance,
					cliNodeIds.NODEID_IP_NATIVE => IpNativeAlertStrings.Instance,
					cliNodeIds.NODEID_IP => IpAlertStrings.Instance,
					cliNodeIds.NODEID_IP_HUB => IpHubAlertStrings.Instance,
					_ => AlertStrings.Instance
				};

				// get an enumerable of the descriptions of active alerts
				var alerts = fields.
					Where(x => x.Value != 0).
					Select(x => alertStrings[x.LeastSignificantBit]);

				// only log a message if one or more alerts are set to active
				if (alerts.Any())
				{
					MessageWindowLogger.LogMessage(string.Join(", ", alerts), m_nodeAddress, m_parameterTable, false);
				}
			});
		}

		private void MoveCancelled_ValueChanged(object? sender, ValueChangedEventArgs<uint> args)
		{
			Task.Run(() =>
			{
				// Only a transition to a non-zero value is reported; a field going back to zero is
				// ignored.
				if (args.NewValue == 0)
				{
					return;
				}

				MessageWindowLogger.LogMessage("Node Stop Occurred", m_nodeAddress, m_parameterTable, false);
			});
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_isDisposed)
			{
				// Unsubscribing stops further handler calls, but tasks already queued may still
				// log after disposal.
				if (disposing)
				{
					m_alertReg?.ValueChanged.RemoveHandler(AlertReg_ValueChanged);
					m_moveCanceledField?.ValueChanged.RemoveHandler(MoveCancelled_ValueChanged);
				}

				m_isDisposed = true;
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
