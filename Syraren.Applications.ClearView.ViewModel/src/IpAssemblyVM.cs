/*
 * Builds the display rows for an EtherNet/IP native node's assembly parameters. MakeDisplayItems
 * first disposes the previous rows and looks up the node's T2O override bit field. It then creates
 * a parameter view model for each requested key and pairs the parameter, or each of its bit
 * fields, with an override field matched by name. Rows are kept in m_data so they can be disposed
 * on the next build or when this view model is disposed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Parameter;

namespace Syraren.Applications.ClearView.ViewModel
{
    /// <summary>
    /// End-user view model for displaying/editing dynamic assembly IP addresses for a given node.
    /// </summary>
    public class IpAssemblyVM : ObservableObject, IRebindToActiveNode
    {
        private bool m_disposed;

        /// <summary>
        /// Construct the instance and bind to the given node.
        /// </summary>
        /// <param name="node">Initially bound node.</param>
        /// <exception cref="ArgumentNullException">If parameter is not EtherNetIP node.</exception>
        public IpAssemblyVM() : this(ClearView.Instance.NetworkTree.ActiveNode) { }

        internal IpAssemblyVM(INode node)
        {
            // Any node that is not an IIpNativeNode, null included, is rejected, so Node is always
            // an EtherNet/IP native node.
            if (node is not IIpNativeNode ipNode)
            {
                throw new ArgumentNullException(nameof(node));
            }

            m_data = new List<IpAsmParamData>();
            Node = ipNode;
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds> { cliNodeIds.NODEID_IP_NATIVE };

        /// <summary>
        /// displayParams maps each key to whether it is shown as bit fields and to its label. Keys
        /// with no parameter view model are skipped. The same m_data list is returned every time,
        /// so an earlier caller's list is cleared and refilled by the next call.
        /// </summary>
        public IList<IpAsmParamData> MakeDisplayItems(Dictionary<ParameterKeys, (bool isBitField, string label)> displayParams)
        {
            // Dispose any currently held items before re-creating them.
            foreach (var item in m_data)
            {
                // Disposing unsubscribes the old rows from access-level and override events before
                // they are dropped.
                item.Dispose();
            }
            m_data.Clear();

            // When the node has no such bit field, overrideBitField stays null. The
            // null-conditional lookups below then find no overrides, and every row becomes
            // read-only.
            _ = Node.TryGetBitFieldParam(ParameterKeys.IP_ASM_OVERRIDE_CONTROL, out IBitFieldParam overrideBitField);

            // Create the front-end data.
            foreach (var item in displayParams)
            {
                var param = GetParamVM(item.Key, Node);
                if (param != null)
                {
                    if (item.Value.isBitField)
                    {
                        var fields = new List<(IParamField field, IParamField? childOverride)>();
                        foreach (var field in GetFields(item.Key, Node))
                        {
                            IParamField? childOverride = null;

                            // Try to match a child bitfield override for this field.
                            overrideBitField?.TryGetField(item.Key.ToString() + " (" + field.Key + ")", out childOverride);

                            fields.Add((field, childOverride));
                        }

                        m_data.Add(new IpAsmParamData(param, item.Value.label, Node.NodeAccessLevel, fields));
                    }
                    else
                    {
                        // Try to match an override for this parameter.
                        IParamField? overrideFld = null;
                        // A plain parameter's override is looked up by the key name alone.
                        overrideBitField?.TryGetField(item.Key.ToString(), out overrideFld);

                        m_data.Add(new IpAsmParamData(param, item.Value.label, Node.NodeAccessLevel, overrideFld));
                    }
                }
            }

            return m_data;
        }

        /// <summary>
        /// Get the node that the view model is bound to.
        /// </summary>
        public INode Node { get; }

        public static IParameterVM? GetParamVM(ParameterKeys key, INode node)
        {
            // Returns null when the factory cannot create a view model for this key on this node.
            var (isFound, paramVM) = ParamVMFactory.Instance.TryCreate(node, key, ParamNameFormat.DisplayLong);
            return isFound ? paramVM : null;
        }

        /// <summary>
        /// Returns an empty list when the key is not a bit-field parameter on the node, so such a
        /// row gets no child fields.
        /// </summary>
        public static IReadOnlyCollection<IParamField> GetFields(ParameterKeys key, INode node)
        {
            if (node.TryGetBitFieldParam(key, out IBitFieldParam bitField))
            {
                return bitField.GetAllFields();
            }

            return new List<IParamField>();
        }

        private readonly IList<IpAsmParamData> m_data;

        #region IDisposable

        /// <summary>
        /// Disposes the current rows once; later calls return immediately.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                foreach (var item in m_data)
                {
                    item.Dispose();
                }
            }

            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
