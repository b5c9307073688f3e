/*
 * Provides the database view's editing commands and the helper that builds map pushpins for stored
 * items. Each command is exposed as a lazily created CommandHandler and runs a private Execute
 * method. These methods either change the selected Track, Route or POI entities and call
 * DB.SaveChanges, or open a modal dialog owned by MainViewModel.Parent and refresh afterwards.
 * Track import reads GPX files through GpxHelper, computes metrics, and hands each track to
 * MainViewModel.AddTrackToDatabaseCore while ProgressInfoManager shows progress and allows
 * cancellation. Most handlers catch exceptions, write them to Trace, and show the message in a
 * MessageBoxEx error box instead of rethrowing.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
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
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Implements DatabaseViewModel.
    /// </summary>
    /// <seealso cref="DorsaTia.ViewModels.ViewModelBase" />
    /// <seealso cref="DorsaTia.Contracts.IWindowPersistance" />
    public partial class DatabaseViewModel : ViewModelBase, IWindowPersistance
    {
        #region Commands

        /// <summary>
        /// Gets the change rating command.
        /// </summary>
        public ICommand ChangeRatingCommand
        {
            get
            {
                // The handler is built once and cached in the backing field, so WPF always sees
                // the same instance. The command can run only when the selection list for the
                // currently shown category is not empty; for example, tracks selected while the
                // Routes category is shown leave it disabled.
                return changeRatingCommand ??
                    (changeRatingCommand = new CommandHandler(() => ExecuteChangeRatingCommand(),
                    () => ((HasSelectedTracks && SelectedCategory == DatabaseCategoryEnum.Tracks) ||
                        (HasSelectedRoutes && SelectedCategory == DatabaseCategoryEnum.Routes) ||
                         (HasSelectedPOIs && SelectedCategory == DatabaseCategoryEnum.POIs))));
            }
        }

        /// <summary>
        /// Cycles the rating of every selected item in the active category through 0 to 5 and then
        /// saves once for that category.
        /// </summary>
        private void ExecuteChangeRatingCommand()
        {
            try
            {
                
                if (SelectedCategory == DatabaseCategoryEnum.Tracks)
                {
                    foreach (Track track in SelectedTracks)
                    {
                        // A null rating counts as 0, so an unrated item becomes 1 after the
                        // increment below.
                        if (track.Rating == null)
                            track.Rating = 0;

                        track.Rating = track.Rating + 1;
                        // Wrap-around step: a rating of 5 becomes 6 and is reset to 0, so repeated
                        // clicks go 1, 2, 3, 4, 5, 0, 1 and so on.
                        if (track.Rating > 5)
                            track.Rating = 0;
                    }

                    // A single SaveChanges call covers all changed tracks, so a failure is
                    // reported once by the catch block below.
                    DB.SaveChanges();
                }

                else if (SelectedCategory == DatabaseCategoryEnum.Routes)
                {
                    foreach (Route route in SelectedRoutes)
                    {
                        if (route.Rating == null)
                            route.Rating = 0;

                        route.Rating = route.Rating + 1;
                        if (route.Rating > 5)
                            route.Rating = 0;
                    }

                    DB.SaveChanges();
                }

                else if (SelectedCategory == DatabaseCategoryEnum.POIs)
                {
                    foreach (POI poi in SelectedPOIs)
                    {
                        if (poi.Rating == null)
                            poi.Rating = 0;

                        poi.Rating = poi.Rating + 1;
                        if (poi.Rating > 5)
                            poi.Rating = 0;
                    }

                    DB.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Save or update errors are shown to the user but not traced, unlike the other
                // handlers in this class.
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion Commands

        #region Methods

        /// <summary>
        /// Builds one list of pushpin view models for all stored tracks, routes and POIs, then
        /// broadcasts it in a DisplayDatabaseItemsOnMapMessage; the map side receives the message
        /// and does the drawing.
        /// </summary>
        private void DisplayDatabaseItemsOnMapCore(bool isDatabaseItemPreviewActive)
        {
            try
            {
                // The preview flag is stored before the pins are built, so it already holds the
                // new value when the message is sent.
                this.IsDatabaseItemPreviewActive = isDatabaseItemPreviewActive;

                List<PushpinViewModel> pins = new List<PushpinViewModel>();

                // always include markers for tracks and routes

                foreach (Track track in DB.Tracks.ToList())
                {
                    // A track gets pins only if all four start and end coordinates are present; if
                    // any one is null, the track is skipped, which keeps the double casts below
                    // from failing on a null value.
                    if (track.StartLatitude != null && track.StartLongitude != null && track.EndLatitude != null && track.EndLongitude != null)
                    {
                        // Each track adds two pins with the same GUID, a start pin and a stop pin,
                        // so opening either pin refers to the same track.
                        pins.Add(new PushpinViewModel()
                        {
                            ItemType = typeof(Track),
                            GUID = track.GUID,
                            Location = new Microsoft.Maps.MapControl.WPF.Location((double)track.StartLatitude, (double)track.StartLongitude),
                            TemplateName = "TrackStartPushpinTemplateSmall",
                            IsDeleteEnabled = false,
                            IsOpenEnabled = true
                        });

                        pins.Add(new PushpinViewModel()
                        {
                            ItemType = typeof(Track),
                            GUID = track.GUID,
                            Location = new Microsoft.Maps.MapControl.WPF.Location((double)track.EndLatitude, (double)track.EndLongitude),
                            TemplateName = "TrackStopPushpinTemplateSmall",
                            IsDeleteEnabled = false,
                            IsOpenEnabled = true
                        });
                    }
                }

                // Routes follow the same rule as tracks: all four coordinates must be present, and
                // each route adds a start pin and a stop pin.
                foreach (Route route in DB.Routes.ToList())
                {
                    if (route.StartLatitude != null && route.StartLongitude != null && route.EndLatitude != null && route.EndLongitude != null)
                    {
                        pins.Add(new PushpinViewModel()
                        {
                            ItemType = typeof(Route),
                            GUID = route.GUID,
                            Location = new Microsoft.Maps.MapControl.WPF.Location((double)route.StartLatitude, (double)route.StartLongitude),
                            TemplateName = "RouteStartPushpinTemplateSmall",
                            IsDeleteEnabled = false,
                            IsOpenEnabled = true
                        });

                        pins.Add(new PushpinViewModel()
                        {
                            ItemType = typeof(Route),
                            GUID = route.GUID,
                            Location = new Microsoft.Maps.MapControl.WPF.Location((double)route.EndLatitude, (double)route.EndLongitude),
                            TemplateName = "RouteStopPushpinTemplateSmall",
                            IsDeleteEnabled = false,
                            IsOpenEnabled = true
                        });
                    }
                }

                // The current map viewport is read once and is used only to filter POIs while
                // preview mode is active.
                var boundingRectangle = MainViewModel.Current.Map.BoundingRectangle;
                // When preview is off, every POI that has coordinates is included. When preview is
                // on, only POIs whose location rectangle intersects the visible map area are
                // included.
                foreach (POI poi in DB.POIs.ToList())
                {
                    if (poi.Latitude != null && poi.Longitude != null)
                    {
                        if (isDatabaseItemPreviewActive == false || (boundingRectangle.Intersects(poi.GetLocationRect())))
                        {
                            string templateName = null;
                            if (poi.POIType != null)
                            {
                                // The template is chosen by the exact type name: "Hotel" and
                                // "Photo" get their own small templates, and any other name, or a
                                // POI with no type at all, gets the generic POI template.
                                switch (poi.POIType.Name)
                                {
                                    case "Hotel": templateName = "HotelPushpinTemplateSmall"; break;
                                    case "Photo": templateName = "PhotoPushpinTemplateSmall"; break;
                                    default: templateName = "PoiPushpinTemplateSmall"; break;
                                }
                            }
                            else
                            {
                                templateName = "PoiPushpinTemplateSmall";
                            }

                            // Only POI pins are marked as preview items; the track and route pins
                            // above leave IsPreviewItem unset.
                            pins.Add(new PushpinViewModel()
                            {
                                ItemType = typeof(POI),
                                GUID = poi.GUID,
                                Location = new Microsoft.Maps.MapControl.WPF.Location((double)poi.Latitude, (double)poi.Longitude),
                                TemplateName = templateName,
                                IsPreviewItem = true,
                                IsDeleteEnabled = false,
                                IsOpenEnabled = true
                            });
                        }
                    }
                }

                // The pins are handed over through the MVVM Light messenger, so this class does
                // not refer to the map control directly.
                Messenger.Default.Send(new DisplayDatabaseItemsOnMapMessage(pins, isDatabaseItemPreviewActive));

            }
            catch (Exception exp)
            {
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        #region EditPOITypesCommand

        /// <summary>
        /// Gets the edit poi types command.
        /// </summary>
        public ICommand EditPOITypesCommand
        {
            get
            {
                return editPOITypesCommand ??
                    (editPOITypesCommand = new CommandHandler(() => ExecuteEditPOITypesCommand(),
                    () => true));
            }
        }

        /// <summary>
        /// Opens the POI type editor. If exactly one POI is selected, it is passed in so the dialog
        /// can work with its type. After the dialog is confirmed, the chosen type is written back
        /// to the database entity.
        /// </summary>
        private void ExecuteEditPOITypesCommand()
        {
            try
            {
                PoiViewModel selectedPOI = null;
                // A single selected POI is wrapped in a PoiViewModel; zero or several selected
                // POIs leave selectedPOI null, and the dialog then opens without a current item.
                if (SelectedPOIs != null && (SelectedPOIs.OfType<POI>().Count() == 1))
                {
                    selectedPOI = new PoiViewModel(SelectedPOIs.OfType<POI>().First());
                }

                var window = new POITypeEditView() { Owner = MainViewModel.Parent };
                var viewModel = new POITypeEditViewModel(MainViewModel.Current, selectedPOI);
                window.DataContext = viewModel;

                // Changes are applied only when the dialog returns true. Closing or cancelling the
                // dialog skips both the write-back and the refresh.
                if (window.ShowDialog() == true)
                {
                    if (selectedPOI != null)
                    {
                        // The entity is looked up again by GUID from DB, and the type from the
                        // dialog's view model is copied onto it, so SaveChanges persists the
                        // instance that DB returns. If the POI no longer exists, nothing is
                        // written.
                        POI poi = DB.POIs.FirstOrDefault(p => p.GUID == selectedPOI.GUID);
                        if (poi != null)
                        {
                            poi.POIType = selectedPOI.POIType;
                            DB.SaveChanges();
                        }
                    }

                    // The map pins are refreshed before the list view because editing a type can
                    // change which pushpin template a POI uses.
                    this.RefreshPOIsOnMap();
                    this.RefreshView();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteEditPOITypesCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Calls MainViewModel.Map.TryUpdatePOI for every POI currently held by the main view
        /// model. Errors are only traced and are never shown to the user.
        /// </summary>
        private void RefreshPOIsOnMap()
        {
            try
            {
                // The wait cursor is shown only when there is at least one POI to update.
                if (MainViewModel.POIs.Any())
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    // refresh all POI pushpins on the map if there are any
                    foreach (PoiViewModel poi in this.MainViewModel.POIs.ToList())
                    {
                        // The loop runs over a ToList copy of the collection, so it does not
                        // depend on MainViewModel.POIs staying unchanged while pins are updated.
                        MainViewModel.Map.TryUpdatePOI(poi);
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.RefreshPOIsOnMap failed: {exp}", "Error");
            }
            finally
            {
                // The cursor is reset to Arrow in every case, including when no POIs existed and
                // the wait cursor was never set.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        #endregion EditPOITypesCommand

        #region EditPOICategoriesCommand

        /// <summary>
        /// Gets the edit poi categories command.
        /// </summary>
        public ICommand EditPOICategoriesCommand
        {
            get
            {
                return editPOICategoriesCommand ??
                    (editPOICategoriesCommand = new CommandHandler(() => ExecuteEditPOICategoriesCommand(),
                    () => true));
            }
        }


        /// <summary>
        /// Works like the POI type editor above, but for categories: an optional single selected
        /// POI goes into the dialog, and after confirmation its POICategory is copied back to the
        /// database entity and saved.
        /// </summary>
        private void ExecuteEditPOICategoriesCommand()
        {
            try
            {
                PoiViewModel selectedPOI = null;
                // The dialog receives a current POI only when exactly one POI is selected.
                if (SelectedPOIs != null && (SelectedPOIs.OfType<POI>().Count() == 1))
                {
                    selectedPOI = new PoiViewModel(SelectedPOIs.OfType<POI>().First());
                }

                var window = new POICategoryEditView() { Owner = MainViewModel.Parent };
                var viewModel = new POICategoryEditViewModel(MainViewModel.Current, selectedPOI);
                window.DataContext = viewModel;

                if (window.ShowDialog() == true)
                {
                    if (selectedPOI != null)
                    {
                        POI poi = DB.POIs.FirstOrDefault(p => p.GUID == selectedPOI.GUID);
                        if (poi != null)
                        {
                            // Only the category reference is copied over; no other field of the
                            // POI is changed here.
                            poi.POICategory = selectedPOI.POICategory;
                            DB.SaveChanges();
                        }
                    }

                    this.RefreshPOIsOnMap();
                    this.RefreshView();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteEditPOICategoriesCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion EditPOICategoriesCommand

        #region ChangePOITypeCommand

        /// <summary>
        /// Gets the change POI type command.
        /// </summary>
        public ICommand ChangePOITypeCommand
        {
            get
            {
                // The command is enabled whenever the list holds any POIs, even when none are
                // selected; in that case the dialog receives an empty list.
                return changePOITypeCommand ??
                    (changePOITypeCommand = new CommandHandler(() => ExecuteChangePOITypeCommand(),
                    () => POIs.Any()));
            }
        }

        /// <summary>
        /// Passes the selected POIs to the change-type dialog, which is responsible for applying
        /// changes. Afterwards the view is refreshed whatever the dialog result was.
        /// </summary>
        private void ExecuteChangePOITypeCommand()
        {
            try
            {
                // OfType<POI> drops any selected entries that are not POI entities, and ToList
                // gives the dialog its own list that later selection changes do not affect.
                List<POI> poisCollection = SelectedPOIs.OfType<POI>().ToList();

                var window = new ChangePOITypeDialog() { Owner = MainViewModel.Parent };
                var viewModel = new ChangePOITypeDialogViewModel(MainViewModel.Current, poisCollection);
                window.DataContext = viewModel;

                window.ShowDialog();

                // RefreshView runs even after a cancelled dialog, because the dialog result is not
                // checked here.
                this.RefreshView();
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteChangePOITypeCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion ChangePOITypeCommand

        #region ChangePOICategoryCommand

        /// <summary>
        /// Gets the change POI category command.
        /// </summary>
        public ICommand ChangePOICategoryCommand
        {
            get
            {
                return changePOICategoryCommand ??
                    (changePOICategoryCommand = new CommandHandler(() => ExecuteChangePOICategoryCommand(),
                    () => POIs.Any()));
            }
        }

        /// <summary>
        /// Same flow as the change-type command, using the category dialog: the selected POIs are
        /// passed in and the view is always refreshed after the dialog closes.
        /// </summary>
        private void ExecuteChangePOICategoryCommand()
        {
            try
            {
                List<POI> poisCollection = SelectedPOIs.OfType<POI>().ToList();

                var window = new ChangePOICategoryDialog() { Owner = MainViewModel.Parent };
                var viewModel = new ChangePOICategoryDialogViewModel(MainViewModel.Current, poisCollection);
                window.DataContext = viewModel;

                window.ShowDialog();

                this.RefreshView();
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteChangePOITypeCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion ChangePOICategoryCommand

        #region ValidatePOIsCommand

        /// <summary>
        /// Gets the validate pois command.
        /// </summary>
        public ICommand ValidatePOIsCommand
        {
            get
            {
                return validatePOIsCommand ??
                    (validatePOIsCommand = new CommandHandler(() => ExecuteValidatePOIsCommand(),
                    () => POIs.Any()));
            }
        }

        /// <summary>
        /// Passes the selected POIs to the validation dialog and refreshes the view only when the
        /// dialog returns true.
        /// </summary>
        private void ExecuteValidatePOIsCommand()
        {
            try
            {
                List<POI> poisCollection = SelectedPOIs.OfType<POI>().ToList();

                var window = new ValidatePOIsDialog() { Owner = MainViewModel.Parent };
                var viewModel = new ValidatePOIsDialogViewModel(MainViewModel.Current, poisCollection);
                window.DataContext = viewModel;

                if (window.ShowDialog() == true)
                {
                    this.RefreshView();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteValidatePOIsCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion ValidatePOIsCommand

        #region ImportTracksCommand

        /// <summary>
        /// Gets the ImportTracksCommand command.
        /// </summary>
        public ICommand ImportTracksCommand
        {
            get
            {
                return importTracksCommand ??
                    (importTracksCommand = new CommandHandler(() => ExecuteImportTracksCommand(),
                    () => true));
            }
        }

        /// <summary>
        /// Lets the user pick one or more GPX files and imports them. The method is async void
        /// because it is called from the command delegate, so exceptions must be caught here and
        /// cannot reach the caller.
        /// </summary>
        private async void ExecuteImportTracksCommand()
        {
            try
            {
                // The dialog opens in the folder stored in Settings.Default.LastExportFolder,
                // through PathHelper.GetDirectoryOrDefault, and allows multiple files to be
                // selected.
                OpenFileDialog dialog = new OpenFileDialog
                {
                    Title = Resources.Title_SelectTracksToImport,
                    Filter = Resources.Filter_GPXFiles,
                    DefaultExt = "gpx",
                    CheckPathExists = true,
                    Multiselect = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
                };

                if (CommonDialogHelper.ShowDialog(dialog) == true)
                {
                    // A second filter keeps only names ending in .gpx, compared
                    // case-insensitively, that still exist on disk. If nothing passes, an empty
                    // array goes to the import method, which then does nothing.
                    string[] files = dialog.FileNames.Where(f => f.EndsWith(".gpx", StringComparison.InvariantCultureIgnoreCase) && File.Exists(f)).ToArray();
                    // skipExistingTracks is false, so tracks already in the database are imported
                    // again rather than skipped.
                    await this.ImportTracksCoreAsync(files, false);

                    this.RefreshView();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteImportTracksCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Closes the progress entry registered under this method's name. The import method
                // also closes its own entry, under its own name, in its finally block.
                ProgressInfoManager.Current.Close(false, $"{nameof(ExecuteImportTracksCommand)}");
            }
        }

        /// <summary>
        /// Imports every track found in the given GPX files. For each track it computes metrics and
        /// adds it through MainViewModel. Cancellation is checked before each file and after each
        /// added track. Exceptions are only traced, so callers never see a failure.
        /// </summary>
        internal async Task ImportTracksCoreAsync(string[] files, bool skipExistingTracks = false)
        {
            try
            {
                // A null or empty array skips all work, but the finally block below still calls
                // Close for this method's progress key.
                if (files != null && files.Any())
                {
                    int index = 1;
                    int numberOfItems = files.Count();
                    // The progress range runs from 0 to the number of files. For example, three
                    // files give a maximum of 3, and the progress advances by one per file, not
                    // per track.
                    ProgressInfoManager.Current.Open(MainViewModel.Parent
                                                    ,0
                                                    ,numberOfItems
                                                    ,0
                                                    ,Resources.Progress_ImportingTracks
                                                    ,null
                                                    ,$"{nameof(ImportTracksCoreAsync)}");

                    TrackHelper trackHelper = new TrackHelper();
                    

                    foreach (string file in files)
                    {
                        // The progress is advanced before the cancellation check, so a cancel
                        // request still moves the bar by one step before the loop exits.
                        ProgressInfoManager.Current.IncrementProgress($"{nameof(ImportTracksCoreAsync)}");
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                            break;

                        index++;

                        // One GPX file can contain several tracks. A null result means nothing is
                        // imported from that file and the loop goes on to the next file.
                        var result = await GpxHelper.ReadTracksFromGpxFileAsync(file);
                        if (result != null)
                        {
                            foreach (TrackViewModel track in result)
                            {
                                if (skipExistingTracks == true)
                                {
                                    // The identifier is computed only when duplicates are to be
                                    // skipped. A track whose Identifier matches an existing
                                    // database track is left out.
                                    await track.UpdateIdentifier();
                                    if (DB.Tracks.Any(t => t.Identifier == track.Identifier))
                                        continue;
                                }
                                
                                // Metrics are calculated before the track is added, so the stored
                                // record already has them. The parent window is passed so that
                                // TrackHelper has an owner window.
                                await trackHelper.CalculateTrackMetricsAsync(this.MainViewModel.Parent, track);
                                this.MainViewModel.AddTrackToDatabaseCore(null, track);
                                
                                // Cancelling during a multi-track file stops right after the
                                // current track is added; tracks already added stay in the
                                // database.
                                if (ProgressInfoManager.Current.IsCancellationRequested)
                                    return;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ImportTracksCoreAsync failed: {exp}", "Error");
            }
            finally
            {
                // The true argument here differs from the false argument used by the command
                // handlers when they close their own progress keys.
                ProgressInfoManager.Current.Close(true, $"{nameof(ImportTracksCoreAsync)}");
            }
        }

        #endregion ImportTracksCommand

        #region DeleteSelectedTracksCommand

        /// <summary>
        /// Gets the Delete tracks command.
        /// </summary>
        public ICommand DeleteSelectedTracksCommand
        {
            get
            {
                // The command is enabled only when the selection contains at least one Track
                // entity.
                return deleteSelectedTracksCommand ??
                    (deleteSelectedTracksCommand = new CommandHandler(() => ExecuteDeleteSelectedTracksCommand(),
                    () => SelectedTracks.OfType<Track>().Any()));
            }
        }

        /// <summary>
        /// For every selected track, deletes the track's attachment file and removes the entity,
        /// then saves once, refreshes the list and redraws the map.
        /// </summary>
        private void ExecuteDeleteSelectedTracksCommand()
        {
            try
            {
                // The ToList copy lets the loop remove entities from DB.Tracks without enumerating
                // a collection that may change during the removals.
                foreach (Track track in SelectedTracks.OfType<Track>().ToList())
                {
                    // The attachment file is removed through DatabaseFileHelper with
                    // DatabaseFileKind.Track before the entity is marked for removal.
                    DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.Track, track.Attachment);
                    DB.Tracks.Remove(track);
                }

                // All removals are saved in one SaveChanges call, after which the list and the map
                // are rebuilt from the database.
                DB.SaveChanges();
                this.RefreshView();

                // update the map display
                MainViewModel.RefreshMap();
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteDeleteSelectedTracksCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, $"{nameof(ExecuteDeleteSelectedTracksCommand)}");
            }
        }
        #endregion DeleteSelectedTracksCommand

        #region DeleteSelectedRoutesCommand

        /// <summary>
        /// Gets the Delete routes command.
        /// </summary>
        public ICommand DeleteSelectedRoutesCommand
        {
            get
            {
                return deleteSelectedRoutesCommand ??
                    (deleteSelectedRoutesCommand = new CommandHandler(() => ExecuteDeleteSelectedRoutesCommand(),
                    () => SelectedRoutes.OfType<Route>().Any()));
            }
        }

        /// <summary>
        /// Works like track deletion: for each selected route, its attachment file is deleted and
        /// the route is removed. One save follows, then the view and map are refreshed.
        /// </summary>
        private void ExecuteDeleteSelectedRoutesCommand()
        {
            try
            {
                foreach (Route route in SelectedRoutes.OfType<Route>().ToList())
                {
                    // DatabaseFileKind.Route tells the helper which kind of stored file the
                    // attachment belongs to.
                    DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.Route, route.Attachment);
                    DB.Routes.Remove(route);
                }

                DB.SaveChanges();
                this.RefreshView();

                // update the map display
                MainViewModel.RefreshMap();
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteDeleteSelectedRoutesCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, $"{nameof(ExecuteDeleteSelectedRoutesCommand)}");
            }
        }
        #endregion DeleteSelectedRoutesCommand

        #region DeleteSelectedPOIsCommand

        /// <summary>
        /// Gets the Delete POIs command.
        /// </summary>
        public ICommand DeleteSelectedPOIsCommand
        {
            get
            {
                return deleteSelectedPOIsCommand ??
                    (deleteSelectedPOIsCommand = new CommandHandler(() => ExecuteDeleteSelectedPOIsCommand(),
                    () => SelectedPOIs.OfType<POI>().Any()));
            }
        }

        /// <summary>
        /// Deletes every selected POI together with its stored images, then saves once and
        /// refreshes both the list and the map.
        /// </summary>
        private void ExecuteDeleteSelectedPOIsCommand()
        {
            try
            {
                foreach (POI poi in SelectedPOIs.OfType<POI>().ToList())
                {
                    // delete the poi images and the poi from the database
                    DatabaseFileHelper.DeletePoiImages(poi.Attachment, poi.GUID);
                    // The images are deleted using both the attachment value and the POI's GUID,
                    // before the entity itself is removed from DB.POIs.
                    DB.POIs.Remove(poi);
                }

                DB.SaveChanges();
                this.RefreshView();

                // update the map display
                MainViewModel.RefreshMap();
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteDeleteSelectedPOIsCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Closes the progress entry keyed by this method's name; the first argument is
                // false, matching the other command handlers in this class.
                ProgressInfoManager.Current.Close(false, $"{nameof(ExecuteDeleteSelectedPOIsCommand)}");
            }
        }
        #endregion DeleteSelectedPOIsCommand

        #endregion Methods
    }
}
