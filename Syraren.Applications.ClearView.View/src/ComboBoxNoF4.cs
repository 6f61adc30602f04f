using System.Windows.Controls;
using System.Windows.Input;

namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Implements a combo box that ignores the F4 key menu action.
	/// </summary>
	public class ComboBoxNoF4 : ComboBox
	{
		protected override void OnKeyDown(KeyEventArgs e)
		{
			//Block F4 non-modified, or ctrl-F4 (F4 with only a control modifier).
			if (e.Key != Key.F4 || e.KeyboardDevice.Modifiers != ModifierKeys.None && e.KeyboardDevice.Modifiers != ModifierKeys.Control)
				base.OnKeyDown(e);
        }
	}
}
