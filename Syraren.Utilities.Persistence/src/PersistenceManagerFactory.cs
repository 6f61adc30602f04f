/*
 * Creates persistence managers whose files sit under one root: the chosen special folder, local
 * application data by default, plus the SYRAREN subfolder. The factory is a lazily created
 * singleton, so the folder passed on the first Instance call fixes the root and later arguments
 * are ignored. Create builds each file path from a context folder and a file name, which default
 * to T's namespace and type name. It can also delete a file that fails to parse as XML and load
 * again.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;

namespace Syraren.Utilities.Persistence
{
    public class PersistenceManagerFactory
    {
        private static PersistenceManagerFactory? s_instance;
        private const string SYRAREN = "Syraren";
        private readonly string m_rootPath;

        public static PersistenceManagerFactory Instance(Environment.SpecialFolder? folder = null)
        {
            return s_instance ??= new PersistenceManagerFactory(folder ?? Environment.SpecialFolder.LocalApplicationData);
        }

        private PersistenceManagerFactory(Environment.SpecialFolder folder)
        {
            m_rootPath = Path.Combine(Environment.GetFolderPath(folder), SYRAREN);
        }

        public IPersistenceManager<T> Create<T>(string context = "", string name = "", bool deleteFileOnError = false)
            where T : ISerializable, INotifyPropertyChanged, new()
        {
            if (string.IsNullOrEmpty(context))
            {
                context = typeof(T).Namespace;
            }

            if (string.IsNullOrEmpty(name))
            {
                name = typeof(T).Name;
            }

            var path = Path.Combine(m_rootPath, context, name);

            // ChangeExtension replaces whatever follows the last dot, so a type Settings in
            // namespace App.Ui gives <root>/App.Ui/Settings.xml, and a name "user.cfg" becomes
            // "user.xml".
            path = Path.ChangeExtension(path, ".xml");

            if (deleteFileOnError)
            {
                try
                {
                    return new PersistenceManager<T>(path);
                }

                catch (XmlException)
                {
                    // Only an XmlException triggers the delete; the retry then runs without the
                    // file, and any exception it throws reaches the caller.
                    File.Delete(path);
                    return new PersistenceManager<T>(path);
                }
            }
            else
            {
                return new PersistenceManager<T>(path);
            }
        }
    }
}
