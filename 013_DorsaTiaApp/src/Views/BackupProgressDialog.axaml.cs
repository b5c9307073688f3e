/*
 * Shows a progress window that, once opened, runs the caller's work on the thread pool and relays
 * its status strings to the UI thread. The window refuses to close until that work ends; the
 * awaited call then returns the work's result or rethrows its exception.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.Views
{
  public partial class BackupProgressDialog : Window
  {
    private bool _completed;

    public BackupProgressDialog()
    {
      InitializeComponent();
      Closing += OnClosing;
    }

    public static async Task<T> RunAsync<T>(Window? owner, string title, string message, Func<Action<string>, T> work)
    {
      BackupProgressDialog dialog = new()
      {
        Title = title
      };
      T result = default!;
      Exception? failure = null;
      dialog.TitleText.Text = title;
      dialog.MessageText.Text = message;
      dialog.Opened += async (_, _) =>
      {
        try
        {
          result = await Task.Run(() => work(text =>
            Dispatcher.UIThread.Post(() => dialog.StatusText.Text = text)));
        }
        catch (Exception ex)
        {
          failure = ex;
        }
        finally
        {
          // Must precede Close, or OnClosing would cancel it and the awaits below would never
          // finish.
          dialog._completed = true;
          dialog.Close();
        }
      };
      if (owner != null)
      {
        await dialog.ShowDialog(owner);
      }
      else
      {
        // Without an owner the window is shown modeless, so this completes on Closed to wait as
        // ShowDialog would.
        TaskCompletionSource<bool> closed = new();
        dialog.Closed += (_, _) => closed.TrySetResult(true);
        dialog.Show();
        await closed.Task;
      }
      if (failure != null) throw failure;
      return result;
    }

    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
      if (!_completed) e.Cancel = true;
    }
  }
}
