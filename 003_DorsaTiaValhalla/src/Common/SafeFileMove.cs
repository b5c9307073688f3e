using System;
using System.IO;
using System.Threading;

namespace DorsaTia.Common
{
    /// <summary>
    /// File moves that report failure instead of throwing. A target that another program still
    /// holds open cannot be replaced at once, so the replacing move is retried a few times.
    /// </summary>
    public static class SafeFileMove
    {
        /// <summary>Pause before the second attempt; it grows with each further attempt.</summary>
        private const int RetryDelayMs = 250;

        /// <summary>
        /// One move of <paramref name="source"/> to <paramref name="target"/>. False with the
        /// error text when the move fails.
        /// </summary>
        public static bool TryMove(string source, string target, bool overwrite, out string error)
        {
            error = null;
            try
            {
                File.Move(source, target, overwrite);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.GetType().Name + ": " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Moves <paramref name="source"/> over <paramref name="target"/>, up to
        /// <paramref name="attempts"/> times. <paramref name="beforeReplace"/> runs once before an
        /// existing target is replaced, so the host can release its handles on it. False with the
        /// last error text when every attempt failed; the source then stays in place.
        /// </summary>
        public static bool MoveReplacingWithRetry(string source, string target, Action beforeReplace,
            out string error, int attempts)
        {
            error = null;
            if (attempts < 1) attempts = 1;
            if (File.Exists(target))
            {
                try { beforeReplace?.Invoke(); }
                catch (Exception ex) { error = ex.GetType().Name + ": " + ex.Message; }
            }

            for (int attempt = 1; attempt <= attempts; attempt++)
            {
                if (TryMove(source, target, true, out error))
                    return true;
                // A missing source will not come back by waiting.
                if (!File.Exists(source))
                    return false;
                if (attempt < attempts)
                    Thread.Sleep(RetryDelayMs * attempt);
            }
            return false;
        }
    }
}
