/*
 * Builds a report tree of one EtherCAT node's parameters and writes it as a tab-indented text
 * file. The constructor loads the tree once through LoadEtherCatParams, which refreshes each
 * parameter and groups sub-indexed entries under a parent item. ReloadEtherCatParams rebuilds that
 * tree on demand. The save command prompts through the recent-file manager, and SaveEcParamReport
 * then walks the tree recursively to produce the text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Report;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EcReportVM : ObservableObject, IRebindToActiveNode
    {
        private readonly IEnumerable<IEcParameterBase> m_params;
        private readonly IEcNode m_node;
        private readonly NodeVM m_nodeViewModel;
        private IReportSection m_ecParamSection;
        private bool m_disposed;
        private readonly IRelayCommand m_ecParamReportSavePrompt;
        private readonly IRecentFileManager m_recentFileManager;
        private const string FILE_EXTENSION = ".txt";

        /// <summary>
        /// The convenience constructors fall back to the ClearView singleton's network tree and
        /// active node for whichever argument is not supplied.
        /// </summary>
        public EcReportVM() : this(ClearView.Instance.NetworkTree, ClearView.Instance.NetworkTree.ActiveNode) { }
        public EcReportVM(INode node) : this(ClearView.Instance.NetworkTree, node) { }
        public EcReportVM(INetworkTree networkTree) : this(networkTree, ClearView.Instance.NetworkTree.ActiveNode) { }

        internal EcReportVM(INetworkTree networkTree, INode node)
        {
            // Any node that is not an IEcNode, null included, is rejected here, so every other
            // member can rely on m_node being a non-null EtherCAT node.
            if (node is not IEcNode ecNode)
            {
                throw new ArgumentNullException(nameof(node));
            }

            m_node = ecNode;
            m_params = m_node.EcParameters;
            m_nodeViewModel = new NodeVM(networkTree, m_node);

            Title = $"EtherCat Parameter Report - Node{m_node.Address.MultiAddress}";
            // Setting the section in the constructor satisfies the MemberNotNull contract on the
            // setter; the tree is a snapshot that changes only on ReloadEtherCatParams.
            EtherCatParamsSection = LoadEtherCatParams();

            m_recentFileManager = new RecentFileManager(FileFilter, "Syraren.Applications.ClearView", "RecentConfigReportFiles", 10,
                Environment.SpecialFolder.CommonApplicationData, true);

            // The save command can execute only while the node reports at least one entry in
            // NodeParameters; m_params is not consulted here.
            m_ecParamReportSavePrompt = new RelayCommandWrapper(SavePromptCmd, () => m_node.NodeParameters.Any());
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => new List<cliNodeIds> { cliNodeIds.NODEID_EC };

        public string? NodeLabel => m_nodeViewModel?.NodeLabel;

        public string Title { get; }
        public IReportSection EtherCatParamsSection
        {
            get => m_ecParamSection;
            [MemberNotNull(nameof(m_ecParamSection))]
            private set => SetProperty(ref m_ecParamSection, value);
        }

        /// <summary>
        /// Parameters without ParentDesc become top-level items. One with ParentDesc and SubIndex 0
        /// opens a new group item, and later ones with a non-zero SubIndex join the last top-level
        /// item. A group's SubIndex 0 entry must therefore come before its other sub-indices. With
        /// an empty list, the index below is -1 and throws ArgumentOutOfRangeException.
        /// </summary>
        private IReportSection LoadEtherCatParams()
        {
            var ecParamSection = new ReportSection("Parameter Name (Index Sub-Index) ------------ Value");

            foreach (var ecParam in m_params)
            {
                // Refresh runs before ReportValue is read, so the report shows the value at load
                // time.
                ecParam.Refresh();

                // For example, Index 0x2001 with SubIndex 5 gives a label starting "2001:05 ",
                // followed by the description.
                var reportItem = new EcReportItem($"{ecParam.Index:X4}:{ecParam.SubIndex:X2} {ecParam.Description}",
                    ecParam.ReportValue, ecParam.Index, ecParam.SubIndex);

                if (ecParam.ParentDesc != null)
                {
                    if (ecParam.SubIndex == 0)
                    {
                        // The group item carries an empty value; its children hold the actual
                        // values.
                        var subItem = new ReportItem(ecParam.ParentDesc, string.Empty);
                        subItem.Items.Add(reportItem);
                        ecParamSection.ReportItems.Add(subItem);
                    }
                    else
                    {
                        ecParamSection.ReportItems[ecParamSection.ReportItems.Count - 1].Items.Add(reportItem);
                    }
                }
                else
                {
                    ecParamSection.ReportItems.Add(reportItem);
                }
            }
            return ecParamSection;
        }

        public void ReloadEtherCatParams()
        {
            EtherCatParamsSection = LoadEtherCatParams();
        }

        public static KeyGesture SaveGesture { get; } = new KeyGesture(Key.S, ModifierKeys.Control);
        public static string SaveGestureText { get; } = new KeyGestureConverter().ConvertToString(SaveGesture)!;
        public ICommand SavePrompt => m_ecParamReportSavePrompt;

        private static readonly string[] FileFilter = new string[]
        {
            "Text Files (*.txt)|*.txt",
            "All files (*.*)|*.*",
        };

        /// <summary>
        /// A Cancel result returns without writing anything. Any other result needs ActiveFile to
        /// be set by the prompt, otherwise the command throws.
        /// </summary>
        private void SavePromptCmd()
        {
            var result = m_recentFileManager.PromptSave(string.Empty, FILE_EXTENSION);

            if (result == Result.Cancel)
            {
                return;
            }

            if (m_recentFileManager.ActiveFile != null)
            {
                SaveEcParamReport(m_recentFileManager.ActiveFile);
            }
            else
            {
                throw new InvalidOperationException("EtherCAT parameter report could not be saved");
            }
        }

        internal void SaveEcParamReport(string filePath)
        {
            var sb = new StringBuilder();

            // The section title forms the first line of the file, followed by the items at depth
            // zero.
            sb.AppendLine(EtherCatParamsSection.Title);
            BuildReportItemsText(sb, EtherCatParamsSection.ReportItems);

            var content = sb.ToString();

            File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// The walk is depth-first, and each line is indented with one tab per level. For example,
        /// a group "G" writes "G" followed by a tab and an empty value, and its child writes a tab,
        /// then its label, a tab and its value.
        /// </summary>
        private void BuildReportItemsText(StringBuilder sb, IList<IReportItem> reportItems, int depth = 0)
        {
            foreach (var item in reportItems)
            {
                sb.Append(new string('\t', depth));
                sb.AppendLine(item.Label + '\t' + item.Value);

                BuildReportItemsText(sb, item.Items, depth + 1);
            }
        }


        /// <summary>
        /// Only the flag is set, because this class holds no subscriptions or resources to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        /// <summary>
        /// Dispose of all objects which require it within this object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
