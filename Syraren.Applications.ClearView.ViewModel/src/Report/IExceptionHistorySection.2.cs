/*
 * A report section that adds a note and a separate list of older errors alongside its report
 * items.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.ViewModel.Report {

	public interface IExceptionHistorySection : IReportSection {
		[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
		string Note { get; }

		IList<IReportItem> OldErrors { get; }
		IList<IReportItem> ReportItems { get; }
	}
}
