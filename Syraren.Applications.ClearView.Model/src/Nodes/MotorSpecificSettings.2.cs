/*
 * Holds one motor's persisted motion settings and scope settings. The constructor and each
 * ApplyDefaults call create new default instances of both, so both properties start non-null.
 * Replacing either group through its property goes through the base class's SetProperty.
 */
using System.Diagnostics.CodeAnalysis;
using Syraren.Applications.ClearView.Model.Nodes.Commands;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Persistence;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.Model.Nodes
{
    /// <summary>
    ///     A collection of all driver-specific settings which should be persisted in the app configuration file.
    /// </summary>
    public class MotorSpecificSettings : ObservableObject, ISerializable
    {
        #region Constructor

        public MotorSpecificSettings()
        {
            // Calling ApplyDefaults here gives both backing fields a value before the object is
            // used.
            ApplyDefaults();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// These attributes tell nullable analysis that both fields are set here, so the
        /// constructor can rely on this call alone to initialize them.
        /// </summary>
        [MemberNotNull(nameof(m_persistedMotionSettings))]
        [MemberNotNull(nameof(m_scopeSettings))]
        public void ApplyDefaults()
        {
            // Writes the fields directly rather than through the property setters, so SetProperty
            // is not called for these assignments.
            m_persistedMotionSettings = new PersistedMotionSettings();
            m_scopeSettings = new ScopeSettings();
        }

        #endregion Public Methods

        #region Public Properties

        private PersistedMotionSettings m_persistedMotionSettings;
        public PersistedMotionSettings MotionSettings
        {
            get { return m_persistedMotionSettings; }
            set { SetProperty(ref m_persistedMotionSettings, value); }
        }

        private ScopeSettings m_scopeSettings;
        public ScopeSettings ScopeSettings
        {
            get { return m_scopeSettings; }
            set { SetProperty(ref m_scopeSettings, value); }
        }

        #endregion Public Properties
    }
}
