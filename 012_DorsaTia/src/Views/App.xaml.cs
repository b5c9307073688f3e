/*
 * Runs the WPF application's startup sequence and the app-wide crash handler. OnStartup performs
 * its steps in a fixed order: diagnostics first, then the UI culture and any pending database
 * restore, then CPU, duplicate-instance and firewall checks, then licensing, the splash screen and
 * API keys. It then reads the start arguments, warms the database on a background thread,
 * optionally adds the trace listener, and finally calls the base implementation. The helper
 * methods report problems through Trace and message boxes. Only DetectRunningInstance can end the
 * process.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using MessageBox = System.Windows.MessageBox;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Overrides of Application

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        protected override void OnStartup(StartupEventArgs e)
        {
            DorsaTia.Diagnostics.StartupTiming.Mark("App.OnStartup: Beginn");
            // Caps the number of simultaneous HTTP connections per host that ServicePointManager
            // allows for the rest of the process.
            ServicePointManager.DefaultConnectionLimit = 6;
            DorsaTia.Diagnostics.UiFreezeWatchdog.Start(Dispatcher);
            DorsaTia.Diagnostics.OfflineDiagnostics.Attach();
            SetupUiCulture();
            // Falls eine heruntergeladene .tdb angewendet werden sollte,
            // hier wiederherstellen.
            DorsaTia.Diagnostics.StartupTiming.Measure("PendingRestore",
                () =>
                    {
                        // The start arguments are handled before the pending restore runs, and
                        // both happen before anything else touches the database.
                        DorsaTia.Helpers.TdbRestoreRunner.HandleStartupArguments(e.Args);
                        DorsaTia.Helpers.TdbRestoreRunner.RunPendingRestoreIfAny();
                    });
            DorsaTia.Diagnostics.StartupTiming.Measure("CheckSupportedCPU", () => CheckSupportedCPU());
            DorsaTia.Diagnostics.StartupTiming.Measure("DetectRunningInstance", () => DetectRunningInstance());
            DorsaTia.Diagnostics.StartupTiming.Measure("CheckWindowsFirewallSettings", () => CheckWindowsFirewallSettings());
            // Exceptions thrown by the checks above run before this handler is attached, so they
            // are not routed to it.
            AppDomain.CurrentDomain.UnhandledException += GlobalExceptionHandler;
            DorsaTia.Diagnostics.StartupTiming.Measure("LicenseTakeover", () => LicenseTakeover.TryUebernehmen());
            SplashScreenHelper.Current.ShowSplashScreen();
            DependenciesHelper.EnsureWebView2IsInstalled();
            DetectRunningInstance();
            // Opens the API key store only once, so startup does not fail if it is already open.
            if (!ApiKeyManager.Current.IsOpen)
            {
                ApiKeyManager.Current.Open();
            }
            StartupHelper.Open(e.Args);
            if (e.Args.Any(a => a.ToLowerInvariant().StartsWith("http")))
            {
                MainViewModel.CloudBaseUrl =  e.Args.First(a => a.ToLowerInvariant().StartsWith("http"));
            }
            DorsaTia.Diagnostics.StartupTiming.Mark("Cloud-Adresse: " + MainViewModel.CloudBaseUrl +
              "  (Startargumente: " + (e.Args.Length == 0 ? "keine" : string.Join(" ", e.Args)) + ")");

            // User-Agent der eigenen Kachel-Downloads setzen | siehe TileRequestUserAgent
            DorsaTia.Helpers.TileRequestUserAgent.Register();

            // Datenbank im Hintergrund vorwaermen, nicht unter dem sichtbaren Startbild.
            if (DorsaTia.Helpers.SqliteDatabaseHelper.UseSqlite && DorsaTia.Helpers.SqliteDatabaseHelper.DatabaseFileExists)
            {
                // Opening and disposing one connection on a thread-pool thread is the whole
                // warm-up. A failure is only traced, so startup never waits for it or breaks on
                // it.
                System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            var sw = System.Diagnostics.Stopwatch.StartNew();
                            using (var conn = DorsaTia.Helpers.SqliteDatabaseHelper.CreateOpenConnection())
                            {
                                // Oeffnen reicht.
                            }
                            sw.Stop();
                            DorsaTia.Diagnostics.StartupTiming.Mark($"SQLite vorgewaermt ({sw.ElapsedMilliseconds} ms, im Hintergrund)");
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine("App: SQLite-Vorwaermen fehlgeschlagen: " + exception.Message, "Warning");
                        }
                    });
            }
            else
            {
                // Without a usable SQLite file, the same warm-up runs against the master database
                // connection string instead.
                System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            var sw = System.Diagnostics.Stopwatch.StartNew();
                            using (var conn = new SqlConnection(DorsaTia.Properties.Settings.Default.DatabaseConnectionStringMasterDB))
                            {
                                conn.Open();
                            }
                            sw.Stop();
                            DorsaTia.Diagnostics.StartupTiming.Mark($"LocalDB vorgewaermt ({sw.ElapsedMilliseconds} ms, im Hintergrund)");
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine("App: LocalDB-Vorwaermen fehlgeschlagen: " + exception.Message, "Warning");
                        }
                    });
            }

            if (DorsaTia.Properties.Settings.Default.IsTracingEnabled)
            {
                // The custom listener is added only when tracing is enabled. Trace output written
                // earlier in this method is not seen by it.
                Trace.Listeners.Add(new DorsaTia.Diagnostics.CustomTraceListener());
                Trace.WriteLine("DorsaTia.exe started: " + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss:FFFF"), "Info");
                Trace.Flush();
            }
            // The base call runs last, after every check and setup step above has finished.
            base.OnStartup(e);
        }

        private void CheckSupportedCPU()
        {
            // X64 returns with no prompt. ARM64 and any other architecture fall through to the
            // error dialog and help page. Startup then continues either way.
            switch (RuntimeInformation.ProcessArchitecture )
            {
                case Architecture.X64:
                    Trace.WriteLine("X64 CPU detected", "Info");
                    return;
                case Architecture.Arm64:
                    Trace.WriteLine("ARM64 CPU detected", "Warning");
                    break;
                default:
                    Trace.WriteLine("Unsupported CPU detected", "Warning");
                    break;
            }

            MessageBox.Show(DorsaTia.Properties.Resources.Error_UnsupportedCpuDetected, DorsaTia.Properties.Resources.Text_UnsupportedCPUDetected, MessageBoxButton.OK, MessageBoxImage.Error);
                
            OfflineHelpHelper.OpenInDefaultBrowser("installation");
        }

        private void CheckWindowsFirewallSettings()
        {
            try
            {
                // Nothing is checked or changed unless a firewall is both installed and enabled.
                if (WindowsFirewallHelper.Instance.IsFirewallInstalled && WindowsFirewallHelper.Instance.IsFirewallEnabled)
                {
                    // check the firewall...
                    string appLocation = this.GetType().Assembly.Location;
                    if (!WindowsFirewallHelper.Instance.HasAuthorization(appLocation))
                    {
                        // Authorizes the running assembly's path, using its file name as the
                        // display name.
                        WindowsFirewallHelper.Instance.GrantAuthorization(appLocation, Path.GetFileName(appLocation));
                    }
                }
            }
            catch (WindowsFirewallHelperException exception)
            {
                // Firewall-helper failures are shown to the user with a hint. Any other exception
                // below is only traced.
                string text = $"{DorsaTia.Properties.Resources.Hint_WindowsFirewall} {exception.Message}";
                MessageDialog.Show(null, text);
                Trace.WriteLine($"CheckWindowsFirewallSettings failed: {exception}", "Error");
            }
            catch(Exception exception)
            {
                Trace.WriteLine($"CheckWindowsFirewallSettings failed: {exception}", "Error");
            }
        }

        private void SetupUiCulture()
        {
            try
            {
                // A stored culture name wins. Otherwise the current UI culture's name is saved, so
                // later starts reuse it.
                if (!string.IsNullOrEmpty(DorsaTia.Properties.Settings.Default.CurrentUICulture)) Thread.CurrentThread.CurrentUICulture = new CultureInfo(DorsaTia.Properties.Settings.Default.CurrentUICulture);
                else
                {
                    // store current culture for the next program start and don't use a fixed one
                    DorsaTia.Properties.Settings.Default.CurrentUICulture = Thread.CurrentThread.CurrentUICulture.Name;
                    DorsaTia.Properties.Settings.Default.Save();
                }
                // An unsupported culture falls back to the first supported entry. For example, a
                // stored "xx-YY" with no matching ISOCode becomes the first entry. The fallback is
                // not written back to the settings.
                if (!Models.UiCulture.SupportedCultures.Any(c => c.ISOCode == Thread.CurrentThread.CurrentUICulture.Name))
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(Models.UiCulture.SupportedCultures.First().ISOCode);
            }
            catch (Exception exception)
            {
                // Any failure, such as an invalid stored culture name, is traced as a warning, and
                // the thread keeps its current culture.
                Trace.WriteLine($"App.SetupUiCulture failed: {exception}", TraceLevel.Warning.ToString());
            }
        }

        static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception exception = (Exception)args.ExceptionObject;
            Trace.WriteLine("GlobalExceptionHandler caught: " + exception.Message, "Error");
            Trace.WriteLine($"Runtime terminating: {args.IsTerminating}", "Error");
            // The custom trace listener is paused before the error file is written and the windows
            // are opened.
            DorsaTia.Diagnostics.CustomTraceListener.Pause();

            string message =   
                DorsaTia.Properties.Resources.GlobalExceptionHandler_ErrorMessage_01 + Environment.NewLine +
                DorsaTia.Properties.Resources.GlobalExceptionHandler_ErrorMessage_02 + ": https://www.feedback-portal.example/feedback" + Environment.NewLine +
                DorsaTia.Properties.Resources.GlobalExceptionHandler_ErrorMessage_03 + Environment.NewLine + 
                DorsaTia.Properties.Resources.GlobalExceptionHandler_ErrorMessage_04 + Environment.NewLine + Environment.NewLine +
                exception.ToString();

            // Any previous error file is replaced, so it holds only this crash's message plus the
            // full exception text, in UTF-8.
            if (File.Exists(DorsaTia.Diagnostics.CustomTraceListener.UnhandledErrorFilename)) File.Delete(DorsaTia.Diagnostics.CustomTraceListener.UnhandledErrorFilename);
            File.WriteAllText(DorsaTia.Diagnostics.CustomTraceListener.UnhandledErrorFilename, message, System.Text.Encoding.UTF8);
            // Opens the error file in a text editor and the feedback page in the default browser
            // before showing the message box.
            Process.Start("notepad.exe", DorsaTia.Diagnostics.CustomTraceListener.UnhandledErrorFilename);
            Process.Start("https://www.feedback-portal.example/feedback");
            MessageBox.Show("Something went wrong, please check out our FAQs.\n" +
                            "\n" +
                            $"The error message is: {exception.Message}\n" +
                            "\n" +
                            "Please report this error:\n" +
                            "https://www.feedback-portal.example/feedback", "Unhandled Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void DetectRunningInstance(int? retry = null)
        {

            // The result includes this process, so a length above 1 means at least one other
            // process shares this name.
            var instances = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
          
            if (instances != null && instances.Any() && instances.Length > 1)
            {
                // if started via WebLink, sometimes the application seems to be automatically started twice...
                Thread.Sleep(1000);

                // The first call waits, then starts a countdown at 10. Each retry decrements
                // before recursing, so a duplicate that persists costs 12 one-second waits (null,
                // 10 down to 1, then 0) before the prompt appears. Once only one process remains,
                // the recursion simply returns.
                if (retry == null)
                {
                    DetectRunningInstance(retry: 10);
                }
                else if (retry != null && retry > 0)
                {
                    DetectRunningInstance(retry: --retry);
                } 
                else if (MessageBox.Show(DorsaTia.Properties.Resources.Text_AnotherInstanceDetected, DorsaTia.Properties.Resources.Text_Warning,
                             MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    // "Yes" kills every other same-named process from the list captured in this
                    // final call. A failed kill is traced, and the remaining processes are still
                    // tried.
                    var current = Process.GetCurrentProcess();
                    foreach (Process proc in instances)
                    {
                        if (proc.Id != current.Id)
                        {
                            try
                            {
                                proc.Kill();
                            }
                            catch (Exception exception)
                            {
                                Trace.WriteLine($"DetectRunningInstance: Kill failed: {exception.Message}", "Warning");
                            }
                        }
                    }
                }
                else
                {
                    // "No" ends this new process with exit code 0, leaving the existing instance
                    // running.
                    Environment.Exit(0);
                }
            }
        }
        #endregion
    }
}
