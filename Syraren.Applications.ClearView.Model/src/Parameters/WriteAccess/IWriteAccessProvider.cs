/*
 * Gives a shared write-access flag and a weak event raised when it changes.
 */
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.Model.Parameters.WriteAccess
{
    public interface IWriteAccessProvider
    {
        IWeakEvent<System.EventArgs> WriteAccessChanged { get; }
        bool WriteAccess { get; }
    }
}
