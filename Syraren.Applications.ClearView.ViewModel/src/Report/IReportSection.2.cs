/*
 * A titled report section holding a list of report items, each of which may nest further items.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.ViewModel.Report {

	public interface IReportSection {
		[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
		string Title { get; }

		IList<IReportItem> ReportItems { get; }
	}
}
