/*
 * Appends trace output to a log file in the cache folder, but only while the IsTracingEnabled
 * setting is on and the listener is not paused. The static helpers look up the first
 * CustomTraceListener in Trace.Listeners. They pause it while deleting or reading the file, so
 * writes made during that time are dropped. They do nothing when no such listener is registered.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Properties;

namespace DorsaTia.Diagnostics
{
    public class CustomTraceListener : TraceListener
    {
        private static readonly Encoding LogEncoding = Encoding.UTF8;

        /// <summary>
        /// While true, Write and WriteLine return without touching the file, and messages sent
        /// meanwhile are lost rather than buffered.
        /// </summary>
        public bool IsPaused { get; set; }

        /// <summary>
        /// Combined with the cache path each time it is read rather than stored.
        /// </summary>
        public static string TraceFilename
        {
            get
            {
                var path = CachedFileHelper.GetCachePath();
                path = Path.Combine(path, "DorsaTia.log");
                return path;
            }
        }

        public static string UnhandledErrorFilename
        {
            get
            {
                var path = CachedFileHelper.GetCachePath();
                path = Path.Combine(path, "DorsaTia-UndhandledError.txt");
                return path;
            }
        }

        /// <summary>
        /// Deletes the log while paused. Any failure is ignored, and the finally block turns
        /// writing back on either way.
        /// </summary>
        private void ClearLogfileCore()
        {
            try
            {
                this.IsPaused = true;
                if (File.Exists(TraceFilename))
                {
                    File.Delete(TraceFilename);
                }
            }
            catch (Exception)
            {
                // Do nothing.
            }
            finally
            {
                this.IsPaused = false;
            }
        }

        public static void ClearLogfile()
        {
            var listener = Trace.Listeners.OfType<CustomTraceListener>().FirstOrDefault();
            listener?.ClearLogfileCore();
        }

        public static void Pause()
        {
            var listener = Trace.Listeners.OfType<CustomTraceListener>().FirstOrDefault();
            if (listener != null)
            {
                listener.IsPaused = true;
            }
        }

        public static void Resume()
        {
            var listener = Trace.Listeners.OfType<CustomTraceListener>().FirstOrDefault();
            if (listener != null)
            {
                listener.IsPaused = false;
            }
        }

        public static string GetCurrentContent()
        {
            var stringBuilder = new StringBuilder();

            var listener = Trace.Listeners.OfType<CustomTraceListener>().FirstOrDefault();
            if (listener != null)
            {
                listener.IsPaused = true;
                if (File.Exists(TraceFilename))
                {
                    // Reads the whole file but keeps only its last 100 lines, in their original
                    // order.
                    var lines = Enumerable.TakeLast(File.ReadAllLines(TraceFilename), 100);
                    foreach (var line in lines)
                    {
                        stringBuilder.AppendLine(line);
                    }
                }

                listener.IsPaused = false;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Each call opens the file, appends and closes it again. Errors are swallowed, so a
        /// logging failure never throws out of a trace call.
        /// </summary>
        public override void Write(string message)
        {
            if (Settings.Default.IsTracingEnabled)
            {
                if (this.IsPaused)
                {
                    return;
                }

                try
                {
                    File.AppendAllText(TraceFilename, message, LogEncoding);
                }
                catch (Exception)
                {
                    // Do nothing ... so that we don' mask the initial problem
                }
            }
        }

        public override void WriteLine(string message)
        {
            if (Settings.Default.IsTracingEnabled)
            {
                if (this.IsPaused)
                {
                    return;
                }

                try
                {
                    // Unlike Write, AppendAllLines ends the message with a line break.
                    File.AppendAllLines(TraceFilename, new[] { message }, LogEncoding);
                }
                catch (Exception)
                {
                    // Do nothing ... so that we don' mask the initial problem
                }
            }
        }
    }
}
