/*
 * Holds one loaded settings object and keeps its file in step with it. The constructor reads the
 * object from the file at once, so read errors surface during construction. After that, every
 * PropertyChanged event rewrites the file, and Dispose writes it once more.
 */
using System;
using System.ComponentModel;

namespace Syraren.Utilities.Persistence
{
    public class PersistenceManager<T> : IPersistenceManager<T>, IDisposable
        where T : ISerializable, INotifyPropertyChanged, new()
    {
        private readonly string m_path;
        private readonly XmlSerializer<T> m_serializer;
        private readonly T m_persisted;

        internal PersistenceManager(string path)
        {
            m_path = path;
            m_serializer = new XmlSerializer<T>(m_path);
            m_persisted = m_serializer.Deserialize();
            // Subscribing only after loading means that setting properties during the load raises
            // no saves.
            m_persisted.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_serializer.Serialize(m_persisted);
        }

        public void Dispose()
        {
            m_persisted.PropertyChanged -= PropertyChanged;
            m_serializer.Serialize(m_persisted);
        }

        public T Persisted
        {
            get => m_persisted;
        }

        public string FilePath
        {
            get => m_path;
        }
    }
}
