/*
 * A titled section holding a list of report items.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel.Report
{
    public interface IReportSection
    {
        string Title { get; }
        IList<IReportItem> ReportItems { get; }
    }
}
