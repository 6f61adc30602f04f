/*
 * A report item that also carries a uint index and sub-index.
 */
using System;

namespace Syraren.Applications.ClearView.ViewModel.Report
{
    public interface IEcReportItem : IReportItem
    {
        uint Index { get; }
        uint SubIndex { get; }
    }
}
