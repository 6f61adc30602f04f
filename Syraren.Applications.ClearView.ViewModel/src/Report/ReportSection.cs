/*
 * A titled section of a report holding its list of report items.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel.Report
{
    public class ReportSection : IReportSection
    {
        public ReportSection(string title)
        {
            Title = title;
        }

        public string Title { get; }
        public IList<IReportItem> ReportItems { get; } = new List<IReportItem>();
    }
}
