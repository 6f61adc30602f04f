/*
 * Backs a settings panel for one I/O point of an I/O hub node, translating between the point's
 * IoPointConfig and a pair of display strings: a mode and a wiring option. The view picks a point
 * with SelectPoint, and user picks are checked with the usage manager, converted back and written
 * to the point. Rejected picks are undone by re-raising the property so the bound control rereads
 * the stored value. Changes from the point, from the usage manager and from each motor's connected
 * and model-type fields all lead to UpdateDisplayConfig, which rebuilds the usage list, the usage
 * text and every bound property.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Io;
using Syraren.Utilities.WeakEvents;
using Syraren.Utilities.MvvmToolKit;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class IpHubIoConfigControlVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		public const string CONFIG_DIGITAL_IN = "Digital Input";
		public const string CONFIG_DIGITAL_OUT = "Digital Output";
		public const string CONFIG_PWM_OUT = "PWM Output";
		public const string CONFIG_ANALOG_IN = "Analog Input";
		public const string CONFIG_ANALOG_OUT = "Analog Output";
		public const string CONFIG_IO_LINK = "I/O Link";
		public const string CONFIG_UNKNOWN = "Unknown";
		public const string OPTION_DIGITAL_IN_NPN = "Switch or NPN";
		public const string OPTION_DIGITAL_IN_PNP = "PNP";
		public const string OPTION_DIGITAL_OUT_PUSH_PULL = "24V Push-Pull";
		public const string OPTION_DIGITAL_OUT_OPEN_COLLECTOR = "3.3/5V Open-Collector";
		public const string IO_POINT_NOT_ONLINE = "I/O Point Offline";
		public const string IO_POINT_NOT_SELECTED = "No Point Selected";
		/// <summary>
		/// Sentinel usage text for a point no motor function uses; IsConfigMotor compares against
		/// it.
		/// </summary>
		private const string IO_POINT_UNUSED = "None";
		/// <summary>
		/// A new single-entry list is built on every read.
		/// </summary>
		public IReadOnlyCollection<cliNodeIds> AllowedNodes { get { return new List<cliNodeIds>() { cliNodeIds.NODEID_IP_HUB }; } }
		public bool DeveloperMode { get; }
		public bool RestrictedIo { get; }
		private readonly IoHubUsageManager m_usageManager;
		private readonly IFieldVMFactory m_fieldVmFactory;
		private readonly INode m_node;
		private string m_selectedConfig = CONFIG_DIGITAL_IN;
		private string m_selectedOption = OPTION_DIGITAL_IN_NPN;
		private readonly WeakEvent<ValueChangedEventArgs<string>> m_displayConfigChanged = new WeakEvent<ValueChangedEventArgs<string>>();
		private IList<IoPointUsage> m_ioPointUsageList = new List<IoPointUsage>();
		/// <summary>
		/// Pre-sized with four null slots so the constructor and VelOnly can index by motor number
		/// 0 to 3 directly; a slot stays null when its field view model could not be created.
		/// </summary>
		private readonly IList<IFieldVM?> m_velocityModeList = new List<IFieldVM?>(new IFieldVM?[4]);
		private readonly IList<IFieldVM?> m_motorConnectedList = new List<IFieldVM?>(new IFieldVM?[4]);
		private bool m_disposed;

		/// <summary>
		/// Keys are the carrier-frequency parameter values as strings, mapped to the labels shown
		/// to the user.
		/// </summary>
		public IReadOnlyDictionary<string, string> PwmCarrierFrequencies { get; } = new Dictionary<string, string>()
		{
			{"0", "15.6 kHz"},
			{"1", "7.81 kHz"},
			{"2", "3.91 kHz"},
			{"3", "1.95 kHz"},
			{"4", "977 Hz"},
			{"5", "244 Hz"},
			{"6", "61 Hz"},
			{"7", "15.3 Hz"},
		};
		/// <summary>
		/// Holds every mode until a point is selected; RebuildConfigDict then replaces it with only
		/// the modes that point supports, or with an empty map when no point is selected.
		/// </summary>
		public IReadOnlyDictionary<string, string> ConfigDict { get; private set; } = new Dictionary<string, string>()
		{
			{ CONFIG_DIGITAL_IN, CONFIG_DIGITAL_IN},
			{ CONFIG_DIGITAL_OUT, CONFIG_DIGITAL_OUT},
			{ CONFIG_PWM_OUT, CONFIG_PWM_OUT},
			{ CONFIG_ANALOG_IN, CONFIG_ANALOG_IN},
			{ CONFIG_ANALOG_OUT, CONFIG_ANALOG_OUT},
			{ CONFIG_IO_LINK, CONFIG_IO_LINK },
		};
		public string[] DigInOptions { get; } = { OPTION_DIGITAL_IN_NPN, OPTION_DIGITAL_IN_PNP };
		public string[] DigOutOptions { get; } = { OPTION_DIGITAL_OUT_PUSH_PULL, OPTION_DIGITAL_OUT_OPEN_COLLECTOR };
		/// <summary>
		/// Starts as "No Point Selected", but SelectPoint(null) sets "I/O Point Offline" instead.
		/// </summary>
		public string NameString { get; private set; } = IO_POINT_NOT_SELECTED;
		public string UsageString { get; private set; } = IO_POINT_UNUSED;

		internal IpHubIoConfigControlVM(IoHubUsageManager usageManager, INode node)
			: this(usageManager, node, FieldVMFactory.Instance)
		{ }

		internal IpHubIoConfigControlVM(IoHubUsageManager usageManager, INode node, IFieldVMFactory fieldVmFactory)
		{
			m_usageManager = usageManager;
			m_usageManager.IoPointUsagesChanged.AddHandler(MotorIoConfig_ValueChanged);
			m_fieldVmFactory = fieldVmFactory;
			m_node = node;

			// True only when the bit-field parameter and its RestrictedIO field both exist and the
			// field equals 1; a missing parameter or field reads as not restricted.
			RestrictedIo = node.TryGetBitFieldParam(ParameterKeys.OptionRegister, out IBitFieldParam param)
				   && param.TryGetField("RestrictedIO", out IParamField field)
				   && field.Value == 1;
			// Both fields of each motor share one handler, because either one changes VelOnly and
			// so changes which uses appear in the usage text.
			for (int motor = 0; motor < 4; motor++)
			{
				m_velocityModeList[motor] = m_fieldVmFactory.TryCreate(m_node, ParameterKeys.PK_IPHUB_M0STATUSWORD + motor, "MotorModelType").Item2;
				m_motorConnectedList[motor] = m_fieldVmFactory.TryCreate(m_node, ParameterKeys.PK_IPHUB_M0STATUSWORD + motor, "MotorConnected").Item2;
				m_velocityModeList[motor]?.ValueChanged.AddHandler(VelocityMode_ConfigChanged);
				m_motorConnectedList[motor]?.ValueChanged.AddHandler(VelocityMode_ConfigChanged);
			}
			ResetCommand = new RelayCommandWrapper(ResetUses);
			// Read once at construction; later settings changes are not picked up.
			DeveloperMode = ClearView.Instance.Settings.SoftwareDeveloper();
		}

		/// <summary>Rebuild the <see cref="ConfigDict"/></summary>
		private void RebuildConfigDict()
		{
			Dictionary<string, string> configDict = new Dictionary<string, string>();
			if (IsPointSelected)
			{
				// Each mode is offered when the point supports one representative variant of it,
				// the NPN input or the push-pull output, not every variant.
				if (SelectedIoPoint.SupportsConfig(IoPointConfig.NpnDigitalIn))
				{
					configDict.Add(CONFIG_DIGITAL_IN, CONFIG_DIGITAL_IN);
				}
				if (SelectedIoPoint.SupportsConfig(IoPointConfig.PushPullDigitalOut))
				{
					configDict.Add(CONFIG_DIGITAL_OUT, CONFIG_DIGITAL_OUT);
				}
				if (SelectedIoPoint.SupportsConfig(IoPointConfig.PushPullPwmDigitalOut))
				{
					configDict.Add(CONFIG_PWM_OUT, CONFIG_PWM_OUT);
				}
				if (SelectedIoPoint.SupportsConfig(IoPointConfig.AnalogIn))
				{
					configDict.Add(CONFIG_ANALOG_IN, CONFIG_ANALOG_IN);
				}
				if (SelectedIoPoint.SupportsConfig(IoPointConfig.AnalogOut))
				{
					configDict.Add(CONFIG_ANALOG_OUT, CONFIG_ANALOG_OUT);
				}
				if (SelectedIoPoint.SupportsConfig(IoPointConfig.IoLink))
				{
					configDict.Add(CONFIG_IO_LINK, CONFIG_IO_LINK);
				}
			}
			ConfigDict = configDict;
			OnPropertyChanged(nameof(ConfigDict));
		}
		public string SelectedConfig
		{
			get { return m_selectedConfig; }
			set
			{
				// The proposed config is checked with the usage manager first, and a rejection
				// raises the property unchanged so the bound selector snaps back. The conversion
				// also normalizes m_selectedOption through its ref parameter before this check.
				if (SelectedIoPoint != null && !m_usageManager.CheckIoPointChangeValid(SelectedIoPoint, ConvertToDriveConfig(value, ref m_selectedOption, SelectedIoPoint.Config)))
				{
					OnPropertyChanged(nameof(SelectedConfig));
					return;
				}
				else
				{
					// A mode missing from ConfigDict, or equal to the current one (SetProperty
					// returns false), also reverts the control and writes nothing.
					if (!ConfigDict.ContainsKey(value) || !SetProperty(ref m_selectedConfig, value))
					{
						OnPropertyChanged(nameof(SelectedConfig));
						return;
					}
				}
				// Writing the point raises its ConfigChanged, which calls UpdateDisplayConfig and
				// re-derives both strings from the point.
				UpdateDriveConfig();
			}
		}
		public IWeakEvent<ValueChangedEventArgs<string>> SelectedConfigChanged { get { return m_displayConfigChanged; } }
		/// <summary>
		/// True only when both field view models exist, the motor is connected and its model-type
		/// field reads false; a missing field or a disconnected motor gives false.
		/// </summary>
		public bool VelOnly(int motor)
		{
			if (m_velocityModeList[motor] == null || m_motorConnectedList[motor] == null || !m_motorConnectedList[motor].ValueBool)
				return false;
			return !m_velocityModeList[motor].ValueBool;
		}
		public bool IsConfigDigIn
		{
			get { return SelectedConfig == CONFIG_DIGITAL_IN && IsPointSelected; }
		}
		public bool IsConfigDigOut
		{
			get { return SelectedConfig == CONFIG_DIGITAL_OUT && IsPointSelected; }
		}
		public bool IsConfigPwmOut
		{
			get { return SelectedConfig == CONFIG_PWM_OUT && IsPointSelected; }
		}
		public bool IsConfigAnIn
		{
			get { return SelectedConfig == CONFIG_ANALOG_IN && IsPointSelected; }
		}
		public bool IsConfigAnOut
		{
			get { return SelectedConfig == CONFIG_ANALOG_OUT && IsPointSelected; }
		}
		public bool IsConfigIoLink
		{
			get { return SelectedConfig == CONFIG_IO_LINK && IsPointSelected; }
		}
		public bool IsConfigMotor
		{
			// True whenever any motor function uses the point, whatever the selected mode.
			get { return UsageString != IO_POINT_UNUSED && SelectedConfig != null; }
		}
		private void UpdateConfigBooleans()
		{
			OnPropertyChanged(nameof(IsConfigDigIn));
			OnPropertyChanged(nameof(IsConfigDigOut));
			OnPropertyChanged(nameof(IsConfigPwmOut));
			OnPropertyChanged(nameof(IsConfigAnIn));
			OnPropertyChanged(nameof(IsConfigAnOut));
			OnPropertyChanged(nameof(IsConfigIoLink));
			OnPropertyChanged(nameof(IsConfigMotor));
		}
		/// <summary>
		/// False for analog, I/O Link and unknown modes, and when no point is selected, because
		/// UpdateOptionList leaves OptionList null for those.
		/// </summary>
		public bool HasOptions { get { return OptionList != null; } }
		private IList<string>? OptionList { get; set; }
		public string? SelectedOption
		{
			get
			{
				return m_selectedOption;
			}
			set
			{
				// A value equal to the current mode string is refused and the control is asked to
				// reread.
				if (value == m_selectedConfig)
				{
					OnPropertyChanged(nameof(SelectedOption));
					return;
				}
				// With no option list the option is forced to null, whatever the value.
				if (OptionList == null)
				{
					m_selectedOption = null;
					OnPropertyChanged(nameof(SelectedOption));
					return;
				}
				// A null or unlisted value falls back to the first entry of the list, for example
				// "Switch or NPN" for a digital input.
				if (value != null && OptionList.Contains(value))
				{
					m_selectedOption = value;
				}
				else
				{
					m_selectedOption = OptionList[0];
				}
				UpdateDriveConfig();
			}
		}
		[MemberNotNullWhen(true, nameof(SelectedIoPoint))]
		public bool IsPointSelected { [MemberNotNullWhen(true, nameof(SelectedIoPoint))] get { return SelectedIoPoint != null; } }
		public IIoPointVM? SelectedIoPoint { get; private set; }
		public bool HasSupportingParam
		{
			get
			{
				return SelectedIoPoint?.HasSupportingParam ?? false;
			}
		}
		public bool CanReset
		{
			get
			{
				// Starts true, so a point with no uses can always be reset; one read-only use
				// field makes it false.
				bool canReset = true;
				foreach (var usageTuple in m_ioPointUsageList)
				{
					canReset &= usageTuple.Field.WriteAccess;
				}
				return canReset;
			}
		}
		private void UsageWriteAccess_ValueChanged(object? sender, EventArgs args)
		{
			OnPropertyChanged(nameof(CanReset));
		}
		public IRelayCommand ResetCommand { get; }
		private void ResetUses()
		{
			// Handlers are detached before the writes, so write-access changes raised during the
			// reset do not reach this view model through the old entries.
			UnsubscribeFromUses(m_ioPointUsageList);
			// Walks from the end and writes the default-variable value into each use field,
			// releasing the point from that motor function.
			for (int ii = m_ioPointUsageList.Count - 1; ii > -1; ii--)
			{
				m_ioPointUsageList[ii].Field.ValueSetRequest((uint)ResetVariable.DefaultVariable);
			}
		}

		public void SelectPoint(IIoPointVM? point)
		{
			// The old point is released before the new one is subscribed, so only the selected
			// point can trigger display updates.
			UnsubscribeFromPoint(SelectedIoPoint);
			SubscribeToPoint(point);
			SelectedIoPoint = point;
			// The label is the point's enum value minus 100; a value of 103 shows as "I/O 3".
			NameString = IsPointSelected ? $"I/O {(int)SelectedIoPoint.Name - (int)IoPointName.Io0}" : IO_POINT_NOT_ONLINE;
			// The mode choices are rebuilt before UpdateDisplayConfig raises SelectedConfig, so
			// the selector already lists the new point's modes when it rereads.
			RebuildConfigDict();
			OnPropertyChanged(nameof(NameString));
			OnPropertyChanged(nameof(IsPointSelected));
			OnPropertyChanged(nameof(PwmFreqString));
			UpdateDisplayConfig();
		}
		private void SubscribeToPoint(IIoPointVM? point)
		{
			if (point == null)
			{
				return;
			}
			point.ConfigChanged.AddHandler(DriveConfig_ValueChanged);
			point.HasSupportingParamChanged.AddHandler(HasSupportingParam_ValueChanged);
		}
		private void UnsubscribeFromPoint(IIoPointVM? point)
		{
			if (point == null)
			{
				return;
			}
			point.ConfigChanged.RemoveHandler(DriveConfig_ValueChanged);
			point.HasSupportingParamChanged.RemoveHandler(HasSupportingParam_ValueChanged);
		}
		private void MotorIoConfig_ValueChanged(object? sender, IoPointName args)
		{
			UpdateDisplayConfig();
		}
		private void DriveConfig_ValueChanged(object? sender, ValueChangedEventArgs<IoPointConfig> args)
		{
			UpdateDisplayConfig();
		}
		private void HasSupportingParam_ValueChanged(object? sender, EventArgs args)
		{
			OnPropertyChanged(nameof(HasSupportingParam));
		}
		private void UpdateDriveConfig()
		{
			if (SelectedIoPoint == null)
			{
				return;
			}
			// An unknown mode string returns the point's current config, so the comparison below
			// finds no change and nothing is written.
			IoPointConfig newConfigEnum = ConvertToDriveConfig(m_selectedConfig, ref m_selectedOption, SelectedIoPoint.Config);
			if (newConfigEnum != SelectedIoPoint.Config)
			{
				SelectedIoPoint.Config = newConfigEnum;
			}
		}
		private void UpdateDisplayConfig()
		{
			// Handlers on the old use fields are removed before the list is replaced; otherwise
			// the replaced fields would keep raising CanReset changes.
			UnsubscribeFromUses(m_ioPointUsageList);
			if (IsPointSelected)
			{
				m_ioPointUsageList = m_usageManager.GetPointUsages(SelectedIoPoint.Name);
				(string displayConfig, string displayOption) = ConvertToDisplayConfig(SelectedIoPoint.Config);
				// The backing fields are set directly, not through the setters, so reading the
				// point never runs the usage check or writes back to the point.
				m_selectedConfig = displayConfig;
				m_selectedOption = displayOption;
				SubscribeToUses(m_ioPointUsageList);
			}
			else
			{
				m_ioPointUsageList = new List<IoPointUsage>();
			}
			UpdateUsageString(m_ioPointUsageList);
			UpdateConfigProperties();
		}
		private void UpdateConfigProperties()
		{
			OnPropertyChanged(nameof(SelectedConfig));
			UpdateConfigBooleans();
			OnPropertyChanged(nameof(UsageString));
			OnPropertyChanged(nameof(CanReset));
			OnPropertyChanged(nameof(HasSupportingParam));
			// The option list is updated before HasOptions and SelectedOption are raised, so the
			// view reads the list that matches the new mode.
			UpdateOptionList();
			OnPropertyChanged(nameof(HasOptions));
			OnPropertyChanged(nameof(SelectedOption));
			OnPropertyChanged(nameof(HasSupportingParam));
			OnPropertyChanged(nameof(SelectedIoPoint));
			// Listeners get the current mode string after every bound property has been refreshed.
			m_displayConfigChanged.Invoke(this, new ValueChangedEventArgs<string>(SelectedConfig));
		}
		private void UpdateOptionList()
		{
			// PWM output shares the digital-output wiring options, since both map to push-pull and
			// open-collector variants.
			if (IsPointSelected && m_selectedConfig == CONFIG_DIGITAL_IN)
			{
				OptionList = DigInOptions;
			}
			else if (IsPointSelected && (m_selectedConfig == CONFIG_DIGITAL_OUT || m_selectedConfig == CONFIG_PWM_OUT))
			{
				OptionList = DigOutOptions;
			}
			else
			{
				OptionList = null;
			}
		}
		private void UpdateUsageString(IList<IoPointUsage> usageTuples)
		{
			string usage = string.Empty;
			List<string>[] motorUsages = {
				new List<string>(),
				new List<string>(),
				new List<string>(),
				new List<string>()
			};
			foreach (var usageTuple in usageTuples)
			{
				// Uses attached to a motor number outside 0 to 3 are skipped.
				if ((int)usageTuple.Motor < motorUsages.Length)
				{
					// For a velocity-only motor the Home Switch and Position Capture uses are left
					// out of the text; all uses of other motors are listed.
					if (!VelOnly((int)usageTuple.Motor))
						motorUsages[(int)usageTuple.Motor].Add(usageTuple.Field.Key);
					else if (usageTuple.Field.Key != "Home Switch" && usageTuple.Field.Key != "Position Capture")
						motorUsages[(int)usageTuple.Motor].Add(usageTuple.Field.Key);
				}
			}
			// Text is grouped by motor in ascending order. Example: motor 1 uses "Enable" and
			// motor 2 uses "Home Switch" with VelOnly(2) false, which gives "Motor 1:\n
			// Enable\nMotor 2:\n    Home Switch\n".
			for (int ii = 0; ii < motorUsages.Length; ii++)
			{
				if (motorUsages[ii].Count != 0)
				{
					usage += $"Motor {ii}:\n";
					foreach (var use in motorUsages[ii])
					{
						usage += "    " + use + "\n";
					}
				}
			}
			// The range drops the trailing newline; when no use was listed, "None" is shown.
			UsageString = !string.IsNullOrEmpty(usage) ? usage[..^1] : IO_POINT_UNUSED;
		}

		private void VelocityMode_ConfigChanged(object? sender, EventArgs args)
		{
			UpdateDisplayConfig();
		}

		private void UnsubscribeFromUses(IList<IoPointUsage> usageTuples)
		{
			foreach (var usageTuple in usageTuples)
			{
				usageTuple.Field.WriteAccessChanged.RemoveHandler(UsageWriteAccess_ValueChanged);
			}
		}
		private void SubscribeToUses(IList<IoPointUsage> usageTuples)
		{
			foreach (var usageTuple in usageTuples)
			{
				usageTuple.Field.WriteAccessChanged.AddHandler(UsageWriteAccess_ValueChanged);
			}
		}

		/// <summary>
		/// The option is normalized through the ref parameter. Example: switching to Digital Input
		/// while the option still reads "24V Push-Pull" is not PNP, so the option becomes "Switch
		/// or NPN" and DigIn_NPN is returned. Analog and I/O Link ignore the option.
		/// </summary>
		private static IoPointConfig ConvertToDriveConfig(string displayConfig, ref string option, IoPointConfig fallbackConfig)
		{
			switch (displayConfig)
			{
				case CONFIG_DIGITAL_IN:
					if (option == OPTION_DIGITAL_IN_PNP)
					{
						return IoPointConfig.PnpDigitalIn;
					}
					else
					{
						option = OPTION_DIGITAL_IN_NPN;
						return IoPointConfig.NpnDigitalIn;
					}
				case CONFIG_DIGITAL_OUT:
					if (option == OPTION_DIGITAL_OUT_OPEN_COLLECTOR)
					{
						return IoPointConfig.OpenDigitalOut;
					}
					else
					{
						option = OPTION_DIGITAL_OUT_PUSH_PULL;
						return IoPointConfig.PushPullDigitalOut;
					}
				case CONFIG_PWM_OUT:
					if (option == OPTION_DIGITAL_OUT_OPEN_COLLECTOR)
					{
						return IoPointConfig.OpenPwmDigitalOut;
					}
					else
					{
						option = OPTION_DIGITAL_OUT_PUSH_PULL;
						return IoPointConfig.PushPullPwmDigitalOut;
					}
				case CONFIG_ANALOG_IN:
					return IoPointConfig.AnalogIn;
				case CONFIG_ANALOG_OUT:
					return IoPointConfig.AnalogOut;
				case CONFIG_IO_LINK:
					return IoPointConfig.IoLink;
				default:
					return fallbackConfig;
			}
		}

		/// <summary>
		/// Analog and I/O Link come back with a null option, and any other config shows as
		/// "Unknown", a mode that ConfigDict never contains.
		/// </summary>
		private static (string configString, string? optionString) ConvertToDisplayConfig(IoPointConfig driveConfig)
		{
			switch (driveConfig)
			{
				case IoPointConfig.NpnDigitalIn:
					return (CONFIG_DIGITAL_IN, OPTION_DIGITAL_IN_NPN);
				case IoPointConfig.PnpDigitalIn:
					return (CONFIG_DIGITAL_IN, OPTION_DIGITAL_IN_PNP);
				case IoPointConfig.PushPullDigitalOut:
					return (CONFIG_DIGITAL_OUT, OPTION_DIGITAL_OUT_PUSH_PULL);
				case IoPointConfig.OpenDigitalOut:
					return (CONFIG_DIGITAL_OUT, OPTION_DIGITAL_OUT_OPEN_COLLECTOR);
				case IoPointConfig.PushPullPwmDigitalOut:
					return (CONFIG_PWM_OUT, OPTION_DIGITAL_OUT_PUSH_PULL);
				case IoPointConfig.OpenPwmDigitalOut:
					return (CONFIG_PWM_OUT, OPTION_DIGITAL_OUT_OPEN_COLLECTOR);
				case IoPointConfig.AnalogIn:
					return (CONFIG_ANALOG_IN, null);
				case IoPointConfig.AnalogOut:
					return (CONFIG_ANALOG_OUT, null);
				case IoPointConfig.IoLink:
					return (CONFIG_IO_LINK, null);
				default:
					return (CONFIG_UNKNOWN, null);
			}
		}
		public string PwmFreqString
		{
			get
			{
				string joinedMessage = "The PWM carrier frequency is the number of times the PWM signal completely cycles on and off per second. " +
					"This parameter must be configured correctly for your device. This carrier frequency value will apply to PWM signals from I/O points ";
				// Points are grouped as they share a carrier-frequency setting: pairs for the
				// first eight points and one group of four for the last. Any other point, or none,
				// gives an empty string.
				switch (SelectedIoPoint?.Name)
				{
					case IoPointName.Io0:
					case IoPointName.Io1:
						return joinedMessage + "0 and 1.";
					case IoPointName.Io2:
					case IoPointName.Io3:
						return joinedMessage + "2 and 3.";
					case IoPointName.Io4:
					case IoPointName.Io5:
						return joinedMessage + "4 and 5.";
					case IoPointName.Io6:
					case IoPointName.Io7:
						return joinedMessage + "6 and 7.";
					case IoPointName.Io8:
					case IoPointName.Io9:
					case IoPointName.Io10:
					case IoPointName.Io11:
						return joinedMessage + "8, 9, 10, and 11.";
					default:
						return string.Empty;
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Every handler added in the constructor, SelectPoint and SubscribeToUses is
					// removed here, and the per-motor field view models this instance created are
					// disposed.
					UnsubscribeFromUses(m_ioPointUsageList);
					UnsubscribeFromPoint(SelectedIoPoint);
					m_usageManager.IoPointUsagesChanged.RemoveHandler(MotorIoConfig_ValueChanged);
					m_displayConfigChanged.Dispose();
					for (int motor = 0; motor < 4; motor++)
					{
						m_velocityModeList[motor]?.ValueChanged.RemoveHandler(VelocityMode_ConfigChanged);
						m_motorConnectedList[motor]?.ValueChanged.RemoveHandler(VelocityMode_ConfigChanged);
						m_velocityModeList[motor]?.Dispose();
						m_motorConnectedList[motor]?.Dispose();
					}
				}
				// The flag makes a repeat call do nothing.
				m_disposed = true;
			}
		}
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
