/*
 * Stores the remembered window positions and whether the scope window was open, as an observable,
 * serializable settings object. The list starts empty on construction and again whenever
 * ApplyDefaults runs.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel.Settings
{
    public class WindowLocationSettings : ObservableObject, ISerializable
    {
        private IList<WindowPreferences> m_windowLocations;

        public WindowLocationSettings()
        {
            ApplyDefaults();
        }

        [MemberNotNull(nameof(m_windowLocations))]
        public void ApplyDefaults()
        {
            // This assigns the field directly rather than through SetProperty, so resetting to
            // defaults raises no change notification.
            m_windowLocations = new List<WindowPreferences>();
        }

        public IList<WindowPreferences> WindowLocations
        {
            get => m_windowLocations;
            set => SetProperty(ref m_windowLocations, value);
        }

        public bool ScopeWindowOpen { get; set; }
    }
}
