/*
 * Parameter name styles; DisplayLong is 0 and so the default value, followed by DisplayShort and
 * ConfigReport.
 */
namespace Syraren.Applications.ClearView.ViewModel.Parameter;

public enum ParamNameFormat
{
    DisplayLong,
    DisplayShort,
    ConfigReport
}
