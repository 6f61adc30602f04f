/*
 * Wraps an IAsyncTaskRunner so that every queued delegate runs on the WPF dispatcher thread,
 * passing all other arguments straight to the inner runner. Allowed categories come either from
 * the constructor or from the inner runner. Cancellation here is separate from the inner runner:
 * Shutdown cancels only this object's own token source.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Threading
{

    /// <summary>A multi-queue task runner for the application. </summary>
    public class ApplicationTaskRunner : ITaskRunner
    {
        /// <param name="categories">The categories. </param>
        /// <param name="taskRunner">The task runner. </param>
        public ApplicationTaskRunner(IEnumerable<TaskCategory> categories, IAsyncTaskRunner taskRunner)
        {
            m_taskRunner = taskRunner;
            AllowedCategories = categories;
        }

        public ApplicationTaskRunner(IAsyncTaskRunner taskRunner)
        {
            m_taskRunner = taskRunner;
            AllowedCategories = m_taskRunner.AllowedCategories;
        }

        public async Task<(bool, R?)> QueueTask<R>(Func<R?> action, TaskCategory category, Func<bool> validStateCheck, int delay = 0, string? taskName = null,
            Func<Exception, bool>? errorHandler = null, Action? invalidStateAction = null)
        {
            // Dispatcher.Invoke is synchronous, so the inner runner's worker waits until the UI
            // thread has run the action; called on the UI thread it runs inline. A running WPF
            // Application is required for Application.Current.
            return await m_taskRunner.QueueTask(() => Application.Current.Dispatcher.Invoke(() => action()), category, validStateCheck, delay, taskName, errorHandler, invalidStateAction);
        }

        /// <summary>
        /// Without a category the work goes on the UI queue, and without a state check it always
        /// runs.
        /// </summary>
        public async Task<bool> QueueTask(Action action, TaskCategory? category = null, Func<bool>? validStateCheck = null, int delay = 0, string? taskName = null,
            Func<Exception, bool>? errorHandler = null, Action? invalidStateAction = null)
        {
            return await m_taskRunner.QueueTask(() => Application.Current.Dispatcher.Invoke(() => action()), category ?? TaskCategory.UI, validStateCheck ?? (() => true), delay, taskName, errorHandler, invalidStateAction);
        }
        public void Shutdown(Action shutdownAction)
        {
            // Registering before Cancel makes shutdownAction run inside Cancel on the calling
            // thread; on a second call the token is already cancelled, so Register runs the new
            // action at once.
            CancellationToken.Register(shutdownAction);
            m_cancellationTokenSource.Cancel();
        }
        public CancellationToken CancellationToken => m_cancellationTokenSource.Token;
        public IEnumerable<TaskCategory> AllowedCategories { get; }

        private readonly IAsyncTaskRunner m_taskRunner;
        private readonly CancellationTokenSource m_cancellationTokenSource = new();
    }

}
