/*
 * Code-behind for a search result item control, whose constructor only loads its XAML component.
 */
using Avalonia.Controls;

namespace DorsaTia.App.Views.Pois;

/// <summary>
/// PowerSearchResultItemView
/// </summary>
public partial class PowerSearchResultItemView : UserControl
{
  /// <inheritdoc />
  public PowerSearchResultItemView()
  {
    InitializeComponent();
  }
}
