/*
 * Holds a list of saved window placements plus a flag for the scope window; the constructor starts
 * the list empty.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel.Settings
{
    public class WindowLocationSettings : ObservableObject, ISerializable
    {
        public WindowLocationSettings()
        {
            ApplyDefaults();
        }

        [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(m_windowLocations))]
        public void ApplyDefaults()
        {
            m_windowLocations = new List<WindowPreferences>();
        }

        #region ISettings Properties

        public IList<WindowPreferences> WindowLocations { get => m_windowLocations; set => SetProperty(ref m_windowLocations, value); }

        /// <summary>
        /// This is a plain auto-property, so unlike WindowLocations it raises no PropertyChanged
        /// when set.
        /// </summary>
        public bool ScopeWindowOpen { get; set; }
        #endregion

        private IList<WindowPreferences> m_windowLocations;
    }
}
