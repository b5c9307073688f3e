/*
 * Represents one smart folder: it copies the folder's name and id lists when constructed. On
 * demand, it loads the matching tracks, routes and POIs from the main view model's database into
 * Items, and EnsureItemsRead loads them once. Selecting an item previews it on the map. Removing
 * an item deletes the folder's name as a hash tag from that item and then refreshes the parent.
 * Opening is delegated to the parent.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.App.Services.HashTags;
using DorsaTia.App.Localization;
using DorsaTia.Data;
using GpxItemType = DorsaTia.Data.GpxItemType;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels.SmartFolders;

public partial class SmartFolderViewModel : ViewModelBase
{
  private readonly MainWindowViewModel _main;
  private readonly SmartFoldersViewModel _parent;
  /// <summary>
  /// Set only after a load with a database, so EnsureItemsRead retries while no database is open.
  /// </summary>
  private bool _itemsRead;

  public SmartFolderViewModel(MainWindowViewModel main, SmartFoldersViewModel parent, SmartFolder folder)
  {
    _main = main;
    _parent = parent;
    Name = folder.Name;
    // The ids are copied, so the counts reflect the folder at construction time.
    TrackIds.AddRange(folder.TrackIds);
    RouteIds.AddRange(folder.RouteIds);
    PoiIds.AddRange(folder.PoiIds);
  }

  public string Name { get; }

  public List<int> TrackIds { get; } = [];
  public List<int> RouteIds { get; } = [];
  public List<int> PoiIds { get; } = [];

  public ObservableCollection<SmartFolderItemViewModel> Items { get; } = [];

  [ObservableProperty]
  private SmartFolderItemViewModel? _selectedItem;

  /// <summary>
  /// Counts ids, not loaded items, so ids missing from the database still count.
  /// </summary>
  public int TotalCount => TrackIds.Count + RouteIds.Count + PoiIds.Count;

  public string InfoText
  {
    get
    {
      var parts = new List<string>();
      // For example, one track and three POIs give "1 <Track> - 3 <POIs>"; an empty folder gives
      // an empty string.
      if (TrackIds.Count > 0) parts.Add($"{TrackIds.Count} {(TrackIds.Count == 1 ? Loc.Instance["Ht_Track"] : Loc.Instance["Ht_Tracks"])}");
      if (RouteIds.Count > 0) parts.Add($"{RouteIds.Count} {(RouteIds.Count == 1 ? Loc.Instance["Ht_Route"] : Loc.Instance["Ht_Routes"])}");
      if (PoiIds.Count > 0) parts.Add($"{PoiIds.Count} {(PoiIds.Count == 1 ? Loc.Instance["Ht_POI"] : Loc.Instance["Ht_POIs"])}");
      return string.Join(" - ", parts);
    }
  }

  public override string ToString() => Name + " - " + InfoText;

  public void ReadItems()
  {
    // Cleared before the database check, so with no database the list ends up empty.
    Items.Clear();
    var db = _main.Database;
    if (db == null) return;

    foreach (var track in db.Tracks.GetByIds(TrackIds))
      Items.Add(new(_main, this, GpxItemType.Track, track.Id, track));
    foreach (var route in db.Routes.GetByIds(RouteIds))
      Items.Add(new(_main, this, GpxItemType.Route, route.Id, route));
    foreach (var poi in db.Pois.GetByIds(PoiIds))
      Items.Add(new(_main, this, GpxItemType.POI, poi.Id, poi));
    _itemsRead = true;
  }

  public void EnsureItemsRead()
  {
    if (!_itemsRead) ReadItems();
  }

  partial void OnSelectedItemChanged(SmartFolderItemViewModel? value) => PreviewItem(value);

  private void PreviewItem(SmartFolderItemViewModel? item)
  {
    try
    {
      // Earlier preview pins are removed first, so a cleared selection leaves the map without
      // them.
      _main.RemovePreviewPoisFromMap();
      if (item == null) return;

      if (item.Track is { } || item.Route is { })
      {
        // The track is preferred when both are set.
        GpxItemEntity entity = (GpxItemEntity?)item.Track ?? item.Route!;
        if (entity.StartLatitude is { } startLat && entity.StartLongitude is { } startLon)
        {
          var lat = startLat;
          var lon = startLon;
          if (entity.EndLatitude is { } endLatV && entity.EndLongitude is { } endLonV)
          {
            // With an end point, the view centers on the arithmetic mean: a start at 48,11 and an
            // end at 50,13 give 49,12.
            lat = (startLat + endLatV) / 2;
            lon = (startLon + endLonV) / 2;
          }
          _main.CenterMapAt(lat, lon);
        }
      }
      else if (item.Poi is { HasLocation: true })
      {
        _main.AddPoisToMap([item.Poi], true);
        _main.CenterMapAt(item.Poi.Latitude!.Value, item.Poi.Longitude!.Value, 7);
      }
    }
    catch (Exception ex)
    {
      DebugLog.Write($"SmartFolderViewModel.PreviewItem failed: {ex}");
    }
  }

  [RelayCommand]
  private Task OpenItems() => _parent.OpenItemsCoreAsync(this);

  [RelayCommand]
  private async Task RemoveItem(SmartFolderItemViewModel? item)
  {
    if (item == null || _main.Database == null) return;

    try
    {
      // The item leaves the folder by deleting the tag equal to the folder's Name from that single
      // item.
      HashTagUpdateService.ApplyToDatabase(_main.Database, item.ItemType, [item.Id], HashTagAction.Delete, [Name], null, _main);
      _parent.Refresh();
    }
    catch (Exception ex)
    {
      DebugLog.Write($"SmartFolderViewModel.RemoveItem failed: {ex}");
      // Failures are logged and also shown to the user as an error message.
      await _main.RequestMessageAsync(ex.Message, Loc.Instance["Ht_Error"], MessageBoxIcon.Error);
    }
  }
}
