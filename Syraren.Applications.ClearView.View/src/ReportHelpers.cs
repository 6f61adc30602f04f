/*
 * Helpers shared by the report windows for printing. A report section becomes a two-column table
 * of label and value rows, with each item's sub-items indented under it. Printing sends a flow
 * document to the printer chosen in a print dialog, under a job description made of the report
 * name and the node label, with a footer line naming both on every page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Syraren.Applications.ClearView.ViewModel.Report;

namespace Syraren.Applications.ClearView.View
{
    internal static class ReportHelpers
    {
        #region Public Methods

        /// <summary>
        /// Builds a two-column table, label then value, with one row per report item of the
        /// section; sub-items follow their parent, indented one step per level.
        /// </summary>
        public static Table CreateConfigReportSectionTable(IReportSection section)
        {
            var table = new Table();
            var rowGroup = new TableRowGroup();
            table.RowGroups.Add(rowGroup);
            AddRows(rowGroup, section.ReportItems, 0);
            return table;
        }

        /// <summary>
        /// Prints the document on the printer of a dialog the user has confirmed. The page size
        /// comes from the dialog; the job is named "report - node".
        /// </summary>
        public static void PrintFromDialog(PrintDialog dialog, FlowDocument document, string reportName, string nodeLabel)
        {
            var description = string.IsNullOrEmpty(nodeLabel) ? reportName : reportName + " - " + nodeLabel;

            document.PageHeight = dialog.PrintableAreaHeight;
            document.PageWidth = dialog.PrintableAreaWidth;
            document.PagePadding = new Thickness(50);
            document.Blocks.Add(new Paragraph(new Run(description)) { FontSize = 10, Foreground = Brushes.Gray });

            IDocumentPaginatorSource paginatorSource = document;
            dialog.PrintDocument(paginatorSource.DocumentPaginator, description);
        }

        #endregion

        #region Private Methods

        private static void AddRows(TableRowGroup rowGroup, IList<IReportItem> items, int depth)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                var row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run(new string(' ', depth * 4) + item.Label)) { FontSize = 12 }));
                row.Cells.Add(new TableCell(new Paragraph(new Run(item.Value)) { FontSize = 12 }));
                rowGroup.Rows.Add(row);

                AddRows(rowGroup, item.Items, depth + 1);
            }
        }

        #endregion
    }
}
