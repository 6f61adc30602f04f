/*
 * Contract for a serial task queue split into categories: each queued action runs alone and in
 * arrival order, after an optional delay and only if its validity check still passes. Two
 * overloads cover actions with and without a result, and the generic one pairs its nullable result
 * with a Valid flag, so callers check Valid before using Result. Error handling is delegated to a
 * callback that decides between continuing and rethrowing. Shutdown ends the queue for good, and
 * the runner also exposes its allowed categories and a CancellationToken.
 */
namespace Syraren.Applications.IOHubEthernetConfig.Model.Locking;

public interface ITaskRunner
{
    /// <summary>
    /// Queue an arbitrary asynchronous task onto a category. Tasks are run in the order they are received, with no parallelism.
    /// </summary>
    /// <param name="action">The action to execute</param>
    /// <param name="category">The task category to queue this task on</param>
    /// <param name="validStateCheck">A delegate indicating whether or not this task is still valid to run</param>
    /// <param name="delay">The amount of time (in ms) to delay before executing this task</param>
    /// <param name="taskName">The name of the task to run</param>
    /// <param name="errorHandler">
    /// An optional error handler to run if the given action throws an exception.
    /// Pass in true if the exception has been handled adequately and running should continue, false if the exception should be rethrown.
    /// </param>
    /// <param name="invalidStateAction">
    /// A callback to run in case this task fails the validity check, or is pending execution when shut down was requested</param>
    /// <exception cref="ArgumentException">If category is all, or is unknown</exception>
    Task<bool> QueueTask(Action action, TaskCategory category, Func<bool> validStateCheck, int delay = 0,
        string? taskName = null, Func<Exception, bool>? errorHandler = null, Action? invalidStateAction = null);

    /// <summary>
    /// Queue an arbitrary asynchronous task onto a category. Tasks are run in the order they are received, with no parallelism.
    /// </summary>
    /// <param name="action">The action to execute, returning a result of type T</param>
    /// <param name="category">The task category to queue this task on</param>
    /// <param name="validStateCheck">A delegate indicating whether or not this task is still valid to run</param>
    /// <param name="delay">The amount of time (in ms) to delay before executing this task</param>
    /// <param name="taskName">The name of the task to run</param>
    /// <param name="errorHandler">
    /// An optional error handler to run if the given action throws an exception.
    /// Pass in true if the exception has been handled adequately and running should continue, false if the exception should be rethrown.
    /// </param>
    /// <param name="invalidStateAction">
    /// A callback to run in case this task fails the validity check, or is pending execution when shut down was requested</param>
    /// <exception cref="ArgumentException">If category is all, or is unknown</exception>
    Task<(bool Valid, R? Result)> QueueTask<R>(Func<R> action, TaskCategory category, Func<bool> validStateCheck,
        int delay = 0, string? taskName = null, Func<Exception, bool>? errorHandler = null,
        Action? invalidStateAction = null);

    /// <summary>
    /// Stop processing all tasks immediately.
    /// This can be used when an abort is called.
    /// The shutdown will NOT be instant; if there is a command being run, that command will be allowed to finish first.
    /// However, all commands after that point will be ignored and not run.
    /// 
    /// 
    /// This is a FATAL call the this task runner, and it is not recoverable after this point.
    /// </summary>
    void Shutdown(Action shutdownAction);

    IEnumerable<TaskCategory> AllowedCategories { get; }

    CancellationToken CancellationToken { get; }
}
