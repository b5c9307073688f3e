/*
 * Lists the database's tracks, routes or POIs that carry no hashtags. The user can tag the
 * selected items into a smart folder, preview the first selected item, or delete the selection. A
 * change to SelectedCategory triggers Refresh through the OnPropertyChanged override, which
 * refills only that category's collection from MainViewModel.DB. The move and delete commands
 * write to the shared DB and save. They then call Refresh and the SmartFoldersViewModel's
 * RefreshCommand, so both this list and the folder view reflect the change. Exceptions in Refresh
 * and in each command body are caught and written to Trace with the "Error" category instead of
 * propagating.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public class SmartFolderDatabaseViewModel : ViewModelBase
    {
        /// <summary>
        /// The selection lists start as empty ArrayLists, so the HasSelected checks are false
        /// before any view assigns a list; the setters accept any IList, and a null list is treated
        /// as no selection.
        /// </summary>
        private IList selectedTracks = new System.Collections.ArrayList();
        private IList selectedRoutes = new System.Collections.ArrayList();
        private IList selectedPOIs = new System.Collections.ArrayList();
        private HashTagSelectorViewModel hashTagSelectorViewModel;
        private ObservableCollection<Track> tracks;
        private ObservableCollection<Route> routes;
        private DatabaseCategoryEnum selectedCategory;
        private ObservableCollection<POI> pois;
        private string newSmartFolder;
        private ICommand moveToSmartFolderCommand;
        private ICommand previewItemCommand;
        private ICommand deleteSelectedDatabaseElementsCommand;

        /// <summary>
        /// Registers with the default messenger under this instance as recipient. DB holds the
        /// value MainViewModel.DB had at construction. Refresh reads MainViewModel.DB directly,
        /// while the move and delete code uses DB.
        /// </summary>
        public SmartFolderDatabaseViewModel(MainViewModel mainViewModel, SmartFoldersViewModel smartFoldersViewModel)
        {
            this.MainViewModel = mainViewModel;
            this.DB = this.MainViewModel.DB;
            this.SmartFoldersViewModel = smartFoldersViewModel;

            Messenger.Default.Register<HashTagChangedMessage>(this, this.OnHashTagSelectionChanged);
        }

        public MainViewModel MainViewModel { get; }

        public GpxDataModel DB { get; }

        public SmartFoldersViewModel SmartFoldersViewModel { get; }

        /// <summary>
        /// A tag selection change alters no data here. Invalidating the requery makes WPF
        /// re-evaluate MoveToSmartFolderCommand's CanExecute, which depends on SelectedHashTags.
        /// </summary>
        private void OnHashTagSelectionChanged(HashTagChangedMessage message)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// When a change to SelectedCategory is notified, Refresh runs before the base raises the
        /// event, so listeners already see the reloaded collection.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            switch (propertyName)
            {
                case nameof(SelectedCategory):
                    this.Refresh();

                    break;

                default:
                    break;
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Created on first access and then reused, so the chosen SelectedHashTags persist between
        /// moves.
        /// </summary>
        public HashTagSelectorViewModel HashTagSelectorViewModel
        {
            get
            {
                if (this.hashTagSelectorViewModel == null)
                {
                    this.hashTagSelectorViewModel = new HashTagSelectorViewModel(this.MainViewModel);
                }

                return this.hashTagSelectorViewModel;
            }
        }

        /// <summary>
        /// Created once, then cleared and refilled in place by Refresh, so bindings keep pointing
        /// at the same collection instance.
        /// </summary>
        public ObservableCollection<Track> Tracks
        {
            get
            {
                if (this.tracks == null)
                {
                    this.tracks = new ObservableCollection<Track>();
                }

                return this.tracks;
            }
        }

        /// <summary>
        /// The setter swaps the whole list reference; HasSelectedTracks reads whichever list is
        /// held at the time it is asked.
        /// </summary>
        public IList SelectedTracks
        {
            get { return this.selectedTracks; }
            set
            {
                this.selectedTracks = value;
                this.OnPropertyChanged(nameof(this.SelectedTracks));
            }
        }

        /// <summary>
        /// False both for a null list and for an empty one.
        /// </summary>
        public bool HasSelectedTracks
        {
            get { return this.SelectedTracks != null && this.SelectedTracks.Count > 0; }
        }

        public ObservableCollection<Route> Routes
        {
            get
            {
                if (this.routes == null)
                {
                    this.routes = new ObservableCollection<Route>();
                }

                return this.routes;
            }
        }

        public DatabaseCategoryEnum SelectedCategory
        {
            get { return this.selectedCategory; }
            set
            {
                this.SetProperty(ref this.selectedCategory, value, nameof(this.SelectedCategory));
            }
        }

        public IList SelectedRoutes
        {
            get { return this.selectedRoutes; }
            set
            {
                this.selectedRoutes = value;
                this.OnPropertyChanged(nameof(this.SelectedRoutes));
            }
        }

        public bool HasSelectedRoutes
        {
            get { return this.SelectedRoutes != null && this.SelectedRoutes.Count > 0; }
        }

        public ObservableCollection<POI> POIs
        {
            get
            {
                if (this.pois == null)
                {
                    this.pois = new ObservableCollection<POI>();
                }

                return this.pois;
            }
        }

        public IList SelectedPOIs
        {
            get { return this.selectedPOIs; }
            set
            {
                this.selectedPOIs = value;
                this.OnPropertyChanged(nameof(this.SelectedPOIs));
            }
        }

        public bool HasSelectedPOIs
        {
            get { return this.SelectedPOIs != null && this.SelectedPOIs.Count > 0; }
        }

        public string NewSmartFolder
        {
            get { return this.newSmartFolder; }
            set
            {
                this.SetProperty(ref this.newSmartFolder, value, nameof(this.NewSmartFolder));
            }
        }

        /// <summary>
        /// Reloads only the collection for the current category; the other two keep their previous
        /// contents. Untagged means HashTags is null or empty, and the result is sorted by Name.
        /// For example, tracks B with "" , A with "#x" and C with null give the list B, C. An
        /// unhandled category throws NotImplementedException, which the catch logs, leaving every
        /// collection unchanged.
        /// </summary>
        public void Refresh()
        {
            try
            {
                switch (this.SelectedCategory)
                {
                    case DatabaseCategoryEnum.Tracks:
                        this.Tracks.Clear();
                        // Clearing first keeps repeated refreshes from duplicating entries.
                        this.Tracks.AddRange(this.MainViewModel.DB.Tracks.Where(t => string.IsNullOrEmpty(t.HashTags)).OrderBy(t => t.Name));
                        break;

                    case DatabaseCategoryEnum.Routes:
                        this.Routes.Clear();
                        this.Routes.AddRange(this.MainViewModel.DB.Routes.Where(r => string.IsNullOrEmpty(r.HashTags)).OrderBy(r => r.Name));
                        break;

                    case DatabaseCategoryEnum.POIs:
                        this.POIs.Clear();
                        this.POIs.AddRange(this.MainViewModel.DB.POIs.Where(p => string.IsNullOrEmpty(p.HashTags)).OrderBy(p => p.Name));
                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("DatabaseViewModel.RefreshUntaggedDatabaseElements failed: {0}", ex), "Error");
            }
        }

        public ICommand MoveToSmartFolderCommand
        {
            get
            {
                // The command is built on the first get and cached. CanExecute requires non-empty
                // selected tags and a non-empty selection for the current category only. For
                // example, with category Routes, a track selection alone yields false.
                return this.moveToSmartFolderCommand ?? (this.moveToSmartFolderCommand = new CommandHandler(() => this.ExecuteMoveToSmartFolderCommand(), () =>
                {
                    if (!string.IsNullOrEmpty(this.HashTagSelectorViewModel.SelectedHashTags) &&
                        ((this.SelectedCategory == DatabaseCategoryEnum.Tracks && this.HasSelectedTracks) ||
                         (this.SelectedCategory == DatabaseCategoryEnum.Routes && this.HasSelectedRoutes) ||
                         (this.SelectedCategory == DatabaseCategoryEnum.POIs && this.HasSelectedPOIs)))
                    {
                        return true;
                    }

                    return false;
                }));
            }
        }

        /// <summary>
        /// Replaces rather than appends HashTags on every selected item of the current category and
        /// saves once. Because Refresh lists only untagged items, the newly tagged items then drop
        /// out of this list. After that, the smart-folder view refreshes if its RefreshCommand
        /// allows it.
        /// </summary>
        private void ExecuteMoveToSmartFolderCommand()
        {
            try
            {
                // Repeats the CanExecute tag check because Execute can be invoked without
                // CanExecute being consulted.
                if (string.IsNullOrEmpty(this.HashTagSelectorViewModel.SelectedHashTags))
                {
                    return;
                }

                if (this.SelectedCategory == DatabaseCategoryEnum.Tracks && this.HasSelectedTracks)
                {
                    // OfType skips any entries that are not Track, so a mixed selection cannot
                    // cause a cast failure.
                    foreach (Track track in this.SelectedTracks.OfType<Track>())
                    {
                        track.HashTags = this.HashTagSelectorViewModel.SelectedHashTags;
                    }

                    this.DB.SaveChanges();
                }
                else if (this.SelectedCategory == DatabaseCategoryEnum.Routes && this.HasSelectedRoutes)
                {
                    foreach (Route route in this.SelectedRoutes.OfType<Route>())
                    {
                        route.HashTags = this.HashTagSelectorViewModel.SelectedHashTags;
                    }

                    this.DB.SaveChanges();
                }
                else if (this.SelectedCategory == DatabaseCategoryEnum.POIs && this.HasSelectedPOIs)
                {
                    foreach (POI poi in this.SelectedPOIs.OfType<POI>())
                    {
                        poi.HashTags = this.HashTagSelectorViewModel.SelectedHashTags;
                    }

                    this.DB.SaveChanges();
                }

                // Runs even when no branch matched, such as an empty selection.
                this.Refresh();

                if (this.SmartFoldersViewModel.RefreshCommand.CanExecute(null))
                {
                    this.SmartFoldersViewModel.RefreshCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("DatabaseViewModel.ExecuteMoveToSmartFolderCommand failed: {0}", ex), "Error");
            }
        }

        public ICommand PreviewItemCommand
        {
            get
            {
                return this.previewItemCommand ?? (this.previewItemCommand = new CommandHandler(() => this.ExecutePreviewItemCommand(), () =>
                {
                    return true;
                }));
            }
        }

        /// <summary>
        /// Sends a message carrying the first selected item: preview messages for tracks and
        /// routes, and a view message for POIs. If the selection holds nothing of the expected
        /// type, FirstOrDefault yields null and that null is still sent.
        /// </summary>
        private void ExecutePreviewItemCommand()
        {
            try
            {
                if (this.SelectedCategory == DatabaseCategoryEnum.Tracks && this.HasSelectedTracks)
                {
                    Track track = this.SelectedTracks.OfType<Track>().FirstOrDefault();
                    Messenger.Default.Send(new PreViewTracksFromDatabaseMessage(track));
                }
                else if (this.SelectedCategory == DatabaseCategoryEnum.Routes && this.HasSelectedRoutes)
                {
                    Route route = this.SelectedRoutes.OfType<Route>().FirstOrDefault();
                    Messenger.Default.Send(new PreViewRoutesFromDatabaseMessage(route));
                }

                // This is a separate if rather than an else-if, but the category tests exclude
                // each other, so at most one message is sent.
                if (this.SelectedCategory == DatabaseCategoryEnum.POIs && this.HasSelectedPOIs)
                {
                    POI poi = this.SelectedPOIs.OfType<POI>().FirstOrDefault();
                    Messenger.Default.Send(new ViewPOIsFromDatabaseMessage(poi));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("DatabaseViewModel.ExecutePreviewItemCommand failed: {0}", ex), "Error");
            }
        }

        public ICommand DeleteSelectedDatabaseElementsCommand
        {
            get
            {
                return this.deleteSelectedDatabaseElementsCommand ?? (this.deleteSelectedDatabaseElementsCommand = new CommandHandler(() => this.ExecuteDeleteSelectedDatabaseElementsCommand(), () =>
                {
                    return true;
                }));
            }
        }

        /// <summary>
        /// Dispatches to the category's delete helper, then refreshes this list and the
        /// smart-folder view as the move command does. An unhandled category throws before any
        /// refresh and is logged.
        /// </summary>
        private void ExecuteDeleteSelectedDatabaseElementsCommand()
        {
            try
            {
                switch (this.SelectedCategory)
                {
                    case DatabaseCategoryEnum.Tracks:
                        this.DeleteSelectedTracks();
                        break;

                    case DatabaseCategoryEnum.Routes:
                        this.DeleteSelectedRoutes();
                        break;

                    case DatabaseCategoryEnum.POIs:
                        this.DeleteSelectedPOIs();
                        break;

                    default:
                        throw new NotImplementedException();
                }

                this.Refresh();

                if (this.SmartFoldersViewModel.RefreshCommand.CanExecute(null))
                {
                    this.SmartFoldersViewModel.RefreshCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("SmartFolderDatabaseViewModel.ExecuteDeleteSelectedDatabaseElementsCommand failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// ToList fixes the set of items before any removal. Attached files are deleted first, then
        /// the rows are removed and saved in one call. An empty selection touches neither files nor
        /// the database.
        /// </summary>
        private void DeleteSelectedTracks()
        {
            var tracksToBeRemoved = this.SelectedTracks.OfType<Track>().ToList();

            if (tracksToBeRemoved.Any())
            {
                foreach (var track in tracksToBeRemoved)
                {
                    DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.Track, track.Attachment);
                }

                this.DB.Tracks.RemoveRange(tracksToBeRemoved);
                this.DB.SaveChanges();
            }
        }

        private void DeleteSelectedRoutes()
        {
            var routesToBeRemoved = this.SelectedRoutes.OfType<Route>().ToList();

            if (routesToBeRemoved.Any())
            {
                foreach (var route in routesToBeRemoved)
                {
                    DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.Route, route.Attachment);
                }

                this.DB.Routes.RemoveRange(routesToBeRemoved);
                this.DB.SaveChanges();
            }
        }

        /// <summary>
        /// Besides the row, each POI's pushpin is removed from the map by GUID and its images are
        /// deleted, before the database removal and save.
        /// </summary>
        private void DeleteSelectedPOIs()
        {
            var POIsToBeRemoved = this.SelectedPOIs.OfType<POI>().ToList();

            if (POIsToBeRemoved.Any())
            {
                foreach (var poi in POIsToBeRemoved)
                {
                    this.MainViewModel.Map.TryRemovePOIByGUID(poi.GUID);
                    DatabaseFileHelper.DeletePoiImages(poi.Attachment, poi.GUID);
                }

                this.DB.POIs.RemoveRange(POIsToBeRemoved);
                this.DB.SaveChanges();
            }
        }
    }
}
