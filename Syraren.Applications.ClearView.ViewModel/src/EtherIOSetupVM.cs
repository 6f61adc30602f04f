/*
 * Exposes the I/O settings of an EC or IP-native node: source and inversion fields for the limit
 * switches, home sensor and interlock, plus AutoBrake and the status register's homing bit. The
 * home-sensor inversion comes from a homing parameter and not a field, so it is turned into a bool
 * by hand. Changes to the four source fields raise PropertyChanged for the two warnings. Those
 * warnings report when two or more signals share the same input number.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using Parameter;
	using Field;
	using Model.Events;
	using Model.Nodes;
	using CommunityToolkit.Mvvm.ComponentModel;
	using sFndCLIWrapper;

	public class EtherIOSetupVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		private readonly IParameterVM m_homeSensorInverted;
		private bool m_disposed;

		public EtherIOSetupVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance) { }

		/// <summary>
		/// Maps a polarity flag to its display label. The inverted dictionary swaps the two labels.
		/// </summary>
		public IReadOnlyDictionary<bool, string> InputCapturePolarityDictionary { get; } = new Dictionary<bool, string>
		{
			{ false, "Turns On" },
			{ true, "Turns Off"},
		};

		public IReadOnlyDictionary<bool, string> InvertedInputCapturePolarityDictionary { get; } = new Dictionary<bool, string>
		{
			{ false, "Turns Off" },
			{ true, "Turns On"},
		};

		internal EtherIOSetupVM(INode node, IParamVMFactory paramVMFactory, IFieldVMFactory fieldVMFactory)
		{
			// Any node that is neither kind, null included, gets ArgumentNullException.
			if (!(node is IEcNode) && !(node is IIpNativeNode))
			{
				throw new ArgumentNullException(nameof(node));
			}

			IsIpNative = node is IIpNativeNode;

			NegLimSwitch = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "NegLimSwitchSrc");
			NegLimSwitchInverted = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "NegLimSwitchSrcIsInverted");
			PosLimSwitch = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "PosLimSwitchSrc");
			PosLimSwitchInverted = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "PosLimSwitchSrcIsInverted");
			HomeSensor = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "HomeSensorSrc");
			// Item2 is the parameter object from the factory's returned pair.
			m_homeSensorInverted = paramVMFactory.TryCreate(node, ParameterKeys.uHomeSensorInverted, ParamNameFormat.DisplayLong).Item2;
			Interlock = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "InterlockSrc");
			InterlockInverted = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "InterlockSrcIsInverted");
			AutoBrake = fieldVMFactory.Create(node, ParameterKeys.InputMapReg, "AutoBrake");
			HomingActive = fieldVMFactory.Create(node, ParameterKeys.Status1Rt, "Homing");

			// Only the four source fields feed the warnings. Inversion flags and AutoBrake are not
			// subscribed because they do not affect them.
			NegLimSwitch.ValueChanged.AddHandler(Io_ValueChanged);
			PosLimSwitch.ValueChanged.AddHandler(Io_ValueChanged);
			HomeSensor.ValueChanged.AddHandler(Io_ValueChanged);
			Interlock.ValueChanged.AddHandler(Io_ValueChanged);
			m_homeSensorInverted.ValueChanged.AddHandler(HomeSensorInverted_ValueChanged);
		}

		public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
		{
			cliNodeIds.NODEID_EC,
			cliNodeIds.NODEID_IP_NATIVE,
		};

		public IFieldVM NegLimSwitch { get; }

		public IFieldVM NegLimSwitchInverted { get; }

		public IFieldVM PosLimSwitch { get; }

		public IFieldVM PosLimSwitchInverted { get; }

		public IFieldVM HomeSensor { get; }

		private void HomeSensorInverted_ValueChanged(object sender, ValueChangedEventArgs<string> args)
		{
			OnPropertyChanged(nameof(HomeSensorInverted));
		}

		public bool HomeSensorInverted
		{
			// True only when the value parses as the integer 1. "0", any other number or text that
			// does not parse all read as false.
			get => int.TryParse(m_homeSensorInverted.Value, out int sensorInverted) && sensorInverted == 1;
			// Writes "1" or "0" as text, the same form the getter parses.
			set => m_homeSensorInverted.Value = value ? "1" : "0";
		}

		public IFieldVM Interlock { get; }

		public IFieldVM InterlockInverted { get; }

		public IFieldVM AutoBrake { get; }

		public IFieldVM HomingActive { get; }

		private void Io_ValueChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(ShowWarningA));
			OnPropertyChanged(nameof(ShowWarningB));
		}

		public bool ShowWarningA
		{
			// Counts how many of the four sources are set to input 1. For example, NegLimSwitch=1
			// and HomeSensor=1 give 2, which is more than 1, so the warning shows.
			get => ((NegLimSwitch.ValueUInt == 1u ? 1 : 0) + (PosLimSwitch.ValueUInt == 1u ? 1 : 0) + (HomeSensor.ValueUInt == 1u ? 1 : 0) + (Interlock.ValueUInt == 1u ? 1 : 0)) > 1;
		}

		public bool ShowWarningB
		{
			// Same count for input 2; one signal alone on input 2 gives 1 and no warning.
			get => ((NegLimSwitch.ValueUInt == 2u ? 1 : 0) + (PosLimSwitch.ValueUInt == 2u ? 1 : 0) + (HomeSensor.ValueUInt == 2u ? 1 : 0) + (Interlock.ValueUInt == 2u ? 1 : 0)) > 1;
		}

		public string ManualString
		{
			get
			{
				var ecOrIPString = IsIpNative ? "ClearPath-IP" : "ClearPath-EC";
				return "Note: I/O-B requires additional circuitry to directly drive an axis brake. Consult the User Manual of your " + ecOrIPString + " servo for wiring information.";
			}
		}

		public bool IsIpNative { get; }

		/// <summary>
		/// Unsubscribes all five handlers first, then disposes all ten field and parameter objects,
		/// including ones that never had a handler.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (m_disposed)
				return;
			if (disposing)
			{
				NegLimSwitch.ValueChanged.RemoveHandler(Io_ValueChanged);
				PosLimSwitch.ValueChanged.RemoveHandler(Io_ValueChanged);
				HomeSensor.ValueChanged.RemoveHandler(Io_ValueChanged);
				Interlock.ValueChanged.RemoveHandler(Io_ValueChanged);
				m_homeSensorInverted.ValueChanged.RemoveHandler(HomeSensorInverted_ValueChanged);

				NegLimSwitch.Dispose();
				NegLimSwitchInverted.Dispose();
				PosLimSwitch.Dispose();
				PosLimSwitchInverted.Dispose();
				HomeSensor.Dispose();
				m_homeSensorInverted.Dispose();
				Interlock.Dispose();
				InterlockInverted.Dispose();
				AutoBrake.Dispose();
				HomingActive.Dispose();
			}

			m_disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
