/*
 * Unwraps task-runner results shaped as (ran, value) into just the value, giving default when the
 * flag is false or the value is null. The Task overload reads Result, which blocks until the task
 * completes, while QueueAndAwaitResult awaits instead.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.Locking;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils
{
    public static class TaskExtensions
    {
        public static R? FinalResult<R>(this (bool, R?) resultPair)
        {
            if (!resultPair.Item1 || resultPair.Item2 == null)
            {
                return default;
            }
            return resultPair.Item2;
        }

        public static R? FinalResult<R>(this Task<(bool, R?)> task)
        {
            return FinalResult(task.Result);
        }

        public static async Task<R?> QueueAndAwaitResult<R>(this ITaskRunner taskRunner, Func<R?> action, 
            TaskCategory category, Func<bool> validStateCheck, int delay = 0, string? taskName = null)
        {
            return (await taskRunner.QueueTask(action, category, validStateCheck, delay, taskName)).FinalResult();
        }
    }
}
