/*
 * Gives each derived window a saved position and size, keyed by its type name without regard to
 * case, in the shared App.Instance.WindowLocations list. On construction, stored bounds are fitted
 * to the screen and applied; otherwise a new entry is added. On closing, the current bounds are
 * written back into that same entry.
 */
namespace Syraren.Applications.ClearView.View
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using Syraren.Applications.ClearView.ViewModel;
	using Syraren.Applications.ClearView.ViewModel.Settings;

	/// <summary>
	/// A window that automatically tracks and moves its position on start/shutdown.
	/// </summary>
	public abstract class PersistedLocationWindow : Window
	{
		private readonly WindowPreferences m_locationSettings;

		public PersistedLocationWindow()
		{
			string windowName = GetType().Name;

			var allLoc = App.Instance.WindowLocations;

			// The lookup is by runtime type name, so every window of one derived type shares a
			// single entry.
			if (allLoc.WindowLocations.Any(x => x.FormName.Equals(windowName, StringComparison.OrdinalIgnoreCase)))
			{
				// Use the stored location
				m_locationSettings = allLoc.WindowLocations.First(
				        x => x.FormName.Equals(windowName, StringComparison.OrdinalIgnoreCase)
				    );

				// Make sure it fits within the screen.
				m_locationSettings.SizeToFit();
				m_locationSettings.MoveIntoView();
				// update window.
				this.Top = m_locationSettings.WindowTop;
				this.Left = m_locationSettings.WindowLeft;
				this.Height = m_locationSettings.WindowHeight;
				this.Width = m_locationSettings.WindowWidth;
			}
			else
			{
				// Only ScopeWindow gets a starting size (1280 by 825) before its first entry is
				// recorded.
				if (windowName.Equals("ScopeWindow", StringComparison.OrdinalIgnoreCase))
				{
					Width = 1280;
					Height = 825;
				}
				// Create new window preferences for this Window.
				m_locationSettings = new WindowPreferences(windowName, Top, Left, Height, Width);
				// Adding the entry here means the next window of this type takes the stored
				// branch.
				allLoc.WindowLocations.Add(m_locationSettings);
			}

			this.Closing += Window_Closing;
		}
		
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Save the location for this window before exiting.
			if (this.WindowState != WindowState.Minimized)
			{
				// The copy is skipped while the window is minimized, so the entry keeps the last
				// values saved.
				m_locationSettings.WindowTop = this.Top;
				m_locationSettings.WindowLeft = this.Left;
				m_locationSettings.WindowHeight = this.Height;
				m_locationSettings.WindowWidth = this.Width;
			}
			// Detaching the handler stops the bounds from being written again for this instance.
			this.Closing -= Window_Closing;
		}
	}
}
