/*
 * Builds two tab-aligned text summaries for one motor on a hub node: which I/O point each role
 * (limits, home, stop, capture, brake) uses, and the two software limit values. SelectMotor swaps
 * the per-motor view models, moves the event subscriptions from the old ones to the new ones, and
 * rebuilds both strings. Change events from those view models rebuild only the affected string and
 * raise property notifications. Dispose detaches the same handlers that SelectMotor attaches.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.Io;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Node.Io;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class IpHubMotorConfigSummaryControlVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		public const string FIELD_CONFIG_NONE = "None";

		public const string FIELD_NAME_SOFT_LIM = "Software Limits";

		private readonly INode m_node;

		private readonly IParamVMFactory m_paramVmFactory;

		private readonly IFieldVMFactory m_fieldVmFactory;

		private IParameterVM m_softLim0;

		private IParameterVM m_softLim1;

		private bool m_disposed;

		/// <summary>
		/// Lookup from point enum values to display text; the (-1) entry is the fallback key
		/// GetPointName uses for any value the enum does not define.
		/// </summary>
		private readonly IReadOnlyDictionary<IoPointName, string> m_allIoPoints = new Dictionary<IoPointName, string>
		{
			[(IoPointName)(-1)] = "None",
			[IoPointName.Io0] = "I/O 0",
			[IoPointName.Io1] = "I/O 1",
			[IoPointName.Io2] = "I/O 2",
			[IoPointName.Io3] = "I/O 3",
			[IoPointName.Io4] = "I/O 4",
			[IoPointName.Io5] = "I/O 5",
			[IoPointName.Io6] = "I/O 6",
			[IoPointName.Io7] = "I/O 7",
			[IoPointName.Io8] = "I/O 8",
			[IoPointName.Io9] = "I/O 9",
			[IoPointName.Io10] = "I/O 10",
			[IoPointName.Io11] = "I/O 11",
			[IoPointName.Io12] = "I/O 12"
		};

		public string NameString { get; private set; } = "No Motor Selected";


		public string IoUsageString { get; private set; } = "";


		public string SoftLimitUsageString { get; private set; } = "";


		public IReadOnlyCollection<cliNodeIds> AllowedNodes
		{
			get
			{
				return new List<cliNodeIds>
				{
					cliNodeIds.NODEID_IP_HUB
				};
			}
		}

		public IpMotorIoConfigVM SelectedMotor { get; private set; }

		public IFieldVM MotorConnected { get; private set; }

		public IFieldVM VelocityMode { get; private set; }

		/// <summary>
		/// True only when a motor is selected, both fields exist, MotorConnected is true and the
		/// MotorModelType field is false; UpdateIoUsageString uses it to leave out the Home Switch
		/// and Position Capture lines.
		/// </summary>
		public bool VelOnly
		{
			get
			{
				if (VelocityMode == null || MotorConnected == null || !MotorConnected.ValueBool)
				{
					return false;
				}
				return !VelocityMode.ValueBool;
			}
		}

		public IpHubMotorConfigSummaryControlVM(INode node)
			: this(node, ParamVMFactory.Instance, FieldVMFactory.Instance)
		{
		}

		/// <summary>
		/// Both strings are built here so bindings show the "None" and "N/A" placeholders before
		/// any motor is selected.
		/// </summary>
		private IpHubMotorConfigSummaryControlVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
		{
			SelectedMotor = null;
			m_node = node;
			m_paramVmFactory = paramVmFactory;
			m_fieldVmFactory = fieldVmFactory;
			UpdateIoUsageString();
			UpdateSoftLimitUsageString();
		}

		public void SelectMotor(MotorNum motor)
		{
			// Handlers are taken off the old view models first, so objects from an earlier
			// selection no longer rebuild this instance's strings.
			SelectedMotor?.MotorConfigChanged.RemoveHandler(SelectedMotor_ConfigChanged);
			SelectedMotor?.Dispose();
			m_softLim0?.ValueChanged.RemoveHandler(SoftLimit_ValueChanged);
			m_softLim1?.ValueChanged.RemoveHandler(SoftLimit_ValueChanged);
			VelocityMode?.ValueChanged.RemoveHandler(VelocityMode_ConfigChanged);
			MotorConnected?.ValueChanged.RemoveHandler(VelocityMode_ConfigChanged);
			m_softLim0?.Dispose();
			m_softLim1?.Dispose();
			VelocityMode?.Dispose();
			MotorConnected?.Dispose();
			if (motor == MotorNum.Unknown)
			{
				SelectedMotor = null;
				m_softLim0 = null;
				m_softLim1 = null;
				VelocityMode = null;
				MotorConnected = null;
				NameString = "No Motor Selected";
			}
			else
			{
				// Motor numbers are offsets from the motor 0 keys, so motor 2 reads
				// kMotorInputsShow0 + 2 and PK_IPHUB_M0STATUSWORD + 2.
				SelectedMotor = new IpMotorIoConfigVM(m_node, ParameterKeys.kMotorInputsShow0 + (int)motor);
				VelocityMode = m_fieldVmFactory.TryCreate(m_node, ParameterKeys.PK_IPHUB_M0STATUSWORD + (int)motor, "MotorModelType", null).Item2;
				MotorConnected = m_fieldVmFactory.TryCreate(m_node, ParameterKeys.PK_IPHUB_M0STATUSWORD + (int)motor, "MotorConnected", null).Item2;
				SelectedMotor.MotorConfigChanged.AddHandler(SelectedMotor_ConfigChanged);
				NameString = $"Motor {SelectedMotor.MotorIndex}";
				// The two soft limit keys sit in adjacent pairs: a MotorIndex of 1 gives keys 700
				// and 701, and an index of 2 gives 702 and 703.
				m_softLim0 = m_paramVmFactory.TryCreate(m_node, (ParameterKeys)(698 + 2 * SelectedMotor.MotorIndex), ParamNameFormat.DisplayLong, null, null, null, null).Item2;
				m_softLim1 = m_paramVmFactory.TryCreate(m_node, (ParameterKeys)(698 + 2 * SelectedMotor.MotorIndex + 1), ParamNameFormat.DisplayLong, null, null, null, null).Item2;
				// Handlers are attached only after all view models exist; a later change event
				// then rebuilds a string from fully assigned state.
				VelocityMode.ValueChanged.AddHandler(VelocityMode_ConfigChanged);
				MotorConnected.ValueChanged.AddHandler(VelocityMode_ConfigChanged);
				m_softLim0.ValueChanged.AddHandler(SoftLimit_ValueChanged);
				m_softLim1.ValueChanged.AddHandler(SoftLimit_ValueChanged);
			}
			// The properties have private setters that raise no notifications, so the view is told
			// here once all of them have been reassigned.
			OnPropertyChanged("NameString");
			OnPropertyChanged("SelectedMotor");
			OnPropertyChanged("VelOnly");
			UpdateIoUsageString();
			UpdateSoftLimitUsageString();
		}

		/// <summary>
		/// Both MotorConnected and the model type field feed VelOnly, so a change in either can add
		/// or remove lines from the I/O summary.
		/// </summary>
		private void VelocityMode_ConfigChanged(object sender, EventArgs args)
		{
			OnPropertyChanged("VelOnly");
			OnPropertyChanged("SelectedMotor");
			UpdateIoUsageString();
		}

		private void SelectedMotor_ConfigChanged(object sender, EventArgs args)
		{
			UpdateIoUsageString();
		}

		private void UpdateIoUsageString()
		{
			// With no motor selected, each role falls back to -1, so every line reads "None".
			string ioUsage = "Positive Limit:\t" + GetPointName((uint)((int?)SelectedMotor?.PosLim.Value ?? (-1)));
			ioUsage = ioUsage + "\nNegative Limit:\t" + GetPointName((uint)((int?)SelectedMotor?.NegLim.Value ?? (-1)));
			if (!VelOnly)
			{
				ioUsage = ioUsage + "\nHome Switch:\t" + GetPointName((uint)((int?)SelectedMotor?.HomeSwitch.Value ?? (-1)));
			}
			ioUsage = ioUsage + "\nStop Switch:\t" + GetPointName((uint)((int?)SelectedMotor?.StopSwitch.Value ?? (-1)));
			if (!VelOnly)
			{
				ioUsage = ioUsage + "\nPosition Capture:\t" + GetPointName((uint)((int?)SelectedMotor?.PosnCapture.Value ?? (-1)));
			}
			ioUsage = ioUsage + "\nBrake Output:\t" + GetPointName((uint)((int?)SelectedMotor?.Brake.Value ?? (-1)));
			IoUsageString = ioUsage;
			OnPropertyChanged("IoUsageString");
		}

		private void SoftLimit_ValueChanged(object sender, EventArgs args)
		{
			UpdateSoftLimitUsageString();
		}

		private void UpdateSoftLimitUsageString()
		{
			// With no motor selected, or with no view model created for a limit, that limit shows
			// "N/A".
			string limit0 = m_softLim0?.Value ?? "N/A";
			string limit1 = m_softLim1?.Value ?? "N/A";
			string softLimitUsage = "Limit 0:\t" + limit0;
			softLimitUsage = softLimitUsage + "\nLimit 1:\t" + limit1 + "\n\n";
			SoftLimitUsageString = softLimitUsage;
			OnPropertyChanged("SoftLimitUsageString");
		}

		private string GetPointName(uint point)
		{
			// Input -1 arrives as uint.MaxValue, casts back to -1 and gives 99; point 3 gives 103.
			// Only a value the enum defines is used as a key. Any other value becomes -1, which
			// maps to "None".
			int pointNameValue = (int)IoPointName.Io0 + (int)point;
			IoPointName key = (IoPointName)(Enum.IsDefined(typeof(IoPointName), pointNameValue) ? pointNameValue : (-1));
			if (m_allIoPoints.TryGetValue(key, out var value))
			{
				return value;
			}
			// Reached only when the key is defined in the enum but has no entry in the table.
			return FIELD_CONFIG_NONE;
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls do nothing.
			if (m_disposed)
			{
				return;
			}
			if (disposing)
			{
				// The same handlers SelectMotor attaches are removed here before the field view
				// models are disposed.
				SelectedMotor?.MotorConfigChanged.RemoveHandler(SelectedMotor_ConfigChanged);
				m_softLim0?.ValueChanged.RemoveHandler(SoftLimit_ValueChanged);
				m_softLim1?.ValueChanged.RemoveHandler(SoftLimit_ValueChanged);
				VelocityMode?.ValueChanged.RemoveHandler(VelocityMode_ConfigChanged);
				MotorConnected?.ValueChanged.RemoveHandler(VelocityMode_ConfigChanged);
				m_softLim0?.Dispose();
				m_softLim1?.Dispose();
				VelocityMode?.Dispose();
				MotorConnected?.Dispose();
				SelectedMotor?.Dispose();
			}
			m_disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			// Once disposed, no finalizer has anything left to release, so finalization is
			// suppressed.
			GC.SuppressFinalize(this);
		}
	}
}
