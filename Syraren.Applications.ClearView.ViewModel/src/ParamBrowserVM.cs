/*
 * Builds a parameter browser for one node. The node's parameters are sorted by description, and
 * only the group filters that those parameters actually use are offered. The selected filter
 * narrows the list from which one parameter is picked. Picking a parameter asks the factory for a
 * new view model, disposes the previous one, applies the current view mode and stores the choice
 * in the persistent settings, so the same parameter is reselected when the browser is opened
 * again. A separate position view model is created once in the constructor and is never replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;

namespace Syraren.Applications.ClearView.ViewModel
{
	public class ParamBrowserVM : ObservableObject, IRebindToActiveNode, IDisposable
	{
		private const String LABEL_POSITION = "Position";

		private readonly INode m_node;
		private readonly IParamVMFactory m_paramViewModelFactory;
		private readonly PersistentAppSettings m_settings;
		/// <summary>
		/// This is a deferred LINQ query, so every enumeration reads node.NodeParameters again and
		/// sorts it again by Description. ParamList and ParamBrowserHeader run it each time they
		/// are read.
		/// </summary>
		private readonly IEnumerable<INodeParameterBase> m_sortedParams;

		/// <summary>
		/// The constructor starts this at Null, so ParamList holds every parameter when
		/// the stored key is resolved.
		/// </summary>
		private ParamGroups m_selectedParamFilter;
		private String m_paramKeySelected;
		private IParameterVM m_paramViewModelSelected;
		private ParamViewMode m_paramViewSelected;

		// Parameter filter names
		private readonly IReadOnlyDictionary<ParamGroups, String> m_paramGroupFilterDictionary = new Dictionary<ParamGroups, String>
		{
			{ ParamGroups.Null, "All Items"},
			{ ParamGroups.CommutationInfo, "Commutation Startup"},
			{ ParamGroups.ConfigurationInfo, "Configuration Information"},
			{ ParamGroups.DriveInfo, "Drive Information"},
			{ ParamGroups.FactorySettings, "Factory Settings"},
			{ ParamGroups.FoldbackInfo, "Foldback Information"},
			{ ParamGroups.Homing, "Homing Information"},
			{ ParamGroups.IOInfo, "I/O Information"},
			{ ParamGroups.LogicPowerBack, "Logic Power Backup"},
			{ ParamGroups.MiscellaneousInfo, "Miscellaneous"},
			{ ParamGroups.ModeInfo, "Mode Information"},
			{ ParamGroups.MonitorInfo, "Monitor Port"},
			{ ParamGroups.MotionConstraints, "Motion Constraints"},
			{ ParamGroups.MotorInfo, "Motor Information"},
			{ ParamGroups.Motor0Info, "Motor 0 Information"},
			{ ParamGroups.Motor1Info, "Motor 1 Information"},
			{ ParamGroups.Motor2Info, "Motor 2 Information"},
			{ ParamGroups.Motor3Info, "Motor 3 Information"},
			{ ParamGroups.NetworkSettings, "Network Settings"},
			{ ParamGroups.NonDisplay, "Not for Display"},
			{ ParamGroups.SafetyInfo, "Safety Setup"},
			{ ParamGroups.SpecialFunctions, "Special Functions"},
			{ ParamGroups.StatusInfo, "Status Information"},
			{ ParamGroups.TuningInfo, "Tuning Information"}
		};


		public ParamBrowserVM()
			: this(ClearView.Instance.NetworkTree.ActiveNode,
				ParamVMFactory.Instance,
				ClearView.Instance.Settings)
		{
		}

		internal ParamBrowserVM(INode node, IParamVMFactory paramVmFactory, PersistentAppSettings settings)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			m_node = node;
			m_paramViewModelFactory = paramVmFactory;
			m_settings = settings;

			// Initialize private members
			m_selectedParamFilter = ParamGroups.Null;
			m_paramKeySelected = String.Empty;
			// The view mode is restored from settings before any parameter view model is created,
			// so the first one picks it up in the ParamViewModelSelected setter.
			m_paramViewSelected = m_settings.TechSupportViewMode;
			m_sortedParams = node.NodeParameters.OrderBy(p => p.Description);

			// Create dictionary for all available param groups
			var availableFilters = new Dictionary<ParamGroups, String>
			{
				{ ParamGroups.Null, m_paramGroupFilterDictionary[ParamGroups.Null] }
			};

			// Naming of available filters is dependent upon the type of node being addressed.  Do this first/separately.
			if (m_node.NodeID == cliNodeIds.NODEID_IP_HUB)
			{
				// These are added before the loop, so the TryAdd calls below keep the hub names
				// and do not replace them with the generic drive and status labels.
				availableFilters[ParamGroups.DriveInfo] = "Hub Information";
				availableFilters[ParamGroups.StatusInfo] = "Hub Status Information";
			}

			// Cycle through parameters to determine the available filters and add them to the dictionary
			foreach (var item in m_sortedParams)
			{
				var key = item.ParamGroup;
				// TryAdd keeps the first name given to a group. Every group a parameter reports
				// needs an entry in the name table, because the indexer throws
				// KeyNotFoundException for a group it does not hold.
				availableFilters.TryAdd(key, m_paramGroupFilterDictionary[key]);
			}

			// Sort the available filters alphabetically base on their names being the values of each dictionary entry and make available
			ParamFilterList = availableFilters.AsEnumerable().OrderBy(kv => kv.Value);

			// Save and set the current parameter key value (use the first in the group if one is not avaiable)
			var settingsKey = m_settings.ParamKeySelected;
			if (!String.IsNullOrEmpty(settingsKey))
			{
				// If the stored description is not in the list, the setter falls back to the first
				// parameter by description.
				ParamKeySelected = settingsKey;
			}
			else
			{
				// If the node has no parameters, this passes an empty string, which the setter
				// cannot match, so nothing is selected and no view model is created.
				ParamKeySelected = m_sortedParams.FirstOrDefault()?.Description ?? String.Empty;
			}

			var (_, viewModel) = paramVmFactory.TryCreate(node, ParameterKeys.PositionMeas, nameOverride: LABEL_POSITION);
			PositionParamViewModel = viewModel;
			// Positive values get an explicit sign and every value gets thousands separators. For
			// example, 12345 shows as "+12,345", -500 as "-500" and 0 as "0".
			PositionParamViewModel.FormatString = "{0:+#,##0;-#,##0;#,##0}";
			IsPositional = !(PositionParamViewModel is ParamEmptyVM);
		}

		public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

		public IEnumerable<KeyValuePair<ParamGroups, String>> ParamFilterList { get; private set; }

		public ParamGroups ParamFilterSelected
		{
			get => m_selectedParamFilter;
			set
			{
				if (SetProperty(ref m_selectedParamFilter, value))
				{
					// This is raised before the selection moves, so bindings reload the filtered
					// list first.
					OnPropertyChanged(nameof(ParamList));
					// The current parameter is kept when it belongs to the new group. Otherwise
					// the first parameter of that group is selected.
					var paramGroup = ParamList.FirstOrDefault(p => p.Description == ParamKeySelected)
						?? ParamList.First();

					ParamKeySelected = paramGroup.Description;
				}
			}
		}

		public IEnumerable<INodeParameterBase> ParamList => ParamFilterSelected == ParamGroups.Null
			? m_sortedParams
			: m_sortedParams.Where(p => p.ParamGroup == ParamFilterSelected);

		public String ParamKeySelected
		{
			get => m_paramKeySelected;
			set
			{
				if (value != null)
				{
					// An unknown description falls back to the first parameter in the current
					// filtered list. A null value is ignored.
					var param = ParamList.FirstOrDefault(p => p.Description == value)
						?? ParamList.FirstOrDefault();

					// SetProperty returns false when the description is unchanged, so reselecting
					// the same parameter creates no new view model.
					if (param != null && SetProperty(ref m_paramKeySelected, param.Description))
					{
						var (_, vm) = m_paramViewModelFactory.TryCreate(m_node, param);

						ParamViewModelSelected = vm;
						m_settings.ParamKeySelected = param.Description;

						// new view model, so update these fields that rely on new model
						OnPropertyChanged(nameof(ParamBrowserHeader)); // update header
					}
				}
			}
		}

		public IParameterVM ParamViewModelSelected
		{
			get => m_paramViewModelSelected;
			private set
			{
				if (value != null)
				{
					// The mode is applied before the view model is published, so bindings never
					// see it in the wrong mode.
					value.ParamViewMode = ParamViewSelected;
				}

				var oldVm = m_paramViewModelSelected;
				// The old view model is disposed only when a different instance replaces it.
				// Assigning null in Dispose therefore disposes the current one.
				if (SetProperty(ref m_paramViewModelSelected, value) && oldVm != null)
				{
					oldVm.Dispose();
				}
			}
		}

		public ParamViewMode ParamViewSelected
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

					// Persisted so the next browser opens in this view mode.
					m_settings.TechSupportViewMode = value;
				}
			}
		}

		public IParameterVM PositionParamViewModel { get; }

		public String ParamBrowserHeader
		{
			get
			{
				// get selected parameter from list property
				ushort? driveIndex = ParamList.FirstOrDefault(p => p.Description == ParamKeySelected)?.DriveParamIndex()
					?? ParamList.FirstOrDefault()?.DriveParamIndex();

				// A parameter with index 300 gives "Parameter Browser #300(0x12C)". A null index
				// or 65535 gives the plain title.
				if (driveIndex != null && driveIndex != 65535)
				{
					return $"Parameter Browser #{driveIndex}(0x{driveIndex:X})";
				}
				return "Parameter Browser";
			}
		}

		public bool IsPositional { get; }

		#region IDispose
		// Track whether Dispose has been called.
		private bool m_disposed;

		/// <summary>
		/// m_disposed makes repeated calls do nothing after the first.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Free managed ressources
					PositionParamViewModel?.Dispose();
					// Goes through the private setter, which disposes the selected view model.
					ParamViewModelSelected = null;
				}

				m_disposed = true;
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
