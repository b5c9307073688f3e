/*
 * Checks for and installs runtime prerequisites: the 64-bit Visual C++ redistributable, found
 * through a version string in the registry, and the WebView2 runtime, found by asking WebView2 for
 * its browser version. The bundled installers are copied into the app data folder if they are not
 * already there and launched from that copy. After either install attempt the process exits,
 * whether or not the launch worked. EnsureWebView2IsInstalled returns the detected version string.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace DorsaTia.Helpers
{
    public class DependenciesHelper
    {
        /// <summary>
        /// Matches strings such as v14.30.30704.00: a leading v and up to four dot-separated
        /// numeric parts, the last of which may be *.
        /// </summary>
        static Regex RegexVersionNumber = new Regex(@"^v(\d+\.)?(\d+\.)?(\d+\.)?(\*|\d+)$");
        /// <summary>
        /// Matches every run of digits, plus empty matches between the other characters; joining
        /// all the matches glues the digit runs together.
        /// </summary>
        static Regex RegexIntegers = new Regex(@"[0-9]*");
        public static bool IsVisualCppRedistributablesInstalled
        {
            get
            {
                bool detectedMSVC = false;

                string s = (RegistryHelper.TryReadValue(RegistryHive.LocalMachine, @"SOFTWARE\WOW6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\X64", "Version") as string);
                if (s != null)
                {
                    if (RegexVersionNumber.IsMatch(s))
                    {
                        MatchCollection matchCollection = RegexIntegers.Matches(s);
                        // For v14.30.30704.00 the runs 14, 30, 30704 and 00 join to 14303070400,
                        // which is exactly the threshold used below.
                        long versionNumber = long.Parse(string.Join(string.Empty, matchCollection.Cast<Match>().Select(match => match.Value).ToArray()));

                        detectedMSVC = versionNumber >= 14303070400;                    }
                    else
                    {
                        // A string that fails the pattern still counts if it starts with this
                        // version prefix, ignoring case.
                        detectedMSVC = !string.IsNullOrEmpty(s) && s.StartsWith("v14.30.30704", StringComparison.InvariantCultureIgnoreCase);
                    }
                    if (detectedMSVC)
                    {
                        Trace.WriteLine("Microsoft Visual C++ redistributable components successfully detected.", "Info");
                    }
                    else
                    {
                        Trace.WriteLine("Microsoft Visual C++ redistributable components are not installed.", "Warning");
                    }
                    return detectedMSVC;
                }
                // When the value reads as null or is not a string, the result is false and no log
                // line is written.
                return detectedMSVC;
            }
        }


        /// <summary>
        /// Opens the download address with the system's default handler and leaves installation to
        /// the user; a failure is shown in a message box, and the app keeps running.
        /// </summary>
        public static void DownloadVisualCppRedistributables()
        {
            try
            {               
                Trace.WriteLine("Downloading the Microsoft Visual C++ redistributable components...", "Info");
                //visual studio version: 2022 + .NET version: NET Framework 4.8.1 ("redist" is for runtime, not development)
                Process.Start("https://aka.ms/vs/17/release/vc_redist.x64.exe");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static void InstallVisualCppRedistributables()
        {
            try
            {
                Trace.WriteLine("Installing the Microsoft Visual C++ redistributable components...", "Info");

                var assetFilePath = Path.Combine(PathHelper.GetAssetsFolder(), "VC_redist.x64.exe");
                string fileToBeExecuted = Path.Combine(PathHelper.GetAppDataFolder(), "VC_redist.x64.exe");
                // The copy is made only when no file is there yet, so a copy that is already in
                // app data is reused as it is.
                if (!File.Exists(fileToBeExecuted))
                {
                    File.Copy(assetFilePath, fileToBeExecuted);
                }
                Process.Start(fileToBeExecuted);

            }
            catch (Exception ex)
            {
                MessageBox.Show($"{Properties.Resources.Error_CppInstallFailure}: {ex.Message}", Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // This runs after the try/catch, so the app exits even when copying or launching
            // failed.
            Environment.Exit(0);
        }


        /// <summary>
        /// Every path that calls InstallWebView2 ends the process, so a caller only gets control
        /// back when a non-empty version was detected.
        /// </summary>
        public static string EnsureWebView2IsInstalled()
        {
            string installedVersion = null;
            try
            {
                try
                {
                    // Throws when no runtime is installed; the catch below then also starts the
                    // installation.
                    installedVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();
                    Trace.WriteLine($"WebView2 runtime detected. Version: '{installedVersion}'", "Info");

                    if (string.IsNullOrEmpty(installedVersion))
                    {
                        InstallWebView2();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"DependenciesHelper.EnsureWebView2IsInstalled failed: {ex}'", "Error");

                    if (string.IsNullOrEmpty(installedVersion))
                    {
                        try
                        {
                            InstallWebView2();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only if something outside the inner try/catch throws; the error is shown
                // and the version read so far is returned.
                MessageBox.Show($"{Properties.Resources.Error_InstallingWebView2Failed}: {ex.Message}", Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return installedVersion;
        }

        private static void InstallWebView2()
        {
            try
            {
                try
                {
                    var version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                }
                catch 
                { 
                }

                Trace.WriteLine("Installing the Microsoft Visual WebView2 components...", "Info");

                var assetFilePath = Path.Combine(PathHelper.GetAssetsFolder(), "MicrosoftEdgeWebview2Setup.exe");
                string fileToBeExecuted = Path.Combine(PathHelper.GetAppDataFolder(), "MicrosoftEdgeWebview2Setup.exe");
                if (!File.Exists(fileToBeExecuted))
                {
                    File.Copy(assetFilePath, fileToBeExecuted);
                }
                Process.Start(fileToBeExecuted);

            }
            catch (Exception ex)
            {
                MessageBox.Show($"{Properties.Resources.Error_InstallingWebView2Failed}: {ex.Message}", Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs whether or not the installer started, so reaching this method always ends the
            // app.
            Environment.Exit(0);
        }
    }




}
