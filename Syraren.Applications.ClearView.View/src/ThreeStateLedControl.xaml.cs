/*
 * An indicator light with an integer State and three brushes: OnColor (red by default), OffColor
 * (black) and MiddleColor (yellow). The class only registers these dependency properties and loads
 * its XAML, so any setter or binding can change the colors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for ThreeStateLedControl.xaml
	/// </summary>
	public partial class ThreeStateLedControl
	{
		/// <summary>
		/// State defaults to 0 and has no coercion or validation here, so any integer is accepted.
		/// </summary>
		public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(int), typeof(ThreeStateLedControl), new PropertyMetadata(0));

		public int State
		{
			get { return (int) GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		public static readonly DependencyProperty OnColorProperty = DependencyProperty.Register("OnColor", typeof(Brush), typeof(ThreeStateLedControl), new PropertyMetadata(Brushes.Red));

		public Brush OnColor
		{
			get { return (Brush) GetValue(OnColorProperty); }
			set { SetValue(OnColorProperty, value); }
		}

		public static readonly DependencyProperty OffColorProperty = DependencyProperty.Register("OffColor", typeof(Brush), typeof(ThreeStateLedControl), new PropertyMetadata(Brushes.Black));

		public Brush OffColor
		{
			get { return (Brush) GetValue(OffColorProperty); }
			set { SetValue(OffColorProperty, value); }
		}

		public static readonly DependencyProperty MiddleColorProperty = DependencyProperty.Register("MiddleColor", typeof(Brush), typeof(ThreeStateLedControl), new PropertyMetadata(Brushes.Yellow));

		public Brush MiddleColor
		{
			get { return (Brush) GetValue(MiddleColorProperty); }
			set { SetValue(MiddleColorProperty, value); }
		}

		public ThreeStateLedControl()
		{
			InitializeComponent();
		}
	}
}
