/*
 * Holds per-motor motion and scope settings as observable, persistable properties, with both
 * always non-null after construction.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.MotionGen;
using Syraren.Applications.ClearView.Model.Nodes.Scope;
using Syraren.Utilities.Persistence;

namespace Syraren.Applications.ClearView.Model.Nodes
{
	/// <summary>
	/// Handles per-motor settings that are not intrinsic to the node.
	/// </summary>
	public class MotorSpecificSettings : ObservableObject, ISerializable
	{
		public MotorSpecificSettings()
		{
			ApplyDefaults();
		}

		/// <summary>
		/// The attribute tells the compiler that both fields are set, which lets the constructor
		/// satisfy nullable checks by calling this method. It assigns the fields directly, so no
		/// property-change notification is raised.
		/// </summary>
		[MemberNotNull(nameof(m_persistedMotionSettings), nameof(m_scopeSettings))]
		public void ApplyDefaults()
		{
			m_persistedMotionSettings = new PersistedMotionSettings();
			m_scopeSettings = new ScopeSettings();
		}

		/// <summary>
		/// Retains motion generator settings that were manually input the last time the associated motor was selected.
		/// </summary>
		public PersistedMotionSettings MotionSettings
		{
			get => m_persistedMotionSettings;
			// SetProperty raises a change notification only when the new value differs from the
			// current one.
			set => SetProperty(ref m_persistedMotionSettings, value);
		}
		private PersistedMotionSettings m_persistedMotionSettings;

		/// <summary>
		/// Settings of the scope associated with the node.
		/// </summary>
		public ScopeSettings ScopeSettings
		{
			get => m_scopeSettings;
			set => SetProperty(ref m_scopeSettings, value);
		}
		private ScopeSettings m_scopeSettings;
	}
}
