/*
 * Code-behind for a preview window bound to a GpxPreviewDialogViewModel. It shares the
 * full-screen, drag and close behaviour of the other views: each full-screen change sets
 * IsFullScreen and then repositions the window through WindowPositionManager. Closing also
 * broadcasts a ModalWebBrowserClosedMessage through the MVVM Light messenger. On load the window
 * subscribes to the view model's PropertyChanged, hands itself to the view model and restores its
 * position. It then registers for zoom and shutdown messages. Unload removes the PropertyChanged
 * subscription and the zoom registration.
 */
#region Using Directives

using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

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
	public partial class GpxPreviewDialog : Window, IDisposable
	{
		#region Public Data Members

		/// <summary>
		/// Public constant string holding this dialog's instance name.
		/// </summary>
		public const string InstanceNameStreetView = "GpxPreviewDialogInstance";

		/// <summary>
		/// One static routed command shared by every GpxPreviewDialog. Each OnLoaded call with a
		/// data context appends an F11 gesture to it.
		/// </summary>
		public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

		public static readonly DependencyProperty IsModalWindowProperty =
		DependencyProperty.Register("IsModalWindow", typeof(bool), typeof(GpxPreviewDialog),
		new PropertyMetadata(default(bool)));

		public static readonly DependencyProperty IsFullScreenProperty =
		DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(GpxPreviewDialog),
		new PropertyMetadata(default(bool)));

		#endregion

		#region Public Properties

		/// <summary>
		/// Typed view of the inherited DataContext. It returns null when nothing is set and throws
		/// InvalidCastException for any other type.
		/// </summary>
		public GpxPreviewDialogViewModel DataContext
		{
			get { return (GpxPreviewDialogViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}
		#endregion

		#region Construction

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Idempotent through _disposed. The disposing branch frees the handle and removes this
		/// window from the two browser-frame Messenger notifications.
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
				// Lazily built and then reused. Executable only while not in full screen, so it
				// and QuitFullScreenCommand are never enabled together.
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

		/// <summary>
		/// Handler for the routed toggle. It flips the current state and then repositions, so
		/// successive F11 presses alternate between full screen and windowed.
		/// </summary>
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
			// Setting DialogResult is valid only for a window shown modally, hence the
			// IsModalWindow check.
			if (IsModalWindow)
			{
				DialogResult = false;
			}

			Close();

			// Sent after Close. Receivers get HomeUrl, a null second argument and InstanceName, as
			// this instance holds them at that moment.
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

		public GpxPreviewDialog()
		{
			InitializeComponent();

			this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Hides Window.Show. Unlike DatabaseWindowView, it does not change WindowStartupLocation
		/// before showing.
		/// </summary>
		new public void Show()
		{
			try
			{
				// A first call registers the window with WindowObserver and shows it. Later calls
				// only activate it. Any exception is traced and swallowed.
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
				Trace.WriteLine($"GpxPreviewDialog.Show failed: {ex}", "Error");
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
			{
				ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

				// Subscribed here and removed in OnUnloaded, so the handler is attached only while
				// the window is loaded with a data context.
				DataContext.PropertyChanged += DataContext_PropertyChanged;
				DataContext.View = this;
				// Runs after View is assigned. Its result sets the starting full-screen state.
				IsFullScreen = DataContext.RestoreWindowPosition();
			}

			Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
			// Only the zoom registration is removed in OnUnloaded.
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
		}

		private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
		{
			this.SetScaleFactor(this, message.UIZoomFactor);
		}

		private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		#endregion

		#region Mouse Methods

		/// <summary>
		/// Only a press whose source is the layoutRoot grid itself or the title text block starts
		/// DragMove. Presses on child controls do not move the window.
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
			// Positions are relative to this window in device-independent units. A double-click at
			// Y = 10 toggles full screen, while one at Y = 40 or lower down is handled and
			// ignored.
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
