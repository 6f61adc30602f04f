/*
 * Turns changes in a node's alert register and its move-cancelled field into message events in the
 * node's event collection. The constructor looks up both parameters and subscribes a handler to
 * each. It then runs the alert handler once, so alerts already set at start are logged. Each
 * handler does its work inside Task.Run, so events are added off the raising thread and their
 * order is not fixed. Dispose unsubscribes both handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    /// This object will listen to the node's parameters for the move 
    /// canceled and alert reg values to generate log events by itself.
    /// </summary>
    internal class EventListener : IDisposable
    {
        private const string MoveCancelledKey = "MoveCancelled";

        private readonly NodeAddress m_nodeAddress;
        private readonly IParamCollection m_parameterCollection;
        private readonly IParamField m_moveCanceledField;
        private readonly IBitFieldParam m_alertReg;
        private readonly IEventCollection m_events;

        private bool m_isDisposed;

        public EventListener(NodeAddress address, IParamCollection paramCollection, IEventCollection eventCollection)
        {
            m_nodeAddress = address;
            m_parameterCollection = paramCollection;
            m_events = eventCollection;

            paramCollection.TryGetBitFieldParam(ParameterKeys.AlertReg, out var alertRegBase);
            // If the alert register parameter is missing, construction fails with a
            // NullReferenceException named after the local variable.
            m_alertReg = alertRegBase ?? throw new NullReferenceException(nameof(alertRegBase));

            m_alertReg.ValueChanged.AddHandler(AlertReg_ValueChanged);

            paramCollection.TryGetField(ParameterKeys.PositionDirectionMoveMode, MoveCancelledKey, out var movecancelled);
            // The MoveCancelled field of the move-mode parameter must also exist; if it is
            // missing, the exception carries the key as its message.
            m_moveCanceledField = movecancelled ?? throw new NullReferenceException(MoveCancelledKey);

            m_moveCanceledField.ValueChanged.AddHandler(MoveCancelled_ValueChanged);

            // Force call to updated the message log upon node initialization.
            AlertReg_ValueChanged(this, EventArgs.Empty);
        }

        private void AlertReg_ValueChanged(object sender, EventArgs args)
        {
            Task.Run(() =>
            {
                // There might not be any bits in the reg. This should never
                // happen but since GetAllFields could return 0 count
                // just make the check in case it does.
                var allAlertRegFields = m_alertReg.GetAllFields();
                if (allAlertRegFields.Count == 0)
                {
                    return;
                }

                // This query is deferred, so both Any and Join below evaluate it. It yields the
                // alert text for each nonzero field, indexed by the field's least significant bit.
                // For example, with nonzero fields at bits 2 and 5 the message is the text for bit
                // 2, then ", ", then the text for bit 5.
                var allTrueAlertBits = allAlertRegFields
                                       .Where(x => x.Value != 0)
                                       .Select(x => AlertStrings.Instance[x.LeastSignificantBit]);

                // When every bit is clear, nothing is logged, so clearing alerts adds no event.
                if (allTrueAlertBits.Any())
                {
                    var msg = string.Join(", ", allTrueAlertBits);
                    IEvent evt = new MessageEvent(msg, m_nodeAddress, m_parameterCollection, EventSeverity.Message);
                    m_events.Add(evt);
                }
            });
        }

        private void MoveCancelled_ValueChanged(object sender, EventArgs args)
        {
            Task.Run(() =>
            {
                // Only a nonzero new value logs a stop; a change back to 0 is ignored.
                var moveCanceled = ((ValueChangedEventArgs<uint>)args).NewValue;
                if (moveCanceled == 0)
                {
                    return;
                }

                IEvent evt = new MessageEvent("Node Stop Occurred", m_nodeAddress, m_parameterCollection, EventSeverity.Message);
                m_events.Add(evt);
            });
        }

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call do nothing.
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    m_alertReg.ValueChanged.RemoveHandler(AlertReg_ValueChanged);
                    m_moveCanceledField.ValueChanged.RemoveHandler(MoveCancelled_ValueChanged);
                }

                m_isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
