/*
 * Holds the user's answers on whether motion is rotation limited and in which directions, for the
 * node types listed in AllowedNodes; choosing the default rotation value forces bidirectional
 * direction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
	public class MechanicalLimitsVM : ObservableObject, IRebindToActiveNode, System.IDisposable
	{
		internal MechanicalLimitsVM()
		{
		}

		#region Public Properties

		/// <summary>
		/// Get the node ids allowed for this sub view
		/// </summary>
		public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>() { cliNodeIds.NODEID_CS, cliNodeIds.NODEID_EC, cliNodeIds.NODEID_IP, cliNodeIds.NODEID_IP_NATIVE };

		private RotationLimitation m_rotationLimited;
		/// <summary>
		/// Determines if the motor is rotation limited
		/// </summary>
		public RotationLimitation RotationLimited
		{
			get => m_rotationLimited;
			set
			{
				// SetProperty returns true only on an actual change, so reassigning the same value
				// leaves DirectionLimitStyle alone; the forced value raises its own notification
				// through the DirectionLimitStyle setter.
				if (SetProperty(ref m_rotationLimited, value))
				{
					// If not rotation limited, force bidirectional movement
					if (m_rotationLimited == default(RotationLimitation))
						DirectionLimitStyle = DirectionLimitation.Bidirectional;
				}
			}
		}

		private DirectionLimitation m_directionLimitStyle;
		/// <summary>
		/// Determines if the rotation limit is bidirectional
		/// </summary>
		public DirectionLimitation DirectionLimitStyle
		{
			get => m_directionLimitStyle;
			set => SetProperty(ref m_directionLimitStyle, value);
		}
		#endregion

		#region Disposable

		private bool m_disposed;
		/// <summary>
		/// Holds no resources or subscriptions, so disposal only records that it happened.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				m_disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
