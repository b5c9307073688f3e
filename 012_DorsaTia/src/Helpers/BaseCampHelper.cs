/*
 * Finds an external program's executable under the 32-bit programs folder, starts it, and hands it
 * an exported GPX route. IsBaseCampInstalled and both launching methods depend on
 * GetBaseCampExecutable, which returns null instead of throwing when the folder or file is absent.
 * OpenRouteInBaseCamp first writes the route into the GPX cache through GpxHelper, then passes
 * that file's path on the command line. Failures are traced rather than rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using DorsaTia.AzureMaps.Api;
using DorsaTia.DateTimePicker;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class BaseCampHelper
    {
        #region Properties

        /// <summary>
        /// The path is resolved again on every read, so installs or removals made while the
        /// application runs are picked up. A null path makes File.Exists return false.
        /// </summary>
        public static bool IsBaseCampInstalled => File.Exists(GetBaseCampExecutable());

        #endregion

        #region Methods

        public static string GetBaseCampExecutable()
        {
            try
            {
                // A null folder skips the lookup and falls through to returning null.
                var x86 = PathHelper.GetFolderProgramsX86();
                if (x86 != null)
                {
                    var executable = Path.Combine(x86, "Garmin", "BaseCamp", "BaseCamp.exe");
                    if (File.Exists(executable))
                    {
                        return executable;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BaseCampHelper.GetBaseCampExecutable failed: {ex}", "Error");
            }

            return null;
        }        

        /// <summary>
        /// Returns without doing anything when the route is null or the executable is missing, so
        /// the caller gets no indication that nothing was opened.
        /// </summary>
        public static async void OpenRouteInBaseCamp(RouteViewModel route)
        {
            if (route == null)
            {
                return;
            }

            if (!IsBaseCampInstalled)
            {
                return;
            }

            try
            {
                var gpxFilename = Path.Combine(PathHelper.GetGpxCache(), route.FilenameGPX);
                // The returned name, not gpxFilename, is checked and passed on. If the export
                // yields no existing file, nothing is launched.
                var exportedFilename = await GpxHelper.ExportRouteAsync(route, gpxFilename,
                    MainViewModel.IsEmbedPOIsIntoRouteEnabled,
                    MainViewModel.IsAppendPOINameToRoutePointsEnabled,
                    (ExportRouteFormatEnum)Settings.Default.ExportRouteFormat, true);
                if (File.Exists(exportedFilename))
                {
                    // The path is quoted inside the -o argument so a name containing spaces
                    // arrives as one argument. The working directory is the GPX cache folder.
                    Process.Start(new ProcessStartInfo(GetBaseCampExecutable())
                    {
                        WindowStyle = ProcessWindowStyle.Maximized,
                        WorkingDirectory = PathHelper.GetGpxCache(),
                        Arguments = $"-o \"{exportedFilename}\""
                    });
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BaseCampHelper.OpenRouteInBaseCamp failed: {ex}", "Error");
            }
        }

        public static void RunBaseCamp()
        {
            try
            {
                var processes = Process.GetProcesses();
                if (processes != null && processes.Any())
                {
                    // If a process with this name is already running, nothing new is started.
                    if (processes.Count(p => p.ProcessName == "BaseCamp") >= 1)
                    {
                        return;
                    }

                    Process.Start(GetBaseCampExecutable());
                    // Blocks the calling thread for five seconds after starting the process. This
                    // wait is skipped when the process was already running.
                    Thread.Sleep(5000);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BaseCampHelper.RunBaseCamp failed: {ex}", "Error");
            }
        }

        #endregion
    }
}
