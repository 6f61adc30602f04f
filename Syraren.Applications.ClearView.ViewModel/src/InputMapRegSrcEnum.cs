/*
 * Source for an input map register: none, input A or input B.
 */
namespace Syraren.Applications.ClearView.ViewModel {

	public enum InputMapRegSrcEnum {
		None,
		InputA,
		InputB
	}
}
