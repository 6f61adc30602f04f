/*
 * Lays out a label and an editing element in two star-sized grid columns whose widths come from
 * LabelRatio, and can swap which column holds the label. The LabelRatio callback clamps the ratio
 * and recomputes both widths, raising PropertyChanged by hand because the widths are plain
 * properties. The column swap happens once, on first load.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Utilities.MvvmToolKit.Controls;


namespace Syraren.Applications.ClearView.View
{
	/// <summary>
	/// Interaction logic for ParamEditableControl.xaml
	/// </summary>
	public partial class ParamEditableControl : INotifyPropertyChanged
	{
		private const float MIN_COL_SIZE = 0.1f;
		private const float MAX_COL_SIZE = 0.9f;
		private const int COL_LEFT_INDEX = 0;
		private const int COL_RIGHT_INDEX = 1;

		public static readonly DependencyProperty LabelRatioProperty = DependencyProperty.Register("LabelRatio", typeof(float), typeof(ParamEditableControl), new UIPropertyMetadata(LabelRatioProperty_PropertyChanged));

		public static readonly DependencyProperty LabelFirstProperty = DependencyProperty.Register("LabelFirst", typeof(bool), typeof(ParamEditableControl), new UIPropertyMetadata(null));

		public float LabelRatio
		{
			get { return (float) GetValue(LabelRatioProperty); }
			set { SetValue(LabelRatioProperty, value); }
		}

		public ParamEditableControl()
		{
			// This is set before InitializeComponent, so the callback has already produced 0.6*
			// for the right column and 0.4* for the left when the XAML is built.
			LabelRatio = 0.6f;
			LabelFirst = false;
			InitializeComponent();
			Loaded += ParamEditableControl_Loaded;
		}

		private void ParamEditableControl_Loaded(object sender, RoutedEventArgs e)
		{
			// This is a one-shot handler: LabelFirst is read only here, so changing it after load
			// does not move the label.
			Loaded -= ParamEditableControl_Loaded;
			UpdateUiElements();
		}

		public GridLength ColLeftSize { get; private set; }
		public GridLength ColRightSize { get; private set; }

		private void UpdateUiElements()
		{
			ElementControl.SetValue(Grid.ColumnProperty, LabelFirst ? COL_RIGHT_INDEX : COL_LEFT_INDEX);
			ElementLabel.SetValue(Grid.ColumnProperty, LabelFirst ? COL_LEFT_INDEX : COL_RIGHT_INDEX);
		}

		public static void LabelRatioProperty_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var me = (ParamEditableControl) d;
			// An out-of-range value is written back clamped, which re-enters this callback with
			// the legal value and computes the widths there; for example, 1.2 becomes 0.9, giving
			// the right column 0.9* and the left 0.1*.
			var newVal = System.Math.Clamp((float) e.NewValue, MIN_COL_SIZE, MAX_COL_SIZE);
			if (newVal != (float) e.NewValue)
			{
				me.LabelRatio = newVal;
				return;
			}
			// The ratio always goes to the right column, so it is the label's share when
			// LabelFirst is false and the element's share when it is true.
			me.ColRightSize = new GridLength(newVal, GridUnitType.Star);
			me.OnPropertyChanged("ColRightSize");
			me.ColLeftSize = new GridLength(1 - newVal, GridUnitType.Star);
			me.OnPropertyChanged("ColLeftSize");
		}

		public bool LabelFirst
		{
			get { return (bool) GetValue(LabelFirstProperty); }
			set { SetValue(LabelFirstProperty, value); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string info)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
		}
	}
}
