/*
 * Offers two choices, Close and Open.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum CloseOptions {
		Close,
		Open
	}
}
