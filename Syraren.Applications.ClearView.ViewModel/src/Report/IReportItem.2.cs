/*
 * A labelled report entry with a value and extra detail text. Its Items list holds child entries
 * of the same type, so items nest into a tree of any depth.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Syraren.Applications.ClearView.ViewModel.Report {

	public interface IReportItem {
		[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
		string Label { get; }

		[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
		string Value { get; }

		[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "<Pending>")]
		string AdvancedInfo { get; }

		IList<IReportItem> Items { get; }
	}
}
