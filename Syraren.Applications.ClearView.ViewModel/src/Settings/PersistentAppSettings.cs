/*
 * Holds the user's persistent preferences as one observable object: unit style, the selected
 * parameter key, the last tech-support command and view mode, numbered multi-command descriptions
 * and commands, port, sound and report settings, per-motor settings, and a selected index and
 * sub-index. The constructor runs ApplyDefaults, which fills every field, so no reference-typed
 * member is null after construction. Each property setter goes through SetProperty, which stores
 * the value and raises PropertyChanged only when the new value differs from the old one. Bound
 * views therefore refresh when a value is replaced, but not when something changes inside a
 * dictionary or settings object the getter returned.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Applications.ClearView.Model.Ports;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Sounds;
using Syraren.Applications.ClearView.ViewModel.Units;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.ViewModel.Settings
{
    public class PersistentAppSettings : ObservableObject, ISerializable
    {
        public PersistentAppSettings()
        {
            ApplyDefaults();
        }

        /// <summary>
        /// Resets every field by writing the backing fields directly, so unlike the setters it
        /// raises no PropertyChanged and a bound view will not see the reset. The MemberNotNull
        /// list tells nullable analysis that every reference field is set here, which lets the
        /// constructor pass without null warnings. A new reference field must be both listed and
        /// assigned here; the two enum fields are not listed because they cannot be null.
        /// </summary>
        [MemberNotNull(nameof(m_additionalOptions), nameof(m_portSettings), nameof(m_paramBrowserParamKeySelected), nameof(m_techSupportUseStatusAccum), 
                       nameof(m_techSupportLastCommandToolCmd), nameof(m_multiCommandToolDescs), nameof(m_multiCommandToolCmds),
                       nameof(m_motorSpecificSettingsDict), nameof(m_soundSettings), nameof(m_configReportSettings), nameof(m_assemblyReportSettings))]
        public void ApplyDefaults()
        {
            m_additionalOptions = string.Empty;
            m_unitDisplayStyle = UnitStyle.Rpm;
            m_paramBrowserParamKeySelected = string.Empty;
            m_techSupportLastCommandToolCmd = string.Empty;
            // The description and command dictionaries are independent objects, and nothing here
            // keeps their keys in step, so a key may exist in one and not the other.
            m_multiCommandToolDescs = new Dictionary<uint, string>(); 
            m_multiCommandToolCmds = new Dictionary<uint, string>();
            m_techSupportViewMode = ParamViewMode.Application;
            m_portSettings = new PortSettings();
            m_techSupportUseStatusAccum = true;
            // Only the outer level is created here; whoever adds the first entry for an outer
            // string key must also create the inner int-keyed dictionary.
            m_motorSpecificSettingsDict = new Dictionary<string, IDictionary<int, MotorSpecificSettings>>();
            m_configReportSettings = new ConfigReportSettings();
            // This is a separate ConfigReportSettings instance from the config report one, so
            // changing assembly report options leaves config report options untouched.
            m_assemblyReportSettings = new ConfigReportSettings();
            m_soundSettings = new SoundSettings();
            m_p402IndexSelected = 0;
            m_p402SubIndexSelected = 0;
        }

        /// <summary>
        /// True only when AdditionalOptions is exactly this text: the ordinal comparison is
        /// case-sensitive and does no trimming, so different casing or a trailing space gives
        /// false.
        /// </summary>
        internal bool SoftwareDeveloper() => AdditionalOptions.Equals("SWdev", System.StringComparison.Ordinal);
        /// <summary>
        /// Uses the same exact-match rule as SoftwareDeveloper against a different value, so the
        /// two can never both be true.
        /// </summary>
        internal bool SalesMode() => AdditionalOptions.Equals("tekSales", System.StringComparison.Ordinal);

        #region ISettings Properties
        public string AdditionalOptions { get => m_additionalOptions;
            set => SetProperty(ref m_additionalOptions, value);
        }
        public UnitStyle UnitDisplayStyle { get => m_unitDisplayStyle; set => SetProperty(ref m_unitDisplayStyle, value); }

        public string ParamKeySelected { get => m_paramBrowserParamKeySelected;
            set => SetProperty(ref m_paramBrowserParamKeySelected, value); }
        
        public ParamViewMode TechSupportViewMode { get => m_techSupportViewMode;
            set => SetProperty(ref m_techSupportViewMode, value); }

        public string TechSupportLastCommandToolCmd { get => m_techSupportLastCommandToolCmd;
            set => SetProperty(ref m_techSupportLastCommandToolCmd, value); }

        /// <summary>
        /// Assigning a new dictionary raises PropertyChanged; adding or removing entries in the
        /// existing one does not.
        /// </summary>
        public IDictionary<uint, string> MultiCommandToolDescs { get => m_multiCommandToolDescs;
            set => SetProperty(ref m_multiCommandToolDescs, value); }

        public IDictionary<uint, string> MultiCommandToolCmds { get => m_multiCommandToolCmds;
            set => SetProperty(ref m_multiCommandToolCmds, value); }

        public PortSettings PortSettings { get => m_portSettings; set => SetProperty(ref m_portSettings, value); }

        public SoundSettings SoundSettings { get => m_soundSettings; set => SetProperty(ref m_soundSettings, value); }

        public IDictionary<string, IDictionary<int, MotorSpecificSettings>> MotorSpecificSettings {
            get => m_motorSpecificSettingsDict; set => SetProperty(ref m_motorSpecificSettingsDict, value); }

        public ConfigReportSettings ConfigReportSettings { get => m_configReportSettings; set => SetProperty(ref m_configReportSettings, value); }
        public ConfigReportSettings AssemblyReportSettings { get => m_assemblyReportSettings; set => SetProperty(ref m_assemblyReportSettings, value); }

        public bool TechSupportUseStatusAccum { get => m_techSupportUseStatusAccum;
            set => SetProperty(ref m_techSupportUseStatusAccum, value); }

        public uint P402IndexSelected { get => m_p402IndexSelected;
            set => SetProperty(ref m_p402IndexSelected, value); }

        public uint P402SubIndexSelected { get => m_p402SubIndexSelected;
            set => SetProperty(ref m_p402SubIndexSelected, value); }
        #endregion


        #region Private Members
        private string m_additionalOptions;
        private UnitStyle m_unitDisplayStyle;
        private string m_paramBrowserParamKeySelected;
        private PortSettings m_portSettings;

        // Technical Support Related
        private bool m_techSupportUseStatusAccum;
        private string m_techSupportLastCommandToolCmd;
        private ParamViewMode m_techSupportViewMode;
        private IDictionary<uint, string> m_multiCommandToolDescs;
        private IDictionary<uint, string> m_multiCommandToolCmds;
        private IDictionary<string, IDictionary<int, MotorSpecificSettings>> m_motorSpecificSettingsDict;
        private ConfigReportSettings m_configReportSettings;
        private ConfigReportSettings m_assemblyReportSettings;
        private SoundSettings m_soundSettings;
        private uint m_p402IndexSelected;
        private uint m_p402SubIndexSelected;
        #endregion
    }
}
