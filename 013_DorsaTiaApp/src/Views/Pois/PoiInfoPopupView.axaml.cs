/*
 * Code-behind for the POI info popup. Pointer presses on the website, coordinates and image
 * elements run the matching command of the view model taken from DataContext.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using DorsaTia.App.ViewModels.Pois;

namespace DorsaTia.App.Views.Pois
{
  /// <summary>
  /// Anzeige von Poi-Informationen
  /// </summary>
  public partial class PoiInfoPopupView : UserControl
  {
    private PoiInfoPopupViewModel? Vm => DataContext as PoiInfoPopupViewModel;

    /// <summary>
    /// Konstruktor
    /// </summary>
    public PoiInfoPopupView()
    {
      InitializeComponent();
    }

    private void OnWebSitePressed(object? sender, PointerPressedEventArgs e)
    {
      Vm?.OpenWebSiteCommand.Execute(null);
      // Marking the press handled stops it from bubbling up, so parent elements do not react to it
      // as well.
      e.Handled = true;
    }

    private void OnCoordinatesPressed(object? sender, PointerPressedEventArgs e)
    {
      Vm?.OpenLocationCommand.Execute(null);
      e.Handled = true;
    }

    private void OnImagePressed(object? sender, PointerPressedEventArgs e)
    {
      Vm?.EnlargeCommand.Execute(null);
      e.Handled = true;
    }
  }
}
