/*
 * Tracks whether the network tree's active node runs firmware this application supports, judging
 * the node's firmware-version parameter against per-platform minimum and maximum versions. The
 * constructor checks the current node and subscribes to active-node changes, and each change
 * rechecks; Dispose removes the subscription. Results surface as FwTooNew, FwTooOld, FwUpToDate,
 * the derived FwValid and a user-facing Message, each raising property-change notifications for
 * bindings.
 */
using System.Diagnostics.CodeAnalysis;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class FirmwareManager : ObservableObject, IRebindToActiveNode
	{
		/// <summary>
		/// Also reused as the too-new message.
		/// </summary>
		private const string DEFAULT_MESSAGE = "ClearPath System Found: Firmware is too new, please update ClearView to communicate with this unit.";

		public const int SC_FWMAX_MAJOR = 2;
		public const int SC_FWMAX_MINOR = 0;

		private const int SC_FWMIN_MAJOR = 1;
		private const int SC_FWMIN_MINOR = 6;
		private const int SC_FWMIN_BUILD = 0;

		private const int ML_FWMAX_MAJOR = 2;
		private const int ML_FWMAX_MINOR = 0;

		private const int ML_FWMIN_MAJOR = 2;
		private const int ML_FWMIN_MINOR = 0;
		private const int ML_FWMIN_BUILD = 0;

		public const int EC_FWMAX_MAJOR = 2;
		public const int EC_FWMAX_MINOR = 5;

		private const int EC_FWMIN_MAJOR = 2;
		private const int EC_FWMIN_MINOR = 0;
		private const int EC_FWMIN_BUILD = 0;

		private readonly INetworkTree m_networkTree;

		private bool m_fwTooOld;
		private bool m_fwTooNew;
		private string m_message = DEFAULT_MESSAGE;

		public FirmwareManager()
			: this(ClearView.Instance.NetworkTree)
		{
		}

		public FirmwareManager(INetworkTree networkTree)
		{
			m_networkTree = networkTree;

			m_networkTree.ActiveNodeChanged.AddHandler(NetworkTree_ActiveNodeChanged);
			CheckFirmware(m_networkTree.ActiveNode);
		}

		private bool m_fwUpToDate = true;

		public void NetworkTree_ActiveNodeChanged(object sender, System.EventArgs e)
		{
			var node = m_networkTree.ActiveNode;
			CheckFirmware(node);
		}

		public void CheckFirmware(Model.Nodes.INode? node)
		{
			if (node != null)
			{
				// Flags are reset first; if the node has no firmware-version parameter, or it is
				// not an IFirmwareVersionParam, they stay reset and Message keeps its previous
				// text.
				FwTooNew = false;
				FwTooOld = false;
				FwUpToDate = true;
				if (node.TryGetParamBase(ParameterKeys.FIRMWARE_VERSION, out var fwVersionParam))
				{
					if (fwVersionParam is IFirmwareVersionParam fwParam)
					{
						// Platforms not listed leave the reset flags in place. Maximums compare
						// only major and minor, so the build number never makes firmware too new.
						switch (node.HardwarePlatform)
						{
							case cliMNOptionReg._hwPlatforms.IPM:
								FwTooOld = (fwParam.Major < EC_FWMIN_MAJOR) ||
								           (fwParam.Major == EC_FWMIN_MAJOR && fwParam.Minor < EC_FWMIN_MINOR) ||
								           (fwParam.Major == EC_FWMIN_MAJOR && fwParam.Minor == EC_FWMIN_MINOR && fwParam.Build < EC_FWMIN_BUILD);
								// With a maximum of 2.5, firmware 2.6 or 3.0 is too new, 2.5 is up
								// to date, and 2.3 is valid but not up to date.
								FwTooNew = (fwParam.Major > EC_FWMAX_MAJOR) || (fwParam.Major == EC_FWMAX_MAJOR && fwParam.Minor > EC_FWMAX_MINOR);
								if (!FwTooNew && !FwTooOld)
								{
									FwUpToDate = fwParam.Major == EC_FWMAX_MAJOR && fwParam.Minor == EC_FWMAX_MINOR;
								}
								break;
							case cliMNOptionReg._hwPlatforms.IPM_ML:
								FwTooOld = (fwParam.Major < ML_FWMIN_MAJOR) ||
								           (fwParam.Major == ML_FWMIN_MAJOR && fwParam.Minor < ML_FWMIN_MINOR) ||
								           (fwParam.Major == ML_FWMIN_MAJOR && fwParam.Minor == ML_FWMIN_MINOR && fwParam.Build < ML_FWMIN_BUILD);
								// Unlike the IPM case, any minor other than the maximum at the
								// same major counts as too new; with minimum and maximum both 2.0,
								// only 2.0.x passes, while 2.1 is too new.
								FwTooNew = (fwParam.Major > ML_FWMAX_MAJOR) || (fwParam.Major == ML_FWMAX_MAJOR && fwParam.Minor != ML_FWMAX_MINOR);
								if (!FwTooNew && !FwTooOld)
								{
									FwUpToDate = fwParam.Major == ML_FWMAX_MAJOR && fwParam.Minor == ML_FWMAX_MINOR;
								}
								break;
							case cliMNOptionReg._hwPlatforms.IPMPro:
							case cliMNOptionReg._hwPlatforms.IPMPro_ME3:
								FwTooOld = (fwParam.Major < SC_FWMIN_MAJOR) ||
								           (fwParam.Major == SC_FWMIN_MAJOR && fwParam.Minor < SC_FWMIN_MINOR) ||
								           (fwParam.Major == SC_FWMIN_MAJOR && fwParam.Minor == SC_FWMIN_MINOR && fwParam.Build < SC_FWMIN_BUILD);
								// Both Pro platforms share these limits: with a minimum of 1.6.0
								// and a maximum of 2.0, firmware 1.5 is too old, 1.9 is valid but
								// not up to date, 2.0 is up to date and 2.1 is too new.
								FwTooNew = (fwParam.Major > SC_FWMAX_MAJOR) || (fwParam.Major == SC_FWMAX_MAJOR && fwParam.Minor != SC_FWMAX_MINOR);
								if (!FwTooNew && !FwTooOld)
								{
									FwUpToDate = fwParam.Major == SC_FWMAX_MAJOR && fwParam.Minor == SC_FWMAX_MINOR;
								}
								break;
						}

						// Both flags set is checked first so that case gets its own message rather
						// than the too-new one.
						if (FwTooNew && FwTooOld)
						{
							Message = "ClearPath System Found: Invalid firmware detected.";
						}
						else if (FwTooNew)
						{
							Message = DEFAULT_MESSAGE;
						}
						else
						{
							Message =
								"ClearPath System Found: Firmware is too old and no longer supported, please use the old version of ClearView to communicate with this unit.";
						}
					}
				}
			}
			else
			{
				// FwUpToDate is not reset here, so it keeps its last value.
				FwTooNew = false;
				FwTooOld = false;
				Message = "No node connected...";
			}
			// Raised unconditionally so bindings re-read FwValid even when no flag changed.
			OnPropertyChanged(nameof(FwValid));
		}

		public string Message
		{
			get => m_message;
			// Tells nullability analysis that m_message is non-null once the setter has run.
			[MemberNotNull(nameof(m_message))]
			private set => SetProperty(ref m_message, value);
		}

		public bool FwTooNew
		{
			get => m_fwTooNew;
			private set
			{
				if (SetProperty(ref m_fwTooNew, value))
				{
					OnPropertyChanged(nameof(FwValid));
				}
			}
		}

		public bool FwTooOld
		{
			get => m_fwTooOld;
			private set
			{
				if (SetProperty(ref m_fwTooOld, value))
				{
					OnPropertyChanged(nameof(FwValid));
				}
			}
		}

		public bool FwUpToDate
		{
			get => m_fwUpToDate;
			private set
			{
				if (SetProperty(ref m_fwUpToDate, value))
				{
					OnPropertyChanged(nameof(FwValid));
				}
			}
		}

		/// <summary>
		/// Ignores FwUpToDate, so firmware between the minimum and maximum still counts as valid.
		/// </summary>
		public bool FwValid => !m_fwTooNew && !m_fwTooOld;

		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					m_networkTree.ActiveNodeChanged.RemoveHandler(NetworkTree_ActiveNodeChanged);
				}
			}
		}
	}
}
