/*
 * A report entry whose value is a multi-line display picture rather than a single value; the
 * report writer prints its value on the lines after the label.
 */
namespace Syraren.Applications.ClearView.ViewModel.Report
{
    public class DisplayReportItem : ReportItem
    {
        public DisplayReportItem(string label, string value)
            : base(label, value)
        {
        }
    }
}
