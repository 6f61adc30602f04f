/*
 * Holds two user choices about mechanical travel, whether rotation is limited and which directions
 * are allowed, with change notification through SetProperty. Choosing unlimited rotation also
 * switches the direction style to bidirectional. Dispose only calls the base.
 */
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Tuning.AutoTune
{
	public class MechanicalLimitsVM : ObservableObject, IRebindToActiveNode
	{
		RotationLimitation m_rotationLimited;
		DirectionLimitation m_directionLimitStyle;

		internal MechanicalLimitsVM()
		{

		}

		public RotationLimitation RotationLimited
		{
			get {
				return m_rotationLimited;
			}

			set
			{
				// The direction is forced only when SetProperty reports a change, so setting
				// Unlimited again keeps a later direction choice.
				if( SetProperty(ref m_rotationLimited, value) &&
					m_rotationLimited == RotationLimitation.Unlimited )
				{
					//Assume that users want bidirectional movements if they're doing unlimited travel
					DirectionLimitStyle = DirectionLimitation.Bidirectional;
				}
			}
		}

		public DirectionLimitation DirectionLimitStyle
		{
			get {
				return m_directionLimitStyle;
			}

			set
			{
				SetProperty(ref m_directionLimitStyle, value);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			base.Dispose(disposing);
		}
	}
}
