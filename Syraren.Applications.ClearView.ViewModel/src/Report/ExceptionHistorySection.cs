/*
 * The exception history section of a report: a title, a note line, the current errors in
 * ReportItems and the older (hidden) errors in OldErrors.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel.Report
{
    public class ExceptionHistorySection : ReportSection, IExceptionHistorySection
    {
        public ExceptionHistorySection(string title, string note)
            : base(title)
        {
            Note = note;
        }

        public string Note { get; }
        public IList<IReportItem> OldErrors { get; } = new List<IReportItem>();
    }
}
