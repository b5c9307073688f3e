/*
 * Shows one shared progress window for long operations and disables the other windows while it is
 * open. Each Open call pushes work under an instance name, which defaults to the calling method's
 * name through CallerMemberName. Close, called with the same name, removes that entry, and
 * teardown happens only when no entries remain. Every update runs on the progress window's
 * dispatcher. When dispatcher processing is disabled the update is queued with BeginInvoke, and
 * otherwise it runs synchronously with Invoke at ContextIdle priority. SuspendProgress makes all
 * updates no-ops until ResumeProgress or the next Open.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace DorsaTia.Managers
{
	public class ProgressInfoManager
	{
		private static ProgressInfoManager current;

		private DorsaTia.ViewModels.ProgressInfoViewModel progressViewModel;

		private DorsaTia.Views.ProgressInfoView progressView;

		/// <summary>
		/// Reads WPF's private _disableProcessingCount on the current thread's dispatcher through
		/// reflection. A value above zero means processing is disabled, so the update methods then
		/// queue their work instead of invoking it synchronously.
		/// </summary>
		private bool IsDispatcherSuspended
		{
			get
			{
				// Check if the current Dispatcher is temporarily suspended
				return (int)typeof(Dispatcher)
					.GetField("_disableProcessingCount", BindingFlags.NonPublic | BindingFlags.Instance)
					.GetValue(Dispatcher.CurrentDispatcher) > 0;
			}
		}

		/// <summary>
		/// Static, so it is shared by all callers; Open and the final Close both reset it to false.
		/// </summary>
		private static bool IsProgressSuspended { get; set; }

		public static ProgressInfoManager Current
		{
			get
			{
				if (current == null)
				{
					current = new ProgressInfoManager();
				}
				return current;
			}
		}

		private ViewModels.ProgressInfoViewModel ProgressViewModel
		{
			get
			{
				if (progressViewModel == null)
				{
					progressViewModel = new ViewModels.ProgressInfoViewModel();
				}
				return progressViewModel;
			}
		}

		/// <summary>
		/// Recreated after each final Close, which sets the field to null, because a closed WPF
		/// window cannot be shown again.
		/// </summary>
		private DorsaTia.Views.ProgressInfoView ProgressView
		{
			get
			{
				if (progressView == null)
				{
					progressView = new Views.ProgressInfoView();
					progressView.DataContext = ProgressViewModel;
				}
				return progressView;
			}
		}

		public bool IsOpen
		{
			get; private set;
		}

		public int Minimum
		{
			get => ProgressViewModel.ProgressMinimum1;
		}

		public int Maximum
		{
			get => ProgressViewModel.ProgressMaximum1;
		}

		public int Value
		{
			get => ProgressViewModel.ProgressValue1;
		}

		public string Text
		{
			get => ProgressViewModel.ProgressText;
		}

		public bool IsCancellationRequested
		{
			get;
			internal set;
		}

		private ProgressInfoManager()
		{
			IsCancellationRequested = false;
		}

		/// <summary>
		/// When a window is already open, the new entry only updates value and text, and no second
		/// window appears. The returned name is the key that Close needs.
		/// </summary>
		public string Open(Views.MainWindow mainWindow, int minimum, int maximum, int value, string text, bool disableMainWindow, [CallerMemberName] string instanceName = "")
		{
			IsCancellationRequested = false;
			IsProgressSuspended = false;
			ProgressViewModel.Open(text, minimum, maximum, value, instanceName);

			if (IsOpen)
			{
				ReportProgress(text, value, instanceName);
				return instanceName;
			}

			ProgressView.Owner = mainWindow;
			ProgressView.Show();

			IsOpen = true;
			try
			{
				SetIsEnabledForAllWindows(false);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"ProgressInfoManager.Open failed: {ex}");
			}
			return instanceName;
		}

		/// <summary>
		/// The optional wait blocks the calling thread after the window is shown.
		/// </summary>
		public void Open(Window window, int minimum, int maximum, int value, string text, int? waitInMilliseconds = null, [CallerMemberName] string instanceName = "")
		{
			IsCancellationRequested = false;
			IsProgressSuspended = false;
			ProgressViewModel.Open(text, minimum, maximum, value, instanceName);

			if (IsOpen)
			{
				ReportProgress(text, value, instanceName);
				return;
			}

			ProgressView.Owner = window;
			ProgressView.Show();

			IsOpen = true;
			try
			{
				SetIsEnabledForAllWindows(false);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"ProgressInfoManager.Open failed: {ex}");
			}

			if (waitInMilliseconds != null)
			{
				System.Threading.Thread.Sleep((int)waitInMilliseconds);
			}
		}

		/// <summary>
		/// The main window is not disabled; its view model's IsProgressInfoVisible is set instead.
		/// When it is re-enabled, Topmost is turned on and off to bring it back to the front.
		/// InvalidateRequerySuggested makes commands re-check whether they can execute.
		/// </summary>
		private void SetIsEnabledForAllWindows(bool isEnabled)
		{
			foreach (Window window in Application.Current.Windows)
			{
				if (window is not Views.ProgressInfoView && window.IsVisible)
				{
					if (window is Views.MainWindow && (window as Views.MainWindow).DataContext != null)
					{
						(window as Views.MainWindow).DataContext.IsProgressInfoVisible = !isEnabled;
						if (!(window as Views.MainWindow).DataContext.IsProgressInfoVisible)
						{
							window.Topmost = true;
							window.Topmost = false;
						}
					}
					else
					{
						window.IsEnabled = isEnabled;
					}
				}
			}
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// The entry is found by InstanceName. A Close made from a method with a different name
		/// than the one that called Open finds nothing and only tears down if the stack is already
		/// empty. forceClose empties the stack first, so the window closes at once.
		/// </summary>
		public void Close(bool forceClose = false, [CallerMemberName] string instanceName = "")
		{
			try
			{
				// Windows are re-enabled only once the instance stack is empty and the progress
				// window closes.
				if (forceClose)
				{
					ProgressViewModel.InstanceStack.Clear();
				}

				ViewModels.ProgressInstance instance = ProgressViewModel.InstanceStack.FirstOrDefault(i => i.InstanceName == instanceName);
				if (instance != null)
				{
					if (IsDispatcherSuspended)
					{
						ProgressView.Dispatcher.BeginInvoke(() =>
						{
							ProgressViewModel.SetProgressValue(instance.Maximum, instanceName);
							ProgressViewModel.Close(instance.InstanceName);
							if (ProgressViewModel.InstanceStack.Any())
							{
								return;
							}
							SetIsEnabledForAllWindows(true);
							ProgressView.Close();
							progressView = null;
							IsProgressSuspended = false;
							IsOpen = false;
							if (!IsOpen && ViewModels.MainViewModel.Current != null)
							{
								ViewModels.MainViewModel.Current.IsProgressInfoVisible = false;
							}
						});
					}
					else
					{
						// The bar is first set to this instance's maximum. When this is the last
						// entry, the thread pauses 500 ms so the full bar can be seen before the
						// entry is removed.
						ProgressView.Dispatcher.Invoke(() =>
						{
							ProgressViewModel.SetProgressValue(instance.Maximum, instanceName);
						}, DispatcherPriority.ContextIdle);

						// Sleep before close in case it was the last stack entry.
						if (ProgressViewModel.InstanceStack.Count == 1)
						{
							ProgressView.Dispatcher.Invoke(() =>
							{
								System.Threading.Thread.Sleep(500);
							}, DispatcherPriority.ContextIdle);
						}

						ProgressView.Dispatcher.Invoke(() =>
						{
							ProgressViewModel.Close(instance.InstanceName);
						}, DispatcherPriority.ContextIdle);
					}
				}

				if (ProgressViewModel.InstanceStack.Any())
				{
					return;
				}
				SetIsEnabledForAllWindows(true);
				ProgressView.Close();
				progressView = null;
				IsProgressSuspended = false;
				IsOpen = false;
				if (!IsOpen && ViewModels.MainViewModel.Current != null)
				{
					ViewModels.MainViewModel.Current.IsProgressInfoVisible = false;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"ProgressInfoManager.Close failed: {ex}", "Error");
			}
		}

		public void SetMaximum(int maximum, int value = 0, [CallerMemberName] string instanceName = "")
		{
			if (IsOpen && !IsProgressSuspended)
			{
				if (IsDispatcherSuspended)
				{
					ProgressView.Dispatcher.BeginInvoke(() =>
					{
						ProgressViewModel.SetProgressMaximum(maximum, instanceName);
						ProgressViewModel.SetProgressValue(value, instanceName);
					});
				}
				else
				{
					ProgressView.Dispatcher.Invoke(() =>
					{
						ProgressViewModel.SetProgressMaximum(maximum, instanceName);
						ProgressViewModel.SetProgressValue(value, instanceName);
					}, DispatcherPriority.ContextIdle);
				}
			}
		}

		/// <summary>
		/// If the incremented value passes the maximum, IncrementProgressMaximum is called with 2,
		/// so the bar keeps moving for an unknown number of items.
		/// </summary>
		public void ReportProgress(string text, [CallerMemberName] string instanceName = "")
		{
			if (IsOpen && !IsProgressSuspended)
			{
				if (IsDispatcherSuspended)
				{
					ProgressView.Dispatcher.BeginInvoke(() =>
					{
						ProgressViewModel.IncrementProgressValue(instanceName);

						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.IncrementProgressMaximum(2, instanceName);
						}
						ProgressViewModel.SetProgressText(text, instanceName);
					});
				}
				else
				{

					ProgressView.Dispatcher.Invoke(() =>
					{
						ProgressViewModel.IncrementProgressValue(instanceName);

						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.IncrementProgressMaximum(2, instanceName);
						}
						ProgressViewModel.SetProgressText(text, instanceName);
					}, DispatcherPriority.ContextIdle);
				}
			}
		}

		/// <summary>
		/// Same update as ReportProgress(text), but the optional sleep runs even when the window is
		/// closed or progress is suspended.
		/// </summary>
		public void ReportProgressWait(string text, int? waitInMilliseconds = null, [CallerMemberName] string instanceName = "")
		{
			if (IsOpen && !IsProgressSuspended)
			{
				if (IsDispatcherSuspended)
				{
					ProgressView.Dispatcher.BeginInvoke(() =>
					{
						ProgressViewModel.IncrementProgressValue(instanceName);

						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.IncrementProgressMaximum(2, instanceName);
						}
						ProgressViewModel.SetProgressText(text, instanceName);
					});
				}
				else
				{

					ProgressView.Dispatcher.Invoke(() =>
					{
						ProgressViewModel.IncrementProgressValue(instanceName);

						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.IncrementProgressMaximum(2, instanceName);
						}
						ProgressViewModel.SetProgressText(text, instanceName);
					}, DispatcherPriority.ContextIdle);
				}
			}
			if (waitInMilliseconds != null)
			{
				System.Threading.Thread.Sleep((int)waitInMilliseconds);
			}
		}

		/// <summary>
		/// Shows a cycling bar when the total is unknown. For example, currentValue 250 becomes
		/// value 50 out of 100, so the bar wraps every 100 items.
		/// </summary>
		public void ReportProgressUnknownElements(string text, int currentValue, [CallerMemberName] string instanceName = "")
		{
			if (IsOpen && !IsProgressSuspended)
			{
				if (IsDispatcherSuspended)
				{
					ProgressView.Dispatcher.BeginInvoke(() =>
					{
						ProgressViewModel.SetProgressValue(currentValue % 100, instanceName);
						ProgressViewModel.SetProgressMaximum(100, instanceName);
						ProgressViewModel.SetProgressText(text, instanceName);
					});
				}
				else
				{

					ProgressView.Dispatcher.Invoke(() =>
					{
						ProgressViewModel.SetProgressValue(currentValue % 100, instanceName);
						ProgressViewModel.SetProgressMaximum(100, instanceName);
						ProgressViewModel.SetProgressText(text, instanceName);
					}, DispatcherPriority.ContextIdle);
				}
			}
		}

		/// <summary>
		/// The overflow check runs before the new value is set, so it reacts to the previous value
		/// and sets the maximum to 10.
		/// </summary>
		public void ReportProgress(string text, int progressValue, [CallerMemberName] string instanceName = "")
		{
			if (IsOpen && !IsProgressSuspended)
			{
				if (IsDispatcherSuspended)
				{
					ProgressView.Dispatcher.BeginInvoke(() =>
					{
						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.SetProgressMaximum(10, instanceName);
						}
						ProgressViewModel.SetProgressValue(progressValue, instanceName);
						ProgressViewModel.SetProgressText(text, instanceName);
					});
				}
				else
				{

					ProgressView.Dispatcher.Invoke(() =>
					{
						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.SetProgressMaximum(10, instanceName);
						}
						ProgressViewModel.SetProgressValue(progressValue, instanceName);
						ProgressViewModel.SetProgressText(text, instanceName);
					}, DispatcherPriority.ContextIdle);
				}
			}
		}

		/// <summary>
		/// Here the maximum is set first and the overflow check runs after the new value, so a
		/// value above maxValue replaces the maximum with 10.
		/// </summary>
		public void ReportProgress(string text, int progressValue, int maxValue, [CallerMemberName] string instanceName = "")
		{
			if (IsOpen && !IsProgressSuspended)
			{
				if (IsDispatcherSuspended)
				{
					ProgressView.Dispatcher.BeginInvoke(() =>
					{
						ProgressViewModel.SetProgressMaximum(maxValue, instanceName);
						ProgressViewModel.SetProgressValue(progressValue, instanceName);
						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.SetProgressMaximum(10, instanceName);
						}
						ProgressViewModel.SetProgressText(text, instanceName);
					});
				}
				else
				{

					ProgressView.Dispatcher.Invoke(() =>
					{
						ProgressViewModel.SetProgressMaximum(maxValue, instanceName);
						ProgressViewModel.SetProgressValue(progressValue, instanceName);
						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.SetProgressMaximum(10, instanceName);
						}
						ProgressViewModel.SetProgressText(text, instanceName);
					}, DispatcherPriority.ContextIdle);
				}
			}
		}

		public void ReportProgress(int progressValue, [CallerMemberName] string instanceName = "")
		{
			if (IsOpen && !IsProgressSuspended)
			{
				if (IsDispatcherSuspended)
				{
					ProgressView.Dispatcher.BeginInvoke(() =>
					{
						ProgressViewModel.SetProgressValue(progressValue, instanceName);
						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.SetProgressMaximum(10, instanceName);
						}
					});
				}
				else
				{
					ProgressView.Dispatcher.Invoke(() =>
					{
						ProgressViewModel.SetProgressValue(progressValue, instanceName);
						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.SetProgressMaximum(10, instanceName);
						}
					}, DispatcherPriority.ContextIdle);
				}
			}
		}

		public void IncrementProgress([CallerMemberName] string instanceName = "")
		{
			if (IsOpen && !IsProgressSuspended)
			{
				if (IsDispatcherSuspended)
				{
					ProgressView.Dispatcher.BeginInvoke(() =>
					{
						ProgressViewModel.IncrementProgressValue(instanceName);
						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.SetProgressMaximum(10, instanceName);
						}
					});
				}
				else
				{
					ProgressView.Dispatcher.Invoke(() =>
					{
						ProgressViewModel.IncrementProgressValue(instanceName);
						if (ProgressViewModel.ProgressValue1 > ProgressViewModel.ProgressMaximum1)
						{
							ProgressViewModel.SetProgressMaximum(10, instanceName);
						}
					}, DispatcherPriority.ContextIdle);
				}
			}
		}

		/// <summary>
		/// The sleep runs even when no update was made.
		/// </summary>
		public void IncrementProgress(int sleepInMilliseconds, [CallerMemberName] string instanceName = "")
		{
			IncrementProgress(instanceName);

			System.Threading.Thread.Sleep(sleepInMilliseconds);
		}

		internal void SuspendProgress()
		{
			IsProgressSuspended = true;
		}

		internal void ResumeProgress()
		{
			IsProgressSuspended = false;
		}
	}
}
