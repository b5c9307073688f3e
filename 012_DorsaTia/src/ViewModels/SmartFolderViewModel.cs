/*
 * Presents one smart folder: the tracks, routes and POIs in the database whose HashTags contain
 * the folder's Name. Refresh queries the database and fills the three ID lists. ReadItems turns
 * those IDs into item view models in Items, and InfoText summarises the ID counts. Selecting an
 * item previews it, either through a message or as a preview pushpin on the map. Opening hands the
 * folder to the parent SmartFoldersViewModel. Removing an item strips the folder's hashtag from
 * the record, saves, rebuilds both lists, and asks the parent to refresh once the folder is empty.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
    public class SmartFolderViewModel : ViewModelBase
    {
        private string name;
        private ObservableCollection<SmartFolderItemViewModel> items;
        private SmartFolderItemViewModel selectedItem;
        /// <summary>
        /// The three ID lists are filled by Refresh and are the only input ReadItems and InfoText
        /// work from, so Items and the summary stay stale until Refresh has run.
        /// </summary>
        private ObservableCollection<int> trackIDs;
        private ObservableCollection<int> routeIDs;
        private ObservableCollection<int> poiIDs;
        private ICommand openItemsCommand;
        private ICommand removeItemCommand;

        private MainViewModel MainViewModel { get; }
        private SmartFoldersViewModel Parent { get; }

        /// <summary>
        /// Leaves Name unset; until Name is assigned, Refresh finds nothing and leaves all three ID
        /// lists empty.
        /// </summary>
        public SmartFolderViewModel(MainViewModel mainViewModel, SmartFoldersViewModel parent)
        {
            MainViewModel = mainViewModel;
            Parent = parent;
        }

        public SmartFolderViewModel(MainViewModel mainViewModel, SmartFoldersViewModel parent, string name)
        {
            MainViewModel = mainViewModel;
            Parent = parent;
            Name = name;
        }

        /// <summary>
        /// Combines the folder name with the count summary, for example "Hiking - 2 tracks - 1 POI"
        /// when InfoText supplies the second part.
        /// </summary>
        public override string ToString()
        {
            return $"{Name} - {InfoText}";
        }

        /// <summary>
        /// A change of SelectedItem triggers the preview before the base notification reaches
        /// bindings.
        /// </summary>
        public override void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName == "SelectedItem")
            {
                PreviewItem(SelectedItem);
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Tracks and routes are previewed by broadcasting a message with the database record,
        /// whereas POIs are placed on the map directly. Preview pushpins are removed only when the
        /// selection becomes null. Lookup misses are ignored, and exceptions are only traced.
        /// </summary>
        private void PreviewItem(SmartFolderItemViewModel selectedItem)
        {
            try
            {
                if (selectedItem == null)
                {
                    CleanupPreview();
                    return;
                }

                if (selectedItem.IsTrack == true)
                {
                    var track = MainViewModel.DB.Tracks.FirstOrDefault(t => t.Id == selectedItem.ID);
                    if (track != null)
                    {
                        Messenger.Default.Send(new PreViewTracksFromDatabaseMessage(track));
                    }
                }
                else if (selectedItem.IsRoute == true)
                {
                    var route = MainViewModel.DB.Routes.FirstOrDefault(t => t.Id == selectedItem.ID);
                    if (route != null)
                    {
                        Messenger.Default.Send(new PreViewRoutesFromDatabaseMessage(route));
                    }
                }
                else if (selectedItem.IsPOI == true)
                {
                    var poi = MainViewModel.DB.POIs.FirstOrDefault(t => t.Id == selectedItem.ID);
                    if (poi != null)
                    {
                        // The pushpin is flagged IsPreviewItem so CleanupPreview can find and
                        // remove it later.
                        MainViewModel.Map.TryAddPOI(new PoiViewModel(poi) { IsPreviewItem = true });
                        MainViewModel.Map.Center = poi.GetLocation();
                        // Zoom is only raised, never lowered: at level 4 the map jumps to 7, while
                        // at level 12 it stays put.
                        if (MainViewModel.Map.ZoomLevel < 7)
                        {
                            MainViewModel.Map.ZoomLevel = 7;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SmartFolderViewModel.PreviewItem failed: {ex}", "Error");
            }
            finally
            {
                // Runs on every path, including the early return for a null selection, so the
                // progress indicator for this key is always closed.
                ProgressInfoManager.Current.Close(true, nameof(PreviewItem));
            }
        }

        private void CleanupPreview()
        {
            // Materialises the matching pushpins with ToList first, so removing them afterwards
            // does not change Map.Children while it is still being enumerated.
            var mapPushpins = MainViewModel.Map.Children.OfType<Pushpin>().Where(p => (p.DataContext as PoiViewModel)?.IsPreviewItem == true).ToList();
            if (mapPushpins != null && mapPushpins.Any() == true)
            {
                var previewGuids = mapPushpins.Select(p => (p.DataContext as PoiViewModel).GUID);
                foreach (var guid in previewGuids)
                {
                    MainViewModel.Map.TryRemovePOIByGUID(guid);
                }
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                SetProperty(ref name, value);
            }
        }

        /// <summary>
        /// Created lazily, so callers never see null.
        /// </summary>
        public ObservableCollection<SmartFolderItemViewModel> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableCollection<SmartFolderItemViewModel>();
                }
                return items;
            }
        }

        public SmartFolderItemViewModel SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                SetProperty(ref selectedItem, value);
            }
        }

        /// <summary>
        /// Builds Items from the current ID lists, grouped as tracks, then routes, then POIs, each
        /// group in the order the database query returns it. IDs with no matching record are simply
        /// skipped. If an exception occurs, Items can be left partly filled.
        /// </summary>
        public void ReadItems()
        {
            try
            {
                Items.Clear();

                if (TrackIDs.Any())
                {
                    var tracks = MainViewModel.DB.Tracks.Where(t => TrackIDs.Contains(t.Id)).ToList();
                    foreach (var track in tracks)
                    {
                        var smartFolderItem = new SmartFolderItemViewModel(MainViewModel, this)
                        {
                            ID = track.Id,
                            Item = track,
                            ItemType = GpxItemType.Track,
                        };
                        Items.Add(smartFolderItem);
                    }
                }

                if (RouteIDs.Any())
                {
                    var routes = MainViewModel.DB.Routes.Where(r => RouteIDs.Contains(r.Id)).ToList();
                    foreach (var route in routes)
                    {
                        var smartFolderItem = new SmartFolderItemViewModel(MainViewModel, this)
                        {
                            ID = route.Id,
                            Item = route,
                            ItemType = GpxItemType.Route,
                        };
                        Items.Add(smartFolderItem);
                    }
                }

                if (PoiIDs.Any())
                {
                    var pois = MainViewModel.DB.POIs.Where(p => PoiIDs.Contains(p.Id)).ToList();
                    foreach (var poi in pois)
                    {
                        var smartFolderItem = new SmartFolderItemViewModel(MainViewModel, this)
                        {
                            ID = poi.Id,
                            Item = poi,
                            ItemType = GpxItemType.POI,
                        };
                        Items.Add(smartFolderItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SmartFolderViewModel.ReadItems failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Clears Items as well as the IDs, so after a Refresh the folder shows nothing until
        /// ReadItems runs again. An empty or null Name leaves everything empty.
        /// </summary>
        public void Refresh()
        {
            try
            {
                Items.Clear();
                TrackIDs.Clear();
                RouteIDs.Clear();
                PoiIDs.Clear();

                if (string.IsNullOrEmpty(Name) == false)
                {
                    var trackIDs = MainViewModel.DB.Tracks.Where(i => i.HashTags.Contains(Name)).Select(i => i.Id).ToList();
                    foreach (var id in trackIDs)
                    {
                        TrackIDs.Add(id);
                    }

                    var routeIDs = MainViewModel.DB.Routes.Where(i => i.HashTags.Contains(Name)).Select(i => i.Id).ToList();
                    foreach (var id in routeIDs)
                    {
                        RouteIDs.Add(id);
                    }

                    var poiIDs = MainViewModel.DB.POIs.Where(i => i.HashTags.Contains(Name)).Select(i => i.Id).ToList();
                    foreach (var id in poiIDs)
                    {
                        PoiIDs.Add(id);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SmartFolderViewModel.Refresh failed: {ex}", "Error");
            }
        }

        public ObservableCollection<int> TrackIDs
        {
            get
            {
                if (trackIDs == null)
                {
                    trackIDs = new ObservableCollection<int>();
                }
                return trackIDs;
            }
        }

        public ObservableCollection<int> RouteIDs
        {
            get
            {
                if (routeIDs == null)
                {
                    routeIDs = new ObservableCollection<int>();
                }
                return routeIDs;
            }
        }

        public ObservableCollection<int> PoiIDs
        {
            get
            {
                if (poiIDs == null)
                {
                    poiIDs = new ObservableCollection<int>();
                }
                return poiIDs;
            }
        }

        /// <summary>
        /// Joins the non-zero counts with " - " and uses the singular resource text for exactly
        /// one. For example, 2 tracks, no routes and 1 POI give "2 {Text_Tracks} - 1 {Text_POI}".
        /// When all three lists are empty, the result is an empty string.
        /// </summary>
        public string InfoText
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                if (trackIDs.Any())
                {
                    if (trackIDs.Count() == 1)
                    {
                        builder.Append(1 + " " + Properties.Resources.Text_Track);
                    }
                    else
                    {
                        builder.Append($"{trackIDs.Count()} {Properties.Resources.Text_Tracks}");
                    }
                }

                if (routeIDs.Any())
                {
                    // A separator is added only if an earlier part was written, so the text never
                    // starts with " - ".
                    if (trackIDs.Any())
                    {
                        builder.Append(" - ");
                    }

                    if (routeIDs.Count() == 1)
                    {
                        builder.Append(1 + " " + Properties.Resources.Text_Route);
                    }
                    else
                    {
                        builder.Append($"{routeIDs.Count()} {Properties.Resources.Text_Routes}");
                    }
                }

                if (poiIDs.Any())
                {
                    if (trackIDs.Any() || routeIDs.Any())
                    {
                        builder.Append(" - ");
                    }

                    if (poiIDs.Count() == 1)
                    {
                        builder.Append(1 + " " + Properties.Resources.Text_POI);
                    }
                    else
                    {
                        builder.Append($"{poiIDs.Count()} {Properties.Resources.Text_POIs}");
                    }
                }

                return builder.ToString();
            }
        }

        public ICommand OpenItemsCommand
        {
            get
            {
                return openItemsCommand ?? (openItemsCommand = new CommandHandler(() => ExecuteOpenItemsCommand(), () => true));
            }
        }

        private void ExecuteOpenItemsCommand()
        {
            try
            {
                // Items are built only on first open, or when the list is empty, so an open after
                // Refresh rebuilds them from the new IDs.
                if (items.IsNullOrEmpty() == true)
                {
                    ReadItems();
                }

                Parent.OpenItemsCore(this);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand RemoveItemCommand
        {
            get
            {
                // The command parameter is cast to SmartFolderItemViewModel, so it must be that
                // type or null.
                return removeItemCommand ?? (removeItemCommand = new CommandHandler((item) => ExecuteRemoveItemCommand((SmartFolderItemViewModel)item), () => true));
            }
        }

        /// <summary>
        /// Removal means deleting this folder's Name from the record's hashtags and saving; the
        /// record itself stays in the database. Changes are saved only when the record is found.
        /// </summary>
        private void ExecuteRemoveItemCommand(SmartFolderItemViewModel item)
        {
            if (item == null)
            {
                return;
            }

            if (item.IsTrack == true)
            {
                var track = MainViewModel.DB.Tracks.FirstOrDefault(t => t.Id == item.ID);
                if (track != null)
                {
                    track.HashTags = HashtagHelper.DeleteHashtags(track.HashTags, Name);
                    MainViewModel.DB.SaveChanges();
                }
            }
            else if (item.IsRoute == true)
            {
                var route = MainViewModel.DB.Routes.FirstOrDefault(r => r.Id == item.ID);
                if (route != null)
                {
                    route.HashTags = HashtagHelper.DeleteHashtags(route.HashTags, Name);
                    MainViewModel.DB.SaveChanges();
                }
            }
            else if (item.IsPOI == true)
            {
                var poi = MainViewModel.DB.POIs.FirstOrDefault(p => p.Id == item.ID);
                if (poi != null)
                {
                    poi.HashTags = HashtagHelper.DeleteHashtags(poi.HashTags, Name);
                    MainViewModel.DB.SaveChanges();
                }
            }

            // Refresh empties Items, so ReadItems must follow it to rebuild the visible list from
            // the updated IDs.
            Refresh();
            ReadItems();

            // When the last item has gone, the parent's RefreshCommand is run, provided its
            // CanExecute allows it.
            if (Items.IsNullOrEmpty() == true)
            {
                if (Parent.RefreshCommand.CanExecute(null) == true)
                {
                    Parent.RefreshCommand.Execute(null);
                }
            }
        }
    }
}
