using System;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Each call cancels the pending one, so only the last call within the delay runs its action;
    /// one instance should serve one kind of action.
    /// </summary>
    public class DebounceHelper
    {
        #region Fields

        private CancellationTokenSource cts;

        #endregion

        #region Methods

        /// <summary>
        /// A newer call cancels this delay, and this task then completes quietly without running
        /// the action.
        /// </summary>
        public async Task DebounceAsync(Func<Task> action, int delayMilliseconds = 200)
        {
            // Cancel the previous token if it exists
            if (cts != null)
            {
                // Cancelling before disposing wakes the earlier waiting call so it ends; that call
                // keeps only its token, not the disposed source.
                cts.Cancel();
                cts.Dispose();
            }

            cts = new CancellationTokenSource();
            var token = cts.Token;

            try
            {
                // Delay for the specified time
                await Task.Delay(delayMilliseconds, token);

                // If the action wasn't cancelled, execute it
                if (!token.IsCancellationRequested)
                {
                    // Exceptions from the action are not caught and reach the awaiting caller.
                    await action();
                }
            }
            catch (TaskCanceledException)
            {
                // Task was cancelled, do nothing
            }
        }

        public async Task DebounceAsync(Action action, int delayMilliseconds = 200)
        {
            // Cancel the previous token if it exists
            if (cts != null)
            {
                cts.Cancel();
                cts.Dispose();
            }

            cts = new CancellationTokenSource();
            var token = cts.Token;

            try
            {
                // Delay for the specified time
                await Task.Delay(delayMilliseconds, token);

                // If the action wasn't cancelled, execute it
                if (!token.IsCancellationRequested)
                {
                    action();
                }
            }
            catch (TaskCanceledException)
            {
                // Task was cancelled, do nothing
            }
        }

        /// <summary>
        /// The argument is captured per call, so only the last call's value reaches the action.
        /// </summary>
        public async Task DebounceAsync<T>(Func<T, Task> action, T arg, int delayMilliseconds = 200)
        {
            // Cancel the previous token if it exists
            if (cts != null)
            {
                cts.Cancel();
                cts.Dispose();
            }

            cts = new CancellationTokenSource();
            var token = cts.Token;

            try
            {
                // Delay for the specified time
                await Task.Delay(delayMilliseconds, token);

                // If the action wasn't cancelled, execute it
                if (!token.IsCancellationRequested)
                {
                    await action(arg);
                }
            }
            catch (TaskCanceledException)
            {
                // Task was cancelled, do nothing
            }
        }

        public async Task DebounceAsync<T>(Action<T> action, T arg, int delayMilliseconds = 200)
        {
            // Cancel the previous token if it exists
            if (cts != null)
            {
                cts.Cancel();
                cts.Dispose();
            }

            cts = new CancellationTokenSource();
            var token = cts.Token;

            try
            {
                // Delay for the specified time
                await Task.Delay(delayMilliseconds, token);

                // If the action wasn't cancelled, execute it
                if (!token.IsCancellationRequested)
                {
                    action(arg);
                }
            }
            catch (TaskCanceledException)
            {
                // Task was cancelled, do nothing
            }
        }

        #endregion
    }
}
