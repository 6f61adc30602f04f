/*
 * Refreshes one drive parameter as a single polling item. The read is skipped when polling has
 * been cancelled, or on a non-full pass when nothing watches the value. A cnException whose code
 * is in ParamErrorCodes counts as expected: it is stored in Exceptions, raised through
 * NewException and logged to the message window against the node address, and the refresh then
 * returns normally. Any other exception is rethrown to whoever called RefresherBase.Refresh.
 */
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Helpers;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Polling
{
    internal class NodeParamRefresher : RefresherBase
    {
        private readonly List<Exception> m_exceptions = new List<Exception>();
        private readonly CancellationToken m_cancellationToken;
        private readonly INode m_node;
        private readonly INodeParameterBase m_parameter;
        private readonly WeakEvent<ExceptionEventArgs> m_newException = new WeakEvent<ExceptionEventArgs>();
        public NodeParamRefresher(INode node, INodeParameterBase parameter, CancellationToken cancellationToken)
        {
            m_node = node;
            m_parameter = parameter;
            m_cancellationToken = cancellationToken;
            // The name is taken once from the parameter description and never changes afterwards.
            Name = parameter.Description;
        }
        ~NodeParamRefresher()
        {
            m_newException.Dispose();
        }

        public override IWeakEvent<ExceptionEventArgs> NewException => m_newException;
        public override string Name { get; }
        public override IEnumerable<IRefresher> NestedRefreshers => Enumerable.Empty<IRefresher>();
        public override IEnumerable<Exception> Exceptions => m_exceptions;
        public override bool IsHalted => m_cancellationToken.IsCancellationRequested;

        protected override void InternalRefresh(bool full)
        {
            // && binds tighter than ||, so this reads IsHalted || (!full && !HasValueWatchers): a
            // non-full pass with no watchers returns, while a full pass always reads unless
            // halted.
            if (IsHalted || !full && !m_parameter.HasValueWatchers)
            {
                return;
            }
            try
            {
                m_parameter.Refresh();
                // The count rises only after a successful read, and RefresherBase zeroes it before
                // each pass, so one pass reports either 0 or 1.
                RefreshItemCount++;
            }
            catch (cnException e)
            {
                string param = Enum.GetName(typeof(ParameterKeys), m_parameter.ParamKey);
                string errorCode = Enum.GetName(typeof(cliCNErrCode), e.ErrorCode);
                string errorMsg = $"Refresh of parameter {param} threw cnException {errorCode}: {e.Message}";
                // An unlisted code is rethrown with a bare throw, which keeps the stack trace; the
                // sibling catch below does not see an exception thrown from this catch, so that
                // case is never written to TekLogger.
                if (ParamErrorCodes.Contains(e.ErrorCode))
                {
                    m_exceptions.Add(e);
                    m_newException.Invoke(this, new ExceptionEventArgs(e));
                    MessageWindowLogger.LogMessage(errorMsg, m_node.Address, true);
                }
                else
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                string param = Enum.GetName(typeof(ParameterKeys), m_parameter.ParamKey);
                TekLogger.LogError($"Refresh of parameter {param} threw {e.GetType().Name}. Exception message: {e.Message}.");
                throw;
            }
        }

        /// <summary>
        /// Only membership is tested, so the order of these codes does not matter.
        /// </summary>
        internal static readonly HashSet<cliCNErrCode> ParamErrorCodes = new HashSet<cliCNErrCode>
        {
            unchecked((cliCNErrCode)0x80040027),
            unchecked((cliCNErrCode)0x800403FD),
            unchecked((cliCNErrCode)0x80040102),
            unchecked((cliCNErrCode)0x80040009),
            unchecked((cliCNErrCode)0x80040006)
        };
    }
}
