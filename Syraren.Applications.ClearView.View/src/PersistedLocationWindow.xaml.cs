/*
 * Base window that restores its position and size from the application's stored list, keyed by the
 * concrete class name, and writes them back on closing. A found entry first has SizeToFit and
 * MoveIntoView called on it before its bounds are applied. With no entry, a new one is made from
 * the current bounds and added to the list. A type named "ScopeWindow" is first given 1280 by 825.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Syraren.Applications.ClearView.ViewModel;
using Syraren.Applications.ClearView.ViewModel.Settings;

namespace Syraren.Applications.ClearView.View
{
	public abstract class PersistedLocationWindow : Window
	{
		private readonly WindowPreferences m_locationSettings;

		public PersistedLocationWindow()
		{
			var windowName = GetType().Name;
			var locations = App.Instance.WindowLocations;

			// When several entries share the name, the first one is used.
			if (locations.WindowLocations.Any(x => x.FormName.Equals(windowName)))
			{
				//Load window locations and move on
				m_locationSettings = locations.WindowLocations.First(x => x.FormName.Equals(windowName));
				m_locationSettings.SizeToFit();
				m_locationSettings.MoveIntoView();

				Top = m_locationSettings.WindowTop;
				Left = m_locationSettings.WindowLeft;
				Height = m_locationSettings.WindowHeight;
				Width = m_locationSettings.WindowWidth;
			}
			else
			{
				//Add a preference since one doesn't exist
				if (windowName.Equals("ScopeWindow"))
				{
					Width = 1280;
					Height = 825;
				}

				m_locationSettings = new WindowPreferences(windowName, Top, Left, Height, Width);
				locations.WindowLocations.Add(m_locationSettings);
			}

			Closing += SaveWindowLocations;
		}

		private void SaveWindowLocations(object sender, CancelEventArgs e)
		{
			// Closing while maximized leaves the stored bounds as they were.
			if (WindowState != WindowState.Maximized)
			{
				m_locationSettings.WindowTop = Top;
				m_locationSettings.WindowLeft = Left;
				m_locationSettings.WindowHeight = Height;
				m_locationSettings.WindowWidth = Width;
			}

			// The handler removes itself after one run.
			Closing -= SaveWindowLocations;
		}
	}
}
