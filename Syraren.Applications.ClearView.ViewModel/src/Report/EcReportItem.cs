/*
 * A report entry for one EtherCAT object-dictionary entry, carrying its index and sub-index beside
 * the label and value.
 */
namespace Syraren.Applications.ClearView.ViewModel.Report
{
    public class EcReportItem : ReportItem, IEcReportItem
    {
        public EcReportItem(string label, string value, uint index, uint subIndex)
            : base(label, value)
        {
            Index = index;
            SubIndex = subIndex;
        }

        public uint Index { get; }
        public uint SubIndex { get; }
    }
}
