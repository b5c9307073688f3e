/*
 * Code-behind for a borderless shop window that hosts a WebView2 browser with back, forward,
 * reload and home navigation. Full screen can be entered, left or toggled through commands, F11 or
 * a double-click on the top strip, and each switch goes through WindowPositionManager. On load the
 * window links itself to its ShopViewModel, restores its position and starts tracking the site
 * root of the current page as HomeUrl. Unload and application shutdown dispose the browser.
 * Closing sends a ModalWebBrowserClosedMessage with that root and the instance name.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight.Messaging;

using Microsoft.Win32.SafeHandles;
using Microsoft.Web.WebView2.Core;

using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Views;

/// <summary>
/// Interaction logic for ShopView.xaml
/// </summary>
[SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression")]
[SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
public partial class ShopView: Window, IDisposable
{
  /// <summary>
  /// Shared by all instances. OnLoaded adds the F11 gesture to it, and
  /// ExecuteToggleFullScreenCommand is its handler.
  /// </summary>
  public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();

  /// <summary>
  /// Tells ExecuteCloseCommand whether it may set DialogResult, which WPF allows only for a window
  /// opened with ShowDialog.
  /// </summary>
  public static readonly DependencyProperty IsModalWindowProperty = DependencyProperty.Register("IsModalWindow", typeof(bool), typeof(ShopView), new PropertyMetadata(false));
  public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(ShopView), new PropertyMetadata(false));

  #region ViewModel

  new public ShopViewModel DataContext
  {
    get
    {
      return (ShopViewModel)base.DataContext;
    }
    set
    {
      base.DataContext = value;
    }
  }

  #endregion
  #region IDisposable

  public void Dispose()
  {
    Dispose(true);
  }

  /// <summary>
  /// The _disposed guard makes repeated calls do nothing. When disposing, the handle is released
  /// and the messenger drops both browser frame message registrations for this instance.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (_disposed) return;

    if (disposing)
    {
      //Free other state (managed objects)
      _safeHandle?.Dispose();

      Messenger.Default.Unregister<BrowserFrameLoadStartMessage>(this);
      Messenger.Default.Unregister<BrowserFrameLoadEndMessage>(this);
    }

    _disposed = true;
  }

  #endregion

  #region Properties

  /// <summary>
  /// InstanceName is fixed in the constructor. HomeUrl follows the browser's current site root and
  /// stays null until the first absolute source arrives.
  /// </summary>
  private string InstanceName { get; set; }
  private string HomeUrl { get; set; }

  /// <summary>
  /// Created on first access and cached. It can execute only while the window is not in full
  /// screen, and QuitFullScreenCommand is its counterpart.
  /// </summary>
  public ICommand FullScreenCommand
  {
    get
    {
      return fullScreenCommand ??
          (fullScreenCommand = new CommandHandler(() => { ExecuteFullScreenCommand(); }, () => { return !IsFullScreen; }));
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
      return quitFullScreenCommand ??
          (quitFullScreenCommand = new CommandHandler(() => { ExecuteQuitFullScreenCommand(); }, () => { return IsFullScreen; }));
    }
  }

  private void ExecuteQuitFullScreenCommand()
  {
    IsFullScreen = false;

    WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
  }

  /// <summary>
  /// Invoked through the routed command, for example by F11. It flips the state and applies the
  /// matching window position.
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
      return closeCommand ??
          (closeCommand = new CommandHandler(() => { ExecuteCloseCommand(); }, () => { return true; }));
    }
  }

  /// <summary>
  /// The guard avoids the exception that WPF throws when DialogResult is set on a window that is
  /// not modal.
  /// </summary>
  private void ExecuteCloseCommand()
  {
    if (IsModalWindow) DialogResult = false;
    Close();

    // signal web browser closed
    Messenger.Default.Send(new ModalWebBrowserClosedMessage(HomeUrl, null, InstanceName));
  }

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

  /// <summary>
  /// Reports the control's WPF IsInitialized flag.
  /// </summary>
  public bool IsBrowserInitialized
  {
    get { return Browser.IsInitialized; }
  }

  #endregion

  #region Constructors and Destructor

  public ShopView()
  {
    InitializeComponent();

    // The interpolation produces the enum member's name as text.
    InstanceName = $"{BrowserInstanceEnum.Shop}";

    // Applies the stored UI zoom at construction. Later changes arrive through
    // UIZoomFactorChangedMessage.
    this.SetScaleFactor(this, Settings.Default.UIZoomFactor);
  }

  #endregion
  #region Implementation

  /// <summary>
  /// Hides Window.Show, so this logic runs only when the call goes through a ShopView reference. An
  /// instance already known to WindowObserver is activated instead of being shown again. Failures
  /// are traced and not rethrown.
  /// </summary>
  public new void Show()
  {
    try
    {
      if (!WindowObserver.Current.Contains(this))
      {
        WindowObserver.Current.Add(this);
        base.Show();
      }
      else WindowObserver.Current.ActivateWindow(this);
    }
    catch (Exception ex)
    {
      Trace.WriteLine($"ShopView.Show failed: {ex}", "Error");
    }
  }

  /// <summary>
  /// Detaching before attaching keeps SourceChanged at a single subscription if Loaded fires again.
  /// RestoreWindowPosition's result becomes the initial full-screen state.
  /// </summary>
  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    if (DataContext != null)
    {
      ToggleFullScreenCommand.InputGestures.Add(new KeyGesture(Key.F11));

      DataContext.View = this;

      IsFullScreen = DataContext.RestoreWindowPosition();

      Browser.SourceChanged -= Browser_SourceChanged;
      Browser.SourceChanged += Browser_SourceChanged;
    }

    // These registrations are made even without a DataContext.
    Messenger.Default.Register<UIZoomFactorChangedMessage>(this, OnUIZoomFactorChanged);
    Messenger.Default.Register<ApplicationShutdownRequestMessage>(this, OnApplicationShutdownRequest);
  }

  /// <summary>
  /// GetLeftPart(UriPartial.Authority) keeps the scheme, user info, host and port, and drops the
  /// path, query and fragment. HomeUrl therefore changes only when navigation reaches another site.
  /// Any exception, such as one from a relative or null Source, is written to the trace.
  /// </summary>
  private void Browser_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
  {
    try
    {
      if (string.IsNullOrEmpty(HomeUrl))
      {
        if (Browser.Source != null && Browser.Source.IsAbsoluteUri)
        {
          HomeUrl = Browser.Source.GetLeftPart(UriPartial.Authority);
        }
      }
      else if (HomeUrl != Browser.Source.GetLeftPart(UriPartial.Authority))
      {
        HomeUrl = Browser.Source.GetLeftPart(UriPartial.Authority);
      }
    }
    catch (Exception ex)
    {
      Trace.WriteLine($"ShowView.Browser_SourceChanged failed: {ex}", "Error");
    }
  }

  /// <summary>
  /// Saves the window position before the browser is torn down. Setting Browser to null makes
  /// OnApplicationShutdownRequest skip a second dispose.
  /// </summary>
  private void OnUnloaded(object sender, RoutedEventArgs e)
  {
    WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);

    Messenger.Default.Unregister<UIZoomFactorChangedMessage>(this);
    if (Browser != null)
    {
      Browser.SourceChanged -= Browser_SourceChanged;
      Browser.Dispose();
      Browser = null;
    }
    // Makes sure the mouse cursor is visible again after the window goes away.
    MouseCursorHelper.ShowMouseCursor(true);
  }

  private void OnApplicationShutdownRequest(ApplicationShutdownRequestMessage message)
  {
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

  /// <summary>
  /// Dragging starts only from the layoutRoot grid or the title text block, so clicks on other
  /// controls keep their normal behaviour.
  /// </summary>
  private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
    if ((e.Source as System.Windows.Controls.Grid)?.Name == "layoutRoot")
    {
      DragMove();
    }
    else if ((e.Source as System.Windows.Controls.TextBlock)?.Name == "title")
    {
      DragMove();
    }
  }

  private void OnGotoPreviousPage(object sender, RoutedEventArgs e)
  {
    if (Browser.CanGoBack)
    {
      Browser.GoBack();
    }
  }

  private void OnGotoNextPage(object sender, RoutedEventArgs e)
  {
    if (Browser.CanGoForward)
    {
      Browser.GoForward();
    }
  }

  private void OnRefresh(object sender, RoutedEventArgs e)
  {
    Browser.Reload();
  }

  /// <summary>
  /// Returns to the site root captured in Browser_SourceChanged, not to the first page loaded.
  /// </summary>
  private void OnHome(object sender, RoutedEventArgs e)
  {
    Browser.Navigate(HomeUrl);
  }

  private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
  {
    // Only double-clicks within the top 40 units of the window toggle full screen. Elsewhere the
    // event is marked handled so it goes no further.
    if (e.GetPosition(this).Y < 40)
    {
      IsFullScreen = !IsFullScreen;

      WindowPositionManager.Current.SetWindowPosition(this, IsFullScreen);
    }
    else
    {
      e.Handled = true;
    }
  }

  #region Data

  /// <summary>
  /// Backing fields for the lazily created command properties.
  /// </summary>
  private ICommand fullScreenCommand;
  private ICommand quitFullScreenCommand;
  private ICommand closeCommand;

  #endregion

  #endregion

  // register a SafeHandle here so that it can be disposed. 
  private SafeHandle _safeHandle = new SafeFileHandle(preexistingHandle: IntPtr.Zero, ownsHandle: true);

  /// <summary>
  /// Set once by Dispose(bool) so that cleanup runs only a single time.
  /// </summary>
  private bool _disposed = false;
}
