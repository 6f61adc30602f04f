/*
 * A report item that also carries an EC index and sub-index.
 */
namespace Syraren.Applications.ClearView.ViewModel.Report {

    public interface IEcReportItem : IReportItem {
        uint Index { get; }
        uint SubIndex { get; }
    }
}
