/*
 * One labelled entry of a report: a label, its value as text and optional advanced information.
 * Items holds child entries, so an entry can head a group of further entries.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel.Report
{
    public class ReportItem : IReportItem
    {
        public ReportItem(string label, string value, string advancedInfo = "")
        {
            Label = label;
            Value = value;
            AdvancedInfo = advancedInfo;
        }

        public string Label { get; }
        public string Value { get; }
        public string AdvancedInfo { get; }
        public IList<IReportItem> Items { get; } = new List<IReportItem>();
    }
}
