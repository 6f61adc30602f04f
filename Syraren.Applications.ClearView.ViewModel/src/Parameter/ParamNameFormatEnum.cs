/*
 * Parameter name formats: long, short, or the form used in config reports.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter {
    public enum ParamNameFormatEnum {
        Long,
        Short,
        ConfigReport,
    }
}
