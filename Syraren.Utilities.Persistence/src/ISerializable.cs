/*
 * Marks a class that the persistence XML reader and writer handle property by property. The
 * reader builds the object through its public parameterless constructor, then calls ApplyDefaults
 * so that any property missing from the file keeps its default.
 */
namespace Syraren.Utilities.Persistence
{
    public interface ISerializable
    {
        /// <summary>
        /// Sets every property to its default value.
        /// </summary>
        void ApplyDefaults();
    }
}
