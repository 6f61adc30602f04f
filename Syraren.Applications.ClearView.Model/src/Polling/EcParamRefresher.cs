/*
 * Leaf refresher for one EtherCAT parameter. Full passes always read it; normal passes read it
 * only while it has value watchers. Its name is the index as four hex digits, the subindex as two
 * and the description; index 0x2000, subindex 3 and description D give "2000:03 D". A read error
 * is logged and rethrown, so NetworkRefresher records it.
 */
using Syraren.Utilities.WeakEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syraren.Applications.ClearView.Model.Nodes;
using sFnd = sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using System.Globalization;
using Syraren.Utilities.Logging;

#nullable enable

namespace Syraren.Applications.ClearView.Model.Polling
{
	internal class EcParamRefresher : RefresherBase
	{
		private readonly CancellationToken m_cancellationToken;
		private readonly IEcParameterBase m_parameter;

		public override IWeakEvent<ExceptionEventArgs> NewException { get; } = new WeakEvent<ExceptionEventArgs>();

		public override IEnumerable<Exception> Exceptions { get; } = Enumerable.Empty<Exception>();

		public EcParamRefresher(IEcParameterBase parameter, CancellationToken cancellationToken)
		{
			m_parameter = parameter;
			m_cancellationToken = cancellationToken;
			// "idx:subindex `parameter description`"
			Name = parameter.Index.ToString("X4", CultureInfo.InvariantCulture) +
				":" + 
				parameter.SubIndex.ToString("X2", CultureInfo.InvariantCulture) +
				" " + 
				parameter.Description;
		}

		public override string Name { get; }
		public override IEnumerable<IRefresher> NestedRefreshers => Enumerable.Empty<IRefresher>();
		public override bool IsHalted => m_cancellationToken.IsCancellationRequested;

		protected override void InternalRefresh(bool full)
		{
			// Parsed as IsHalted || (!full && !HasValueWatchers).
			if (IsHalted || !full && !m_parameter.HasValueWatchers)
			{
				return;
			}

			try
			{
				m_parameter.Refresh();
				++RefreshItemCount;
			}
			catch (Exception e)
			{
				// The log shows the index in decimal, while Name shows it in hex.
				TekLogger.LogError($"Refresh of ECat parameter {m_parameter.Index.ToString(CultureInfo.InvariantCulture)} threw {e.GetType().Name}. " +
                                  $"Exception message: {e.Message}.");
				throw;
			}
		}
	}
}
