/*
 * Drives a parameter browser for one node: it lists the node's parameters sorted by key, offers a
 * filter made of the groups those parameters belong to, and creates a parameter view model for the
 * selected key. The selected key and view mode are read from PersistentAppSettings on construction
 * and written back on change, so a new browser restores the last selection. Changing the filter
 * reselects a key within the filtered list, and changing the key replaces and disposes the
 * previous parameter view model. A separate view model shows the measured position.
 */
namespace Syraren.Applications.ClearView.ViewModel;

using Model.Nodes;
using Model.Parameters;
using System;
using System.Linq;
using System.Collections.Generic;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

public class ParamBrowserVM : ObservableObject, IRebindToActiveNode
{
	private const string LABEL_POSITION = "Position";

	private readonly INode m_node;
	private readonly IParamVMFactory m_paramViewModelFactory;
	private readonly PersistentAppSettings m_settings;

	private ParamGroups m_selectedParamFilter;
	private string m_paramKeySelected;
	private IParameterVM m_paramViewModelSelected;
	private ParamViewModeEnum m_paramViewSelected;

	/// <summary>
	/// OrderBy is deferred, so ParamList and the constructor re-enumerate and re-sort the node's
	/// parameters on each use rather than holding a snapshot.
	/// </summary>
	private readonly IEnumerable<IParameterBase> m_sortedParams;

	public ParamBrowserVM()
		: this(ClearView.Instance.NetworkTree.ActiveNode, ParamVMFactory.Instance, ClearView.Instance.Settings)
	{
	}

	/// <summary>
	/// The constructor looks up the display name of every group found on the node here, so each
	/// group a parameter can carry needs an entry or the lookup throws KeyNotFoundException.
	/// </summary>
	private readonly IReadOnlyDictionary<ParamGroups, string> m_paramGroupFilterDictionary = new Dictionary<ParamGroups, string>
	{
		{ParamGroups.ALL, "All Items"},
		{ParamGroups.COMMUTATION_STARTUP, "Commutation Startup"},
		{ParamGroups.CONFIG, "Configuration Information"},
		{ParamGroups.DRIVE_INFO, "Drive Information"},
		{ParamGroups.FACTORY, "Factory Settings"},
		{ParamGroups.FOLDBACK_INFO, "Foldback Information"},
		{ParamGroups.HOMING, "Homing Information"},
		{ParamGroups.IO_INFO, "I/O Information"},
		{ParamGroups.LPB, "Logic Power Backup"},
		{ParamGroups.MISC, "Miscellaneous"},
		{ParamGroups.MODE_INFO, "Mode Information"},
		{ParamGroups.MONITORPORT, "Monitor Port"},
		{ParamGroups.MOTION_CONSTRAINT, "Motion Constraints"},
		{ParamGroups.MOTOR_INFO, "Motor Information"},
		{ParamGroups.NOT_FOR_DISPLAY, "Not for Display"},
		{ParamGroups.SAFETY_SETUP, "Safety Setup"},
		{ParamGroups.SPECIAL, "Special Functions"},
		{ParamGroups.STATUS_INFO, "Status Information"},
		{ParamGroups.TUNING_INFO, "Tuning Information"},
	};

	internal ParamBrowserVM(INode node, IParamVMFactory paramViewModelFactory, PersistentAppSettings settings)
	{
		if (node == null)
			throw new ArgumentNullException(nameof(node));

		// Setup Fields
		m_node = node;
		m_paramViewModelFactory = paramViewModelFactory;
		m_settings = settings;

		// Setup defaults
		m_selectedParamFilter = ParamGroups.ALL;
		m_paramKeySelected = string.Empty;
		m_paramViewSelected = m_settings.TechSupportViewMode;

		// Setup Params
		m_sortedParams = node.Parameters.OrderBy(p => p.Key);

		// Setup Filters
		var paramFilter = new Dictionary<ParamGroups, string>();
		foreach (var p in m_sortedParams)
		{
			var paramGroup = p.ParamGroup;
			// TryAdd ignores groups already added, so each group appears once however many
			// parameters share it.
			paramFilter.TryAdd(paramGroup, m_paramGroupFilterDictionary[paramGroup]);
		}
		// Filter entries are ordered by display name, not by enum value.
		ParamFilterList = paramFilter.AsEnumerable().OrderBy(kv => kv.Value);

		// Setup Default Param
		var paramKey = m_settings.ParamKeySelected;
		// A stored key that is no longer present is handled by the ParamKeySelected setter, which
		// falls back to the first parameter in the list.
		if (!string.IsNullOrEmpty(paramKey))
		{
			ParamKeySelected = paramKey;
		}
		else
		{
			ParamKeySelected = m_sortedParams.FirstOrDefault()?.Key ?? string.Empty;
		}

		// Setup position param
		(_, PositionParamViewModel) = paramViewModelFactory.TryCreate(node, ParameterKeys.PosnMeasured, ParamNameFormatEnum.Long, null, LABEL_POSITION,
			null, null);
		// Shows an explicit sign and thousands separators: 1234 displays as +1,234, -1234 as
		// -1,234, and zero as 0.
		PositionParamViewModel.FormatString = "{0:+#,##0;-#,##0;#,##0}";
	}

	#region Properties

	public IEnumerable<KeyValuePair<ParamGroups, string>> ParamFilterList { get; private set; }

	public ParamGroups ParamFilterSelected
	{
		get => m_selectedParamFilter;
		set
		{
			if (SetProperty(ref m_selectedParamFilter, value))
			{
				// We just updated the filter, need to select the first param in the list, otherwise we may be viewing a param
				// that isn't even in the filter list
				OnPropertyChanged(nameof(ParamList));
				// Keeps the current key when it is still in the filtered list, otherwise falls
				// back to the first listed parameter.
				var p = ParamList.FirstOrDefault(p => p.Key == ParamKeySelected) ?? ParamList.First();
				ParamKeySelected = p.Key;
			}
		}
	}

	public IEnumerable<IParameterBase> ParamList
	{
		get
		{
			return ParamFilterSelected == ParamGroups.ALL ? m_sortedParams : m_sortedParams.Where(p => p.ParamGroup == ParamFilterSelected);
		}
	}

	public string ParamKeySelected
	{
		get => m_paramKeySelected;
		set
		{
			// A null is ignored, an unknown key falls back to the first parameter in the current
			// list, and an empty list leaves the selection unchanged.
			if (value == null) return;
			var p = ParamList.FirstOrDefault(p => p.Key == value) ?? ParamList.FirstOrDefault();
			if (p == null) return;
			// Only an actual key change creates a new view model, persists the key and refreshes
			// the header.
			if (SetProperty(ref m_paramKeySelected, p.Key))
			{
				(_, ParamViewModelSelected) = m_paramViewModelFactory.TryCreate(m_node, p);
				m_settings.ParamKeySelected = p.Key;
				OnPropertyChanged(nameof(ParamBrowserHeader));
			}
		}
	}

	public IParameterVM ParamViewModelSelected
	{
		get => m_paramViewModelSelected;
		private set
		{
			// The new view model takes the current view mode before it is published; the old one
			// is disposed only when the swap changed the value, so re-assigning the same instance
			// does not dispose it.
			if (value != null) value.ParamViewMode = ParamViewSelected;
			var oldVM = m_paramViewModelSelected;
			if (SetProperty(ref m_paramViewModelSelected, value))
			{
				oldVM?.Dispose();
			}
		}
	}

	public ParamViewModeEnum ParamViewSelected
	{
		get => m_paramViewSelected;
		set
		{
			if (SetProperty(ref m_paramViewSelected, value))
			{
				if (ParamViewModelSelected != null)
				{
					ParamViewModelSelected.ParamViewMode = value;
				}

				m_settings.TechSupportViewMode = value;
			}
		}
	}

	public IParameterVM PositionParamViewModel { get; }
	#endregion

	#region Implement Interface IRebindToActiveDrive

	protected override void Dispose(bool disposing)
	{
		if (!IsDisposed)
		{
			if (disposing)
			{
				PositionParamViewModel?.Dispose();
				// Assigning null goes through the setter, which disposes the selected view model.
				ParamViewModelSelected = null;
			}

			base.Dispose(disposing);
		}
	}

	#endregion

	public string ParamBrowserHeader
	{
		get
		{
			var driveParamIndex = m_paramViewModelSelected?.DriveParamIndex;
			// A null index or 65535 gives the plain title; for example, index 300 gives "Parameter
			// Browser #300(0x12C)".
			if (driveParamIndex is not null and not 65535)
			{
				return $"Parameter Browser #{driveParamIndex}(0x{driveParamIndex:X})";
			}

			return "Parameter Browser";
		}
	}
}
