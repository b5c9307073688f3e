/*
 * Code-behind for a preview control showing information about a track or route. It loads its XAML
 * and gives typed access to a TrackOrRouteInfoPreviewViewModel through DataContext.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

using DorsaTia.ViewModels;

namespace DorsaTia.Views;

/// <summary>
/// Interaction logic for TrackOrRouteInfoPreviewView.xaml
/// </summary>
[SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression")]
[SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
public partial class TrackOrRouteInfoPreviewView: UserControl
{
  #region ViewModel

  /// <summary>
  /// Declared without new, so it hides the inherited DataContext. The cast throws
  /// InvalidCastException for any other type and returns null when nothing is set.
  /// </summary>
  public TrackOrRouteInfoPreviewViewModel DataContext
  {
    get
    {
      return (TrackOrRouteInfoPreviewViewModel)base.DataContext;
    }
    set
    {
      base.DataContext = value;
    }
  }

  #endregion

  #region Constructors and Destructor

  public TrackOrRouteInfoPreviewView()
  {
    InitializeComponent();
  }

  #endregion
}
