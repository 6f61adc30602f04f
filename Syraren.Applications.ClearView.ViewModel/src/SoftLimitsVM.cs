/*
 * Backs the software-limits dialog. Edits go to shadow copies of the two limit positions and the
 * limit-mode field, while the live view-models stay bound for display. OK commits the shadows
 * through SaveChanges, and Cancel closes without committing. A change to either limit shadow
 * recomputes the warning text and colour, a change to either limit-mode view-model re-raises both
 * enable flags, and an access-level change re-raises HasFullAccess. Dispose detaches every handler
 * before disposing the view-models, and both commands read as null afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;
using CommunityToolkit.Mvvm.Input;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class SoftLimitsVM : ObservableObject, IRebindToActiveNode
	{
		/// <summary>
		/// Bit 2 of the limit-mode value, with value 4; SoftwareLimitWarningVM uses the same mask.
		/// </summary>
		internal const uint SOFT_LIMITS_MASK = (1u << 2); // Bit 2 for software limits
		private readonly IFieldVM m_limitMode;
		private readonly IFieldShadowVM m_limitModeShadow;
		/// <summary>
		/// Kept so Dispose can detach from the same access-level object the constructor subscribed
		/// to.
		/// </summary>
		private readonly Syraren.Applications.ClearView.Model.Nodes.AccessLevel.INodeAccessLevel m_accessLevel;
		private readonly IRelayCommand m_okCmd;
		private readonly IRelayCommand m_cancelCmd;
		private bool? m_dialogResult;
		private string m_softLimitMessage;
		private string m_softLimitMessageColor;
		private bool m_disposed;
		internal const string SOFT_LIMIT_MSG_NOTE =
			"Note: Your position after homing (after the offset move) will be = 0.";
		internal const string SOFT_LIMIT_MSG_COLOR_NOTE = "Black";
		internal const string SOFT_LIMIT_MSG_WARN =
			"Warning: The home position is outside the area set by the soft limits.";
		internal const string SOFT_LIMIT_MSG_COLOR_WARN = "Red";

		public SoftLimitsVM()
			: this(
				ClearView.Instance.NetworkTree.ActiveNode,
				ParamVMFactory.Instance,
				FieldVMFactory.Instance)
		{
		}

		public SoftLimitsVM(
			INode node,
			IParamVMFactory paramVmFactory,
			IFieldVMFactory fieldVmFactory)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			// SaveChanges runs before DialogResult is set, so the shadows are committed before
			// DialogResult raises its change notification.
			m_okCmd = new RelayCommandWrapper(
				() =>
				{
					SaveChanges();
					DialogResult = true;
				});

			m_cancelCmd = new RelayCommandWrapper(() => { DialogResult = false; });

			(_, SoftLimitPosn1) = paramVmFactory.TryCreate(node, ParameterKeys.SoftLimitPosition1, ParamNameFormat.DisplayLong);
			(_, SoftLimitPosn2) = paramVmFactory.TryCreate(node, ParameterKeys.SoftLimitPosition2, ParamNameFormat.DisplayLong);

			(_, SoftLimitPosn1Shadow) = paramVmFactory.TryCreateShadow(node, ParameterKeys.SoftLimitPosition1, ParamNameFormat.DisplayLong);
			(_, SoftLimitPosn2Shadow) = paramVmFactory.TryCreateShadow(node, ParameterKeys.SoftLimitPosition2, ParamNameFormat.DisplayLong);

			m_limitMode = fieldVmFactory.Create(node, ParameterKeys.ConfigApp, "LimitMode", "Enable Software Limits");
			// The live and the shadow limit-mode view-models share one handler, which re-raises
			// both enable properties whichever one changed.
			m_limitMode.ValueChanged.AddHandler(LimitMode_ValueChanged);

			m_limitModeShadow = fieldVmFactory.CreateShadow(node, ParameterKeys.ConfigApp, "LimitMode", "Enable Software Limits");
			m_limitModeShadow.ValueChanged.AddHandler(LimitMode_ValueChanged);

			// Only the shadow limits drive the message, so it follows the values being edited
			// rather than the live ones.
			SoftLimitPosn1Shadow.ValueChanged.AddHandler(SoftLim_ValueChanged);
			SoftLimitPosn2Shadow.ValueChanged.AddHandler(SoftLim_ValueChanged);

			m_accessLevel = node.NodeAccessLevel;
			m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

			// Sets the message once so it is not null before any limit changes.
			UpdateSoftLimitMessage();
		}

		public IReadOnlyCollection<cliNodeIds> AllowedNodes =>
			new List<cliNodeIds>
			{
				cliNodeIds.NODEID_CP,
				cliNodeIds.NODEID_CS
			};

		private void Node_AccessLevelChanged(object s, EventArgs e)
		{
			OnPropertyChanged(nameof(HasFullAccess));
		}

		/// <summary>
		/// Reads the level on each access; the handler above only raises the notification.
		/// </summary>
		public bool HasFullAccess => m_accessLevel.Current >= cliNodeAccessLevel.FULL;

		public IParameterVM SoftLimitPosn1 { get; }
		public IParameterVM SoftLimitPosn2 { get; }

		public IParamShadowVM SoftLimitPosn1Shadow { get; }
		public IParamShadowVM SoftLimitPosn2Shadow { get; }

		public bool EnableSoftLimitsShadow
		{
			// With no field view-model, the getter falls back to the mask itself, so it reports
			// enabled.
			get => ((m_limitModeShadow?.ValueUInt ?? SOFT_LIMITS_MASK)
				   & SOFT_LIMITS_MASK) != 0;
			set => m_limitModeShadow.ValueUInt = value ? m_limitModeShadow.ValueUInt | SOFT_LIMITS_MASK : m_limitModeShadow.ValueUInt & ~SOFT_LIMITS_MASK;
		}

		public bool EnableSoftLimits
		{
			get => ((m_limitMode?.ValueUInt ?? SOFT_LIMITS_MASK)
				   & SOFT_LIMITS_MASK) != 0;
			set => m_limitMode.ValueUInt = value ? m_limitMode.ValueUInt | SOFT_LIMITS_MASK : m_limitMode.ValueUInt & ~SOFT_LIMITS_MASK;
		}

		private void LimitMode_ValueChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(EnableSoftLimits));
			OnPropertyChanged(nameof(EnableSoftLimitsShadow));
		}

		protected void SoftLim_ValueChanged(object sender, EventArgs args)
		{
			UpdateSoftLimitMessage();
		}

		protected void UpdateSoftLimitMessage()
		{
			//Check whether the home position (0) lies outside the software limits
			bool homeOutsideLimits;

			// The texts carry group separators ("1,000"). A value that is null or not an integer
			// leaves the limit at 0, which takes the note branch.
			int.TryParse(SoftLimitPosn1Shadow?.Value, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var limit1);
			int.TryParse(SoftLimitPosn2Shadow?.Value, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var limit2);

			// Zero lies outside the limits only when both limits are nonzero and on the same side
			// of it. Limits 100 and 500 give the warning, while -100 and 500, or 0 and 500, give
			// the note.
			if (limit1 == 0 || limit2 == 0)
			{
				homeOutsideLimits = false;
			}
			else if ((limit1 > 0) ^ (limit2 > 0)) //ensure they're in the same direction
			{
				homeOutsideLimits = false;
			}
			else
			{
				homeOutsideLimits = true;
			}

			if (homeOutsideLimits)
			{
				SoftLimitMessage = SOFT_LIMIT_MSG_WARN;
				SoftLimitMessageColor = SOFT_LIMIT_MSG_COLOR_WARN;
			}
			else
			{
				SoftLimitMessage = SOFT_LIMIT_MSG_NOTE;
				SoftLimitMessageColor = SOFT_LIMIT_MSG_COLOR_NOTE;
			}
		}

		public string SoftLimitMessage
		{
			get => m_softLimitMessage;
			private set => SetProperty(ref m_softLimitMessage, value);
		}

		public string SoftLimitMessageColor
		{
			get => m_softLimitMessageColor;
			private set => SetProperty(ref m_softLimitMessageColor, value);
		}

		/// <summary>
		/// Calls CommitValue on the three shadows only.
		/// </summary>
		public void SaveChanges()
		{
			m_limitModeShadow.CommitValue();
			SoftLimitPosn1Shadow.CommitValue();
			SoftLimitPosn2Shadow.CommitValue();
		}

		/// <summary>
		/// Both commands read as null after Dispose.
		/// </summary>
		public IRelayCommand OkClick => m_disposed ? null : m_okCmd;

		public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd;

		public bool? DialogResult
		{
			get => m_dialogResult;
			private set => SetProperty(ref m_dialogResult, value);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Handlers are removed first, so no notification reaches this object while its
					// view-models are being disposed.
					m_limitMode.ValueChanged.RemoveHandler(LimitMode_ValueChanged);
					m_limitModeShadow.ValueChanged.RemoveHandler(LimitMode_ValueChanged);
					SoftLimitPosn1Shadow.ValueChanged.RemoveHandler(SoftLim_ValueChanged);
					SoftLimitPosn2Shadow.ValueChanged.RemoveHandler(SoftLim_ValueChanged);
					m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);

					m_limitModeShadow.Dispose();
					SoftLimitPosn1Shadow.Dispose();
					SoftLimitPosn2Shadow.Dispose();

					SoftLimitPosn1.Dispose();
					SoftLimitPosn2.Dispose();
				}

				m_disposed = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
