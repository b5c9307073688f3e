using System;
using DorsaTia.Views;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Zeigt den <see cref="BackupProgressDialog"/> als Fortschrittsanzeige für lange Vorgänge.
    /// Es gibt zwei Wege:
    /// <list type="bullet">
    ///   <item><description><b>Auf eigenem Thread</b> (<see cref="ShowOnOwnThread"/>): der Dialog läuft
    ///     auf einem eigenen STA-Thread mit eigenem Dispatcher, der Aufrufer-Thread bleibt frei.</description></item>
    ///   <item><description><b>Auf dem UI-Thread + Hintergrund-Task</b> (<see cref="RunAsync{T}"/>):
    ///     <c>ShowDialog()</c> läuft modal auf dem UI-Thread, die eigentliche Arbeit in einem
    ///     Hintergrund-Task, der Statusmeldungen über den <c>Dispatcher</c> zurückgibt.</description></item>
    /// </list>
    /// </summary>
    public static class ProgressDialogHelper
    {
        /// <summary>
        /// Einen sichtbaren <see cref="BackupProgressDialog"/> auf einem eigenen STA-Thread (mit
        /// eigenem Dispatcher) öffnen. Aufrufer-Modell: <c>Host h = ShowOnOwnThread(...)</c> vor der
        /// langen Operation, dann <c>h.Report("...")</c> bzw. <c>h.Close()</c> danach. Die
        /// <c>Report</c>/<c>Close</c>-Aufrufe werden über den Dispatcher auf den Dialog-Thread
        /// geschoben — von jedem anderen Thread aus sicher aufrufbar.
        /// </summary>
        /// <param name="title">Fenstertitel.</param>
        /// <param name="message">Erste Statuszeile.</param>
        /// <returns>Host zum Aktualisieren und Schließen des Dialogs.</returns>
        public static Host ShowOnOwnThread(string title, string message)
        {
            // Written on the dialog thread and read here after the wait; stays null if
            // construction throws, and Host then ignores Report and Close.
            BackupProgressDialog dialog = null;
            // Released once the window has loaded, or on failure, so the caller never returns
            // before the dialog exists or its thread has given up.
            ManualResetEventSlim ready = new ManualResetEventSlim(false);
            Thread thread = new Thread(
                () =>
                    {
                        try
                        {
                            dialog = new BackupProgressDialog
                                         {
                                             Title = title,
                                             Message = message,
                                             WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                             Topmost = true
                                         };
                            dialog.Loaded +=
                                (s, e) =>
                                    {
                                        ready.Set();
                                    };
                            // Closing the window ends the thread's message loop, letting
                            // Dispatcher.Run return and the thread exit.
                            dialog.Closed +=
                                (s, e) =>
                                    {
                                        dialog.Dispatcher.InvokeShutdown();
                                    };
                            dialog.Show();
                            // The dialog thread needs its own message loop; without it the window
                            // would not paint or process BeginInvoke calls.
                            Dispatcher.Run(); // blockiert bis der Thread-Dispatcher heruntergefahren wird
                        }
                        catch (Exception exception)
                        {
                            Trace.WriteLine($"ProgressDialogHelper.ShowOnOwnThread failed: {exception}", "Error");
                            // Releases the waiting caller at once instead of letting it sit out
                            // the full five seconds.
                            ready.Set();
                        }
                    });
            // WPF windows must be created on an STA thread; an MTA thread would throw when the
            // dialog is constructed.
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive if the dialog is never closed.
            thread.IsBackground = true;
            thread.Start();
            // Waits at most five seconds; if the dialog is not loaded by then, the Host still
            // wraps whatever dialog has been assigned, which may still be null.
            ready.Wait(TimeSpan.FromSeconds(5));
            return new Host(dialog);
        }

        /// <summary>
        /// Einen sichtbaren <see cref="BackupProgressDialog"/> auf dem UI-Thread (als Modal mit
        /// <paramref name="owner"/>) öffnen, einen Hintergrund-Task laufen lassen und den Dialog
        /// schließen, sobald er fertig ist. Eine Ausnahme der Arbeit wird danach erneut ausgelöst.
        /// </summary>
        public static async Task<T> RunAsync<T>(Window owner, string title, string message, Func<Action<string>, T> work)
        {
            BackupProgressDialog dialog = new BackupProgressDialog
                                              {Owner = owner, Title = title, Message = message};
            T result = default(T);
            ExceptionDispatchInfo error = null;
            // The work runs off the UI thread because ShowDialog below blocks the UI thread in a
            // nested message loop until the dialog closes.
            Task background = Task.Run(() =>
                                           {
                                               try
                                               {
                                                   // Status updates are queued with BeginInvoke, so the
                                                   // worker never waits for the UI thread.
                                                   result = work(
                                                       status =>
                                                       dialog.Dispatcher.BeginInvoke(
                                                           new Action(() => dialog.Status = status)));
                                               }
                                               catch (Exception exception)
                                               {
                                                   // The exception is captured, not thrown, so the
                                                   // continuation still closes the dialog, and it is
                                                   // rethrown later with its original stack trace.
                                                   error = ExceptionDispatchInfo.Capture(exception);
                                               }
                                           });
            // Runs whether the work succeeds or fails, so the modal dialog always closes and
            // ShowDialog returns.
            Task<DispatcherOperation> closing =
                background.ContinueWith(
                    _ => dialog.Dispatcher.BeginInvoke(new Action(dialog.CompleteAndClose)));
            // Blocks here in a nested loop that still handles the status and close messages queued
            // from the background task.
            dialog.ShowDialog();
            await background;
            // Waits until the close request has been dispatched before the result or error is
            // handed back.
            await closing;
            // Rethrows on the caller's thread, keeping the stack trace from the background task.
            error?.Throw();
            return result;
        }

        /// <summary>Steuerhandle zu einem von <see cref="ShowOnOwnThread"/> geöffneten Dialog.</summary>
        public sealed class Host
        {
            private readonly BackupProgressDialog dialog;

            internal Host(BackupProgressDialog dialog)
            {
                this.dialog = dialog;
            }

            /// <summary>Aktualisiert den Statustext passend zum gerade laufenden Schritt (von jedem Thread aus aufrufbar).</summary>
            public void Report(string status)
            {
                try
                {
                    // Asynchronous, so a reporting thread is never blocked by a busy dialog
                    // thread.
                    dialog?.Dispatcher.BeginInvoke(new Action(() => dialog.Status = status));
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("ProgressDialogHelper.Host.Report failed: " + exception.Message, "Warning");
                }
            }

            /// <summary>Dialog schließen — kann aus jedem Thread aufgerufen werden, der Aufruf wird auf den Dialog-Thread geschoben.</summary>
            public void Close()
            {
                try
                {
                    // Synchronous Invoke, so the dialog has been closed by the time Close returns;
                    // exceptions, for example after the dialog thread has shut down, are only
                    // logged.
                    dialog?.Dispatcher.Invoke(new Action(dialog.CompleteAndClose));
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("ProgressDialogHelper.Host.Close failed: " + exception.Message, "Warning");
                }
            }
        }
    }
}
