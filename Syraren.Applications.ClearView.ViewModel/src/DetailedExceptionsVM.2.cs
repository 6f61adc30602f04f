/*
 * Builds one multi-line text listing the error conditions currently present on a node, taken from
 * two sources: the most recent error-severity log event while it has not decayed, and every set
 * field of the node's alert register parameter. The constructor subscribes to alert register value
 * changes and to new events from the event collection. Those notifications, plus decay changes of
 * the captured event, each call UpdateErrors. UpdateErrors rebuilds the whole text under a shared
 * lock and publishes it through LongExceptionsCurrent. Only one event capture is held at a time,
 * and Dispose unhooks every handler and disposes the parameter and the capture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class DetailedExceptionsVM : ObservableObject, IRebindToActiveNode
    {
        /// <summary>
        /// Binds to the application's currently active node and to the shared factory and event
        /// collection instances.
        /// </summary>
        public DetailedExceptionsVM()
            : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, EventCollection.Instance)
        { }

        public DetailedExceptionsVM(INode node, IParamVMFactory paramFactory, IEventCollection eventCollection)
        {
            // The node is needed later by UpdateErrors to build an ErrorObject for each set alert
            // bit.
            m_node = node ?? throw new ArgumentNullException(nameof(node));

            (_, m_alertRegisterParam) = paramFactory.TryCreate(m_node, ParameterKeys.ALERT_REGISTER);
            m_alertRegisterParam!.ValueChanged.AddHandler(Update);

            m_eventCollection = eventCollection;
            m_eventCollection.NewEvent.AddHandler(EventCollection_NewEvent);

            // Building once here gives LongExceptionsCurrent a value before any notification
            // arrives; UpdateErrors is marked MemberNotNull so the backing field counts as set.
            UpdateErrors();
        }

        #region LongErrors
        /// <summary>
        /// Published when neither the log event nor any alert bit contributes a line.
        /// </summary>
        private const string DEFAULT_VALUE = "<No exception conditions present>";
        private readonly IParameterVM? m_alertRegisterParam;

        private string? m_longExceptionsValue;

        [NotNull]
        public string LongExceptionsCurrent
        {
            // Not null after construction, because the constructor always runs UpdateErrors and
            // every path through it assigns a value.
            get { return m_longExceptionsValue!; }
            [MemberNotNull(nameof(m_longExceptionsValue))]
            private set => SetProperty(ref m_longExceptionsValue, value);
        }

        private void Update(object sender, EventArgs args)
        {
            UpdateErrors();
        }
        #endregion

        #region LogEvents
        private readonly INode? m_node;
        private readonly IEventCollection? m_eventCollection;

        private EventCapture? m_event;
        private readonly object m_lock = new object();

        /// <summary>
        /// Events below Error severity return early and leave any existing capture in place; a
        /// newer error replaces the previous capture.
        /// </summary>
        private void EventCollection_NewEvent(object? sender, EventEventArgs e)
        {
            if (e.Event.Severity != EventSeverity.Error)
            {
                return;
            }

            // Shares the lock with UpdateErrors so that swapping the capture cannot interleave
            // with a rebuild triggered by a decay change; C# locks are re-entrant, so the nested
            // UpdateErrors call does not block.
            lock (m_lock)
            {
                // The old capture is unhooked before it is disposed, so it can no longer trigger
                // rebuilds.
                m_event?.DecayChanged.RemoveHandler(EventCapture_DecayChanged);
                m_event?.Dispose();
                m_event = new EventCapture(e.Event);
                UpdateErrors();

                // The decay handler is attached only after the first rebuild that includes the new
                // event.
                m_event.DecayChanged.AddHandler(EventCapture_DecayChanged);
            }
        }

        private void EventCapture_DecayChanged(object? sender, EventArgs args)
        {
            UpdateErrors();
        }
        #endregion

        [MemberNotNull(nameof(m_longExceptionsValue))]
        private void UpdateErrors()
        {
            lock (m_lock)
            {
                IList<string> errorStrings = new List<string>();

                // Add any current log events
                if (m_event != null && m_event.Decay != EventDecay.Decayed)
                {
                    if (m_event.Event is ExceptionEvent ex)
                    {
                        if (ex.Exception is cnException cex)
                        {
                            // When the regex matches, its named group "fullMsg" is used; otherwise
                            // the event's own message is used.
                            var match = EventCapture.CnErrorMessageRegex.Match(cex.Message);
                            errorStrings.Add(match.Success ? match.Groups["fullMsg"].Value : m_event.Event.Message);
                        }
                    }
                }

                // Add any current alerts
                foreach (var fieldVm in m_alertRegisterParam!.GetAllFields())
                {
                    if (fieldVm.ValueBool)
                    {
                        var errorObj = new ErrorObject(m_node!, fieldVm.LeastSignificantBit);
                        errorStrings.Add($"[{errorObj.AlertBit}] {errorObj.FullDescription}");
                    }
                }

                // Lines are joined with "\n"; for example, a live exception event plus two set
                // alert bits gives three lines, the event first.
                LongExceptionsCurrent = errorStrings.Count == 0
                    ? DEFAULT_VALUE
                    : LongExceptionsCurrent = string.Join("\n", errorStrings);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls a no-op.
            if (IsDisposed) return;

            base.Dispose(disposing);
            if (disposing)
            {
                // The handler is unhooked before the parameter is disposed, so disposal cannot
                // trigger a late rebuild.
                m_alertRegisterParam!.ValueChanged.RemoveHandler(Update);
                m_alertRegisterParam.Dispose();

                m_eventCollection!.NewEvent.RemoveHandler(EventCollection_NewEvent);

                m_event?.DecayChanged.RemoveHandler(EventCapture_DecayChanged);
                m_event?.Dispose();
            }
        }
    }
}
