/*
 * Handles the commands of the database view: closing and refreshing it, filtering by the map's
 * visible area, switching to smart folders, and deleting, opening, editing or converting the
 * selected tracks, routes or POIs. Each public ICommand is built on first access, cached in its
 * backing field and reused; it pairs an Execute method with a CanExecute predicate. Most actions
 * branch on SelectedCategory, so only the selection list of the active category is used. Results
 * go out as messages on the default MvvmLight messenger, and the map is reset by sending
 * InitializeMapMessage. Most handlers catch exceptions and show them in a message box.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;
using CommandHandler = DorsaTia.Commands.CommandHandler;
using Track = DorsaTia.DataModel.Track;

namespace DorsaTia.ViewModels
{
    public partial class DatabaseViewModel : ViewModelBase, IWindowPersistance
    {
        #region Commands

        /// <summary>
        /// Built once on first access; its CanExecute returns true in every case, so closing is
        /// never disabled.
        /// </summary>
        public ICommand CloseCommand => closeCommand ?? (closeCommand = new CommandHandler(() =>
        {
            ExecuteCloseCommand();
        }, () => true));

        private void ExecuteCloseCommand()
        {
            try
            {
                // The view is hidden and re-docked, and all three selection lists are emptied,
                // before DatabaseViewClosedMessage is sent. Receivers of the message therefore see
                // a view with nothing selected, and a reopened view starts without a selection.
                IsVisible = false;
                IsUndocked = false;

                SelectedTracks.Clear();
                SelectedRoutes.Clear();
                SelectedPOIs.Clear();

                Messenger.Default.Send(new DatabaseViewClosedMessage());
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand RefreshCommand => refreshCommand ?? (refreshCommand = new CommandHandler(() => { ExecuteRefreshCommand(); }, () => true));

        private void ExecuteRefreshCommand()
        {
            RefreshViewCore();
        }

        private void RefreshViewCore()
        {
            try
            {
                // The duplicate flag is cleared before the integrity check on DB, so a value left
                // over from an earlier refresh does not persist unless it is set again.
                HasDuplicatePOIs = false;

                CheckDatabaseIntegrity(DB);

                // Raises a change notification whose property name is the enum value's text. For
                // example, when SelectedCategory is Tracks the name is "Tracks", so bindings to
                // the property of that name are re-evaluated.
                OnPropertyChanged(SelectedCategory.ToString());

                Messenger.Default.Send(new InitializeMapMessage(false));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand FilterByBoundingBoxCommand => filterByBoundingBoxCommand ?? (filterByBoundingBoxCommand = new CommandHandler(() =>
        {
            ExecuteFilterByBoundingBoxCommand();
        }, () => true));

        /// <summary>
        /// Filters the active category by the map's current bounding rectangle. Tracks and routes
        /// first clear SearchParameters, so the area filter replaces any earlier search, while POIs
        /// keep theirs. A category outside the three cases falls through the switch and does
        /// nothing.
        /// </summary>
        private void ExecuteFilterByBoundingBoxCommand()
        {
            try
            {
                switch (SelectedCategory)
                {
                    case DatabaseCategoryEnum.Tracks:
                        SearchParameters = null;
                        FilterTracksByBoundingRectangle(MainViewModel.Map.BoundingRectangle);
                        break;

                    case DatabaseCategoryEnum.Routes:
                        SearchParameters = null;
                        FilterRoutesByBoundingRectangle(MainViewModel.Map.BoundingRectangle);
                        break;

                    case DatabaseCategoryEnum.POIs:
                        FilterPOIsByBoundingRectangle(MainViewModel.Map.BoundingRectangle);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand SwitchToSmartFoldersCommand => switchToSmartFoldersCommand ?? (switchToSmartFoldersCommand = new CommandHandler(() =>
        {
            ExecuteSwitchToSmartFoldersCommand();
        }, CanExecuteSwitchToSmartFoldersCommand));

        private void ExecuteSwitchToSmartFoldersCommand()
        {
            try
            {
                // Activates the smart folders view by clearing the database view flag and setting
                // the smart folders flag on MainViewModel.
                MainViewModel.IsDatabaseViewActive = false;
                MainViewModel.IsSmartFoldersViewActive = true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Switching is disabled while the smart folders view is undocked.
        /// </summary>
        private bool CanExecuteSwitchToSmartFoldersCommand()
        {
            return !MainViewModel.SmartFoldersViewModel.IsUndocked;
        }

        public ICommand DeleteSelectedCommand => deleteSelectedCommand ?? (deleteSelectedCommand = new CommandHandler(() =>
        {
            ExecuteDeleteSelectedCommand();
        }, CanExecuteDeleteSelectedCommand));

        /// <summary>
        /// Deletes the selection of the active category. For each item its attachment file is
        /// removed first, then the entity is removed from DB, and a single SaveChanges at the end
        /// of the branch commits every removal together.
        /// </summary>
        private void ExecuteDeleteSelectedCommand()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (SelectedCategory == DatabaseCategoryEnum.Tracks)
                {
                    // For tracks and routes the map is reset before any entity is removed.
                    Messenger.Default.Send(new InitializeMapMessage(false));

                    foreach (Track t in SelectedTracks)
                    {
                        DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.Track, t.Attachment);
                        DB.Tracks.Remove(t);
                    }

                    DB.SaveChanges();
                }
                else if (SelectedCategory == DatabaseCategoryEnum.Routes)
                {
                    Messenger.Default.Send(new InitializeMapMessage(false));

                    foreach (Route t in SelectedRoutes)
                    {
                        DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.Route, t.Attachment);
                        DB.Routes.Remove(t);
                    }

                    DB.SaveChanges();
                }
                else if (SelectedCategory == DatabaseCategoryEnum.POIs)
                {
                    // POIs skip the map reset. Instead, each POI's entry in MainViewModel.POIs
                    // (matched by GUID) and its map pin are removed before its images and the
                    // entity itself.
                    foreach (POI poi in SelectedPOIs)
                    {
                        // also delete POIViewModel in active POI list
                        var viewModel = MainViewModel.POIs.FirstOrDefault(p => p.GUID == poi.GUID);

                        if (viewModel != null)
                            MainViewModel.POIs.Remove(viewModel);

                        // remove the pin
                        MainViewModel.Map.TryRemovePOIByGUID(poi.GUID);

                        // remove the image attachment
                        DatabaseFileHelper.DeletePoiImages(poi.Attachment, poi.GUID);

                        // and remove it from the database
                        DB.POIs.Remove(poi);
                    }

                    DB.SaveChanges();
                }

                // If any step above throws, the error is shown and neither that branch's
                // SaveChanges nor RefreshView runs.
                RefreshView();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Enabled only when the active category has a selection. For example, with tracks selected
        /// but Routes active it returns false.
        /// </summary>
        private bool CanExecuteDeleteSelectedCommand()
        {
            var canExecute = (HasSelectedTracks && SelectedCategory == DatabaseCategoryEnum.Tracks) ||
                             (HasSelectedRoutes && SelectedCategory == DatabaseCategoryEnum.Routes) ||
                             (HasSelectedPOIs && SelectedCategory == DatabaseCategoryEnum.POIs);

            return canExecute;
        }

        /// <summary>
        /// The command parameter is cast to MouseButtonEventArgs, so the binding must pass the args
        /// of a mouse button event.
        /// </summary>
        public ICommand ToggleSelectedRowCommand => toggleSelectedRowCommand ?? (toggleSelectedRowCommand = new CommandHandler(args => { ExecuteToggleSelectedRowCommand((MouseButtonEventArgs)args); }, CanExecuteToggleSelectedRowCommand));

        /// <summary>
        /// Gets or sets a value indicating whether an un-select action is pending
        /// </summary>
        private bool IsUnSelectRowPending { get; set; }

        /// <summary>
        /// Clicking a row that is already selected unselects it after a 200 ms delay, unless
        /// IsUnSelectRowPending is cleared meanwhile. ExecuteOpenSelectedCommand clears it, so an
        /// open command arriving within the delay keeps the row selected.
        /// </summary>
        private async void ExecuteToggleSelectedRowCommand(MouseButtonEventArgs args)
        {
            var element = (DependencyObject)args.OriginalSource;
            // The clicked visual element is walked up to its containing DataGridRow. A click
            // outside any row skips the toggle but still reaches InitMap.
            var row = element.FindParentOfType<DataGridRow>();

            if (row != null)
            {
                if (row.IsSelected)
                {
                    IsUnSelectRowPending = true;

                    // The delay runs on a thread-pool thread, so the UI thread keeps handling
                    // input. The continuation resumes on the UI context, where row.IsSelected can
                    // be set.
                    await Task.Run(() => { Thread.Sleep(200); });

                    // Only the left button unselects; other buttons leave the row selected after
                    // the delay.
                    if (IsUnSelectRowPending && args.ChangedButton == MouseButton.Left)
                    {
                        row.IsSelected = false;
                        args.Handled = true;
                    }
                }
            }

            InitMap();
        }

        private bool CanExecuteToggleSelectedRowCommand()
        {
            // Same rule as for deleting: enabled only when the active category has a selection.
            var canExecute = (HasSelectedTracks && SelectedCategory == DatabaseCategoryEnum.Tracks) ||
                             (HasSelectedRoutes && SelectedCategory == DatabaseCategoryEnum.Routes) ||
                             (HasSelectedPOIs && SelectedCategory == DatabaseCategoryEnum.POIs);

            return canExecute;
        }

        /// <summary>
        /// Resets the map only when the active category's selection is empty, for example after the
        /// last selected track was toggled off. While items remain selected, the map is left as it
        /// is.
        /// </summary>
        internal void InitMap()
        {
            switch (SelectedCategory)
            {
                case DatabaseCategoryEnum.Tracks:
                    if (SelectedTracks.Count == 0)
                        Messenger.Default.Send(new InitializeMapMessage(false));
                    break;
                case DatabaseCategoryEnum.Routes:
                    if (SelectedRoutes.Count == 0)
                        Messenger.Default.Send(new InitializeMapMessage(false));

                    break;
                case DatabaseCategoryEnum.POIs:
                    if (SelectedPOIs.Count == 0)
                        Messenger.Default.Send(new InitializeMapMessage(false));
                    break;
            }
        }

        public ICommand OpenSelectedCommand => openSelectedCommand ?? (openSelectedCommand = new CommandHandler(() =>
        {
            ExecuteOpenSelectedCommand();
        }, CanExecuteOpenSelectedCommand));

        private void ExecuteOpenSelectedCommand()
        {
            try
            {
                // The selections are copied into lists, so the loops below walk snapshots that are
                // unaffected if a message receiver changes the selection collections.
                var selectedTracks = SelectedTracks.OfType<Track>().ToList();
                var selectedRoutes = SelectedRoutes.OfType<Route>().ToList();
                var selectedPOIs = SelectedPOIs.OfType<POI>().ToList();

                Mouse.OverrideCursor = Cursors.Wait;

                // Cancels any unselect still pending from ToggleSelectedRow, so the rows being
                // opened stay selected.
                IsUnSelectRowPending = false;

                // One open message is sent per selected item; what opening does is decided by the
                // receivers of the message.
                if (SelectedCategory == DatabaseCategoryEnum.Tracks)
                {
                    foreach (Track t in selectedTracks)
                    {
                        Messenger.Default.Send(new OpenTrackFromDatabaseMessage(t));
                    }
                }

                if (SelectedCategory == DatabaseCategoryEnum.Routes)
                {
                    foreach (Route r in selectedRoutes)
                    {
                        Messenger.Default.Send(new OpenRouteFromDatabaseMessage(r));
                    }
                }

                if (SelectedCategory == DatabaseCategoryEnum.POIs)
                {
                    // With POIs selected, only those are opened. With none selected, every POI in
                    // the POIs list is opened. In both cases a single RefreshPOIsMessage carrying
                    // the same set follows the open messages.
                    if (SelectedPOIs.Count > 0)
                    {
                        foreach (POI p in selectedPOIs)
                        {
                            Messenger.Default.Send(new OpenPOIFromDatabaseMessage(p, false));
                        }

                        Messenger.Default.Send(new RefreshPOIsMessage(SelectedPOIs.OfType<POI>().ToList()));
                    }
                    else if (POIs.Count > 0)
                    {
                        foreach (POI p in POIs)
                        {
                            Messenger.Default.Send(new OpenPOIFromDatabaseMessage(p, false));
                        }

                        Messenger.Default.Send(new RefreshPOIsMessage(POIs.ToList()));
                    }
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private bool CanExecuteOpenSelectedCommand()
        {
            // Same selection-per-category rule as the other item commands.
            var canExecute = (HasSelectedTracks && SelectedCategory == DatabaseCategoryEnum.Tracks) ||
                             (HasSelectedRoutes && SelectedCategory == DatabaseCategoryEnum.Routes) ||
                             (HasSelectedPOIs && SelectedCategory == DatabaseCategoryEnum.POIs);

            return canExecute;
        }

        public ICommand EditSelectedCommand => editSelectedCommand ?? (editSelectedCommand = new CommandHandler(() =>
        {
            ExecuteEditSelectedCommand();
        }, CanExecuteEditSelectedCommand));

        /// <summary>
        /// Edits only the first selected item of the active category. For example, with three
        /// tracks selected, only the first in SelectedTracks gets an EditTrackFromDatabaseMessage.
        /// Tracks and routes are handed off by message, while POIs are edited here in a dialog.
        /// </summary>
        private void ExecuteEditSelectedCommand()
        {
            try
            {
                var selectedTracks = SelectedTracks.OfType<Track>().ToList();
                var selectedRoutes = SelectedRoutes.OfType<Route>().ToList();
                var selectedPOIs = SelectedPOIs.OfType<POI>().ToList();

                if (SelectedCategory == DatabaseCategoryEnum.Tracks)
                {
                    var track = selectedTracks.OfType<Track>().FirstOrDefault();

                    if (track != null)
                    {
                        Messenger.Default.Send(new EditTrackFromDatabaseMessage(track));
                    }
                }

                if (SelectedCategory == DatabaseCategoryEnum.Routes)
                {
                    var route = selectedRoutes.OfType<Route>().FirstOrDefault();

                    if (route != null)
                    {
                        Messenger.Default.Send(new EditRouteFromDatabaseMessage(route));
                    }
                }

                if (SelectedCategory == DatabaseCategoryEnum.POIs)
                {
                    var poi = selectedPOIs.OfType<POI>().FirstOrDefault();

                    if (poi != null)
                    {
                        EditPOI(poi);
                        // RefreshView runs whether or not EditPOI reports a change.
                        RefreshView();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool CanExecuteEditSelectedCommand()
        {
            // Enabled on the same per-category selection rule as opening and deleting.
            var canExecute = (HasSelectedTracks && SelectedCategory == DatabaseCategoryEnum.Tracks) ||
                             (HasSelectedRoutes && SelectedCategory == DatabaseCategoryEnum.Routes) ||
                             (HasSelectedPOIs && SelectedCategory == DatabaseCategoryEnum.POIs);

            return canExecute;
        }

        /// <summary>
        /// Shows a modal edit dialog for the POI. Only when the dialog returns true are the edited
        /// values copied onto the entity, saved, and announced with POIChangedMessage, and the
        /// method returns true. A cancelled dialog or a caught exception returns false; exceptions
        /// are shown with an editing-failed prefix.
        /// </summary>
        internal bool EditPOI(POI poi)
        {
            try
            {
                var viewModel = new POIEditViewModel(MainViewModel, new PoiViewModel(poi));
                // The dialog works on a PoiViewModel built from the POI, whose visibility follows
                // MainViewModel.IsPOIsVisible.
                viewModel.PoiViewModel.IsVisible = MainViewModel.IsPOIsVisible;

                var view = new POIEditView
                {
                    Owner = MainViewModel.Parent,
                    DataContext = viewModel
                };

                var result = view.ShowDialog();

                // ShowDialog returns bool?, and GetValueOrDefault maps null to false, so only an
                // explicit true applies the changes.
                if (result.GetValueOrDefault())
                {
                    // Category and type are looked up by name in DB. If no row has that name,
                    // FirstOrDefault yields null and null is assigned.
                    poi.POICategory = DB.POICategories.FirstOrDefault(c => c.Name == viewModel.PoiViewModel.Category);
                    poi.POIType = DB.POITypes.FirstOrDefault(t => t.Name == viewModel.PoiViewModel.Type);
                    poi.Name = viewModel.PoiViewModel.Name;
                    poi.Address = viewModel.PoiViewModel.Address;
                    poi.Phone = viewModel.PoiViewModel.Phone;
                    poi.Description = viewModel.PoiViewModel.Description;
                    poi.Comment = viewModel.PoiViewModel.Comment;
                    poi.WebSite = viewModel.PoiViewModel.WebSite;
                    poi.Latitude = viewModel.PoiViewModel.Location.Latitude;
                    poi.Longitude = viewModel.PoiViewModel.Location.Longitude;
                    poi.Elevation = viewModel.PoiViewModel.Elevation;
                    // The selected hashtags are set on both the view model and the entity, so the
                    // POIChangedMessage sent below carries them too.
                    viewModel.PoiViewModel.HashTags = viewModel.HashTagSelectorViewModel.SelectedHashTags;
                    poi.HashTags = viewModel.HashTagSelectorViewModel.SelectedHashTags;

                    // SaveChanges runs before the message is sent, so receivers get a POI whose
                    // changes are already saved.
                    DB.SaveChanges();

                    Messenger.Default.Send(new POIChangedMessage(viewModel.PoiViewModel));

                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Editing the POI failed: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }

        public ICommand ConvertSelectedItemsCommand => convertSelectedItemsCommand ?? (convertSelectedItemsCommand = new CommandHandler(() =>
        {
            ExecuteConvertSelectedItemsCommand();
        }, CanExecuteConvertSelectedItemsCommand));

        /// <summary>
        /// Sends every selected track, or every selected route, in one conversion message. POIs
        /// have no branch here.
        /// </summary>
        private void ExecuteConvertSelectedItemsCommand()
        {
            try
            {
                if (SelectedCategory == DatabaseCategoryEnum.Tracks)
                {
                    var selectedTracks = SelectedTracks.OfType<Track>().ToList();

                    if (selectedTracks != null && selectedTracks.Count > 0)
                    {
                        Messenger.Default.Send(new ConvertTrackFromDatabaseMessage(selectedTracks));
                    }
                }

                if (SelectedCategory == DatabaseCategoryEnum.Routes)
                {
                    var selectedRoutes = SelectedRoutes.OfType<Route>().ToList();

                    if (selectedRoutes != null && selectedRoutes.Count > 0)
                    {
                        Messenger.Default.Send(new ConvertRouteFromDatabaseMessage(selectedRoutes));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Like the other item commands but without a POI case. For example, with POIs active and
        /// POIs selected it returns false.
        /// </summary>
        private bool CanExecuteConvertSelectedItemsCommand()
        {
            var canExecute = (HasSelectedTracks && SelectedCategory == DatabaseCategoryEnum.Tracks) ||
                             (HasSelectedRoutes && SelectedCategory == DatabaseCategoryEnum.Routes);

            return canExecute;
        }

        #endregion
    }
}
