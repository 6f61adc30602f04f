/*
 * One labelled report entry with a value and advanced info; Items nests further entries, forming a
 * tree.
 */
using System.Collections.Generic;

namespace Syraren.Applications.ClearView.ViewModel.Report
{
    public interface IReportItem
    {
        string Label { get; }
        string Value { get; }
        string AdvancedInfo { get; }
        IList<IReportItem> Items { get; }
    }
}
