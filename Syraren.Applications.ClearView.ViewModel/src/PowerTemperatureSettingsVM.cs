/*
 * Backs the power and temperature protection dialog for one drive. It builds parameter view models
 * for thresholds, delays and temperatures, and field view models for individual bits of the alert
 * and exception masks. It also builds status fields that are not exposed directly and are used to
 * compose two live status strings. The constructor rejects nodes other than EC, IP-native and IP
 * unless the software-developer setting is on. ValueChanged events from the status fields raise
 * PropertyChanged for PowerType, BusVMeasured and MotorEnabled so the view refreshes them, and
 * access-level changes refresh FormEnabled. Dispose detaches every handler before disposing the
 * view models.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class PowerTemperatureSettingsVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		private const string RES_PWR_SRC = "Power Source: ";
		private const string RES_PWR_DC = "DC";
		private const string RES_24V_PRES = " + 24V Logic Power";
		private const string RES_COMMON_LPB_CAPTION = "Logic Power Backup";
		private const string BUS_V_MEASURED_FORMAT = "Measured {0}Bus Voltage (VDC): {1}";
		private const string LOW_VOLTAGE_THRESHOLD_LABEL = "Low Voltage Exception Threshold";
		private const string BUS_CURRENT_TRIP_LABEL = "Bus Current Trip Point";
		private const string AC_LOSS_DELAY_LABEL = "Delay before AC Loss Exception";
		private const string AC_WIRE_ERROR_DELAY_LABEL = "Delay before AC Wiring Error Exception";
		private const string MAX_TEMP_LABEL = "Maximum Drive Temperature";
		private const string MEASURED_TEMP_LABEL = "Measured Drive Temperature";

		/// <summary>
		/// Holds every parameter view model built with TryCreate, keyed by parameter key, so
		/// Dispose can release them in one loop. Dictionary.Add throws ArgumentException on a
		/// repeated key, so each key can appear only once.
		/// </summary>
		private readonly Dictionary<sFndCLIWrapper.ParameterKeys, IParameterVM> m_paramTable;

		/// <summary>
		/// Measured bus voltage has no public property of its own and reaches the view only through
		/// the BusVMeasured string.
		/// </summary>
		private readonly IParameterVM m_busVoltage;

		private readonly IFieldVM m_hwPlatform;
		private readonly IFieldVM m_pwrType;
		/// <summary>
		/// Only triggers a PowerType refresh; PowerType never reads its value.
		/// </summary>
		private readonly IFieldVM m_pwrTypeAccm;
		private readonly IFieldVM m_pwrLogicPwrPresent;
		private readonly IFieldVM m_lpb;
		private readonly INodeAccessLevel m_accessLevel;
		private readonly IFieldVM m_enableRequested;

		private bool m_disposed;

		public PowerTemperatureSettingsVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance)
		{
		}
		public PowerTemperatureSettingsVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
		{
			if (node is null) throw new ArgumentNullException(nameof(node));
			// The node type is checked before any handler is attached, so a rejected node leaves
			// nothing subscribed.
			if (node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_EC &&
				node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE &&
				node.NodeID != sFndCLIWrapper.cliNodeIds.NODEID_IP &&
				!ClearView.Instance.Settings.SoftwareDeveloper())
				throw new NotSupportedException("Window not supported for non-EC motors.");

			m_accessLevel = node.NodeAccessLevel;
			m_accessLevel.AccessLevelChanged.AddHandler(Node_AccessLevelChanged);

			// Each TryCreate result is stored both in its property and in the table; the first
			// tuple element is discarded.
			m_paramTable = new Dictionary<sFndCLIWrapper.ParameterKeys, IParameterVM>();
			(_, LowVoltageThreshold) = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.BusVoltageLow, ParamNameFormat.DisplayLong,
															   null, LOW_VOLTAGE_THRESHOLD_LABEL);
			m_paramTable.Add(sFndCLIWrapper.ParameterKeys.BusVoltageLow, LowVoltageThreshold);

			(_, BusCurrentTrip) = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.Ib, ParamNameFormat.DisplayLong,
													 null, BUS_CURRENT_TRIP_LABEL);
			m_paramTable.Add(sFndCLIWrapper.ParameterKeys.Ib, BusCurrentTrip);

			(_, ACLossDelay) = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.PowerAcLossTc, ParamNameFormat.DisplayLong,
													   null, AC_LOSS_DELAY_LABEL);
			m_paramTable.Add(sFndCLIWrapper.ParameterKeys.PowerAcLossTc, ACLossDelay);

			(_, ACWireErrorDelay) = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.AcWiringErrorTc, ParamNameFormat.DisplayLong,
														   null, AC_WIRE_ERROR_DELAY_LABEL);
			m_paramTable.Add(sFndCLIWrapper.ParameterKeys.AcWiringErrorTc, ACWireErrorDelay);

			(_, MaxTemp) = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.TempLimit, ParamNameFormat.DisplayLong,
												   null, MAX_TEMP_LABEL);
			m_paramTable.Add(sFndCLIWrapper.ParameterKeys.TempLimit, MaxTemp);

			(_, MeasuredTemp) = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.DriveTemp, ParamNameFormat.DisplayLong,
														null, MEASURED_TEMP_LABEL);
			m_paramTable.Add(sFndCLIWrapper.ParameterKeys.DriveTemp, MeasuredTemp);


			(_, m_busVoltage) = paramVmFactory.TryCreate(node, sFndCLIWrapper.ParameterKeys.BusVoltageMeas, ParamNameFormat.DisplayLong);
			m_paramTable.Add(sFndCLIWrapper.ParameterKeys.BusVoltageMeas, m_busVoltage);

			// The three Mask fields and the four fields below read named bits of just two
			// parameters: the alert mask and the alert register. Each field selects one bit by its
			// name.
			ACLossMask = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegisterMask, "ACPowerLost");
			ACWireErrorMask = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegisterMask, "ACPhaseLost");
			MinOpVMask = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegisterMask, "BusVoltageUnderOperatingV");
			ACLoss = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "ACPowerLost");
			ACWireError = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "ACPhaseLost");
			MinOpV = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "BusVoltageUnderOperatingV");
			BusOverV = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "BusOverVoltage");
			// ACSourceType exists only on the AC Green platform and stays null elsewhere, which
			// is why Dispose uses ?. for it.
			if (node.HardwarePlatform == sFndCLIWrapper.cliMNOptionReg._hwPlatforms.HW_AC_GREEN)
			{
				ACSourceType = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.ConfigHardware, "AC Source Type");
			}

			m_hwPlatform = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.OptionRegister, "HwPlatform");
			m_pwrType = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.PowerStatus, "AcPhaseActive");
			m_pwrTypeAccm = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.PowerStatus, "AcPhaseActiveAccum");
			m_pwrLogicPwrPresent = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.PowerStatus, "LogicPwrSupply");
			// Supplies PowerType's logic-power-backup flag on every platform except the AC
			// Green one.
			m_lpb = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.AlertRegister, "BusVoltageLow");

			// IP drives lower the access FormEnabled requires.
			IsIpDrive = node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP;


			// The enable-request bit lives in the controlword on IP-native nodes and in the output
			// register on all others.
			if (node.NodeID == sFndCLIWrapper.cliNodeIds.NODEID_IP_NATIVE)
			{
				m_enableRequested = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.PNID_IP_CONTROLWORD, "Enable Request");
			}
			else
			{
				m_enableRequested = fieldVmFactory.Create(node, sFndCLIWrapper.ParameterKeys.OutputRegister, "EnableReq");
			}

			// Handlers are attached only after every field exists, so no callback can see a field
			// that has not been assigned yet.
			m_enableRequested.ValueChanged.AddHandler(MotorEnabled_ValueChanged);
			m_pwrType.ValueChanged.AddHandler(PowerType_ValueChanged);
			m_pwrTypeAccm.ValueChanged.AddHandler(PowerType_ValueChanged);
			m_pwrLogicPwrPresent.ValueChanged.AddHandler(PowerType_ValueChanged);
			m_lpb.ValueChanged.AddHandler(PowerType_ValueChanged);
			m_busVoltage.ValueChanged.AddHandler(BusVMeasured_ValueChanged);
		}

		/// <inheritdoc/>
		public IReadOnlyCollection<sFndCLIWrapper.cliNodeIds> AllowedNodes => NodeAllowLists.AllMotors;

		public bool IsIpDrive { get; }
		/// <summary>
		/// An IP node needs at least TuneAccess, and every other node needs at least FullAccess.
		/// </summary>
		public bool FormEnabled => m_accessLevel.Current >= (IsIpDrive ? sFndCLIWrapper.cliNodeAccessLevel.TUNE : sFndCLIWrapper.cliNodeAccessLevel.FULL);
		public IParameterVM LowVoltageThreshold { get; }
		public IParameterVM BusCurrentTrip { get; }
		public IParameterVM ACLossDelay { get; }
		public IParameterVM ACWireErrorDelay { get; }

		public IParameterVM MaxTemp { get; }
		public IParameterVM MeasuredTemp { get; }
		public IFieldVM ACLoss { get; }
		public IFieldVM ACWireError { get; }
		public IFieldVM MinOpV { get; }
		public IFieldVM BusOverV { get; }
		public IFieldVM ACLossMask { get; }
		public IFieldVM ACWireErrorMask { get; }
		public IFieldVM MinOpVMask { get; }
		public IFieldVM ACSourceType { get; }
		/// <summary>
		/// True only when the hardware platform field reads exactly 1. In that case BusVMeasured
		/// adds "DC " before "Bus".
		/// </summary>
		public bool IsACGreen => m_hwPlatform.ValueUInt == 1;
		/// <summary>
		/// For example, with IsACGreen true and a bus voltage Value of "48", the result is
		/// "Measured DC Bus Voltage (VDC): 48  | ". With IsACGreen false it is "Measured Bus
		/// Voltage (VDC): 48  | ". The trailing separator is always appended.
		/// </summary>
		public string BusVMeasured => string.Format(CultureInfo.CurrentCulture, BUS_V_MEASURED_FORMAT, IsACGreen ? RES_PWR_DC + " " : string.Empty, m_busVoltage.Value) + "  | ";
		public string PowerType
		{
			get
			{
				string pwrType = RES_PWR_SRC;
				bool logicPwrSupply = m_pwrLogicPwrPresent.ValueBool;
				bool lpbEnabled;

				// Only the AC Green platform infers backup from the power status fields. Every
				// other platform takes it from the BusVoltageLow exception bit.
				bool isAClabsV2 = m_hwPlatform.ValueUInt == (uint)sFndCLIWrapper.cliMNOptionReg._hwPlatforms.HW_AC_GREEN;
				if (isAClabsV2)
				{
					// Backup is assumed when the active-phase field reads "0x0" and logic power is
					// present. The & operator is applied to two bools, so it gives the same result
					// as &&.
					lpbEnabled = m_pwrType.Value == @"0x0" & logicPwrSupply;
				}
				else
				{
					lpbEnabled = m_lpb.ValueBool;
				}
				// Traces: AC platform, "0x0" and logic present gives "Power Source: Logic Power
				// Backup". AC platform with another value and logic present gives "Power Source:
				// AC (<State>) + 24V Logic Power". Any other platform with BusVoltageLow clear and
				// no logic supply gives "Power Source: DC".
				if (!lpbEnabled)
				{
					pwrType += isAClabsV2 ? "AC (" + m_pwrType.State + ")" : RES_PWR_DC;
					if (logicPwrSupply)
					{
						pwrType += RES_24V_PRES;
					}
				}
				else
				{
					pwrType += RES_COMMON_LPB_CAPTION;
				}
				return pwrType;
			}
		}

		/// <summary>
		/// Shared by the four status fields PowerType depends on, so a change to any of them
		/// recomputes the whole string.
		/// </summary>
		private void PowerType_ValueChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(PowerType));
		}

		private void BusVMeasured_ValueChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(BusVMeasured));
		}

		private void Node_AccessLevelChanged(object sender, EventArgs eventArgs)
		{
			OnPropertyChanged(nameof(FormEnabled));
		}

		private void MotorEnabled_ValueChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(MotorEnabled));
		}

		/// <summary>
		/// Read live from the enable-request field chosen in the constructor;
		/// MotorEnabled_ValueChanged raises its change notification.
		/// </summary>
		public bool MotorEnabled => m_enableRequested.ValueBool;

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Every subscription is removed before any view model is disposed, so a late
					// ValueChanged cannot call back into this instance.
					m_accessLevel.AccessLevelChanged.RemoveHandler(Node_AccessLevelChanged);
					m_pwrType.ValueChanged.RemoveHandler(PowerType_ValueChanged);
					m_pwrTypeAccm.ValueChanged.RemoveHandler(PowerType_ValueChanged);
					m_pwrLogicPwrPresent.ValueChanged.RemoveHandler(PowerType_ValueChanged);
					m_lpb.ValueChanged.RemoveHandler(PowerType_ValueChanged);
					m_busVoltage.ValueChanged.RemoveHandler(BusVMeasured_ValueChanged);

					// Releases every parameter view model in the table, then empties the table.
					foreach (var vm in m_paramTable)
					{
						vm.Value.Dispose();
					}
					m_paramTable.Clear();
					m_enableRequested.ValueChanged.RemoveHandler(MotorEnabled_ValueChanged);
					m_busVoltage.Dispose();
					m_hwPlatform.Dispose();
					m_pwrType.Dispose();
					m_pwrTypeAccm.Dispose();
					m_pwrLogicPwrPresent.Dispose();
					m_lpb.Dispose();
					m_enableRequested.Dispose();
					LowVoltageThreshold.Dispose();
					BusCurrentTrip.Dispose();
					ACLossDelay.Dispose();
					ACWireErrorDelay.Dispose();
					MaxTemp.Dispose();
					MeasuredTemp.Dispose();
					ACLoss.Dispose();
					ACWireError.Dispose();
					MinOpV.Dispose();
					BusOverV.Dispose();
					ACLossMask.Dispose();
					ACWireErrorMask.Dispose();
					MinOpVMask.Dispose();
					ACSourceType?.Dispose();
				}
				m_disposed = true;
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
