/*
 * Refreshes a single parameter as a leaf refresher with no nested refreshers. A refresh is skipped
 * once the cancellation token fires, and a partial refresh is also skipped when nobody watches the
 * value. A cnException whose code is in ParamErrorCodes is absorbed. It is logged, kept in
 * Exceptions, raised through NewException, and posted as an error MessageEvent tagged with the
 * node address. Any other exception is logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Logging;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.WeakEvents;
using sFndCLIWrapper;


namespace Syraren.Applications.ClearView.Model.Polling
{
	internal class ParamRefresher : RefresherBase
	{
		private readonly ILogger<ParamRefresher> m_logger = LoggerFactorySingleton.Instance.CreateLogger<ParamRefresher>();
		private readonly CancellationToken m_cancellationToken;
		private readonly INode m_node;
		private readonly IParameterBase m_parameter;
		private readonly IEventCollection m_events;
		private readonly List<Exception> m_exceptions = new List<Exception>();
		private readonly WeakEvent<ExceptionEventArgs> m_newException
			= new WeakEvent<ExceptionEventArgs>();


		/// <summary>
		/// Uses the shared EventCollection.Instance. The internal overload lets a different
		/// collection be passed in.
		/// </summary>
		public ParamRefresher(INode node, IParameterBase parameter, CancellationToken cancellationToken) : this(node, parameter, cancellationToken, EventCollection.Instance) {}

		internal ParamRefresher(INode node, IParameterBase parameter, CancellationToken cancellationToken, IEventCollection eventCollection)
		{
			m_node = node;
			m_events = eventCollection;
			m_parameter = parameter;
			m_cancellationToken = cancellationToken;
			Name = parameter.Key;
		}

		public override IWeakEvent<ExceptionEventArgs> NewException => m_newException;
		
		public override string Name { get; }

		public override IEnumerable<IRefresher> NestedRefreshers => Enumerable.Empty<IRefresher>();

		public override IEnumerable<Exception> Exceptions => m_exceptions;

		/// <summary>
		/// Becomes true permanently once cancellation is requested, and from then on every _Refresh
		/// returns at once.
		/// </summary>
		public override bool IsHalted => m_cancellationToken.IsCancellationRequested;

		/// <summary>
		/// Error codes treated as per-parameter failures that are recorded, not propagated.
		/// </summary>
		internal static readonly HashSet<cliCNErrCode> ParamErrorCodes = new HashSet<cliCNErrCode>
		{
			unchecked((cliCNErrCode)0x80040027),
			unchecked((cliCNErrCode)0x800403FD),
			unchecked((cliCNErrCode)0x80040102),
			unchecked((cliCNErrCode)0x80040009),
			unchecked((cliCNErrCode)0x80040006)
		};

		protected override void _Refresh(bool full)
		{
			// A full refresh ignores watchers, while a partial one runs only if something watches
			// the value.
			if (IsHalted || (!full && !m_parameter.HasValueWatchers))
				return;

			try
			{
				m_parameter.Refresh();
				// Incremented only after a successful refresh. The base class zeroes the count
				// first, so it ends at 1 on success and 0 otherwise.
				RefreshItemCount++;
			}
			catch (cnException e)
			{
				// Enum.GetName returns null for values with no named member, and the interpolated
				// message then shows an empty name.
				var paramKey = Enum.GetName(typeof(ParameterKeys), m_parameter.ParameterKey);
				var errCode = Enum.GetName(typeof(cliCNErrCode), e.ErrorCode);
				var msg = $"Refresh of parameter {paramKey} threw cnException {errCode}: {e.Message}";
				m_logger.LogWarning(msg);
				if (!ParamErrorCodes.Contains(e.ErrorCode))
				{
					// The bare throw keeps the original stack trace.
					throw;
				}
				else
				{
					// The refresh then returns normally, so the caller keeps polling while the
					// failure is visible through Exceptions, NewException and the event list.
					m_exceptions.Add(e);
					m_newException.Invoke(this, new ExceptionEventArgs(e));
					m_events.Add(new MessageEvent(msg, m_node.Address, EventSeverity.Error));
				}
			}
			catch (Exception e)
			{
				// A cnException rethrown from the clause above is not caught here, since sibling
				// catch clauses of one try do not catch each other's throws, so it is logged only
				// once.
				var paramKey = Enum.GetName(typeof(ParameterKeys), m_parameter.ParameterKey);
				m_logger.LogWarning($"Refresh of parameter {paramKey} threw {e.GetType().Name}. Exception message: {e.Message}.");
				throw;
			}
		}
	}
}
