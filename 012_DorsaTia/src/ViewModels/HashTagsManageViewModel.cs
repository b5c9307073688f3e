/*
 * Backs a dialog that sets, renames or deletes hashtags on tracks, routes and POIs. It works on
 * three kinds of target: entities in MainViewModel.DB, the track and route view models held by
 * MainViewModel, or the items of a smart folder. Each constructor stores one kind of selection,
 * sets EntityType to match, loads the tag list into the lazily created HashTagSelectorViewModel
 * and pre-checks the tags of the passed items. The update commands read the checked tags from that
 * selector and split them with ParseHashTags. They then pass the list and SelectedAction to
 * UpdateSelected*, UpdateAll* or smart-folder helpers, chosen by EntityType, by the shared
 * IsConsiderAllHashtagItemTypesEnabled setting or by the selected item's type. Entity helpers
 * persist through DB.SaveChanges, POI helpers also refresh the map, and each update command calls
 * CommitAction when nothing throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Each instance holds a single kind of selection. Whichever constructor runs fills only its
    /// own Selected* list, or the smart folder pair, and leaves the other lists null. It also fixes
    /// EntityType, which the execute methods later switch on by type name.
    /// </summary>
    public class HashTagsManageViewModel : ViewModelBase
    {
        /// <summary>
        /// Called by each update command after its helpers return without an exception. If it was
        /// never assigned, the call throws NullReferenceException, and the general catch of that
        /// command shows it as an error message.
        /// </summary>
        public Action CommitAction { get; set; }
        public Action CancelAction { get; set; }

        private bool isSmartFolderMode;
        /// <summary>
        /// Only the smart folder constructor sets this to true. Instances built by the other
        /// constructors keep the default false.
        /// </summary>
        public bool IsSmartFolderMode
        {
            get
            {
                return isSmartFolderMode;
            }
            set
            {
                SetProperty(ref isSmartFolderMode, value, "IsSmartFolderMode");
            }
        }

        /// <summary>
        /// Get-only auto-property, so it can be assigned only while the object is being
        /// constructed. Each constructor assigns it as its very first step.
        /// </summary>
        private MainViewModel MainViewModel { get; }

        private HashTagSelectorViewModel hashTagSelectorViewModel;
        /// <summary>
        /// Lazy getter: the first read creates the selector with the current MainViewModel, and
        /// every later read returns that same instance. The constructors assign MainViewModel
        /// before they first read this property, so the selector is never built with a null main
        /// view model.
        /// </summary>
        public HashTagSelectorViewModel HashTagSelectorViewModel
        {
            get
            {
                if (hashTagSelectorViewModel == null)
                {
                    hashTagSelectorViewModel = new HashTagSelectorViewModel(MainViewModel);
                }
                return hashTagSelectorViewModel;
            }
        }

        /// <summary>
        /// Set by each constructor to typeof(Track), TrackViewModel, Route, RouteViewModel, POI or
        /// SmartFolderItemViewModel. The execute methods compare its Name with string literals, so
        /// renaming one of those classes would send execution into the NotSupportedException
        /// branches.
        /// </summary>
        private System.Type EntityType { get; }

        private List<Track> selectedTracks;
        public List<Track> SelectedTracks
        {
            get
            {
                return selectedTracks;
            }
            set
            {
                SetProperty(ref this.selectedTracks, value, "SelectedTracks");
                // HasSelectedTracks is computed and has no backing field, so this extra
                // notification makes bindings read it again after the list changes. The other
                // selection setters follow the same pattern for their own Has* flags.
                OnPropertyChanged("HasSelectedTracks");
            }
        }

        public bool HasSelectedTracks
        {
            get
            {
                // True only for a non-null list with at least one element. Examples: null gives
                // false, an empty list gives false, one track gives true.
                return selectedTracks != null && selectedTracks.Any();
            }
        }

        private List<TrackViewModel> selectedTrackViewModels;
        public List<TrackViewModel> SelectedTrackViewModels
        {
            get
            {
                return selectedTrackViewModels;
            }
            set
            {
                SetProperty(ref this.selectedTrackViewModels, value, "SelectedTrackViewModels");
                OnPropertyChanged("HasSelectedTrackViewModels");
            }
        }

        public bool HasSelectedTrackViewModels
        {
            get
            {
                return selectedTrackViewModels != null && selectedTrackViewModels.Any();
            }
        }

        private List<Route> selectedRoutes;
        public List<Route> SelectedRoutes
        {
            get
            {
                return selectedRoutes;
            }
            set
            {
                SetProperty(ref this.selectedRoutes, value, "SelectedRoutes");
                OnPropertyChanged("HasSelectedRoutes");
            }
        }

        public bool HasSelectedRoutes
        {
            get
            {
                return selectedRoutes != null && selectedRoutes.Any();
            }
        }

        private List<RouteViewModel> selectedRouteViewModels;
        public List<RouteViewModel> SelectedRouteViewModels
        {
            get
            {
                return selectedRouteViewModels;
            }
            set
            {
                SetProperty(ref this.selectedRouteViewModels, value, "SelectedRouteViewModels");
                OnPropertyChanged("HasSelectedRouteViewModels");
            }
        }

        public bool HasSelectedRouteViewModels
        {
            get
            {
                return selectedRouteViewModels != null && selectedRouteViewModels.Any();
            }
        }

        private List<POI> selectedPOIs;
        public List<POI> SelectedPOIs
        {
            get
            {
                return selectedPOIs;
            }
            set
            {
                SetProperty(ref selectedPOIs, value, "SelectedPOIs");
                OnPropertyChanged("HasSelectedPOIs");
            }
        }

        public bool HasSelectedPOIs
        {
            get
            {
                return selectedPOIs != null && selectedPOIs.Any();
            }
        }

        private SmartFolderViewModel selectedSmartFolder;
        public SmartFolderViewModel SelectedSmartFolder
        {
            get
            {
                return selectedSmartFolder;
            }
            set
            {
                SetProperty(ref selectedSmartFolder, value);
                OnPropertyChanged("SelectedSmartFolder");
            }
        }
        public bool HasSmartFolderItems
        {
            get
            {
                // The null-conditional chain yields null when the folder or its Items is null.
                // Comparing with true turns both null and false into false, so "no folder", "no
                // Items" and "empty Items" all read as false. The value is recomputed on every
                // read.
                return selectedSmartFolder?.Items?.Any() == true;
            }
        }
        private SmartFolderItemViewModel selectedSmartFolderItem;
        public SmartFolderItemViewModel SelectedSmartFolderItem
        {
            get
            {
                return selectedSmartFolderItem;
            }
            set
            {
                SetProperty(ref selectedSmartFolderItem, value);
                OnPropertyChanged("SelectedSmartFolderItem");
            }
        }

        public bool HasSelectedSmartFolderItem
        {
            get
            {
                // True whenever an item is set. Both smart-folder commands check this flag in
                // their CanExecute predicates.
                return selectedSmartFolderItem != null;
            }
        }

        /// <summary>
        /// Modify is the first member of ActionEnum and therefore its default value, so a new
        /// instance starts in Modify until the view assigns another action.
        /// </summary>
        private ActionEnum selectedAction;
        public ActionEnum SelectedAction
        {
            get
            {
                return selectedAction;
            }
            set
            {
                SetProperty(ref selectedAction, value, "SelectedAction");
            }
        }


        /// <summary>
        /// Read only by the Rename branches of the helpers. Every CanExecute predicate requires it
        /// to be non-empty before it allows Rename.
        /// </summary>
        private string hashtagNewName;
        public string HashtagNewName
        {
            get
            {
                return hashtagNewName;
            }
            set
            {
                SetProperty(ref hashtagNewName, value, "HashtagNewName");
            }
        }

        private string infoTextUpdateAll;
        /// <summary>
        /// Built by the constructors from the count of every item of the current kind, for example
        /// "12 " followed by the plural resource text. The smart folder constructor uses a
        /// different format.
        /// </summary>
        public string InfoTextUpdateAll
        {
            get
            {
                return infoTextUpdateAll;
            }
            set
            {
                SetProperty(ref infoTextUpdateAll, value, "InfoTextUpdateAll");
            }
        }

        private string infoTextUpdateSelected;
        /// <summary>
        /// Built by the constructors from the size of the passed selection. In smart folder mode it
        /// holds the item's name and type instead.
        /// </summary>
        public string InfoTextUpdateSelected
        {
            get
            {
                return infoTextUpdateSelected;
            }
            set
            {
                SetProperty(ref infoTextUpdateSelected, value, "InfoTextUpdateSelected");
            }
        }

        /// <summary>
        /// Wraps the application-wide Settings.Default value, so every instance of this class reads
        /// the same flag. The equality check in the setter avoids raising a change notification
        /// when the value does not change.
        /// </summary>
        public bool IsConsiderAllHashtagItemTypesEnabled
        {
            get
            {
                return Settings.Default.IsConsiderAllHashtagItemTypesEnabled;
            }
            set
            {
                if (Settings.Default.IsConsiderAllHashtagItemTypesEnabled != value)
                {
                    Settings.Default.IsConsiderAllHashtagItemTypesEnabled = value;
                    OnPropertyChanged("IsConsiderAllHashtagItemTypesEnabled");
                }
            }
        }

        #region UpdateSelectedItemsCommand

        /// <summary>
        /// The <see cref="UpdateSelectedItemsCommand" /> command.
        /// </summary>
        private ICommand updateSelectedItemsCommand;

        /// <summary>
        /// Gets the UpdateSelectedItemsCommand command.
        /// </summary>
        public ICommand UpdateSelectedItemsCommand
        {
            get
            {
                // The ?? pattern creates the command on the first read and returns the cached
                // instance afterwards. The execute and CanExecute delegates capture this instance.
                return updateSelectedItemsCommand ?? (updateSelectedItemsCommand
                  = new CommandHandler(() => ExecuteUpdateSelectedItemsCommand(),
                  () =>
                  {
                      // While the "consider all item types" setting is on, this predicate returns
                      // false whatever the selection is.
                      if (!IsConsiderAllHashtagItemTypesEnabled)
                      {
                          // Any one non-empty selection list is enough. Since each constructor
                          // fills only one list, in practice this checks the list that matches
                          // EntityType.
                          if (HasSelectedTracks == true || HasSelectedTrackViewModels == true || HasSelectedRoutes == true || HasSelectedRouteViewModels == true || HasSelectedPOIs == true)
                          {
                              // Modify needs no checked tag, because an empty tag set makes the
                              // helpers clear the tags. Rename needs exactly one checked tag and a
                              // new name; Delete needs at least one checked tag. Examples: Rename
                              // with two checked tags gives false; Rename with one checked tag and
                              // HashtagNewName "x" gives true; Delete with none checked gives
                              // false.
                              if (SelectedAction == ActionEnum.Modify)
                              {
                                  return true;
                              }
                              else if (SelectedAction == ActionEnum.Rename && HashTagSelectorViewModel.HashTagItems.Count(i => i.IsChecked) == 1 && !string.IsNullOrEmpty(HashtagNewName))
                              {
                                  return true;
                              }
                              else if (SelectedAction == ActionEnum.Delete && HashTagSelectorViewModel.HashTagItems.Count(i => i.IsChecked) > 0)
                              {
                                  return true;
                              }
                          }
                      }
                      // Reached when no selection exists, the action's tag conditions fail, or the
                      // all-types setting is on.
                      return false;
                  }));
            }
        }


        /// <summary>
        /// Method to invoke when the UpdateSelectedItemsCommand command is executed.
        /// </summary>
        private void ExecuteUpdateSelectedItemsCommand()
        {
            // Sequence: set the wait cursor, read the checked tags, run the helper or helpers,
            // then call CommitAction. An exception from any helper skips CommitAction, and finally
            // always restores the arrow cursor.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // ParseHashTags splits the selector's SelectedHashTags string into a list. Each
                // helper joins the list back with GetHashTagsString, so the value written to items
                // is whatever that join produces.
                List<string> hashTagList = HashTagSelectorViewModel.SelectedHashTags.ParseHashTags();
                // With the setting on, all five helpers run in a fixed order. Each helper returns
                // at once for a null or empty list, so only the filled selection does any work.
                if (IsConsiderAllHashtagItemTypesEnabled)
                {
                    UpdateSelectedTracks(MainViewModel, SelectedTracks, hashTagList, SelectedAction);
                    UpdateSelectedTrackViewModels(MainViewModel, SelectedTrackViewModels, hashTagList, SelectedAction);
                    UpdateSelectedRoutes(MainViewModel, SelectedRoutes, hashTagList, SelectedAction);
                    UpdateSelectedRouteViewModels(MainViewModel, SelectedRouteViewModels, hashTagList, SelectedAction);
                    UpdateSelectedPOIs(MainViewModel, SelectedPOIs, hashTagList, SelectedAction);
                }
                else
                {
                    // Dispatch on the type name captured by the constructor. A
                    // SmartFolderItemViewModel instance is not handled here and falls through to
                    // the default case.
                    switch (EntityType.Name)
                    {
                        case "Track":
                            UpdateSelectedTracks(MainViewModel, SelectedTracks, hashTagList, SelectedAction);
                            break;
                        case "TrackViewModel":
                            UpdateSelectedTrackViewModels(MainViewModel, SelectedTrackViewModels, hashTagList, SelectedAction);
                            break;
                        case "Route":
                            UpdateSelectedRoutes(MainViewModel, SelectedRoutes, hashTagList, SelectedAction);
                            break;
                        case "RouteViewModel":
                            UpdateSelectedRouteViewModels(MainViewModel, SelectedRouteViewModels, hashTagList, SelectedAction);
                            break;
                        case "POI":
                            UpdateSelectedPOIs(MainViewModel, SelectedPOIs, hashTagList, SelectedAction);
                            break;
                        default:
                            // The general catch below shows this exception as an error message.
                            throw new NotSupportedException(EntityType.Name);
                    }
                }
                // Helpers that save item by item keep the items they saved before an exception,
                // even though CommitAction is then skipped.
                CommitAction();
            }
            catch (DbUpdateConcurrencyException concurrencyException)
            {
                // In order to make this method work, we need to implement a system that allows to remove tracks, routes and pois from the database. 
                // Until then, we simply reload the entry and will neglect the fact that it was removed.
                concurrencyException.Entries.Single().Reload();
                // Returning here skips CommitAction, but the finally block still restores the
                // cursor. Entries.Single() expects exactly one failed entry; any other count
                // throws InvalidOperationException from inside this catch, and that exception
                // leaves the method.
                return;
            }
            catch (Exception ex)
            {
                // The cursor is reset before the modal message so it is not shown under the wait
                // cursor. The finally block resets it again afterwards.
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageDialog.Show(Resources.Text_UpdatingThePOITypeFailed + ": " + ex.GetRootMessage());
            }
            finally
            {
                // Runs on every way out of the try, including the early return from the
                // concurrency catch.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        #endregion UpdateSelectedItemsCommand

        #region UpdateAllItemsCommand

        /// <summary>
        /// The <see cref="UpdateAllItemsCommand" /> command.
        /// </summary>
        private ICommand updateAllItemsCommand;

        /// <summary>
        /// Gets the UpdateAllItemsCommand command.
        /// </summary>
        public ICommand UpdateAllItemsCommand
        {
            get
            {
                // Same caching pattern as the selected-items command.
                return updateAllItemsCommand ?? (updateAllItemsCommand
                  = new CommandHandler(() => ExecuteUpdateAllItemsCommand(), () =>
                  {
                      // Unlike the selected-items predicate, this one ignores the selection lists
                      // and the all-types setting and looks only at the action and the checked
                      // tags.
                      if (SelectedAction == ActionEnum.Modify)
                      {
                          return true;
                      }
                      else if (SelectedAction == ActionEnum.Rename && HashTagSelectorViewModel.HashTagItems.Count(i => i.IsChecked) == 1 && !string.IsNullOrEmpty(HashtagNewName))
                      {
                          return true;
                      }
                      else if (SelectedAction == ActionEnum.Delete && HashTagSelectorViewModel.HashTagItems.Count(i => i.IsChecked) > 0)
                      {
                          return true;
                      }
                      // Also covers an action that is not one of the three ActionEnum members.
                      return false;
                  }));
            }
        }

        /// <summary>
        /// Method to invoke when the UpdateAllItemsCommand command is executed.
        /// </summary>
        private void ExecuteUpdateAllItemsCommand()
        {
            // Sequence: confirmation, wait cursor, tag parsing, helper dispatch, CommitAction; the
            // exception handling matches the selected-items command.
            try
            {
                // The confirmation comes before the wait cursor is set. Declining returns from the
                // try, and the finally block then only resets the cursor to the arrow it already
                // was.
                if (MessageBoxEx.Show(Resources.Text_SureUpdateAllItems, Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                // Same parsing step as in the selected-items command.
                List<string> hashTagList = HashTagSelectorViewModel.SelectedHashTags.ParseHashTags();
                // With the setting on, every track, route and POI in DB is changed, together with
                // MainViewModel's track and route view model collections.
                if (IsConsiderAllHashtagItemTypesEnabled)
                {
                    UpdateAllTracks(MainViewModel, hashTagList, SelectedAction);
                    UpdateAllTrackViewModels(MainViewModel, hashTagList, SelectedAction);
                    UpdateAllRoutes(MainViewModel, hashTagList, SelectedAction);
                    UpdateAllRouteViewModels(MainViewModel, hashTagList, SelectedAction);
                    UpdateAllPOIs(MainViewModel, hashTagList, SelectedAction);
                }
                else
                {
                    // Same name-based dispatch as in the selected-items command, including the
                    // NotSupportedException for SmartFolderItemViewModel.
                    switch (EntityType.Name)
                    {
                        case "Track":
                            UpdateAllTracks(MainViewModel, hashTagList, SelectedAction);
                            break;
                        case "TrackViewModel":
                            UpdateAllTrackViewModels(MainViewModel, hashTagList, SelectedAction);
                            break;
                        case "Route":
                            UpdateAllRoutes(MainViewModel, hashTagList, SelectedAction);
                            break;
                        case "RouteViewModel":
                            UpdateAllRouteViewModels(MainViewModel, hashTagList, SelectedAction);
                            break;
                        case "POI":
                            UpdateAllPOIs(MainViewModel, hashTagList, SelectedAction);
                            break;
                        default:
                            throw new NotSupportedException(EntityType.Name);
                    }
                }
                // Called only if every UpdateAll helper returned without throwing.
                CommitAction();
            }
            catch (DbUpdateConcurrencyException concurrencyException)
            {
                // In order to make this method work, we need to implement a system that allows to remove tracks, routes and pois from the database. 
                // Until then, we simply reload the entry and will neglect the fact that it was removed.
                concurrencyException.Entries.Single().Reload();
                // As in the selected-items command: CommitAction is skipped and the cursor is
                // still reset in finally.
                return;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageDialog.Show(Resources.Text_UpdatingThePOITypeFailed + ": " + ex.GetRootMessage());
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        #endregion UpdateAllItemsCommand

        #region UpdateSelectedItemsCommand
        /// <summary>
        /// Order of checks: first a null or empty list returns. Then an empty joined tag string
        /// clears HashTags to null on every track, whatever the action. Otherwise Modify overwrites
        /// the tags, while Rename and Delete pass each track's current value through HashtagHelper.
        /// Every change is persisted through mainViewModel.DB.
        /// </summary>
        private void UpdateSelectedTracks(MainViewModel mainViewModel, List<Track> tracks, List<string> hashTagList, ActionEnum action)
        {
            // The early return for null or empty input lets the all-types path call every helper
            // without checking which list is filled.
            if (tracks == null || !tracks.Any())
            {
                return;
            }
            // Joins the parsed list back into one string. It is tested for emptiness and, for
            // Modify, stored as is.
            string hashTagString = hashTagList.GetHashTagsString();
            // For example, with no tag checked the joined string is empty, so the tracks are
            // cleared even under Rename or Delete. One SaveChanges then covers the whole batch.
            if (string.IsNullOrEmpty(hashTagString))
            {
                tracks.ForEach(t => t.HashTags = null);
                mainViewModel.DB.SaveChanges();
            }
            else
            {
                if (action == ActionEnum.Modify)
                {
                    // Modify gives every selected track the same joined string and replaces
                    // whatever tags it had.
                    foreach (Track track in tracks)
                    {
                        track.HashTags = hashTagString;
                        // Saves after each track. If a later save throws, the tracks already saved
                        // keep their new tags.
                        mainViewModel.DB.SaveChanges();
                    }
                }
                else if (action == ActionEnum.Rename)
                {
                    foreach (Track track in tracks)
                    {
                        // Receives the track's stored string, the joined checked tags (CanExecute
                        // allows exactly one for Rename) and HashtagNewName. The result replaces
                        // the stored value.
                        track.HashTags = HashtagHelper.RenameHashtag(track.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                        mainViewModel.DB.SaveChanges();
                    }
                }
                else if (action == ActionEnum.Delete)
                {
                    foreach (Track track in tracks)
                    {
                        // Receives the track's stored string and the joined checked tags. The
                        // returned string is stored and saved at once.
                        track.HashTags = HashtagHelper.DeleteHashtags(track.HashTags, hashTagList.GetHashTagsString());
                        mainViewModel.DB.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Branches the same way as UpdateSelectedTracks but only assigns HashTags on the
        /// TrackViewModel objects; this method itself calls no SaveChanges.
        /// </summary>
        private void UpdateSelectedTrackViewModels(MainViewModel mainViewModel, List<TrackViewModel> tracks, List<string> hashTagList, ActionEnum action)
        {
            if (tracks == null || !tracks.Any())
            {
                return;
            }
            string hashTagString = hashTagList.GetHashTagsString();
            if (string.IsNullOrEmpty(hashTagString))
            {
                // An empty joined tag string clears every view model, whatever the action.
                tracks.ForEach(t => t.HashTags = null);
            }
            else
            {
                if (action == ActionEnum.Modify)
                {
                    foreach (TrackViewModel track in tracks)
                    {
                        track.HashTags = hashTagString;
                    }
                }
                else if (action == ActionEnum.Rename)
                {
                    foreach (TrackViewModel track in tracks)
                    {
                        track.HashTags = HashtagHelper.RenameHashtag(track.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                    }
                }
                else if (action == ActionEnum.Delete)
                {
                    foreach (TrackViewModel track in tracks)
                    {
                        track.HashTags = HashtagHelper.DeleteHashtags(track.HashTags, hashTagList.GetHashTagsString());
                    }
                }
            }
        }

        /// <summary>
        /// Same branching and per-item saving as UpdateSelectedTracks, applied to Route entities.
        /// </summary>
        private void UpdateSelectedRoutes(MainViewModel mainViewModel, List<Route> routes, List<string> hashTagList, ActionEnum action)
        {
            if (routes == null || !routes.Any())
            {
                return;
            }
            string hashTagString = hashTagList.GetHashTagsString();
            if (string.IsNullOrEmpty(hashTagString))
            {
                // An empty joined tag string clears every selected route, whatever the action, and
                // one SaveChanges covers the batch.
                routes.ForEach(t => t.HashTags = null);
                mainViewModel.DB.SaveChanges();
            }
            else
            {
                if (action == ActionEnum.Modify)
                {
                    foreach (Route route in routes)
                    {
                        route.HashTags = hashTagString;
                        // Each route is saved right after it is changed, so routes before a
                        // failing one keep their new tags.
                        mainViewModel.DB.SaveChanges();
                    }
                }
                else if (action == ActionEnum.Rename)
                {
                    foreach (Route route in routes)
                    {
                        route.HashTags = HashtagHelper.RenameHashtag(route.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                        mainViewModel.DB.SaveChanges();
                    }
                }
                else if (action == ActionEnum.Delete)
                {
                    foreach (Route route in routes)
                    {
                        route.HashTags = HashtagHelper.DeleteHashtags(route.HashTags, hashTagList.GetHashTagsString());
                        mainViewModel.DB.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Assigns HashTags on RouteViewModel objects. SaveChanges runs only in the clearing
        /// branch; the Modify, Rename and Delete branches call none.
        /// </summary>
        private void UpdateSelectedRouteViewModels(MainViewModel mainViewModel, List<RouteViewModel> routes, List<string> hashTagList, ActionEnum action)
        {
            if (routes == null || !routes.Any())
            {
                return;
            }
            string hashTagString = hashTagList.GetHashTagsString();
            if (string.IsNullOrEmpty(hashTagString))
            {
                // An empty joined tag string clears every route view model, whatever the action.
                routes.ForEach(t => t.HashTags = null);
                mainViewModel.DB.SaveChanges();
            }
            else
            {
                if (action == ActionEnum.Modify)
                {
                    foreach (RouteViewModel route in routes)
                    {
                        route.HashTags = hashTagString;
                    }
                }
                else if (action == ActionEnum.Rename)
                {
                    foreach (RouteViewModel route in routes)
                    {
                        route.HashTags = HashtagHelper.RenameHashtag(route.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                    }
                }
                else if (action == ActionEnum.Delete)
                {
                    foreach (RouteViewModel route in routes)
                    {
                        route.HashTags = HashtagHelper.DeleteHashtags(route.HashTags, hashTagList.GetHashTagsString());
                    }
                }
            }
        }

        /// <summary>
        /// The checks run in a different order from the track and route helpers: the action is
        /// tested first, and the empty-string test appears only under Modify. Rename and Delete
        /// therefore call HashtagHelper even when the joined string is empty. Every changed POI is
        /// saved and then refreshed on the map through Map.TryUpdatePOI.
        /// </summary>
        private void UpdateSelectedPOIs(MainViewModel mainViewModel, List<POI> pois, List<string> hashTagList, ActionEnum action)
        {
            if (pois == null || !pois.Any())
            {
                return;
            }
            string hashTagString = hashTagList.GetHashTagsString();
            if (action == ActionEnum.Modify)
            {
                // Example: Modify with no tag checked sets every POI's tags to null, saves once,
                // then refreshes each POI on the map.
                if (string.IsNullOrEmpty(hashTagString))
                {
                    pois.ForEach(t => t.HashTags = null);
                    mainViewModel.DB.SaveChanges();
                    // The map is refreshed only after the save, so it shows values that are
                    // already persisted.
                    foreach (POI poi in pois)
                    {
                        mainViewModel.Map.TryUpdatePOI(poi);
                    }
                }
                else
                {
                    foreach (POI poi in pois)
                    {
                        // Each POI is saved on its own before its map refresh; POIs handled before
                        // a failing save stay changed.
                        poi.HashTags = hashTagString;
                        mainViewModel.DB.SaveChanges();
                        mainViewModel.Map.TryUpdatePOI(poi);
                    }
                }
            }
            else if (action == ActionEnum.Rename)
            {
                foreach (POI poi in pois)
                {
                    // Rename and Delete follow the same save-then-refresh order per POI.
                    poi.HashTags = HashtagHelper.RenameHashtag(poi.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                    mainViewModel.DB.SaveChanges();
                    mainViewModel.Map.TryUpdatePOI(poi);
                }
            }
            else if (action == ActionEnum.Delete)
            {
                foreach (POI poi in pois)
                {
                    poi.HashTags = HashtagHelper.DeleteHashtags(poi.HashTags, hashTagList.GetHashTagsString());
                    mainViewModel.DB.SaveChanges();
                    mainViewModel.Map.TryUpdatePOI(poi);
                }
            }
        }

        /// <summary>
        /// Wraps the item's entity in a one-element list and routes it by ItemType to the entity
        /// helper for tracks, routes or POIs, so the same action and empty-string rules apply.
        /// Returns without effect for a null item or any other ItemType.
        /// </summary>
        private void UpdateSelectedSmartFolderItem(MainViewModel mainViewModel, SmartFolderItemViewModel item, List<string> hashTagList, ActionEnum action)
        {
            if (item == null)
            {
                return;
            }
            if (item.ItemType == GpxItemType.Track)
            {
                // The as cast yields null when Item is not a Track. The list then holds one null
                // element and is still non-empty.
                UpdateSelectedTracks(mainViewModel, new List<Track> { item.Item as Track }, hashTagList, action);
            }
            else if (item.ItemType == GpxItemType.Route)
            {
                UpdateSelectedRoutes(mainViewModel, new List<Route> { item.Item as Route }, hashTagList, action);
            }
            else if (item.ItemType == GpxItemType.POI)
            {
                UpdateSelectedPOIs(mainViewModel, new List<POI> { item.Item as POI }, hashTagList, action);
            }
        }
        #endregion UpdateSelectedItemsCommand

        #region UpdateAllItemsCommand
        /// <summary>
        /// Loads all tracks and changes them in memory, then saves once at the end. There is no
        /// empty-string clearing branch, so Modify with nothing checked stores whatever
        /// GetHashTagsString returns for an empty list.
        /// </summary>
        private void UpdateAllTracks(MainViewModel mainViewModel, List<string> hashTagList, ActionEnum action)
        {
            string hashTagString = hashTagList.GetHashTagsString();
            if (action == ActionEnum.Modify)
            {
                // ToList loads every track into memory before the loop starts.
                foreach (Track track in mainViewModel.DB.Tracks.ToList())
                {
                    track.HashTags = hashTagString;
                }
            }
            else if (action == ActionEnum.Rename)
            {
                foreach (Track track in mainViewModel.DB.Tracks.ToList())
                {
                    track.HashTags = HashtagHelper.RenameHashtag(track.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                }
            }
            else if (action == ActionEnum.Delete)
            {
                foreach (Track track in mainViewModel.DB.Tracks.ToList())
                {
                    track.HashTags = HashtagHelper.DeleteHashtags(track.HashTags, hashTagList.GetHashTagsString());
                }
            }
            // One SaveChanges for the whole batch, run whatever the action; with an action outside
            // the three members it saves without changes.
            mainViewModel.DB.SaveChanges();
        }

        /// <summary>
        /// Works on MainViewModel.Tracks, the in-memory view models, and calls no SaveChanges.
        /// </summary>
        private void UpdateAllTrackViewModels(MainViewModel mainViewModel, List<string> hashTagList, ActionEnum action)
        {
            string hashTagString = hashTagList.GetHashTagsString();
            if (action == ActionEnum.Modify)
            {
                foreach (TrackViewModel track in mainViewModel.Tracks)
                {
                    track.HashTags = hashTagString;
                }
            }
            else if (action == ActionEnum.Rename)
            {
                foreach (TrackViewModel track in mainViewModel.Tracks)
                {
                    track.HashTags = HashtagHelper.RenameHashtag(track.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                }
            }
            else if (action == ActionEnum.Delete)
            {
                foreach (TrackViewModel track in mainViewModel.Tracks)
                {
                    track.HashTags = HashtagHelper.DeleteHashtags(track.HashTags, hashTagList.GetHashTagsString());
                }
            }
        }

        /// <summary>
        /// Same flow as UpdateAllTracks for all routes in DB, with one save at the end.
        /// </summary>
        private void UpdateAllRoutes(MainViewModel mainViewModel, List<string> hashTagList, ActionEnum action)
        {
            string hashTagString = hashTagList.GetHashTagsString();
            if (action == ActionEnum.Modify)
            {
                foreach (Route route in mainViewModel.DB.Routes.ToList())
                {
                    route.HashTags = hashTagString;
                }
            }
            else if (action == ActionEnum.Rename)
            {
                foreach (Route route in mainViewModel.DB.Routes.ToList())
                {
                    route.HashTags = HashtagHelper.RenameHashtag(route.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                }
            }
            else if (action == ActionEnum.Delete)
            {
                foreach (Route route in mainViewModel.DB.Routes.ToList())
                {
                    route.HashTags = HashtagHelper.DeleteHashtags(route.HashTags, hashTagList.GetHashTagsString());
                }
            }
            mainViewModel.DB.SaveChanges();
        }

        /// <summary>
        /// Works on MainViewModel.Routes view models and calls no SaveChanges.
        /// </summary>
        private void UpdateAllRouteViewModels(MainViewModel mainViewModel, List<string> hashTagList, ActionEnum action)
        {
            string hashTagString = hashTagList.GetHashTagsString();
            if (action == ActionEnum.Modify)
            {
                foreach (RouteViewModel route in mainViewModel.Routes)
                {
                    route.HashTags = hashTagString;
                }
            }
            else if (action == ActionEnum.Rename)
            {
                foreach (RouteViewModel route in mainViewModel.Routes)
                {
                    route.HashTags = HashtagHelper.RenameHashtag(route.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                }
            }
            else if (action == ActionEnum.Delete)
            {
                foreach (RouteViewModel route in mainViewModel.Routes)
                {
                    route.HashTags = HashtagHelper.DeleteHashtags(route.HashTags, hashTagList.GetHashTagsString());
                }
            }
        }

        /// <summary>
        /// Changes every POI in DB and refreshes each one on the map as it is changed. A single
        /// SaveChanges runs after the loop.
        /// </summary>
        private void UpdateAllPOIs(MainViewModel mainViewModel, List<string> hashTagList, ActionEnum action)
        {
            string hashTagString = hashTagList.GetHashTagsString();
            if (action == ActionEnum.Modify)
            {
                foreach (POI poi in MainViewModel.DB.POIs.ToList())
                {
                    poi.HashTags = hashTagString;
                    // The map refresh comes before the single SaveChanges below, so the map
                    // already shows the new tags while they are saved.
                    mainViewModel.Map.TryUpdatePOI(poi);
                }
            }
            else if (action == ActionEnum.Rename)
            {
                foreach (POI poi in MainViewModel.DB.POIs.ToList())
                {
                    poi.HashTags = HashtagHelper.RenameHashtag(poi.HashTags, hashTagList.GetHashTagsString(), HashtagNewName);
                    mainViewModel.Map.TryUpdatePOI(poi);
                }
            }
            else if (action == ActionEnum.Delete)
            {
                foreach (POI poi in MainViewModel.DB.POIs.ToList())
                {
                    poi.HashTags = HashtagHelper.DeleteHashtags(poi.HashTags, hashTagList.GetHashTagsString());
                    mainViewModel.Map.TryUpdatePOI(poi);
                }
            }
            // If this save throws, the command's catch handlers take over and CommitAction is not
            // called.
            mainViewModel.DB.SaveChanges();
        }
        #endregion UpdateAllItemsCommand

        #region CloseCommand

        /// <summary>
        /// The <see cref="CloseCommand" /> command.
        /// </summary>
        private ICommand closeCommand;

        /// <summary>
        /// Gets the CloseCommand command.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // The parameter form of CommandHandler passes the command argument through a cast
                // to CancelEventArgs. A non-null argument of another type throws
                // InvalidCastException; a null argument passes through as null. CanExecute is
                // always true.
                return closeCommand ?? (closeCommand
                  = new CommandHandler(args => ExecuteCloseCommand((CancelEventArgs)args),
                  () => true));
            }
        }

        /// <summary>
        /// Method to invoke when the CloseCommand command is executed.
        /// </summary>
        public void ExecuteCloseCommand(CancelEventArgs args)
        {
            // Detaches the selector's event handlers. Reading the property here creates a selector
            // first if none exists yet.
            HashTagSelectorViewModel.UnRegisterEvents();
        }
        #endregion CloseCommand

        #region UpdateSmartFolderItemCommand

        /// <summary>
        /// The <see cref="UpdateSmartFolderItemCommand" /> command.
        /// </summary>
        private ICommand updateSmartFolderItemCommand;

        /// <summary>
        /// Gets the UpdateSmartFolderItemCommand command.
        /// </summary>
        public ICommand UpdateSmartFolderItemCommand
        {
            get
            {
                // Same caching pattern. This command updates only the single selected smart folder
                // item.
                return updateSmartFolderItemCommand ?? (updateSmartFolderItemCommand
                  = new CommandHandler(() => ExecuteUpdateSmartFolderItemCommand(),
                  () =>
                  {
                      // Needs only a selected item; the tag and name rules for each action match
                      // the other predicates.
                      if (HasSelectedSmartFolderItem)
                      {
                          if (SelectedAction == ActionEnum.Modify)
                          {
                              return true;
                          }
                          else if (SelectedAction == ActionEnum.Rename && HashTagSelectorViewModel.HashTagItems.Count(i => i.IsChecked) == 1 && !string.IsNullOrEmpty(HashtagNewName))
                          {
                              return true;
                          }
                          else if (SelectedAction == ActionEnum.Delete && HashTagSelectorViewModel.HashTagItems.Count(i => i.IsChecked) > 0)
                          {
                              return true;
                          }
                      }
                      return false;
                  }));
            }
        }


        /// <summary>
        /// Method to invoke when the UpdateSmartFolderItemCommand command is executed.
        /// </summary>
        private void ExecuteUpdateSmartFolderItemCommand()
        {
            // Same cursor, catch and finally handling as the other update commands, with one
            // helper call on the selected item.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                List<string> hashTagList = HashTagSelectorViewModel.SelectedHashTags.ParseHashTags();
                // Only the smart folder constructor sets this EntityType. An instance built by any
                // other constructor ends in NotSupportedException, which is shown as an error
                // message.
                if (EntityType.Name == "SmartFolderItemViewModel")
                {
                    UpdateSelectedSmartFolderItem(MainViewModel, SelectedSmartFolderItem, hashTagList, SelectedAction);
                }
                else
                {
                    throw new NotSupportedException(EntityType.Name);
                }
                // Called only after the item's helper returned without throwing.
                CommitAction();
            }
            catch (DbUpdateConcurrencyException concurrencyException)
            {
                // In order to make this method work, we need to implement a system that allows to remove tracks, routes and pois from the database. 
                // Until then, we simply reload the entry and will neglect the fact that it was removed.
                concurrencyException.Entries.Single().Reload();
                return;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageDialog.Show(Resources.Text_UpdatingThePOITypeFailed + ": " + ex.GetRootMessage());
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        #endregion UpdateSmartFolderItemCommand

        #region UpdateSmartFolderItemsCommand

        /// <summary>
        /// The <see cref="UpdateSmartFolderItemsCommand" /> command.
        /// </summary>
        private ICommand updateSmartFolderItemsCommand;

        /// <summary>
        /// Gets the UpdateSmartFolderItemsCommand command.
        /// </summary>
        public ICommand UpdateSmartFolderItemsCommand
        {
            get
            {
                // Same caching pattern. This command updates every folder item of the selected
                // item's type.
                return updateSmartFolderItemsCommand ?? (updateSmartFolderItemsCommand
                  = new CommandHandler(() => ExecuteUpdateSmartFolderItemsCommand(),
                  () =>
                  {
                      // Requires both a selected item and a folder with at least one item.
                      if (HasSelectedSmartFolderItem && HasSmartFolderItems)
                      {
                          if (SelectedAction == ActionEnum.Modify)
                          {
                              return true;
                          }
                          else if (SelectedAction == ActionEnum.Rename && HashTagSelectorViewModel.HashTagItems.Count(i => i.IsChecked) == 1 && !string.IsNullOrEmpty(HashtagNewName))
                          {
                              return true;
                          }
                          else if (SelectedAction == ActionEnum.Delete && HashTagSelectorViewModel.HashTagItems.Count(i => i.IsChecked) > 0)
                          {
                              return true;
                          }
                      }
                      return false;
                  }));
            }
        }

        /// <summary>
        /// Method to invoke when the UpdateSmartFolderItemsCommand command is executed.
        /// </summary>
        private void ExecuteUpdateSmartFolderItemsCommand()
        {
            // Null check and confirmation come before the wait cursor. Both early returns still
            // pass through finally.
            try
            {
                // Also guards the ItemType read in the switch below.
                if (SelectedSmartFolderItem == null)
                {
                    return;
                }
                if (MessageBoxEx.Show(Resources.Text_SureUpdateAllItems, Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                List<string> hashTagList = HashTagSelectorViewModel.SelectedHashTags.ParseHashTags();
                // The selected item's type picks which folder items are updated. Example: a folder
                // with 2 tracks, 1 route and 4 POIs and a route selected updates only that one
                // route. These helpers take no action argument and always overwrite the tags with
                // the joined string.
                switch (SelectedSmartFolderItem.ItemType)
                {
                    case GpxItemType.Track:
                        // Only folder items flagged IsTrack are passed on, even when the folder
                        // mixes types.
                        UpdateTracks(MainViewModel, SelectedSmartFolder.Items.Where(i => i.IsTrack).ToList(), hashTagList);
                        break;
                    case GpxItemType.Route:
                        UpdateRoutes(MainViewModel, SelectedSmartFolder.Items.Where(i => i.IsRoute).ToList(), hashTagList);
                        break;
                    case GpxItemType.POI:
                        UpdatePOIs(MainViewModel, SelectedSmartFolder.Items.Where(i => i.IsPOI).ToList(), hashTagList);
                        break;
                    default:
                        // Reached for any other GpxItemType value. The message carries
                        // EntityType.Name, which is "SmartFolderItemViewModel" in this mode.
                        throw new NotSupportedException(EntityType.Name);
                }
                // Reached only if the chosen helper finished without throwing.
                CommitAction();
            }
            catch (DbUpdateConcurrencyException concurrencyException)
            {
                // In order to make this method work, we need to implement a system that allows to remove tracks, routes and pois from the database. 
                // Until then, we simply reload the entry and will neglect the fact that it was removed.
                concurrencyException.Entries.Single().Reload();
                return;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                // Uses a smart-folder error resource, unlike the other update commands.
                MessageDialog.Show(Resources.Error_UpdatingTheSmartFolderItemsFailed + ": " + ex.GetRootMessage());
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Looks each ID up in DB.Tracks with its own query, overwrites the tags of each track it
        /// finds and skips IDs without a match. One SaveChanges runs at the end even if nothing
        /// matched.
        /// </summary>
        private void UpdateTracks(MainViewModel mainViewModel, List<SmartFolderItemViewModel> tracks, List<string> hashTagList)
        {
            string hashTagString = hashTagList.GetHashTagsString();
            // The IDs are copied into a list before any lookup runs.
            foreach (int trackId in tracks.Select(i => i.ID).ToList())
            {
                var track = this.MainViewModel.DB.Tracks.FirstOrDefault(t => t.Id == trackId);
                if (track != null)
                {
                    track.HashTags = hashTagString;
                }
            }
            this.MainViewModel.DB.SaveChanges();
        }

        /// <summary>
        /// Same per-ID lookup and single save as UpdateTracks, applied to DB.Routes.
        /// </summary>
        private void UpdateRoutes(MainViewModel mainViewModel, List<SmartFolderItemViewModel> routes, List<string> hashTagList)
        {
            string hashTagString = hashTagList.GetHashTagsString();
            foreach (int routeId in routes.Select(i => i.ID).ToList())
            {
                // FirstOrDefault returns null for an ID that is no longer in the table, and the
                // null check below skips it.
                var route = this.MainViewModel.DB.Routes.FirstOrDefault(t => t.Id == routeId);
                if (route != null)
                {
                    route.HashTags = hashTagString;
                }
            }
            this.MainViewModel.DB.SaveChanges();
        }

        /// <summary>
        /// Fetches all matching POIs in one query through Contains on the ID list, overwrites their
        /// tags and saves once. The map is not refreshed here.
        /// </summary>
        private void UpdatePOIs(MainViewModel mainViewModel, List<SmartFolderItemViewModel> pois, List<string> hashTagList)
        {

            string hashTagString = hashTagList.GetHashTagsString();
            var idList = pois.Select(i => i.ID).ToList();
            // With no IDs, both the query and SaveChanges are skipped.
            if (idList.Any())
            {
                foreach (POI poi in this.MainViewModel.DB.POIs.Where(p => idList.Contains(p.Id)).ToList())
                {
                    poi.HashTags = hashTagString;
                }
                this.MainViewModel.DB.SaveChanges();
            }
        }
        #endregion UpdateSmartFolderItemsCommand

        /// <summary>
        /// Initializes a new instance of the <see cref="HashTagsManageViewModel" /> class.
        /// </summary>
        public HashTagsManageViewModel(MainViewModel mainViewModel, List<Track> selectedTracks)
        {
            // Must come first: the HashTagSelectorViewModel getter read below creates the selector
            // with this value.
            this.MainViewModel = mainViewModel;
            SelectedTracks = selectedTracks;
            EntityType = typeof(Track);
            // The tag list is loaded first, then SelectHashTags checks the tags carried by the
            // passed tracks.
            HashTagSelectorViewModel.ReadHashTags();
            HashTagSelectorViewModel.SelectHashTags(selectedTracks);
            // Example: 1 track gives "1 " plus Text_Track, and 3 give "3 " plus Text_Tracks. A
            // null list gives a null count, which is not equal to 1, so the plural is chosen;
            // string.Format prints null as empty, giving a leading space before the word.
            string infoSelectedText = selectedTracks?.Count() == 1 ? Resources.Text_Track : Resources.Text_Tracks;
            InfoTextUpdateSelected = string.Format("{0} {1}", selectedTracks?.Count(), infoSelectedText);
            // Counts DB.Tracks twice, once to pick singular or plural and once for the number
            // shown.
            string infoAllText = MainViewModel.DB.Tracks.Count() == 1 ? Resources.Text_Track : Resources.Text_Tracks;
            InfoTextUpdateAll = string.Format("{0} {1}", MainViewModel.DB.Tracks.Count(), infoAllText);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HashTagsManageViewModel" /> class.
        /// </summary>
        public HashTagsManageViewModel(MainViewModel mainViewModel, List<TrackViewModel> selectedTrackViewModels)
        {
            // Same steps as the Track constructor, but the totals come from the in-memory
            // MainViewModel.Tracks collection.
            this.MainViewModel = mainViewModel;
            SelectedTrackViewModels = selectedTrackViewModels;
            EntityType = typeof(TrackViewModel);
            HashTagSelectorViewModel.ReadHashTags();
            HashTagSelectorViewModel.SelectHashTags(selectedTrackViewModels);
            string infoSelectedText = selectedTrackViewModels?.Count() == 1 ? Resources.Text_Track : Resources.Text_Tracks;
            InfoTextUpdateSelected = string.Format("{0} {1}", selectedTrackViewModels?.Count(), infoSelectedText);
            // Example: 1 view model in MainViewModel.Tracks gives singular text; 0 or 2 give
            // plural.
            string infoAllText = MainViewModel.Tracks.Count() == 1 ? Resources.Text_Track : Resources.Text_Tracks;
            InfoTextUpdateAll = string.Format("{0} {1}", MainViewModel.Tracks.Count(), infoAllText);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HashTagsManageViewModel" /> class.
        /// </summary>
        public HashTagsManageViewModel(MainViewModel mainViewModel, List<Route> selectedRoutes)
        {
            // Same steps as the Track constructor, applied to Route entities and the DB.Routes
            // table.
            this.MainViewModel = mainViewModel;
            SelectedRoutes = selectedRoutes;
            EntityType = typeof(Route);
            HashTagSelectorViewModel.ReadHashTags();
            HashTagSelectorViewModel.SelectHashTags(selectedRoutes);
            string infoSelectedText = selectedRoutes?.Count() == 1 ? Resources.Text_Route : Resources.Text_Routes;
            InfoTextUpdateSelected = string.Format("{0} {1}", selectedRoutes?.Count(), infoSelectedText);
            string infoAllText = MainViewModel.DB.Routes.Count() == 1 ? Resources.Text_Route : Resources.Text_Routes;
            InfoTextUpdateAll = string.Format("{0} {1}", MainViewModel.DB.Routes.Count(), infoAllText);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HashTagsManageViewModel" /> class.
        /// </summary>
        public HashTagsManageViewModel(MainViewModel mainViewModel, List<RouteViewModel> selectedRouteViewModels)
        {
            // Route view model variant: the totals come from MainViewModel.Routes instead of the
            // database.
            this.MainViewModel = mainViewModel;
            SelectedRouteViewModels = selectedRouteViewModels;
            EntityType = typeof(RouteViewModel);
            HashTagSelectorViewModel.ReadHashTags();
            HashTagSelectorViewModel.SelectHashTags(selectedRouteViewModels);
            string infoSelectedText = selectedRouteViewModels?.Count() == 1 ? Resources.Text_Route : Resources.Text_Routes;
            InfoTextUpdateSelected = string.Format("{0} {1}", selectedRouteViewModels?.Count(), infoSelectedText);
            string infoAllText = MainViewModel.Routes.Count() == 1 ? Resources.Text_Route : Resources.Text_Routes;
            InfoTextUpdateAll = string.Format("{0} {1}", MainViewModel.Routes.Count(), infoAllText);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HashTagsManageViewModel" /> class.
        /// </summary>
        public HashTagsManageViewModel(MainViewModel mainViewModel, List<POI> selectedPOIs)
        {
            // POI variant: the plural text comes from Label_POIs and the total from DB.POIs.
            this.MainViewModel = mainViewModel;
            SelectedPOIs = selectedPOIs;
            EntityType = typeof(POI);
            HashTagSelectorViewModel.ReadHashTags();
            HashTagSelectorViewModel.SelectHashTags(selectedPOIs);
            string infoSelectedText = selectedPOIs?.Count() == 1 ? Resources.Text_POI : Resources.Label_POIs;
            InfoTextUpdateSelected = string.Format("{0} {1}", selectedPOIs?.Count(), infoSelectedText);
            string infoAllText = MainViewModel.DB.POIs.Count() == 1 ? Resources.Text_POI : Resources.Label_POIs;
            InfoTextUpdateAll = string.Format("{0} {1}", MainViewModel.DB.POIs.Count(), infoAllText);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HashTagsManageViewModel" /> class
        /// to edit one or several items of a smart folder hashtags.
        /// </summary>
        public HashTagsManageViewModel(MainViewModel mainViewModel, SmartFolderViewModel smartFolder, SmartFolderItemViewModel item)
        {
            // Smart folder variant: the Selected* lists stay null, so their Has* flags are false
            // and only the smart-folder commands can become enabled.
            this.MainViewModel = mainViewModel;
            SelectedSmartFolder = smartFolder;
            SelectedSmartFolderItem = item;
            IsSmartFolderMode = true;
            EntityType = typeof(SmartFolderItemViewModel);
            HashTagSelectorViewModel.ReadHashTags();
            HashTagSelectorViewModel.SelectHashTags(item);
            // Counts the folder items that share the selected item's type. Example: a folder of 5
            // items with 3 tracks and a track selected gives 3.
            int itemCount = smartFolder.Items.Count(i => i.ItemType == item.ItemType);
            // An enum in string interpolation prints its member name, for example "Track".
            InfoTextUpdateAll = $"{Resources.Text_Elements}: {itemCount} - {Resources.Text_Type}: {item.ItemType}";
            // Reads item.Item.Name, so the item must carry a non-null Item here.
            InfoTextUpdateSelected = $"{item.Item.Name} - {item.ItemType}";
        }

        /// <summary>
        /// Modify replaces the stored tags with the checked set. Rename passes the one checked tag
        /// and HashtagNewName to HashtagHelper.RenameHashtag. Delete passes the checked tags to
        /// HashtagHelper.DeleteHashtags. The smart-folder-wide helpers ignore this value.
        /// </summary>
        public enum ActionEnum
        {
            Modify,
            Rename,
            Delete
        }
    }
}
