/*
 * Presents a node's EtherCAT parameter dictionary as two linked pick lists, object index then
 * sub-index, and builds an editor view model for the chosen entry. Choosing an index rebuilds the
 * sub-index list and selects its first entry, and choosing a sub-index resolves the matching
 * parameter, refreshes it and swaps in a new editor. Both selections are written to the persistent
 * settings on every change, so the editor reopens on the last entry. Replaced editors are
 * disposed, and the current one is disposed with this view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.NodeWatcher;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Rt;
using Syraren.Applications.ClearView.Model.Settings;
using Syraren.Applications.ClearView.ViewModel.Parameter;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.Units;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EcParamEditorVM : ObservableObject, IRebindToActiveNode
    {
        #region fields

        /// <summary>
        /// Sub-index entries with exactly this description are left out of the sub-index list.
        /// </summary>
        private const string IGNORE_PARAM_NAME = "Highest sub-index supported";

        private readonly INode m_node;

        private uint? m_selectedIndex;
        private uint? m_selectedSubIndex;
        private IEcParameterVM m_selectedParam;
        private IEcParameterBase m_selectedBaseParam;
        private readonly PersistentAppSettings m_settings;

        #endregion

        #region  Ctor, Init and Load
        public EcParamEditorVM() : this(ClearView.Instance.NetworkTree.ActiveNode, ClearView.Instance.Settings)
        { }


        /// <summary>
        /// Maps a parameter's unit to display text that is passed to the parameter view model
        /// factory in place of the default unit text.
        /// </summary>
        private readonly Dictionary<IUnit, string> m_unitOverrides = new Dictionary<IUnit, string> { { new PrefixedUnit(Prefix.Deci, TorqueLimit.PercentMax), "1000 = 100% of Peak Rated Torque" } };
        internal EcParamEditorVM(INode node, PersistentAppSettings settings)
        {
            // Throws when the node is null or is not on the EC MicroLynx hardware platform.
            if (node is null || node.HardwarePlatform != cliMNOptionReg._hwPlatforms._EC_MICROLYNX)
            {
                throw new ArgumentNullException("node");
            }

            m_node = node;

            m_settings = settings;

            // Both saved values are read before any selection is made, because setting
            // SelectedIndex selects a first sub-index and writes it back to the settings, which
            // would overwrite the saved sub-index.
            var index = m_settings.P402IndexSelected;
            var subIndex = m_settings.P402SubIndexSelected;

            // Falls back to the first available index when the saved one is not on this node, and
            // to null when the node has no EtherCAT parameters.
            SelectedIndex = IndexList.Keys.Contains(index) ? index : IndexList.Keys.FirstOrDefault();

            //Do this only after the index has been set
            if (SubIndexList.Keys.Contains((uint)subIndex))
            {
                SelectedSubIndex = subIndex;
            }
        }

        #endregion

        #region Index Properties 
        /// <summary>
        /// Rebuilt from the node on every read, one entry per distinct index, using the first
        /// parameter found for it; for example, index 4096 is labelled "1000: " followed by its
        /// parent description, or by its own description when that is blank.
        /// </summary>
        public IReadOnlyDictionary<uint, string> IndexList
        {
            get
            {
                var ecParams = m_node.EcParameters.GroupBy(p => p.Index).Select(p => p.First());

                var indexDict = new Dictionary<uint, string>();
                foreach (var p in ecParams)
                {
                    indexDict.Add(p.Index, $"{p.Index:X4}: " + (string.IsNullOrWhiteSpace(p.ParentDesc) ? p.Description : p.ParentDesc));
                }

                return indexDict;
            }
        }

        [AllowNull]
        public uint? SelectedIndex
        {
            get => m_selectedIndex;
            set
            {
                // Runs only on a real change; the sub-index list is then announced as changed and
                // the first sub-index is selected, which becomes 0 when the new index has no
                // sub-indices.
                if (SetProperty(ref m_selectedIndex, value))
                {
                    m_settings.P402IndexSelected = m_selectedIndex.GetValueOrDefault();
                    OnPropertyChanged(nameof(SubIndexList));
                    SelectedSubIndex = SubIndexList.Keys.FirstOrDefault();
                }
            }
        }
        #endregion

        #region SubIndex Properties
        public IReadOnlyDictionary<uint, string> SubIndexList
        {
            get
            {
                // A null SelectedIndex matches no parameter, so the list is empty; sub-indices are
                // shown as two hex digits plus the description.
                var ecParams = m_node.EcParameters.Where(p => p.Index.Equals(SelectedIndex) && !p.Description.Equals(IGNORE_PARAM_NAME)).GroupBy(p => p.SubIndex).Select(p => p.First());

                var subIndexDict = new Dictionary<uint, string>();
                foreach (var p in ecParams)
                {
                    subIndexDict.Add(p.SubIndex, $"{p.SubIndex:X2}: {p.Description}");
                }

                return subIndexDict;
            }
        }

        [AllowNull]
        public uint? SelectedSubIndex
        {
            get => m_selectedSubIndex;
            set
            {
                // Only a real change is persisted, but the parameter lookup below runs on every
                // set.
                if (SetProperty(ref m_selectedSubIndex, value))
                {
                    m_settings.P402SubIndexSelected = m_selectedSubIndex.GetValueOrDefault();
                }

                // Expects at most one parameter per index and sub-index pair, since
                // SingleOrDefault throws when more than one matches; no match yields null and
                // clears the editor.
                SelectedBaseParam = m_node.EcParameters.SingleOrDefault(p => p.Index.Equals(SelectedIndex) && p.SubIndex.Equals(SelectedSubIndex));

            }
        }

        [AllowNull]
        private IEcParameterBase SelectedBaseParam
        {
            set
            {
                // The parameter is refreshed and the editor rebuilt only when a different
                // parameter is selected.
                if (SetProperty(ref m_selectedBaseParam, value))
                {
                    m_selectedBaseParam?.Refresh();
                    string? unitOverride = null;
                    if(m_selectedBaseParam?.UnitType is not null)
                    {
                        if(m_unitOverrides.ContainsKey(m_selectedBaseParam.UnitType))
                        {
                            unitOverride = m_unitOverrides[m_selectedBaseParam.UnitType];
                        }
                    }

                    // Only double and string parameters get an editor; any other parameter type
                    // leaves SelectedParameter null.
                    if(m_selectedBaseParam is IEcParameter<double> doubleParam)
                    {
                        SelectedParameter = EcParamVmFactory.Instance.Create(m_node, doubleParam, null, null, unitOverride);
                    }
                    else if(m_selectedBaseParam is IEcParameter<string> strParam)
                    {
                        SelectedParameter = EcParamVmFactory.Instance.Create(m_node, strParam, null, null, unitOverride);
                    }
                    else
                    {
                        SelectedParameter = null;
                    }
                }
            }
        }
        #endregion

        #region Properties
        public IEcParameterVM SelectedParameter
        {
            get => m_selectedParam;
            private set
            {
                // Forces every new editor into drive view mode before it is published.
                if (value is not null)
                {
                    value.ParamViewMode = ParamViewModeEnum.Drive;
                }

                var old = m_selectedParam;
                // The previous editor is disposed only after it has really been replaced, so
                // setting the same instance again keeps it alive.
                if (SetProperty(ref m_selectedParam, value) && old is not null)
                {
                    old.Dispose();
                }
            }
        }
        #endregion

        #region IDisposable Implementation

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                base.Dispose(disposing);

                if (disposing)
                {
                    // Only the current editor needs disposing here, because earlier ones were
                    // disposed when they were replaced.
                    m_selectedParam?.Dispose();
                }
            }
        }
        #endregion
    }
}
