/*
 * Code-behind for a cache explorer view that adapts its toolbar and row buttons to the available
 * width and forwards keyboard, double-tap and selection events to a CacheExplorerViewModel taken
 * from the DataContext. Width changes flow through ApplyWidthRules, which passes fixed thresholds
 * together with the main view model's UiScale to PanelBreiten.IstBreitGenug. Handlers look the
 * view model up on every event, so they do nothing until a matching DataContext is set. Two static
 * templates build list rows in code, and the header template stacks three type icons in one cell.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using DorsaTia.App.ViewModels.CacheExplorer;

namespace DorsaTia.App.Views.CacheExplorer;

/// <summary>
/// View für den Cache-Explorer: Übersicht aller erzeugten/zwischengespeicherten
/// Routenplanungsdateien mit Suche, Filtern, Vorschau und Dateiaktionen.
/// </summary>
public partial class CacheExplorerView : UserControl
{
   /// <summary>
   /// Steuert, ob die Buttons in den Zeilen der Dateiliste angezeigt werden.
   /// </summary>
   public static readonly StyledProperty<bool> ShowRowButtonsProperty =
      AvaloniaProperty.Register<CacheExplorerView, bool>(nameof(ShowRowButtons), true);

   /// <summary>
   /// Standardwert ist true.
   /// </summary>
   public bool ShowRowButtons
   {
      get => GetValue(ShowRowButtonsProperty);
      set => SetValue(ShowRowButtonsProperty, value);
   }

   public CacheExplorerView()
   {
      InitializeComponent();
   }

   /// <summary>
   /// Resolved on each access, so it is null whenever DataContext is missing or of another type,
   /// and every caller must tolerate that.
   /// </summary>
   private CacheExplorerViewModel? Vm => DataContext as CacheExplorerViewModel;

   private void ApplyWidthRules(double width)
   {
      // Falls back to 1.0 when there is no view model or no Main, so the width rules still run
      // before binding.
      var scale = Vm?.Main?.UiScale ?? 1.0;

      // Suchzeile: ab 1000 breit genug.
      SearchArea.IsVisible = PanelBreiten.IstBreitGenug(width, 1000, scale);

      // Cache-Pfad und Durchsuchen-Button: ab 1600 breit genug.
      CachePathBox.IsVisible = BrowseCacheButton.IsVisible =
         PanelBreiten.IstBreitGenug(width, 1600, scale);

      // Datei-Zeilen-Buttons: ab 700 breit.
      ShowRowButtons = PanelBreiten.IstBreitGenug(width, 700, scale);
   }

   private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
   {
      // Only the new width is passed on, so a change in height alone re-runs the rules with the
      // same width.
      ApplyWidthRules(e.NewSize.Width);
   }

   private void OnSearchKeyDown(object? sender, KeyEventArgs e)
   {
      // The search command runs without a CanExecute check, and marking the key handled keeps
      // Enter from routing further.
      if (e.Key == Key.Enter || e.Key == Key.Return)
      {
         Vm?.StartSearchCommand.Execute(null);
         e.Handled = true;
      }
   }

   private void OnItemDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
   {
      // Nothing happens when no item is selected or when the command's CanExecute refuses the
      // selected item.
      if (Vm?.SelectedCacheItem is { } item && Vm.PreviewCacheItemCommand.CanExecute(item))
      {
         Vm.PreviewCacheItemCommand.Execute(item);
      }
   }

   #region Unteritems-Listbox

   private void OnSubItemSelectionChanged(object? sender, SelectionChangedEventArgs e)
   {
      // A cleared selection or an item of another type leaves SelectedSubItem unchanged.
      if (sender is ListBox lb && lb.SelectedItem is CacheSubItemInfo u && Vm is not null)
      {
         Vm.SelectedSubItem = u;
      }
   }

   private void OnSubItemDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
   {
      if (sender is ListBox lb && lb.SelectedItem is CacheSubItemInfo u && Vm is not null)
      {
         // The selection is written first so that SelectedSubItem matches the previewed item.
         // Unlike the main list, CanExecute is not consulted here.
         Vm.SelectedSubItem = u;
         Vm.PreviewSubItemCommand.Execute(u);
         e.Handled = true;
      }
   }

   #endregion

   #region Vorlagen

   /// <summary>
   /// Einfache Textzeile, gebunden an den Namen des Eintrags.
   /// </summary>
   internal static readonly FuncDataTemplate<object> TextItemTemplate = new((_, _) =>
      new TextBlock
      {
         [!TextBlock.TextProperty] = new Binding("Name")
      });

   /// <summary>
   /// Kopfzeile eines Cache-Eintrags: Typ-Symbol, Name und Details.
   /// </summary>
   internal static readonly FuncDataTemplate<object> CacheItemHeaderTemplate = new((_, _) =>
   {
      var border = new Border
      {
         Background = new SolidColorBrush(Color.FromRgb(0x28, 0x28, 0x28)),
         Margin = new Thickness(-2, 0, 0, 0),
         Height = 24
      };

      var grid = new Grid
      {
         ColumnDefinitions = new ColumnDefinitions
         {
            new ColumnDefinition(new GridLength(24, GridUnitType.Pixel)),
            new ColumnDefinition(new GridLength(1, GridUnitType.Star))
         }
      };
      border.Child = grid;

      // All three icons share column 0 and each one is shown by its bound flag, so an item with
      // more than one flag true shows overlapping icons.
      grid.Children.Add(CreateTypeIcon("avares://DorsaTia.App/Assets/Icon-Track.png", "IsTrack"));
      grid.Children.Add(CreateTypeIcon("avares://DorsaTia.App/Assets/Icon-Route.png", "IsRoute"));
      grid.Children.Add(CreateTypeIcon("avares://DorsaTia.App/Assets/Icon-POI.png", "IsPoi"));

      var texts = new StackPanel
      {
         Margin = new Thickness(-5, 0, 0, 0),
         Orientation = Orientation.Horizontal,
         VerticalAlignment = VerticalAlignment.Center
      };
      // Column 1 is a star column, so the texts get whatever width remains after the 24-pixel icon
      // column.
      Grid.SetColumn(texts, 1);
      grid.Children.Add(texts);

      texts.Children.Add(new TextBlock
      {
         Margin = new Thickness(10, -2, 0, 0),
         Foreground = Brushes.White,
         FontSize = 12,
         FontWeight = FontWeight.Light,
         [!TextBlock.TextProperty] = new Binding("Name"),
         TextTrimming = TextTrimming.CharacterEllipsis
      });

      texts.Children.Add(new TextBlock
      {
         Margin = new Thickness(10, 0, 0, 0),
         Foreground = Brushes.Orange,
         FontSize = 10,
         FontWeight = FontWeight.Light,
         [!TextBlock.TextProperty] = new Binding("Details")
      });

      // Each call of the template builds a fresh control tree, which lets the one static template
      // serve many rows.
      return border;
   });

   private static Image CreateTypeIcon(string assetUri, string visibilityPath)
   {
      // Each call opens the asset and decodes a new Bitmap, so every header that is built loads
      // three images.
      var image = new Image
      {
         Height = 20,
         Margin = new Thickness(2, 0, 0, 0),
         Source = new Bitmap(AssetLoader.Open(new Uri(assetUri))),
         [!Visual.IsVisibleProperty] = new Binding(visibilityPath)
      };
      // Setting the column here keeps every icon in the narrow first column of the grid that the
      // caller adds it to.
      Grid.SetColumn(image, 0);
      return image;
   }

   #endregion
}
