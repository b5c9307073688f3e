/*
 * Code-behind for a window whose data context is a DatabaseViewModel. It offers full-screen,
 * quit-full-screen and close commands, and lets the user drag the window by its root grid or
 * title. Full screen can also be toggled by double-click or F11. Every full-screen change sets
 * IsFullScreen first and then asks WindowPositionManager to place the window for that state. On
 * load the window hands itself to the view model, restores its position and listens for UI zoom
 * messages. On unload it clears the view model's undocked flag and stops listening.
 */
#region Using Directives

using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.ViewModels;

using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32.SafeHandles;

using MapPoint = Microsoft.Maps.MapControl.WPF.Location;

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Runtime.InteropServices;

using GalaSoft.MvvmLight.Messaging;

#endregion

namespace DorsaTia.Views
{
	public partial class DatabaseWindowView : Window, IDisposable
	{
		#region Public Data Members

		/// <summary>
		/// Static, so one routed command and its InputGestures list are shared by all instances of
		/// this window; OnLoaded adds the F11 gesture to that shared list.
		/// </summary>
		public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

		/// <summary>
		/// Defaults to false, in which case ExecuteCloseCommand leaves DialogResult untouched.
		/// </summary>
		public static readonly DependencyProperty IsModalWindowProperty =
		DependencyProperty.Register("IsModalWindow", typeof(bool), typeof(DatabaseWindowView),
		new PropertyMetadata(default(bool)));

		public static readonly DependencyProperty IsFullScreenProperty =
		DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(DatabaseWindowView),
		new PropertyMetadata(default(bool)));

		#endregion

		#region Public Properties

		/// <summary>
		/// Hides FrameworkElement.DataContext with a typed accessor. The cast yields null when no
		/// data context is set, and throws InvalidCastException if some other object type was
		/// assigned.
		/// </summary>
		public DatabaseViewModel DataContext
		{
			get { return (DatabaseViewModel)base.DataContext; }
			set { base.DataContext = value; }
		}
		#endregion

		#region Construction

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// _disposed makes repeated calls no-ops. Only the disposing path releases _safeHandle.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				_safeHandle?.Dispose();
			}

			_disposed = true;
		}

		public ICommand FullScreenCommand
		{
			get
			{
				// Created on first access and cached, so every binding sees the same instance.
				// CanExecute is true only while not in full screen, the mirror image of
				// QuitFullScreenCommand.
				return fullScreenCommand ?? (fullScreenCommand = new CommandHandler(() => ExecuteFullScreenCommand(), () => { return !IsFullScreen; }));
			}
		}

		private void ExecuteFullScreenCommand()
		{
			// no need to toggle. this is one-way.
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
			// no need to toggle. this is one-way.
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
			// WPF only allows DialogResult on a window opened with ShowDialog and throws for one
			// opened with Show, so the flag guards the assignment.
			if (IsModalWindow)
			{
				DialogResult = false;
			}

			if (DataContext != null)
			{
				// Marks the view model as docked again before the window closes.
				DataContext.IsUndocked = false;
			}

			Close();
		}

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

		public DatabaseWindowView()
		{
			InitializeComponent();

			this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Declared with new, so this logic runs only when Show is called through a
		/// DatabaseWindowView reference, not through a plain Window reference.
		/// </summary>
		new public void Show()
		{
			try
			{
				// A second Show on an instance the observer already tracks activates that window
				// instead of showing it again. Exceptions are written to Trace under "Error" and
				// are not rethrown.
				if (!WindowObserver.Current.Contains(this))
				{
					WindowObserver.Current.Add(this);

					WindowStartupLocation = WindowStartupLocation.CenterOwner;

					base.Show();
				}
				else
				{
					WindowObserver.Current.ActivateWindow(this);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"DatabaseWindowView.Show failed: {ex}", "Error");
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
			{
				ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

				// The view model receives this window before RestoreWindowPosition runs. The bool
				// it returns becomes the initial full-screen state.
				DataContext.View = this;

				IsFullScreen = DataContext.RestoreWindowPosition();
			}

			Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
			{
				DataContext.IsUndocked = false;
			}

			MouseCursorHelper.ShowMouseCursor(true);

			Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
		}

		private void OnUIZoomFactorChanged(UIZoomFactorChangedMessage message)
		{
			this.SetScaleFactor(this, message.UIZoomFactor);
		}

		#endregion

		#region Mouse Methods

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Dragging starts only when the press lands directly on the Grid named layoutRoot or
			// the TextBlock named title. Presses on any other element are ignored here.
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
			// Only double-clicks in the top 40 device-independent units of the window toggle full
			// screen. At Y = 25 the state flips; at Y = 120 the event is marked handled and
			// nothing changes.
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
