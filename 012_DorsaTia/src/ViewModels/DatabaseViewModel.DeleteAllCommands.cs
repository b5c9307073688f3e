/*
 * Holds the bulk-delete and duplicate-cleanup commands of the database view: delete every track,
 * route or POI, delete every POI not shown in the current list, and find or prune POIs that share
 * a name and exact coordinates. Each command is created on first read and cached in its backing
 * field, so bindings get the same instance each time. The delete commands remove attachment files
 * first, then database rows, then ask the view and the main map to refresh.
 * FindDuplicatePOIsCommand must run first, since it sets HasDuplicatePOIs, the flag that enables
 * the two duplicate-deleting commands.
 */
using FontAwesome.WPF;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;

namespace DorsaTia.ViewModels
{
    public partial class DatabaseViewModel : ViewModelBase, IWindowPersistance
    {
        /// <summary>
        /// Enabled only while the view's POIs collection holds at least one POI item. That
        /// collection is the set to keep.
        /// </summary>
        public ICommand DeleteAllOtherPOIsCommand =>
            this.deleteAllOtherPOIsCommand ?? (
                this.deleteAllOtherPOIsCommand =
                    new CommandHandler(() => this.ExecuteDeleteAllOtherPOIsCommand(),
                                       () => this.POIs.OfType<POI>().Any()));

        /// <summary>
        /// Deletes from the database every POI whose GUID is not in the view's POIs list, with a
        /// cancellable progress dialog. No confirmation is asked.
        /// </summary>
        private void ExecuteDeleteAllOtherPOIsCommand()
        {
            try
            {
                // The command can be run without its CanExecute check, so an empty list returns
                // here before anything is deleted.
                if (!POIs.Any())
                {
                    return;
                }

                // Both sides are reduced to GUID lists up front, so the loop below never
                // enumerates DB.POIs while removing from it.
                var toKeep = POIs.Select(p => p.GUID).ToList();
                var toDelete = DB.POIs.Select(p => p.GUID).ToList();

                if (toDelete.Any())
                {
                    // The expected count assumes every kept GUID is also in the database; e.g. 10
                    // database POIs with 3 listed gives 7, and progress runs 1/7 to 7/7.
                    int total = toDelete.Count() - toKeep.Count();
                    ProgressInfoManager.Current.Open(
                        MainViewModel.GetMainWindow(),
                        0,
                        total,
                        0,
                        Properties.Resources.Progress_DeletingPOIs,
                        null,
                        nameof(ExecuteDeleteAllOtherPOIsCommand));
                    
                    // Counts deletions only, not every database GUID visited, so the progress text
                    // matches total.
                    int item = 1;
                    foreach (string guid in toDelete)
                    {
                        if (!toKeep.Contains(guid))
                        {
                            // The entity is fetched again by GUID. A null result still falls
                            // through to the main list and map cleanup below.
                            POI poi = DB.POIs.FirstOrDefault(p => p.GUID == guid);
                            if (poi != null)
                            {
                                DatabaseFileHelper.DeletePoiImages(poi.Attachment, poi.GUID);
                                DB.POIs.Remove(poi);
                                // Saving after each POI means work done before a cancel or an
                                // exception stays committed.
                                DB.SaveChanges();
                            }

                            if (MainViewModel.Current.POIs.Any(p => p.GUID == guid))
                            {
                                // The POI is also taken out of the main window's list and map, so
                                // they don't keep showing an item that no longer exists.
                                MainViewModel.Current.POIs.Remove(MainViewModel.Current.POIs.First(p => p.GUID == guid));
                            }

                            MainViewModel.Current.Map.TryRemovePOIByGUID(guid);

                            ProgressInfoManager.Current.ReportProgress(
                                $"{Properties.Resources.Progress_DeletingPOIs} {item}/{total}", 
                                item++,
                                nameof(ExecuteDeleteAllOtherPOIsCommand));

                            // Cancellation is checked only after a deletion has finished. The view
                            // and map are refreshed before returning, and the finally block still
                            // closes the dialog.
                            if (ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                RefreshView();
                                MainViewModel.RefreshMap();
                                return;
                            }
                        }
                    }
                }

                // Refresh happens here on normal completion, and also when nothing was left to
                // delete.
                RefreshView();
                MainViewModel.RefreshMap();
            }
            catch(Exception exp)
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteAllOtherPOIsCommand));

                Trace.WriteLine($"DatabaseViewModel.ExecuteDeleteAllOtherPOIsCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the progress dialog
                // never stays open.
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteAllOtherPOIsCommand));
            }
        }

        /// <summary>
        /// Enabled while the view's Tracks collection is not empty.
        /// </summary>
        public ICommand DeleteAllTracksCommand =>
            this.deleteAllTracksCommand ?? (
            this.deleteAllTracksCommand =
                new CommandHandler(() => this.ExecuteDeleteAllTracksCommand(),
                    () => this.Tracks.Any()));

        /// <summary>
        /// After a Yes/No confirmation, deletes every track in the view's Tracks collection, both
        /// its file and its row. Any other answer leaves everything unchanged.
        /// </summary>
        private void ExecuteDeleteAllTracksCommand()
        {
            try
            {
                if (MessageBoxEx.Show(Properties.Resources.Warning_AllDatabaseItemsWillBeDeleted, Properties.Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                {
                    foreach (var track in Tracks)
                    {
                        // Each track's attachment file is removed through DatabaseFileHelper
                        // before the rows go, using the Track file kind.
                        DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.Track, track.Attachment);
                    }

                    // Only the tracks in the view's collection are removed, in one SaveChanges
                    // call.
                    DB.Tracks.RemoveRange(Tracks);
                    DB.SaveChanges();

                    RefreshView();
                    MainViewModel.RefreshMap();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteDeleteAllTracksCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // No progress dialog is opened here; the close call is made on every exit all the
                // same.
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteAllTracksCommand));
            }
        }

        /// <summary>
        /// Enabled while the view's Routes collection is not empty.
        /// </summary>
        public ICommand DeleteAllRoutesCommand =>
            this.deleteAllRoutesCommand ?? (
            this.deleteAllRoutesCommand =
                new CommandHandler(() => this.ExecuteDeleteAllRoutesCommand(),
                    () => this.Routes.Any()));

        /// <summary>
        /// Same flow as the track deletion, applied to routes and their attachment files of the
        /// Route file kind.
        /// </summary>
        private void ExecuteDeleteAllRoutesCommand()
        {
            try
            {
                if (MessageBoxEx.Show(Properties.Resources.Warning_AllDatabaseItemsWillBeDeleted, Properties.Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                {
                    foreach (var track in Routes)
                    {
                        DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.Route, track.Attachment);
                    }

                    DB.Routes.RemoveRange(Routes);
                    DB.SaveChanges();

                    RefreshView();
                    MainViewModel.RefreshMap();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteDeleteAllRoutesCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteAllRoutesCommand));
            }
        }

        /// <summary>
        /// Enabled while the view's POIs collection is not empty.
        /// </summary>
        public ICommand DeleteAllPOIsCommand =>
            this.deleteAllPOIsCommand ?? (
            this.deleteAllPOIsCommand =
                new CommandHandler(() => this.ExecuteDeleteAllPOIsCommand(),
                    () => this.POIs.Any()));

        /// <summary>
        /// After confirmation, deletes every POI in the view's list together with its images, then
        /// removes POI pushpins from the map and empties the main window's POI list.
        /// </summary>
        private void ExecuteDeleteAllPOIsCommand()
        {
            try
            {
                if (MessageBoxEx.Show(Properties.Resources.Warning_AllDatabaseItemsWillBeDeleted, Properties.Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                {
                    // OfType skips any item in POIs that is not a POI, so such items get no image
                    // cleanup.
                    foreach (POI poi in POIs.OfType<POI>())
                    {
                        DatabaseFileHelper.DeletePoiImages(poi.Attachment, poi.GUID);
                    }

                    DB.POIs.RemoveRange(POIs);
                    DB.SaveChanges();

                    // The pushpins are copied into a list first because TryRemovePOI changes
                    // Map.Children, which could not be changed while it is being enumerated.
                    var pushpins =
                        MainViewModel.Map.Children.OfType<Pushpin>().Where(p => p.DataContext is PoiViewModel).ToList();

                    if (pushpins.Any())
                    {
                        foreach (Pushpin pin in pushpins)
                        {
                            // Only pushpins bound to a PoiViewModel were selected, so this cast
                            // cannot fail.
                            MainViewModel.Map.TryRemovePOI((PoiViewModel)pin.DataContext);
                        }
                    }

                    // Clearing the main list keeps it in step with the emptied map and database.
                    this.MainViewModel.POIs.Clear();

                    RefreshView();
                    MainViewModel.RefreshMap();
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteDeleteAllPOIsCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteDeleteAllPOIsCommand));
            }
        }

        /// <summary>
        /// Enabled while the view's POIs collection is not empty.
        /// </summary>
        public ICommand FindDuplicatePOIsCommand =>
            this.findDuplicatePOIsCommand ?? (
            this.findDuplicatePOIsCommand =
                new CommandHandler(() => this.ExecuteFindDuplicatePOIsCommand(),
                    () => this.POIs.Any()));

        /// <summary>
        /// Replaces the view's POI list with every database POI that shares its Name, Latitude and
        /// Longitude with another POI, and sets HasDuplicatePOIs when any are found.
        /// </summary>
        private void ExecuteFindDuplicatePOIsCommand()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Cleared first, so a search that finds nothing or fails leaves the
                // delete-duplicate commands disabled.
                HasDuplicatePOIs = false;

                // Grouping needs exact equality on all three fields. For example, two "Cafe" POIs
                // at the same latitude and longitude form one group of two, but a single differing
                // digit in either coordinate keeps them apart. The query is built here and runs in
                // the database when Any is called.
                var duplicates = DB.POIs.GroupBy(p => new { p.Name, p.Latitude, p.Longitude })
                    .Where(z => z.Count() > 1)
                    .SelectMany(z => z);

                if (duplicates != null && duplicates.Any())
                {
                    POIs.Clear();
                    POIs.Reload(duplicates);
                    HasDuplicatePOIs = true;
                }
                else
                {
                    // The wait cursor is reset before the message box, so the box is not shown
                    // under a busy cursor.
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show(Properties.Resources.Text_NoDuplicatesPOIsFound, Properties.Resources.Text_Info, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception exp)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Trace.WriteLine($"DatabaseViewModel.ExecuteFindDuplicatePOIsCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Enabled only after a search has found duplicates and while the list is not empty.
        /// </summary>
        public ICommand DeleteOlderDuplicatePOIsCommand =>
            this.deleteOlderDuplicatePOIsCommand ?? (
            this.deleteOlderDuplicatePOIsCommand =
                new CommandHandler(() => this.ExecuteDeleteOlderDuplicatePOIsCommand(),
                    () => this.POIs.Any() && HasDuplicatePOIs));

        /// <summary>
        /// Keeps the newest copy (highest Id) of each duplicated POI and deletes the rest, images
        /// included.
        /// </summary>
        private void ExecuteDeleteOlderDuplicatePOIsCommand()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // The duplicate query is run again against the current database, not the list on
                // screen, so duplicates added since the search are included too.
                var duplicates = DB.POIs.GroupBy(p => new { p.Name, p.Latitude, p.Longitude })
                    .Where(z => z.Count() > 1)
                    .SelectMany(z => z);

                if (duplicates != null && duplicates.Any())
                {
                    // The duplicates are materialized into a list, so removing entities from
                    // DB.POIs inside the loop does not re-run the query being iterated. The copies
                    // of each place stay together in the list, oldest (lowest Id) first.
                    var dups = duplicates.ToList().OrderBy(p => p.Id).GroupBy(p => new { p.Name, p.Latitude, p.Longitude }).SelectMany(z => z).ToList();

                    foreach (var dup in dups)
                    {
                        // This takes the copy before dup, so every copy of a place but the newest
                        // is deleted. Nothing is deleted when there is none or it is another place.
                        var item = dups.GetPrevious(dup);

                        if (item != null && item.Name == dup.Name && item.Latitude == dup.Latitude && item.Longitude == dup.Longitude)
                        {
                            DatabaseFileHelper.DeletePoiImages(item.Attachment, item.GUID);
                            DB.POIs.Remove(item);
                            // Each removal is saved at once, so copies deleted before an exception
                            // stay deleted.
                            DB.SaveChanges();
                        }
                    }

                    // The flag is reset once the groups have been handled, which disables both
                    // duplicate-deleting commands until the next search.
                    HasDuplicatePOIs = false;
                    RefreshView();
                    MainViewModel.RefreshMap();
                }
            }
            catch (Exception exp)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Trace.WriteLine($"DatabaseViewModel.ExecuteDeleteOlderDuplicatePOIsCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Enabled only after a search has found duplicates and while the list is not empty.
        /// </summary>
        public ICommand DeleteNewerDuplicatePOIsCommand =>
            this.deleteNewerDuplicatePOIsCommand ?? (
            this.deleteNewerDuplicatePOIsCommand =
                new CommandHandler(() => this.ExecuteDeleteNewerDuplicatePOIsCommand(),
                    () => this.POIs.Any() && HasDuplicatePOIs));
        /// <summary>
        /// Mirror of the older-copy cleanup: keeps the oldest copy (lowest Id) of each duplicated
        /// POI and deletes the later ones.
        /// </summary>
        private void ExecuteDeleteNewerDuplicatePOIsCommand()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var duplicates = DB.POIs.GroupBy(p => new { p.Name, p.Latitude, p.Longitude })
                    .Where(z => z.Count() > 1)
                    .SelectMany(z => z);

                if (duplicates != null && duplicates.Any())
                {
                    // Same ordering as in the older-copy cleanup: each place's copies sit side by
                    // side, ordered by Id.
                    var dups = duplicates.ToList().OrderBy(p => p.Id).GroupBy(p => new { p.Name, p.Latitude, p.Longitude }).SelectMany(z => z).ToList();

                    foreach (var dup in dups)
                    {
                        // This takes the copy after dup, so every copy of a place but the oldest
                        // is deleted.
                        var item = dups.GetNext(dup);

                        // For three copies with Ids 2, 5 and 8, copy 2 removes 5 and copy 5
                        // removes 8. Copy 8 has no next item, so only copy 2 is left.
                        if (item != null && item.Name == dup.Name && item.Latitude == dup.Latitude && item.Longitude == dup.Longitude)
                        {
                            DatabaseFileHelper.DeletePoiImages(item.Attachment, item.GUID);
                            DB.POIs.Remove(item);
                            DB.SaveChanges();
                        }
                    }

                    HasDuplicatePOIs = false;
                    RefreshView();
                    MainViewModel.RefreshMap();
                }
            }
            catch (Exception exp)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                Trace.WriteLine($"DatabaseViewModel.ExecuteDeleteOlderDuplicatePOIsCommand failed: {exp}", "Error");
                MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Always enabled. The command is created on first read like the others.
        /// </summary>
        public ICommand ImportRoutesCommand =>
            this.importRoutesCommand ?? (
            this.importRoutesCommand =
                new CommandHandler(() => this.ExecuteImportRoutesCommand(), () => true));
    }
}
