/*
 * Builds a text report of every EtherCAT parameter on one node and saves it to a file the user
 * picks. The constructor refreshes each parameter and arranges them into a report section, nesting
 * entries that share a parent description under one heading item. The save command prompts for a
 * path through a recent-file manager and writes the section as tab-indented lines, one line for
 * each item. ReloadEtherCatParams repeats the load to bring the values up to date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.NodeWatcher;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Rt;
using Syraren.Applications.ClearView.ViewModel.Node;
using Syraren.Applications.ClearView.ViewModel.Report;
using Syraren.Utilities.MvvmToolKit;
using Syraren.Utilities.RecentFiles;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class EcReportVM : ObservableObject, IRebindToActiveNode
    {
        #region fields
        private readonly IEnumerable<IEcParameterBase> m_params;
        private readonly INode m_node;

        private readonly NodeVM m_nodeViewModel;

        private IReportSection m_ecParamSection;

        private readonly RelayCommand m_ecParamReportSavePrompt;

        private readonly IRecentFileManager m_recentFileManager;
        private const string FileExtension = ".txt";
        #endregion

        #region Ctor, Init
        public EcReportVM() : this(ClearView.Instance.NetworkTree, ClearView.Instance.NetworkTree.ActiveNode)
        { }

        public EcReportVM(INode node) : this(ClearView.Instance.NetworkTree, node)
        { }

        public EcReportVM(INetworkTree networkTree) : this(networkTree, ClearView.Instance.NetworkTree.ActiveNode)
        { }

        internal EcReportVM(INetworkTree networkTree, INode node)
        {
            // Throws when the node is null or is not on the EC MicroLynx hardware platform.
            if (node is null || node.HardwarePlatform != cliMNOptionReg._hwPlatforms._EC_MICROLYNX)
            {
                throw new ArgumentNullException("node");
            }

            m_params = node.EcParameters;
            m_node = node;
            m_nodeViewModel = new NodeVM(networkTree, m_node);
            Title = $"EtherCat Parameter Report - Node{m_node.Address.MultiAddress}";

            EtherCatParamsSection = LoadEtherCatParams();

            m_recentFileManager = new RecentFileManager(FileFilter, "Syraren.Applications.ClearView", "RecentConfigReportFiles", 10, Environment.SpecialFolder.CommonApplicationData, true);

            // The save command stays disabled while the node has no parameters at all.
            m_ecParamReportSavePrompt = new RelayCommand(_SavePrompt, () => m_node.Parameters.Any());
        }
        #endregion

        #region Properties
        public string? NodeLabel => m_nodeViewModel?.NodeLabel;

        public string Title { get; }
        
        [AllowNull]
        public IReportSection EtherCatParamsSection
        {
            get => m_ecParamSection; [MemberNotNull(nameof(m_ecParamSection))]
            private set => SetProperty(ref m_ecParamSection, value);
        }
        #endregion

        #region EC Specific Functions 
        /// <summary>
        /// Uses the EC Param Collection to Load the EtherCat Parameters from the Node.
        /// </summary>
        private IReportSection LoadEtherCatParams()
        {
            //Create the report section.
            var reportSection = new ReportSection("Parameter Name (Index Sub-Index) ------------ Value");

            foreach (var param in m_params)
            {
                // Each parameter is refreshed so the report shows the current value rather than an
                // earlier one.
                param.Refresh();
                IReportItem item = new EcReportItem($"{param.Index:X4}:{param.SubIndex:X2} {param.Description}", param.ReportValue, param.Index, param.SubIndex);
                // Grouping relies on enumeration order: sub-index 0 of a parented parameter opens
                // a new heading with an empty value, and later sub-indices are appended to the
                // last top-level item. For example, 1A00:00 then 1A00:01 give one heading with two
                // children. A non-zero sub-index arriving first attaches to whichever item is
                // last, and throws when the section is still empty.
                if (param.ParentDesc is not null)
                {
                    if (param.SubIndex == 0)
                    {
                        IReportItem collection = new ReportItem(param.ParentDesc, String.Empty);
                        collection.Items.Add(item);
                        reportSection.ReportItems.Add(collection);
                    }
                    else
                    {
                        reportSection.ReportItems[reportSection.ReportItems.Count - 1].Items.Add(item);
                    }
                    continue;
                }
                reportSection.ReportItems.Add(item);
            }

            return reportSection;
        }

        /// <summary>
        /// Kicks off the loading process again.
        /// </summary>
        public void ReloadEtherCatParams() => EtherCatParamsSection = LoadEtherCatParams();
        #endregion  

        public ICommand SavePrompt => m_ecParamReportSavePrompt;

        private void _SavePrompt()
        {
            var saveResult = m_recentFileManager.PromptSave(string.Empty, FileExtension);
            // Cancelling the prompt writes nothing.
            if (saveResult == Result.Cancelled)
            {
                return;
            }

            // An accepted prompt that leaves no active file raises an exception instead of failing
            // silently.
            if (m_recentFileManager.ActiveFile is not null)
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
            var stringBuilder = new StringBuilder();
            
            // The file starts with the section title, followed by the items.
            stringBuilder.AppendLine(EtherCatParamsSection.Title);
            BuildReportItemsText(stringBuilder, EtherCatParamsSection.ReportItems);

            var reportText = stringBuilder.ToString();

            System.IO.File.WriteAllText(filePath, reportText);
        }

        /// <summary>
        /// Walks the item tree depth first, writing "label, tab, value" for each item with one
        /// leading tab per nesting level, so a heading sits at column zero and its children are
        /// indented by one tab.
        /// </summary>
        private void BuildReportItemsText(StringBuilder sb, IList<IReportItem> reportItems, int depth = 0)
        {
            foreach(var reportItem in reportItems)
            {
                sb.Append(new string('\t', depth));
                sb.AppendLine(reportItem.Label + "\t" + reportItem.Value);
                BuildReportItemsText(sb, reportItem.Items, depth + 1);
            }
        }

        private static readonly string[] FileFilter = {
            "Text Files (*.txt)|*.txt",
            "All files (*.*)|*.*"
        };

        public static KeyGesture SaveGesture { get; } = new KeyGesture(Key.S, ModifierKeys.Control);

        /// <summary>
        /// Display text for the Ctrl+S gesture, produced by the WPF key gesture converter.
        /// </summary>
        public static string SaveGestureText { get; } = new KeyGestureConverter().ConvertToString(SaveGesture);
    }
}
