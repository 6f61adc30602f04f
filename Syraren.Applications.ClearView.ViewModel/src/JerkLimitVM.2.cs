/*
 * View model for a node's jerk-limit tuning settings: RAS time and G-stop mode choices, attack and
 * G-stop half-period parameters, and the RAS/G-stop type held in the commanded tuning register.
 * Most lists and selections are read from and written to the node's RAS manager. The constructor
 * creates parameter and field view models whose change events are turned into property-change
 * notifications for the properties that depend on them. Dispose detaches those handlers and
 * disposes what the constructor created.
 */
using Microsoft.Extensions.Logging.Abstractions;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Syraren.Applications.ClearView.Model.Nodes.AccessLevel;
using Syraren.Applications.ClearView.Model.Nodes.Parameters.Enums;
using Syraren.Applications.ClearView.Model.Nodes.Tuning.GStopRAS;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Field;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class JerkLimitVM : ObservableObject, IRebindToActiveNode
	{
		private readonly IRASManager m_rasManager;
		private readonly IParameterVM m_cmdTuneReg;
		private readonly IFieldVM m_rasType;
		private readonly INodeAccessLevel m_nodeAccessLevel;

		public JerkLimitVM()
			: this(ClearView.Instance.NetworkTree.ActiveNode,
				ParamVMFactory.Instance,
				FieldVMFactory.Instance)
		{
		}

		/// <summary>
		/// A null node throws. The hardware-platform field is read only once, here: IsEtherCat is
		/// fixed at construction and the field is disposed at once, so later platform changes are
		/// not reflected.
		/// </summary>
		public JerkLimitVM(Model.Nodes.INode node, IParamVMFactory paramFactory, IFieldVMFactory fieldFactory)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			m_nodeAccessLevel = node.NodeAccessLevel;
			m_nodeAccessLevel.AccessLevelChanged.AddHandler(AccessLevelChanged);

			m_rasManager = node.RASManager;

			(_, m_cmdTuneReg) = paramFactory.TryCreate(node, ParameterKeys.PK_TUNE_COMMANDED_REGISTERS, ParamNameFormatEnum.Long);
			// A change to the commanded tuning register re-announces every RAS-manager-backed
			// option list, selection and value list, so bound views read them again.
			m_cmdTuneReg.ValueChanged.AddHandler(UpdateCmdTuneRegisterProperties);

			(_, AttackSelected) = paramFactory.TryCreate(node, ParameterKeys.PK_TUNE_ATTACK_TIME, ParamNameFormatEnum.Long);
			(_, GStopSelected) = paramFactory.TryCreate(node, ParameterKeys.PK_GSTOP_HALF_PERIOD, ParamNameFormatEnum.Long, "{0:0.0}");

			// The same register is also wrapped as its "RASType" field. Its changes drive RASType,
			// GStopEnabled and RASEnabled.
			m_rasType = fieldFactory.Create(node, ParameterKeys.PK_TUNE_COMMANDED_REGISTERS, "RASType");
			m_rasType.ValueChanged.AddHandler(UpdateRASTypeProperties);
			var (_, hwPlatform) = fieldFactory.TryCreate(node, ParameterKeys.PK_HW_PLATFORM, "HwPlatform");
			// IsEtherCat is true only when the platform field reads exactly 3.
			IsEtherCat = (hwPlatform.ValueUInt == 3);
			hwPlatform.Dispose();
		}

		private void AccessLevelChanged(object s, EventArgs e)
		{
			OnPropertyChanged("HasTuneAccess");
		}

		/// <summary>
		/// Computed on every read. AccessLevelChanged announces it so bindings re-evaluate.
		/// </summary>
		public bool HasTuneAccess => m_nodeAccessLevel.Current >= EnumAccessLevel.TuningAccess;
		private void UpdateCmdTuneRegisterProperties(object s, EventArgs e)
		{
			OnPropertyChanged(nameof(RASTimeOptions));
			OnPropertyChanged(nameof(RASTimeSelected));
			OnPropertyChanged(nameof(GStopModeOptions));
			OnPropertyChanged(nameof(GStopModeSelected));
			OnPropertyChanged(nameof(GStopValues));
			OnPropertyChanged(nameof(AttackValues));
		}

		private void UpdateRASTypeProperties(object s, EventArgs e)
		{
			OnPropertyChanged(nameof(RASType));
			OnPropertyChanged(nameof(GStopEnabled));
			OnPropertyChanged(nameof(RASEnabled));
		}

		public IReadOnlyCollection<string> RASTimeOptions => m_rasManager.RASTimeValues;
		public string RASTimeSelected
		{
			get => m_rasManager.SelectedRASTime;
			set
			{
				// An unchanged value returns early, so the manager is not written to.
				if (value == m_rasManager.SelectedRASTime)
				{
					return;
				}
				m_rasManager.SelectedRASTime = value;
			}
		}

		public bool GStopAvailable => m_rasManager.GStopAvailable;

		public bool IsEtherCat { get; }

		public IReadOnlyCollection<string> GStopModeOptions => m_rasManager.GStopModeValues;

		public string GStopModeSelected
		{
			get => m_rasManager.SelectedGStopMode;
			set
			{
				if (value == m_rasManager.SelectedGStopMode)
				{
					return;
				}
				m_rasManager.SelectedGStopMode = value;
			}
		}

		/// <summary>
		/// Builds a new string list on every read.
		/// </summary>
		public IReadOnlyCollection<string> AttackValues => m_rasManager.AttackValues.Select(x => x.ToString()).ToList();

		public IParameterVM AttackSelected { get; }

		/// <summary>
		/// Each value is formatted with "N2" in the current culture, e.g. 1234.5 becomes "1,234.50"
		/// where commas group digits.
		/// </summary>
		public IReadOnlyCollection<string> GStopValues =>
			m_rasManager.GStopValues.Select(x => x.ToString("N2")).ToList();

		public IParameterVM GStopSelected { get; }

		public RasGStopType RASType
		{
			// The raw field value is cast directly. A value matching neither GStop nor RAS makes
			// both GStopEnabled and RASEnabled false.
			get => (RasGStopType)m_rasType.ValueUInt;
			set
			{
				// The enum's underlying value is written only when it differs from the field's
				// current value.
				if (unchecked((uint)value) != m_rasType.ValueUInt)
				{
					m_rasType.ValueUInt = unchecked((uint)value);
				}
			}
		}

		public bool GStopEnabled => RASType == RasGStopType.GStop;

		public bool RASEnabled => RASType == RasGStopType.RAS;
		public void IncrementAttack()
		{
			m_rasManager.IncrementAttack();
		}

		public void DecrementAttack()
		{
			m_rasManager.DecrementAttack();
		}

		public void IncrementGStop()
		{
			m_rasManager.IncrementGStop();
		}

		public void DecrementGStop()
		{
			m_rasManager.DecrementGStop();
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			// Runs once. Handlers are removed before the objects that raise them are disposed.
			if (!IsDisposed)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					m_nodeAccessLevel.AccessLevelChanged.RemoveHandler(AccessLevelChanged);
					m_cmdTuneReg.ValueChanged.RemoveHandler(UpdateCmdTuneRegisterProperties);
					m_rasType.ValueChanged.RemoveHandler(UpdateRASTypeProperties);
					m_cmdTuneReg.Dispose();
					m_rasType.Dispose();
					AttackSelected.Dispose();
					GStopSelected.Dispose();
				}
			}
		}
	}
}
