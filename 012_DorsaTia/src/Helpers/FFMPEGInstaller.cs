/*
 * Downloads ffmpeg and ffprobe into temporary files while a two-step progress dialog is shown,
 * then moves both into the ffmpeg folder, replacing any existing copies. The method returns true
 * only when both moves succeed. Any exception shows an error message box and leaves the result
 * false. Whatever happens, the dialog is closed and leftover temporary files are removed.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public class FFMPEGInstaller
    {
        public static bool TryInstallFFMPEG(Window parent)
        {
            var result = false;
            // GetTempFileName creates empty files immediately, so the finally block must delete
            // them even if a download fails; after a successful move they no longer exist and
            // nothing is deleted.
            var ffmpegdestfilename = Path.GetTempFileName();
            var ffprobedestfilename = Path.GetTempFileName();
            try
            {
                // A range of 0 to 2 matches the two ReportProgress calls, and the same key string
                // is passed to every progress call, including Close.
                ProgressInfoManager.Current.Open(parent as MainWindow, 0, 2, 0,
                    Resources.Progress_DownloadingFFFMPEG, true, "TryInstallFFMPEG");

                var webClient = new WebClient();

                ProgressInfoManager.Current.ReportProgress(Resources.Progress_DownloadingFFFMPEG, "TryInstallFFMPEG");

                webClient.DownloadFile("https://www.downloads.example/downloads/ffmpeg.exe", ffmpegdestfilename);

                ProgressInfoManager.Current.ReportProgress(Resources.Progress_DownloadingFFFPROBE, "TryInstallFFMPEG");
                webClient.DownloadFile("https://www.downloads.example/downloads/ffprobe.exe", ffprobedestfilename);

                Mouse.OverrideCursor = Cursors.Arrow;

                var destfolder = PathHelper.GetFFMPEGFolder();
                if (!Directory.Exists(destfolder))
                {
                    Directory.CreateDirectory(destfolder);
                }

                var destinationffmpeg = Path.Combine(destfolder, "ffmpeg.exe");
                var destinationffprobe = Path.Combine(destfolder, "ffprobe.exe");

                // Old copies are removed first because File.Move throws when the destination
                // already exists; if a deletion fails silently, the following move throws and
                // control goes to the catch block.
                TryDeleteFile(destinationffmpeg);
                TryDeleteFile(destinationffprobe);

                File.Move(ffmpegdestfilename, destinationffmpeg);
                File.Move(ffprobedestfilename, destinationffprobe);
                result = true;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("FFMPEG Installation failed: " + ex.Message, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "TryInstallFFMPEG");

                TryDeleteFile(ffmpegdestfilename);
                TryDeleteFile(ffprobedestfilename);
            }

            return result;
        }

        /// <summary>
        /// Failures are swallowed so that cleanup in the finally block cannot replace the method's
        /// result with an exception.
        /// </summary>
        private static void TryDeleteFile(string filename)
        {
            if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
            {
                try
                {
                    File.Delete(filename);
                }
                catch
                {
                }
            }
        }
    }
}
