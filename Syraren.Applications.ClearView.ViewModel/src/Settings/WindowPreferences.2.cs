/*
 * Keeps a window's saved top, left, height and width as observable properties, and implements
 * ISerializable so the placement can be stored; NaN in all four means there is no saved placement.
 * Call SizeToFit before MoveIntoView, because MoveIntoView uses the height and width to decide how
 * far to pull the window back onto the virtual screen.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel.Settings {
	public class WindowPreferences : ObservableObject, ISerializable {
		private string m_formName;
		private double m_windowTop;
		private double m_windowLeft;
		private double m_windowHeight;
		private double m_windowWidth;

		/* The platform's default window size constitutes no window preferences being
		 * loaded or saved. */
		public WindowPreferences() {
			ApplyDefaults();
		}

		/// <summary>
		/// Assigns the fields directly, so constructing an instance raises no property change
		/// notifications.
		/// </summary>
		public WindowPreferences(string name, double top, double left, double height, double width) {
			m_formName = name;
			m_windowTop = top;
			m_windowLeft = left;
			m_windowHeight = height;
			m_windowWidth = width;
		}

		[MemberNotNull(nameof(m_formName))]
		public void ApplyDefaults() {
			FormName = string.Empty;
			WindowTop = double.NaN;
			WindowLeft = double.NaN;
			WindowHeight = double.NaN;
			WindowWidth = double.NaN;
		}

		/// <summary>
		/// Caps the size at the virtual screen size by writing the fields, so no notification is
		/// raised; a NaN size fails both tests and is kept.
		/// </summary>
		public void SizeToFit() {
			if(m_windowHeight >
				SystemParameters.VirtualScreenHeight) {
				m_windowHeight =
					SystemParameters.VirtualScreenHeight;
			}

			if(m_windowWidth >
				SystemParameters.VirtualScreenWidth) {
				m_windowWidth =
					SystemParameters.VirtualScreenWidth;
			}
		}

		/// <summary>
		/// Moves the window back when more than half of it lies past the bottom or right edge, then
		/// clamps top and left at zero. The clamp runs last so a window larger than the screen
		/// lands at the edge. Example: screen height 1080, height 600 and top 900 give 900 + 300
		/// &gt; 1080, so top becomes 480.
		/// </summary>
		public void MoveIntoView() {
			if(m_windowTop + (m_windowHeight / 2) >
				SystemParameters.VirtualScreenHeight) {
				m_windowTop =
					SystemParameters.VirtualScreenHeight - m_windowHeight;
			}

			if(m_windowLeft + (m_windowWidth / 2) >
				SystemParameters.VirtualScreenWidth) {
				m_windowLeft =
					SystemParameters.VirtualScreenWidth - m_windowWidth;
			}

			if(m_windowTop < 0) {
				m_windowTop = 0;
			}

			if(m_windowLeft < 0) {
				m_windowLeft = 0;
			}
		}

		public string FormName {
			get => m_formName;

			[MemberNotNull(nameof(m_formName))]
			set => SetProperty(ref m_formName, value);
		}

		public double WindowTop {
			get => m_windowTop;
			set => SetProperty(ref m_windowTop, value);
		}

		public double WindowLeft {
			get => m_windowLeft;
			set => SetProperty(ref m_windowLeft, value);
		}

		public double WindowHeight {
			get => m_windowHeight;
			set => SetProperty(ref m_windowHeight, value);
		}

		public double WindowWidth {
			get => m_windowWidth;
			set => SetProperty(ref m_windowWidth, value);
		}
	}
}
