/*
 * Code-behind for a window that shows weather content in a WebView2 control named Browser and is
 * bound to a WeatherViewModel. It shares the full-screen, drag and close behaviour of the other
 * views, and closing broadcasts a ModalWebBrowserClosedMessage. On load it waits for the WebView2
 * core to initialize from the shared environment in WebView2Helper. Only then does it subscribe to
 * the view model, so later WeatherURL changes are passed to Browser.Load. An application shutdown
 * message disposes the browser and clears the Browser reference.
 */
#region Using Directives

using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32.SafeHandles;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;

using GalaSoft.MvvmLight.Messaging;

#endregion

namespace DorsaTia.Views
{
	public partial class WeatherView : Window, IDisposable
	{
		#region Public Data Members

		/// <summary>
		/// Public constant string holding this view's instance name.
		/// </summary>
		public const string InstanceNameStreetView = "WeatherViewInstance";

		/// <summary>
		/// Static and shared by all WeatherView instances. OnLoaded adds F11 to its gestures
		/// whenever a data context is present.
		/// </summary>
		public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

		public static readonly DependencyProperty IsModalWindowProperty =
		DependencyProperty.Register("IsModalWindow", typeof(bool), typeof(WeatherView),
		new PropertyMetadata(default(bool)));

		public static readonly DependencyProperty IsFullScreenProperty =
		DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(WeatherView),
		new PropertyMetadata(default(bool)));

		#endregion

		#region Public Properties

		/// <summary>
		/// Typed accessor over the inherited DataContext. It is null when unset and throws
		/// InvalidCastException for a different type.
		/// </summary>
		public WeatherViewModel DataContext
		{
			get { return (WeatherViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}

		/// <summary>
		/// Reports the Browser control's IsInitialized flag. It reads Browser directly, so it needs
		/// Browser to be non-null.
		/// </summary>
		public bool IsBrowserInitialized { get { return Browser.IsInitialized; } }

		#endregion

		#region Construction

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Guarded so a second call returns at once. The disposing branch releases the handle and
		/// unregisters the two browser-frame messages.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				// Free any other managed objects here.
				_safeHandle?.Dispose();

				// Remove from all message notifications.
				Messenger.Default.Unregister<BrowserFrameLoadStartMessage>(this);
				Messenger.Default.Unregister<BrowserFrameLoadEndMessage>(this);
			}

			_disposed = true;
		}

		public ICommand FullScreenCommand
		{
			get
			{
				// Built once on first use. CanExecute is the negation of IsFullScreen, the
				// opposite of QuitFullScreenCommand.
				return fullScreenCommand ?? (fullScreenCommand = new CommandHandler(() => ExecuteFullScreenCommand(), () => { return !IsFullScreen; }));
			}
		}

		private void ExecuteFullScreenCommand()
		{
			IsFullScreen = true;
			WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
		}

		public ICommand QuitFullScreenCommand
		{
			get
			{
				return quitFullScreenCommand ?? (quitFullScreenCommand = new CommandHandler(() => ExecuteQuitFullScreenCommand(), () => { return IsFullScreen; }));
			}
		}

		private void ExecuteQuitFullScreenCommand()
		{
			IsFullScreen = false;
			WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
		}

		private void ExecuteToggleFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
		{
			IsFullScreen = !IsFullScreen;
			WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
		}

		public ICommand CloseCommand
		{
			get
			{
				return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => { return true; }));
			}
		}

		private void ExecuteCloseCommand()
		{
			// DialogResult can only be set when the window was opened with ShowDialog, so
			// non-modal windows skip it.
			if (IsModalWindow)
			{
				DialogResult = false;
			}

			Close();

			// Broadcast after Close, carrying HomeUrl, a null second argument and InstanceName.
			Messenger.Default.Send<ModalWebBrowserClosedMessage>(new ModalWebBrowserClosedMessage(HomeUrl, null, InstanceName));
		}

		private string InstanceName { get; set; }

		private string HomeUrl { get; set; }

		#endregion

		#region Public Properties

		public bool IsModalWindow
		{
			get { return (bool)GetValue(IsModalWindowProperty); }
			set { SetValue(IsModalWindowProperty, value); }
		}

		public bool IsFullScreen
		{
			get { return (bool)GetValue(IsFullScreenProperty); }
			set { SetValue(IsFullScreenProperty, value); }
		}

		#endregion

		#region Private Data Members

		private bool _disposed;

		private SafeHandle _safeHandle = new SafeFileHandle(IntPtr.Zero, true);

		private ICommand fullScreenCommand;

		private ICommand quitFullScreenCommand;

		private ICommand closeCommand;

		#endregion

		#region Construction

		public WeatherView()
		{
			InitializeComponent();

			this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Declared with new: only calls made through a WeatherView reference reach this observer
		/// check. Failures are traced, not rethrown.
		/// </summary>
		new public void Show()
		{
			try
			{
				if (!WindowObserver.Current.Contains(this))
				{
					WindowObserver.Current.Add(this);

					base.Show();
				}
				else
				{
					WindowObserver.Current.ActivateWindow(this);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"WeatherView.Show failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// async void, so the Loaded event returns at the first await. Everything after it runs
		/// later, once initialization completes.
		/// </summary>
		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
			{
				ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

				try
				{
					// Awaits the shared environment task first, then initializes the control with
					// it. If either step throws, the empty catch lets loading continue to the view
					// model wiring below.
					await Browser.EnsureCoreWebView2Async(await WebView2Helper.Environment);
				}
				catch (Exception)
				{
				}

				// Attached only after the browser has initialized, so a WeatherURL change raised
				// before that point is not seen by this handler.
				DataContext.PropertyChanged += DataContext_PropertyChanged;
				DataContext.View = this;
				IsFullScreen = DataContext.RestoreWindowPosition();
			}

			Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
			Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
			{
				DataContext.PropertyChanged -= DataContext_PropertyChanged;
			}

			MouseCursorHelper.ShowMouseCursor(true);

			Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
		}

		private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
		{
			// Disposes the browser once and nulls the field, so later shutdown messages do
			// nothing.
			if (Browser != null)
			{
				Browser.Dispose();
				Browser = null;
			}
		}

		private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
		{
			this.SetScaleFactor(this, message.UIZoomFactor);
		}

		private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// Only WeatherURL is acted on; every other property name falls through. If Browser
				// has been cleared by the shutdown handler, the call throws and the catch writes
				// it to Trace.
				switch (e.PropertyName)
				{
					case "WeatherURL":
						Browser.Load(DataContext.WeatherURL);
						break;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"WeatherView.DataContext_PropertyChanged failed: {ex}", "Error");
			}
		}

		#endregion

		#region Mouse Methods

		/// <summary>
		/// DragMove is called only when the event source is exactly the layoutRoot grid or the
		/// title text block.
		/// </summary>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if ((e.Source as Grid)?.Name == "layoutRoot")
			{
				DragMove();
			}
			else if ((e.Source as TextBlock)?.Name == "title")
			{
				DragMove();
			}
		}

		private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The 40-unit threshold is measured from the window's top edge. A double-click at Y =
			// 30 flips full screen, while one at Y = 200 is marked handled and returns.
			if (e.GetPosition(this).Y >= 40)
			{
				e.Handled = true;

				return;
			}

			IsFullScreen = !IsFullScreen;

			WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
		}

		#endregion
	}
}
