/*
 * A RadioButton that adds two dependency properties for its template to use: BaseColor, a brush
 * that defaults to black, and InErrorState, a flag that defaults to false. The class itself has no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Makes a super cool outline when the radiobutton is checked, and a sweet error
	/// outline when the radio button is in an error state.
	///
	/// Also has a super cool active background color for fun.
	/// </summary>
	///
	public class RadioOutline : RadioButton
	{
		// Used only to do the "active" background color fill.
		public static readonly DependencyProperty BaseColorProperty = DependencyProperty.Register("BaseColor", typeof(Brush),
			typeof(RadioOutline), new PropertyMetadata(Brushes.Black));

		public Brush BaseColor
		{
			get { return (Brush) GetValue(BaseColorProperty); }
			set { SetValue(BaseColorProperty, value); }
		}

		public static readonly DependencyProperty InErrorStateProperty = DependencyProperty.Register("InErrorState", typeof(bool),
			typeof(RadioOutline), new PropertyMetadata(false));

		/// <summary>
		/// InErrorState defaults to false and is only stored here, so whatever sets it decides when
		/// the control shows as being in error.
		/// </summary>
		public bool InErrorState
		{
			get { return (bool) GetValue(InErrorStateProperty); }
			set { SetValue(InErrorStateProperty, value); }
		}
	}
}
