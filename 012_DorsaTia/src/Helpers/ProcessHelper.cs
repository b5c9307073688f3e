/*
 * Starts an external program with a minimized window and blocks the calling thread until it exits,
 * reporting the outcome as a bool instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace DorsaTia.Helpers
{
    public class ProcessHelper
    {
        /// <summary>
        /// True means the process was started and has exited, whatever its exit code; any exception
        /// is logged and gives false.
        /// </summary>
        public static bool TryRunProcess(string processName, string arguments)
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo(processName)
                {
                    WindowStyle = ProcessWindowStyle.Minimized,
                    Arguments = arguments
                };
                Process process = Process.Start(processStartInfo);
                process.WaitForExit();

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ProcessHelper.TryRunProcess failed: {ex}", "Error");
            }

            return false;
        }
    }
}
