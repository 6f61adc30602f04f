/*
 * Two choices, with Close fixed at 0 and Open at 1.
 */
namespace Syraren.Applications.ClearView.ViewModel;

public enum CloseOptions
{
	Close = 0,
	Open = 1
}
