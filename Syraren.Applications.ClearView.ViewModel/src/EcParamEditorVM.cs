/*
 * Lets the user pick an object in an EtherCAT node's dictionary by index and sub-index, and edit
 * it through a parameter view model. Both lists are built on demand from the node's EcParameters,
 * and the last choices are saved to and restored from the application settings. Setting
 * SelectedIndex refreshes the sub-index list and selects its first entry, and setting
 * SelectedSubIndex looks up the matching parameter. That lookup reads the parameter again, picks a
 * unit caption override and builds a view model by value type, disposing the one shown before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Units;
using Syraren.Utilities.WeakEvents;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EcParamEditorVM : ObservableObject, IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Sub-index entries with this description, compared ignoring case, are left out of
        /// SubIndexList.
        /// </summary>
        private const string IGNORE_PARAM_NAME = "Highest sub-index supported";

        private readonly IEcNode m_node;

        private uint? m_selectedIndex;
        private uint? m_selectedSubIndex;
        private IParameterVM m_selectedParam;
        private IEcParameterBase m_selectedBaseParam;

        // Add Unit overrides here.
        readonly Dictionary<IUnit, string> m_unitOverrides = new Dictionary<IUnit, string>()
        {
            { new PrefixedUnit(Prefix.Deci, TorqueLimit.PercentMax), "1000 = 100% of Peak Rated Torque" },
        };

        /// <summary>
        /// Keyed by the lowercase four-digit hex index, a space and the decimal sub-index, matching
        /// the string built in SelectedBaseParam; an entry here wins over the unit-type override.
        /// </summary>
        readonly Dictionary<string, string> m_unitOverridesPerParam = new Dictionary<string, string>()
        {
            { "6087 0", "1000 = 100% of Peak Rated Torque/sec" },
        };

        public EcParamEditorVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.Settings)
        {
        }

        internal EcParamEditorVM(INode node, PersistentAppSettings settings)
        {
            // Any node that is not an IEcNode, null included, is rejected with
            // ArgumentNullException.
            if (!(node is IEcNode ecNode))
                throw new ArgumentNullException(nameof(node));

            m_node = ecNode;
            m_settings = settings;

            // Restore user selected index
            var selection = m_settings.P402IndexSelected;
            // Both saved values are read before SelectedIndex is set, because its setter writes
            // new index and sub-index values back to the settings.
            var subSelection = m_settings.P402SubIndexSelected;
            // Falls back to the first index, or to 0 when the node has no parameters, since
            // FirstOrDefault on uint keys yields 0 rather than null.
            SelectedIndex = IndexList.Keys.Contains(selection) ? selection : IndexList.Keys.FirstOrDefault();

            // Restores the saved sub-index only if it exists under the chosen index; otherwise the
            // first sub-index picked by the index setter stays.
            if(SubIndexList.Keys.Contains(subSelection))
                SelectedSubIndex = subSelection;
        }

        #region IParameterInfo

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds> { cliNodeIds.NODEID_EC };

        #endregion IParameterInfo

        #region ViewModel specific properties

        /// <summary>
        /// Rebuilt on every read, with one entry per index taken from its first parameter and
        /// labelled in four-digit hex; index 0x6087 shows as "6087: " followed by the parent
        /// description, or by its own description when the parent one is blank.
        /// </summary>
        public IReadOnlyDictionary<uint, string> IndexList => m_node.EcParameters.GroupBy(p => p.Index).Select(p => p.First()).ToDictionary(f => f.Index, f => $"{f.Index:X4}: " + (string.IsNullOrWhiteSpace(f.ParentDesc) ? f.Description : f.ParentDesc));
        
        public uint? SelectedIndex
        {
            get => m_selectedIndex;
            set
            {
                if (SetProperty(ref m_selectedIndex, value))
                {
                    m_settings.P402IndexSelected = m_selectedIndex.GetValueOrDefault();
                    OnPropertyChanged(nameof(SubIndexList));

                    // Runs after SubIndexList is re-raised, so the first sub-index of the new
                    // index is selected.
                    SelectedSubIndex = SubIndexList.Keys.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// A null SelectedIndex matches no parameter, so the list is then empty; duplicate
        /// sub-indices keep their first parameter, labelled in two-digit hex.
        /// </summary>
        public IReadOnlyDictionary<uint, string> SubIndexList => m_node.EcParameters.Where(p => p.Index.Equals(SelectedIndex) && !p.Description.Equals(IGNORE_PARAM_NAME, StringComparison.OrdinalIgnoreCase)).GroupBy(p => p.SubIndex).Select(p => p.First()).ToDictionary(f => f.SubIndex, f => $"{f.SubIndex:X2}: {f.Description}");

        public uint? SelectedSubIndex
        {
            get => m_selectedSubIndex;
            set
            {
                // The setting is persisted only on a real change, but the parameter lookup below
                // runs on every assignment: switching to another index whose first sub-index is
                // also 0 makes SetProperty return false, yet the parameter must still follow the
                // new index.
                if (SetProperty(ref m_selectedSubIndex, value))
                {
                    m_settings.P402SubIndexSelected = m_selectedSubIndex.GetValueOrDefault();
                }

                // The SelectedBaseParam setter call is wrapped in case the SubIndexList did not get updated yet to reflect
                // the change in the selected index. This seems to happen from time to time...
                SelectedBaseParam = m_node.EcParameters.SingleOrDefault(p => p.Index.Equals(SelectedIndex) && p.SubIndex.Equals(SelectedSubIndex));

            }
        }

        private IEcParameterBase SelectedBaseParam
        {
            set
            {
                if (SetProperty(ref m_selectedBaseParam, value))
                {
                    // Refresh in case this parameter is not otherwise read by the Store
                    m_selectedBaseParam?.Refresh();

                    // The unit-type override is looked up first, and a per-parameter entry then
                    // replaces it.
                    string unitOverride = null;
                    if (m_selectedBaseParam?.UnitType != null)
                    {
                        if (m_unitOverrides.ContainsKey(m_selectedBaseParam.UnitType))
                        {
                            unitOverride = m_unitOverrides[m_selectedBaseParam.UnitType];
                        }
                    }

                    // Index 0x6087 with sub-index 0 gives "6087 0" and picks up the per-second
                    // caption; a null parameter yields " ", which matches no key.
                    string keyString = $"{m_selectedBaseParam?.Index:x4} {m_selectedBaseParam?.SubIndex}";
                    if (m_unitOverridesPerParam.ContainsKey(keyString))
                    {
                        unitOverride = m_unitOverridesPerParam[keyString];
                    }

                    // Only double, string and bit-field parameters get an editor; any other type,
                    // or no match, clears SelectedParameter, which disposes the old view model.
                    if (m_selectedBaseParam is IEcParameter<double> doubleParam)
                        SelectedParameter = ParamVMFactory.Instance.Create(m_node, doubleParam, null, null, unitOverride);
                    else if (m_selectedBaseParam is IEcParameter<string> stringParam)
                        SelectedParameter = ParamVMFactory.Instance.Create(m_node, stringParam, null, null, unitOverride);
                    else if (m_selectedBaseParam is IEcBitFieldParam bitParam)
                        SelectedParameter = ParamVMFactory.Instance.Create(m_node, bitParam, null, null, unitOverride);
                    else
                        SelectedParameter = null;
                }
            }
        }

        public IParameterVM SelectedParameter
        {
            get => m_selectedParam;
            private set
            {
                // The view mode is set before the new model is stored and announced, so bindings
                // never see it in another mode.
                if (value != null)
                    value.ParamViewMode = ParamViewMode.Drive;

                // The oldParam is a reference to m_selectedParam before it gets overwritten by SetProperty
                var oldParam = m_selectedParam;

                // The replaced view model is disposed only when the reference actually changes, so
                // reassigning the same instance keeps it alive.
                if (SetProperty(ref m_selectedParam, value))
                    oldParam?.Dispose();
            }
        }
        #endregion ViewModel specific properties

        #region IDisposable

        private bool m_disposed;
        private readonly PersistentAppSettings m_settings;

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Only the view model currently shown is owned here, because earlier ones were
                // disposed when they were replaced.
                if (disposing)
                    m_selectedParam?.Dispose();

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable
    }
}
