/*
 * Code-behind for a popup control; its constructor loads the control's XAML layout through
 * AvaloniaXamlLoader.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace DorsaTia.App.Views.Pois;

public partial class PowerSearchPoiPopupView : UserControl
{
  public PowerSearchPoiPopupView()
  {
    InitializeComponent();
  }

  private void InitializeComponent()
  {
    AvaloniaXamlLoader.Load(this);
  }
}
