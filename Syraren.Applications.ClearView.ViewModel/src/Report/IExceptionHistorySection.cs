/*
 * A report section that adds a note and a separate list of old errors alongside its report items.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel.Report
{
    public interface IExceptionHistorySection : IReportSection
    {
        string Note { get; }
        IList<IReportItem> OldErrors { get; }
        IList<IReportItem> ReportItems { get; }
    }
}
