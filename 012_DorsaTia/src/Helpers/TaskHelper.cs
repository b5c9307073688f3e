using System;
using System.Threading.Tasks;

namespace DorsaTia.Helpers
{
    public static class TaskHelper
    {
        /// <summary>
        /// Waits until condition is true, checking it every 100 ms on the caller's context (so a
        /// condition that reads UI state is safe on the UI thread). Returns true when the condition
        /// was met, false when timeout passed first.
        /// </summary>
        public static async Task<bool> WaitUntilAsync(Func<bool> condition, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!condition())
            {
                if (DateTime.UtcNow >= end)
                {
                    return false;
                }

                await Task.Delay(100);
            }

            return true;
        }
    }
}
