/*
 * The handle that PersistenceManagerFactory.Create gives out: the loaded settings object and the
 * file it is kept in. Disposing it writes the object one last time.
 */
using System;

namespace Syraren.Utilities.Persistence
{
    public interface IPersistenceManager<T> : IDisposable
    {
        /// <summary>
        /// The settings object loaded from FilePath; changes to it are written back.
        /// </summary>
        T Persisted { get; }

        string FilePath { get; }
    }
}
