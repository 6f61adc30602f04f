/*
 * The stored form of a recent-file list: the file paths, most recent first. Assigning Files
 * raises PropertyChanged, on which the persistence manager rewrites the file.
 */
using System.ComponentModel;
using Syraren.Utilities.Persistence;

namespace Syraren.Utilities.RecentFiles
{
    public class RecentFilesList : ISerializable, INotifyPropertyChanged
    {
        private List<string> m_files = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public List<string> Files
        {
            get => m_files;
            set
            {
                m_files = value ?? new List<string>();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Files)));
            }
        }

        public void ApplyDefaults()
        {
            m_files = new List<string>();
        }
    }
}
