/*
 * Runs work items one at a time per task category, each category on its own background loop, while
 * different categories proceed in parallel. QueueTask wraps the delegate with its state check and
 * a completion source, enqueues it and releases that category's semaphore. The matching RunTasks
 * loop then wakes, dequeues and runs the item under the category lock, and the caller resumes once
 * the completion source is set. A task that queues more work in its own category runs that work
 * inline, because the lock shows the current thread already holds it. Errors go first to the
 * task's own handler, then to the shared IExceptionHandler.
 */
using System.Collections.Concurrent;
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Threading;

public class AsyncTaskRunner : IAsyncTaskRunner, ITaskRunner
{
    #region Private Members

    private readonly IExceptionHandler m_exceptionHandler;
    
    /// <summary>
    /// Cancelled by Shutdown. The worker loops test its token only after their semaphore wait
    /// returns, so a loop stops at its next wake-up, not at once.
    /// </summary>
    private readonly CancellationTokenSource m_cancellationTokenSource = new();

    /// <summary>
    /// One queue per category, filled in the constructor. The key set is fixed afterwards and is
    /// what AllowedCategories reports.
    /// </summary>
    private readonly Dictionary<TaskCategory, ConcurrentQueue<IQueuedTask>> 
        m_taskQueues = new();

    /// <summary>
    /// Counts pending items per category. It starts at zero, each enqueue releases it once and each
    /// loop pass waits on it once, so a worker sleeps while its queue is empty.
    /// </summary>
    private readonly Dictionary<TaskCategory, SemaphoreSlim> 
        m_semaphores = new();

    /// <summary>
    /// Held by the worker while it runs a task. QueueTask checks IsHeldByCurrentThread on it to
    /// spot a call made from inside a running task of the same category.
    /// </summary>
    private readonly Dictionary<TaskCategory, Lock> 
        m_categoryLocks = new();    

    #endregion
    
    #region Constructors

    public AsyncTaskRunner(IEnumerable<TaskCategory> categories, 
                           IExceptionHandler exceptionHandler)
    {
        m_exceptionHandler = exceptionHandler;
        
        foreach (var category in categories)
        {
            m_taskQueues[category] = new ConcurrentQueue<IQueuedTask>();
        }

        foreach (var category in categories)
        {
            m_semaphores[category] = new SemaphoreSlim(0);
            m_categoryLocks[category] = new Lock();

            // The loop starts only after its queue, semaphore and lock exist, since RunTasks looks
            // all three up straight away.
            Task.Run(async () => await RunTasks(category));
        }
    }

    #endregion

    private async Task RunTasks(TaskCategory category)
    {
        while (!CancellationToken.IsCancellationRequested)
        {
            // Each Release from QueueTask lets exactly one pass through, matching one enqueued
            // item.
            await m_semaphores[category].WaitAsync();

            var categoryLock = m_categoryLocks[category];
            // Taking the lock marks this thread as the running worker. A nested QueueTask call
            // from the task then runs inline instead of enqueueing behind the task that is still
            // running.
            var gotLock = categoryLock.TryEnter();
            
            if(m_taskQueues[category].TryDequeue(out var queuedTask) && queuedTask != null)
            {
                if (gotLock)
                {
                    try
                    {
                        queuedTask.Run();
                    }
                    catch (Exception e)
                    {
                        // The task's own errorHandler gets the first chance. If it returns false,
                        // or none was given, the error goes to the shared handler.
                        var caught = queuedTask.HandleError(e);
                        if (!caught)
                        {
                            try
                            {
                                // Any exception from the shared handler is swallowed, so the loop
                                // keeps serving this category.
                                m_exceptionHandler.Handle(e);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    finally
                    {
                        // Releases the lock taken by TryEnter above, also when the task threw.
                        categoryLock.Exit();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resolves to (true, value) once the worker ran the action, or to (false, default) when
    /// validStateCheck rejected it. Example: QueueTask(() =&gt; 42, cat, () =&gt; true) yields
    /// (true, 42); the int travels boxed as object and is unboxed by the type test below.
    /// </summary>
    public async Task<(bool Valid, R Result)> QueueTask<R>(Func<R> action, TaskCategory category, 
                                                         Func<bool> validStateCheck, int delay = 0, 
                                                         string? taskName = null, Func<Exception, bool>? errorHandler = null, 
                                                         Action? invalidStateAction = null)
    {
        //Get the queue for this task
        var queue = m_taskQueues[category] ?? 
                    throw new ArgumentException(category.Category + " is not an allowed task category for hubs");
        
        // The delay comes before anything is queued, so tasks that others queue meanwhile run
        // first.
        if (delay > 0) 
            await Task.Delay(delay);
        
        //If ran: true and R result.  If ran: false and null for failing validStateCheck
        var tcs = new TaskCompletionSource<(bool Ran, object? Result)?>(TaskCreationOptions.RunContinuationsAsynchronously);

        // The result is stored as object so one QueuedTask type serves every R.
        var queuedTask = new QueuedTask(() => action.Invoke(), 
                                        validStateCheck,
                                        tcs,
                                        errorHandler,
                                        invalidStateAction);
        
        //Wait until we release to return
        var releaseOnExit = false;
        try
        {
            //if we are running on this thread under the category lock, just run the action
            if (m_categoryLocks[category].IsHeldByCurrentThread)
            {
                // The caller is already this category's worker, so waiting on the queue would mean
                // waiting behind its own task. Here exceptions reach the caller directly, without
                // errorHandler or the shared handler.
                queuedTask.Run();
            }
            else
            {
                //Enqueue this task and then release the semaphore
                queue.Enqueue(queuedTask);
                releaseOnExit = true;
            }
        }
        finally
        {
            //Release if we need to
            if (releaseOnExit)
            {
                // Released only after the enqueue, so the semaphore count never runs ahead of the
                // queue.
                m_semaphores[category].Release();
            }
        }
        
        //Wait for the task to run
        var result = await tcs.Task;
        
        //If we ran it convert the result to the requested type, otherwise return the default
        if (result is null || !result.Value.Ran)
        {
            // This is the invalid-state path, where Run set (false, null).
            return (false, default!);
        }
        
        object? resultData = result.Value.Result;
        R runResult;
        
        //We need to convert the result to the type specified
        if (resultData is R typedResult)
        {
            runResult = typedResult;
        }
        else if (resultData is null)
        {
            runResult = default!;
        }
        else
        {
            // Reached when the stored object fails the type test, for example a task returning a
            // boxed long when R is int.
            throw new InvalidCastException($"Returned value from task is not of type {typeof(R)}");
        }

        return (result.Value.Ran, runResult);
    }

    /// <summary>
    /// Follows the same queuing path as the generic overload, for work with no result. The wrapper
    /// returns null and only the Ran flag comes back.
    /// </summary>
    public async Task<bool> QueueTask(Action action, TaskCategory category, Func<bool> validStateCheck, int delay = 0, 
                                      string? taskName = null, Func<Exception, bool>? errorHandler = null, 
                                      Action? invalidStateAction = null)
    {
        //Get the queue for this task
        var queue = m_taskQueues[category] ?? 
                    throw new ArgumentException(category.Category + " is not an allowed task category for hubs");

        if (delay > 0) 
            await Task.Delay(delay);
        
        var tcs = new TaskCompletionSource<(bool Ran, object? Result)?>(TaskCreationOptions.RunContinuationsAsynchronously);

        var queuedTask = new QueuedTask(() =>
                                        {
                                            action.Invoke(); 
                                            return null;
                                        }, 
                                        validStateCheck,
                                        tcs,
                                        errorHandler,
                                        invalidStateAction);
        
        //Wait until we release to return
        var releaseOnExit = false;
        try
        {
            //if we are running on this thread under the category lock, just run the action
            if (m_categoryLocks[category].IsHeldByCurrentThread)
            {
                queuedTask.Run();
            }
            else
            {
                //Enqueue this task and then release the semaphore
                queue.Enqueue(queuedTask);
                releaseOnExit = true;
            }
        }
        finally
        {
            //Release if we need to
            if (releaseOnExit)
            {
                m_semaphores[category].Release();
            }
        }

        await tcs.Task;
        // False when validStateCheck failed.
        return tcs.Task.Result?.Ran ?? false;
    }

    /// <summary>
    /// shutdownAction is registered before cancelling, so it runs during Cancel on this thread. The
    /// workers exit at their next wake-up.
    /// </summary>
    public void Shutdown(Action shutdownAction)
    {
        CancellationToken.Register(shutdownAction);
        m_cancellationTokenSource.Cancel();
    }

    public IEnumerable<TaskCategory> AllowedCategories => m_taskQueues.Keys;
    
    public CancellationToken CancellationToken => m_cancellationTokenSource.Token;
    
    #region Private Types

    private interface IQueuedTask
    {
        public void Run();
        
        /// <summary>
        /// Gives this task a chance at handing its error if possible
        /// </summary>
        /// <param name="exception">The error that wants handling.</param>
        /// <returns>True means this catches the exception, False means send it to ExceptionHandler</returns>  
        public bool HandleError(Exception exception);
    }
    
    /// <summary>
    /// Single-use work item: m_func is cleared after a successful run, so a second Run throws, and
    /// m_lock keeps two threads from running it at once.
    /// </summary>
    private sealed class QueuedTask(Func<object?> func, 
                                    Func<bool> validStateCheck,
                                    TaskCompletionSource<(bool Ran, object? Result)?> taskCompletionSource,
                                    Func<Exception, bool>? errorHandler = null,
                                    Action? invalidStateAction = null
                                    ) : IQueuedTask
    {
        private Func<object?>? m_func = func;
        
        private readonly Lock m_lock = new();
        
        public void Run()
        {
            using var lockScope = m_lock.EnterScope();
            
            if (m_func == null)
            {
                throw new InvalidOperationException("Task already ran");
            }

            // The check runs right before the work, on the running thread, so it sees the state at
            // run time, not at queue time.
            if (!validStateCheck())
            {
                // The invalid-state action runs before the waiting caller is released.
                invalidStateAction?.Invoke();
                taskCompletionSource.SetResult((false, null));
                return;
            }

            
            object? result;
            try
            {
                result = m_func();
            }
            catch (Exception e)
            {
                // The waiting caller gets the failure too; the error handlers still see it.
                taskCompletionSource.TrySetException(e);
                throw;
            }
            taskCompletionSource.SetResult((true, result));
            m_func = null;
        }

        public bool HandleError(Exception exception)
        {
            // With no errorHandler this returns false, so the error goes to the shared handler.
            taskCompletionSource.TrySetException(exception);
            return errorHandler?.Invoke(exception) ?? false;
        }
    }

    #endregion
}
