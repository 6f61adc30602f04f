/*
 * Holds one entry of the recent-files list: its 0-based position, the full path, a numbered
 * display label and the load command that ConfigurationFileVM built for that path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;

namespace Syraren.Applications.ClearView.ViewModel
{
    public class RecentConfigFileVM : IRebindToActiveNode, IDisposable
    {
        private readonly IRelayCommand m_command;
        private bool m_disposed;

        internal RecentConfigFileVM(IRelayCommand command, int index, string filePath)
        {
            Index = index;
            FileName = filePath;
            // Underscores are doubled because WPF treats a single underscore in label text as an
            // access-key marker; e.g. index 0 with C:\a_b.mtr gives "1. C:\a__b.mtr".
            Display = $"{(index + 1)}. {filePath.Replace("_", "__")}";
            m_command = command;
        }

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        public ICommand Load => m_command;

        public int Index { get; }

        public string FileName { get; }

        public string Display { get; }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
