/*
 * Code-behind for one entry of a route list. While the control is loaded, it watches the
 * RouteViewModel for hash tag changes and divides the width of the name row between the route name
 * and the hash tag links. Size changes and load also trigger that split. A double-click is handled
 * here and broadcast through the default messenger.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GalaSoft.MvvmLight.Messaging;

using DorsaTia.Messages;
using DorsaTia.ViewModels;

namespace DorsaTia.Views;

/// <summary>
/// Interaction logic for RouteListItemView.xaml
/// </summary>
[SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression")]
[SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
public partial class RouteListItemView: UserControl
{
  #region ViewModel

  new public RouteViewModel DataContext
  {
    get
    {
      return (RouteViewModel)base.DataContext;
    }
    set
    {
      base.DataContext = value;
    }
  }

  #endregion

  #region Constructors and Destructor

  public RouteListItemView()
  {
    InitializeComponent();
  }

  #endregion

  #region Implementation

  /// <summary>
  /// Subscribes on each load and unsubscribes in OnUnloaded, so that a reused item does not keep
  /// handlers attached.
  /// </summary>
  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    DataContext.PropertyChanged += DataContext_PropertyChanged;

    ResizeContent();
  }

  private void OnUnloaded(object sender, RoutedEventArgs e)
  {
    if (DataContext != null)
    {
      DataContext.PropertyChanged -= DataContext_PropertyChanged;
    }
  }

  /// <summary>
  /// Only HashTags changes affect the layout. Other properties are ignored.
  /// </summary>
  private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (e.PropertyName == nameof(RouteViewModel.HashTags))
    {
      ResizeContent();
    }
  }

  private void OnSizeChanged(object sender, SizeChangedEventArgs e)
  {
    ResizeContent();
  }

  /// <summary>
  /// With visible tags, for example a 300-wide grid gives the name 207 and the tags 87, leaving 6
  /// unused. A null or empty tag list gives the name the full width and collapses the tag view to
  /// 0.
  /// </summary>
  private void ResizeContent()
  {
    if (hashTagLinkView.IsVisible)
    {
      ObservableCollection<string> hashTags = hashTagLinkView.HashTagItems;
      if ((hashTags?.Count() ?? 0) == 0)
      {
        hashTagLinkView.Width = 0;
        textBlockRouteName.Width = routeNameGrid.ActualWidth;
      }
      else
      {
        textBlockRouteName.Width = routeNameGrid.ActualWidth * 0.69;
        hashTagLinkView.Width = routeNameGrid.ActualWidth * 0.29;
      }
    }
    else
    {
      textBlockRouteName.Width = routeNameGrid.ActualWidth;

    }
  }

  /// <summary>
  /// ClickCount 2 identifies the second click of a double-click. Marking it handled stops parent
  /// elements from also reacting.
  /// </summary>
  private void OnMouseDown(object sender, MouseButtonEventArgs e)
  {
    if (e.ClickCount == 2)
    {
      e.Handled = true;

      // signal poi double clicked
      Messenger.Default.Send(new RouteDoubleClickedMessage());
    }
  }

  #endregion
}
