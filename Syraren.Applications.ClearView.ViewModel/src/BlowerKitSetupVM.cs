/*
 * Lets the user switch an add-on cooling device on or off for the active node and, on OK, writes
 * that choice and matching thermal limits to the node. The constructor builds shadow copies of the
 * cooling field and two motor property registers, plus a live view of the status register's enabled
 * bit. It then subscribes to changes and runs each handler once so the bound flags start out
 * correct. OK writes values through UseBlower only while editing is allowed; Dispose removes every
 * handler before it releases the field and parameter objects.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Diagnostics.Contracts;
	using System.Globalization;
	using Model.Nodes;
	using Model.Nodes.AccessLevel;
	using Syraren.Utilities.MvvmToolKit;
	using CommunityToolkit.Mvvm.ComponentModel;
	using CommunityToolkit.Mvvm.Input;
	using Field;
	using Model.Events;
	using Model.Helpers;
	using Parameter;
	using sFndCLIWrapper;
	using System.Windows;

	public class BlowerKitSetupVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		readonly         IRelayCommand    m_okCmd;
		readonly         IRelayCommand    m_cancelCmd;
		private          bool?            m_dialogResult;
		private readonly bool             m_isAcGreen;
		private readonly INodeAccessLevel m_accessLevel;
		private readonly INode            m_node;
		private readonly IFieldVM         m_enabled;

		private readonly IFieldShadowVM     m_fldBlower;
		private readonly IParamShadowVM     m_rmsSlowLim;
		private readonly IParamShadowVM     m_rmsSlowTC;

		private          bool   m_editEnabled;
		private          bool   m_blowerEnabled;
		private          bool   m_enabledNoteVisible;
		private          bool   m_disposed;

		public BlowerKitSetupVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, FieldVMFactory.Instance) { }

		public BlowerKitSetupVM(INode node, IParamVMFactory paramVmFactory, IFieldVMFactory fieldVmFactory)
		{
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			m_node = node;

			// Picks the device wording: "blower" on this hardware platform, "fan" on any other.
			m_isAcGreen = m_node?.HardwarePlatform == cliMNOptionReg._hwPlatforms.HW_AC_GREEN;

			if (m_isAcGreen)
			{
				WindowTitle              = "Blower Kit Setup";
				CoolingDevice = "blower";
			}
			else
			{
				WindowTitle              = "Active (Fan) Cooling Setup";
				CoolingDevice = "fan";
			}

			m_okCmd = new RelayCommandWrapper(()=>
			{
				// The notice appears whenever the motor model cannot take a blower, whether the
				// box is ticked or not. Choosing Cancel closes without writing anything, and
				// choosing OK still goes on to UseBlower.
				if (!ValidModel() && App.ShowMessageBox(new MessageBoxParamGroup("The continuous torque and power of your particular motor model are limited by factors other than maximum temperature. Adding a " + CoolingDevice + " will reduce the motor's temperature, but not increase its output.", "NOTICE", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.Cancel)) == MessageBoxResult.Cancel)
				{
					DialogResult = false;
					return;
				}

				UseBlower();
				DialogResult = true;
			});
	
			m_cancelCmd =new RelayCommandWrapper(()=>DialogResult = false);

			m_accessLevel = m_node.NodeAccessLevel;

			// Fields
			m_rmsSlowLim = paramVmFactory.TryCreateShadow(m_node, ParameterKeys.RmsSlowLimit).Item2;
			m_rmsSlowTC  = paramVmFactory.TryCreateShadow(m_node, ParameterKeys.RmsSlowTc).Item2;
			m_fldBlower  = fieldVmFactory.CreateShadow(m_node,    ParameterKeys.ConfigHardware,          "UsingBlower");
			m_enabled    = fieldVmFactory.Create(m_node,          ParameterKeys.Status1Rt,                       "Enabled");

			m_fldBlower.ValueChanged.AddHandler(BlowerSelection_ValueChanged);
			// Runs the handler once by hand so BlowerEnabled starts from the field's current value
			// and not from false.
			BlowerSelection_ValueChanged(this, EventArgs.Empty);

			m_accessLevel.AccessLevelChanged.AddHandler(UpdateEditEnabled);
			m_enabled.ValueChanged.AddHandler(UpdateEditEnabled);
			// Editability depends on both the access level and the enabled bit, so either change
			// recomputes it.
			UpdateEditEnabled(this, EventArgs.Empty);

			// show/hide note about motor needing to be disabled
			m_enabled.ValueChanged.AddHandler(Enabled_ValueChanged);
			Enabled_ValueChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Builds a new list on every read.
		/// </summary>
		public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds>
		{
			cliNodeIds.NODEID_CP,
			cliNodeIds.NODEID_CS 
		};

		public bool EditEnabled
		{
			get => m_editEnabled;
			set => SetProperty(ref m_editEnabled, value);
		}

		private void UpdateEditEnabled(object sender, EventArgs e)
		{
			// For example, engineering access with the motor enabled gives false, because settings
			// are only editable while the motor is disabled.
			EditEnabled = m_accessLevel.Current >= sFndCLIWrapper.cliNodeAccessLevel.FACTORY && !m_enabled.ValueBool;
		}

		public bool BlowerEnabled
		{
			get => m_blowerEnabled;
			set => SetProperty(ref m_blowerEnabled, value);
		}

		public void BlowerSelection_ValueChanged(object sender, EventArgs e)
		{
			BlowerEnabled = m_fldBlower.ValueBool;
		}

		public bool EnabledNoteVisible
		{
			get => m_enabledNoteVisible;
			set => SetProperty(ref m_enabledNoteVisible, value);
		}

		private void Enabled_ValueChanged(object sender, EventArgs e)
		{
			EnabledNoteVisible = m_enabled.ValueBool;
		}

		public bool? DialogResult
		{
			get => m_dialogResult;
			private set => SetProperty(ref m_dialogResult, value);
		}

		private void UseBlower()
		{
			// Returns without writing anything. OK still sets DialogResult to true afterwards.
			if (!EditEnabled)
			{
				return;
			}

			// Copies the bound checkbox value into the shadow and commits it before the limits are
			// changed.
			m_fldBlower.ValueBool = BlowerEnabled;
			m_fldBlower.CommitValue();

			if (BlowerEnabled)
			{
				// If the model cannot take a blower, only the cooling flag is written and both
				// limits keep their current values.
				if (ValidModel())
				{
					m_rmsSlowLim.Value = BlowerKitHelper.RmsSlowLimitWithBlower(m_node).ToString(CultureInfo.CurrentCulture);
					double? blowerTC = BlowerKitHelper.RmsSlowTcWithBlower(m_node);
					// The time constant is only written when the helper returns a value, but both
					// shadows are committed either way.
					if (blowerTC.HasValue)
					{
						m_rmsSlowTC.Value = blowerTC.Value.ToString(CultureInfo.CurrentCulture);
					}

					m_rmsSlowLim.CommitValue();
					m_rmsSlowTC.CommitValue();
				}
			}
			else
			{
				((IParameterTable)m_node).TryGetParamBase(ParameterKeys.RmsSlowLimit, out Syraren.Applications.ClearView.Model.Parameters.INodeParameterBase rmsSlowLimit);
				((IParameterTable)m_node).TryGetParamBase(ParameterKeys.RmsSlowTc,            out Syraren.Applications.ClearView.Model.Parameters.INodeParameterBase rmsSlowTc);

				// The null-conditional skips any parameter the node's table does not contain.
				rmsSlowLimit?.ReloadDefault();
				rmsSlowTc?.ReloadDefault();
			}
		}

		

		[SuppressMessage("ReSharper", "PossibleNullReferenceException")]

		public string CoolingDevice { get; }
		public string WindowTitle { get; }
		/// <summary>
		/// Returns null after disposal, so bound buttons lose their command.
		/// </summary>
		public IRelayCommand OkClick => m_disposed ? null : m_okCmd;
		public IRelayCommand CancelClick => m_disposed ? null : m_cancelCmd;

		private bool ValidModel()
		{
			return BlowerKitHelper.CanHaveBlower(m_node);
		}

		/// <summary>
		/// With disposing false, it only sets the flag.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (m_disposed)
				return;
			if (disposing)
			{
				m_fldBlower.ValueChanged.RemoveHandler(BlowerSelection_ValueChanged);
				m_accessLevel.AccessLevelChanged.RemoveHandler(UpdateEditEnabled);
				m_enabled.ValueChanged.RemoveHandler(UpdateEditEnabled);
				m_enabled.ValueChanged.RemoveHandler(Enabled_ValueChanged);

				m_enabled.Dispose();
				m_fldBlower.Dispose();
				m_rmsSlowLim.Dispose();
				m_rmsSlowTC.Dispose();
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
