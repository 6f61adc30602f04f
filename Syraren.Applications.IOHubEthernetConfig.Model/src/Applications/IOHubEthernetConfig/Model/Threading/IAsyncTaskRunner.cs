/*
 * Contract of the background task runner shared by the device manager and the hubs: a serial queue
 * per task category, as ITaskRunner describes. AsyncTaskRunner implements it; ApplicationTaskRunner
 * wraps one to run its work on the UI dispatcher.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Threading;

public interface IAsyncTaskRunner : ITaskRunner
{
}
