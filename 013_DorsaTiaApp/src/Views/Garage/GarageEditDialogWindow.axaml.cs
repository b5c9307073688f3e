/*
 * Hosts the garage editor as a dialog whose position is restored from the shared window position
 * manager when it loads and saved back to it when it closes. Full screen can be toggled by F11, a
 * button, or a double-tap near the top edge, and each route goes through one toggle method that
 * also swaps which of the two full-screen buttons is visible.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using DorsaTia.App.Services;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.Views.Garage;

public partial class GarageEditDialogWindow : Window, IWindowPersistance
{
  public string PersistanceName => "GarageEditDialogWindow";

  public GarageEditDialogWindow()
  {
    InitializeComponent();
    Loaded += OnLoaded;
    Closing += OnClosing;
  }

  private void OnCloseClick(object? sender, RoutedEventArgs e)
  {
    Close();
  }

  private void OnWindowDoubleTapped(object? sender, TappedEventArgs e)
  {
    // Only double-taps within the top 42 units of the window switch modes, so double-taps on the
    // content below do nothing.
    if (e.GetPosition(this).Y <= 42)
    {
      ToggleFullScreen();
    }
  }

  private void OnToggleFullScreenClick(object? sender, RoutedEventArgs e)
  {
    ToggleFullScreen();
  }

  protected override void OnKeyDown(KeyEventArgs e)
  {
    if (e.Key == Key.F11)
    {
      ToggleFullScreen();
      // Marking F11 as handled keeps the base class and parent handlers from also acting on it.
      e.Handled = true;
      return;
    }

    base.OnKeyDown(e);
  }

  private void ToggleFullScreen()
  {
    // Leaving full screen always returns to Normal, even if the window was maximized before.
    bool goFullScreen = !(WindowState == WindowState.FullScreen);
    WindowState = goFullScreen ? WindowState.FullScreen : WindowState.Normal;

    var buttonFull = this.FindControl<Button>("ButtonFullScreen");
    var buttonQuit = this.FindControl<Button>("ButtonQuitFullScreen");

    // Each button is looked up by name on every toggle, and one that is not found is simply
    // skipped.
    if (buttonFull != null)
    {
      buttonFull.IsVisible = !goFullScreen;
    }

    if (buttonQuit != null)
    {
      buttonQuit.IsVisible = goFullScreen;
    }
  }

  private void DialogAufbau()
  {
    var root = GarageContent.FindControl<Grid>("GarageSectionRoot");
    if (root == null)
    {
      return;
    }

    root.ColumnDefinitions[0].Width = new GridLength(0);
    root.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
    root.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Star);
    root.Margin = new Avalonia.Thickness(35, 10, 35, 20);

    var labelVehicles = GarageContent.FindControl<TextBlock>("LabelVehicles");
    if (labelVehicles != null)
    {
      labelVehicles.IsVisible = false;
    }

    var labelRouting = GarageContent.FindControl<TextBlock>("LabelRoutingProfiles");
    if (labelRouting != null)
    {
      labelRouting.IsVisible = false;
    }
  }

  private void OnLoaded(object? sender, EventArgs e)
  {
    WindowPositionManager.Current.RestoreWindowPosition(this);
  }

  private void OnClosing(object? sender, WindowClosingEventArgs e)
  {
    WindowPositionManager.Current.UpdateAndSave(this);
  }
}
