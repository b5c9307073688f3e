/*
 * Adds timeouts, fault-only exception handling and blocking waits to tasks. TimeoutAfter races the
 * task against a delay and throws TimeoutException if the delay finishes first; the task itself
 * keeps running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Extensions;

public static class TaskExtensions
{
    public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
    {
        using (var timeoutCancellationTokenSource = new CancellationTokenSource())
        {
            if (await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token)).ConfigureAwait(false) == task)
            {
                // Cancelling the token ends the pending delay once the task has won. Awaiting the
                // finished task then rethrows its own exception or returns its result.
                timeoutCancellationTokenSource.Cancel();
                return await task.ConfigureAwait(false);
            }
            throw new TimeoutException("The operation has timed out.");
        }
    }

    public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
    {
        using (var timeoutCancellationTokenSource = new CancellationTokenSource())
        {
            if (await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token)).ConfigureAwait(false) == task)
            {
                timeoutCancellationTokenSource.Cancel();
                await task.ConfigureAwait(false);
                return;
            }
            throw new TimeoutException("The operation has timed out.");
        }
    }

    /// <summary>
    /// The continuation runs only when the task faults, and reading t.Exception marks the exception
    /// as observed. onException receives the base exception, and anything it throws is swallowed.
    /// </summary>
    public static void FireAndForgetSafe(this Task task, Action<Exception> onException = null)
    {
        if (task == null) return;

        _ = task.ContinueWith(t =>
        {
            var ex = t.Exception?.GetBaseException();
            try { onException?.Invoke(ex); }
            catch { }
        }, TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// Blocks until the task has finished and rethrows its own exception (not wrapped in an
    /// AggregateException).
    /// </summary>
    public static void SyncResult(this Task task)
    {
        task.GetAwaiter().GetResult();
    }
}
