using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;
using Avalonia;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using MetadataExtractor;
using Mapsui;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using NetTopologySuite.Geometries;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Models;
using DorsaTia.App.Services;
using DorsaTia.Core.Export;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;
using Misc = DorsaTia.Core.Services;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;
namespace DorsaTia.App.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {

        // ==========================================
        // ?? NAVIGATION: folds at the window bottom
        // ==========================================

        /// <summary>
        /// 1. Determines whether the bottom panel should be visible.
        /// Shown when a bottom toggle is active or the archive is placed under the map.
        /// </summary>
        public bool IsBottomPanelVisible
        {
            get
            {
                return IsDatabaseViewActive
                    || IsSmartFoldersViewActive
                    || IsCacheExplorerViewActive
                    || IsInspectorViewActive
                    || Archive?.IstUnterDerKarte == true;
            }
        }

        /// <summary>
        /// Keep the shell aware of where the shared archive is placed.
        /// </summary>
        private void BeobachteArchivPlatz()
        {
            // With no archive at this point, no handler is attached, and later changes of its
            // place are not followed.
            if (Archive == null) return;
            Archive.PlatzGewechselt += platz =>
            {
                // Leaving the area under the map clears nothing; only moving into it closes the
                // bottom toggles.
                if (ArchivPlatzRegel.BelegtDenBereichUnterDerKarte(platz))
                {
                    // The archive now lives under the map. No bottom toggle may stay open,
                    // otherwise the bottom panel would show a second view of the same area.
                    IsDatabaseViewActive = false;
                    IsSmartFoldersViewActive = false;
                    IsCacheExplorerViewActive = false;
                    IsInspectorViewActive = false;
                }
                // The two height limits depend on IsBottomPanelVisible, so they are raised along
                // with it whenever the archive moves.
                OnPropertyChanged(nameof(IsBottomPanelVisible));
                OnPropertyChanged(nameof(BottomPanelMinHeight));
                OnPropertyChanged(nameof(BottomPanelMaxHeight));
            };
        }

        /// <summary>
        /// Opening a bottom panel while the archive occupies the bottom area would
        /// show two views there. The archive therefore returns to the left column
        /// before a bottom panel is opened.
        /// </summary>
        private void ArchivAusDemBodenbereichRaeumen()
        {
            // The archive is moved out before a toggle flag is set, so the bottom area never holds
            // the archive and a toggle view at once.
            if (Archive?.IstUnterDerKarte == true)
                Archive.InDieLinkeSpalteCommand.Execute(null);
        }

        /// <summary>
        /// 2. Folds out completely at 0 height when hidden
        /// </summary>
        public double BottomPanelMinHeight => IsBottomPanelVisible ? 120 : 0;

        /// <summary>
        /// 3. Folds the panel open at full size when visible
        /// </summary>
        public double BottomPanelMaxHeight => IsBottomPanelVisible ? 2400 : 0;

        // ==========================================
        // ?? COMMANDS FOR THE TOGGLE BUTTONS
        // ==========================================

        [RelayCommand]
        public void ShowDatabaseView()
        {
            // The other three toggles are cleared before this one is set, so only one panel below
            // the map is open at a time.
            ArchivAusDemBodenbereichRaeumen();
            // Only one area below the map stands open at any time.
            IsSmartFoldersViewActive = false;
            IsCacheExplorerViewActive = false;
            IsInspectorViewActive = false;
            IsDatabaseViewActive = true;
            DatabaseVm?.OnShown();
        }

        [RelayCommand]
        public void HideDatabaseView()
        {
            IsDatabaseViewActive = false;
        }

        /// <summary>
        /// Toggle: shows or hides the database view if the button is pressed.
        /// </summary>
        [RelayCommand]
        public void ToggleDatabaseView()
        {
            // The toggle goes through Show and Hide, so the archive move and OnShown callback
            // happen here too.
            if (IsDatabaseViewActive) HideDatabaseView();
            else ShowDatabaseView();
        }

        /// <summary>
        /// Starts a location search in the database at the last clicked map position.
        /// </summary>
        [RelayCommand(CanExecute = nameof(KannOrtInDatenbankSuchen))]
        private void SearchLocationInDatabase()
        {
            // The CanExecute state can be stale, so a missing click position or database view
            // model ends the command quietly.
            if (LastClickedMapLocation == null || DatabaseVm == null)
                return;

            DatabaseVm.StartLocationSearch(LastClickedMapLocation);
        }

        /// <summary>
        /// The location search is available only while the database panel is open
        /// and quick routing is not active.
        /// </summary>
        private bool KannOrtInDatenbankSuchen => IsDatabaseViewActive && !QuickRouting.IsActive;

        [RelayCommand]
        public void ShowSmartFoldersView()
        {
            ArchivAusDemBodenbereichRaeumen();
            IsDatabaseViewActive = false;
            IsCacheExplorerViewActive = false;
            IsInspectorViewActive = false;
            IsSmartFoldersViewActive = true;
            SmartFoldersVm?.OnShown();
        }

        [RelayCommand]
        public void HideSmartFoldersView()
        {
            IsSmartFoldersViewActive = false;
        }

        [RelayCommand]
        public void ToggleSmartFoldersView()
        {
            if (IsSmartFoldersViewActive) HideSmartFoldersView();
            else ShowSmartFoldersView();
        }

        // Cache explorer toggle (bottom panel, shared with the smart folder and database views).
        [RelayCommand]
        public void ShowCacheExplorerView()
        {
            ArchivAusDemBodenbereichRaeumen();
            IsDatabaseViewActive = false;
            IsSmartFoldersViewActive = false;
            IsInspectorViewActive = false;
            IsCacheExplorerViewActive = true;
            CacheExplorerVm?.OnShown();
        }

        [RelayCommand]
        public void HideCacheExplorerView()
        {
            IsCacheExplorerViewActive = false;
        }

        [RelayCommand]
        public void ToggleCacheExplorerView()
        {
            if (IsCacheExplorerViewActive) HideCacheExplorerView();
            else ShowCacheExplorerView();
        }

        /// <summary>
        /// Closes all lower panels at once (e.g., command palette action).
        /// </summary>
        [RelayCommand]
        public void HideBottomPanel()
        {
            IsDatabaseViewActive = false;
            IsSmartFoldersViewActive = false;
            IsCacheExplorerViewActive = false;
            IsInspectorViewActive = false;
        }

        // ==========================================
        // ?? POI ON THE MAP
        // ==========================================

        /// <summary>
        /// Showing and hiding POIs is available only for advanced users and never while
        /// quick routing is active.
        /// </summary>
        private bool KannPoisAnzeigen => Fortgeschritten && HasPoisOnMap && !ArePoisVisibleOnMap && !QuickRouting.IsActive;
        private bool KannPoisVerbergen => Fortgeschritten && HasPoisOnMap && ArePoisVisibleOnMap && !QuickRouting.IsActive;
        /// <summary>
        /// Removal does not depend on the advanced profile, unlike showing and hiding, but it needs
        /// the POIs to be visible at the moment.
        /// </summary>
        private bool KannPoisEntfernen => HasPoisOnMap && ArePoisVisibleOnMap && !QuickRouting.IsActive;

        /// <summary>
        /// 1. Makes the POIs of the current archive entry visible on the map again.
        /// </summary>
        [RelayCommand(CanExecute = nameof(KannPoisAnzeigen))]
        public void ShowPoisOnMap() => ArePoisVisibleOnMap = true;

        /// <summary>
        /// 2. Hides the POIs from the map, but keeps them in memory.
        /// </summary>
        [RelayCommand(CanExecute = nameof(KannPoisVerbergen))]
        public void HidePoisOnMap() => ArePoisVisibleOnMap = false;

        /// <summary>
        /// 3. Removes the POIs of the loaded dataset from the map (start, end, and points).
        /// </summary>
        [RelayCommand(CanExecute = nameof(KannPoisEntfernen))]
        public void RemoveAllPoisFromMap() => ClearPoisOnMap();

        /// <summary>
        /// Flips the display of the POIs on the map (e.g., on keyboard shortcut).
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasPoisOnMap))]
        public void TogglePoisOnMap() => ArePoisVisibleOnMap = !ArePoisVisibleOnMap;

        /// <summary>
        /// Switches the POI layers to the standard symbols and hides the names beside them.
        /// </summary>
        [RelayCommand]
        public void UseStandardPoiIcons()
        {
            UseSmallPoiIcons = false;
            // Names are hidden in both icon modes; when no POI layer exists, only the icon size
            // flag changes.
            if (PoiLive != null) PoiLive.ShowNames = false;
        }

        /// <summary>
        /// Switches the POI layers to small symbols; the names stay hidden because a
        /// small symbol leaves no room for a label.
        /// </summary>
        [RelayCommand]
        public void SelectSmallPoiIcons()
        {
            UseSmallPoiIcons = true;
            if (PoiLive != null) PoiLive.ShowNames = false;
        }

        // ==========================================
        // DETACHING/DOCKING THE EDITOR
        // ==========================================

        /// <summary>
        /// Shows whether the editor (Track or Route) stands detached in its own window.
        /// </summary>
        public bool IsEditorUndocked
        {
            get => _isEditorUndocked;
            set
            {
                // Only a real change raises the dependent notifications and refreshes the undock
                // command.
                if (_isEditorUndocked == value) return;
                _isEditorUndocked = value;

                // Each of these values is derived from the undocked state, so all are raised when
                // it changes.
                OnPropertyChanged(nameof(IsEditorUndocked));
                OnPropertyChanged(nameof(IsEditorOpeningAllowed));
                OnPropertyChanged(nameof(CanEditCurrentItem));
                OnPropertyChanged(nameof(IsEmbeddedEditorVisible));
                OnPropertyChanged(nameof(EditorColumnMinWidth));
                OnPropertyChanged(nameof(EditorColumnMaxWidth));
                OnPropertyChanged(nameof(RightAreaMinWidth));

                MeldeAbdockFreigabe();
            }
        }

        /// <summary>
        /// Expresses whether the editor is allowed to be opened.
        /// The decision is made by the rules module <see cref="EditorDockingRules"/>.
        /// </summary>
        public bool IsEditorOpeningAllowed => EditorDockingRules.CanOpenEditor(IsEditorUndocked);

        /// <summary>
        /// Editing an existing item is only allowed when such an item exists
        /// (<see cref="CurrentItem"/> is otherwise null) and opening the editor is allowed.
        /// </summary>
        public bool CanEditCurrentItem => CurrentItem != null && IsEditorOpeningAllowed;

        /// <summary>
        /// True if the embedded editor panel (right column) of the main window should be
        /// shown – only while it is not detached into its own window.
        /// </summary>
        public bool IsEmbeddedEditorVisible => EditorDockingRules.IsEmbeddedEditorVisible(IsEditorOpen, IsEditorUndocked);

        /// <summary>
        /// True if the "undock editor" button may be clicked: an editor is visible and
        /// not yet detached.
        /// </summary>
        public bool IsUndockEditorAvailable => EditorDockingRules.CanUndock(IsTrackEditorVisible, IsRouteEditorVisible, IsEditorUndocked);

        /// <summary>
        /// Requests the detaching of the editor into its own window. The shell subscribes
        /// to this event and opens the window.
        /// </summary>
        public event Action EditorAbdockenAngefordert;

        /// <summary>
        /// Requests closing the detached editor window from outside; the window subscribes
        /// to this event and closes itself.
        /// </summary>
        public event Action AbgedocktenEditorSchliessenAngefordert;

        [RelayCommand(CanExecute = nameof(IsUndockEditorAvailable))]
        private void UnDockEditor()
        {
            // Defense in depth: the command may also be executed directly without
            // checking CanExecute.
            if (!IsUndockEditorAvailable)
                return;

            // Without a listener the state is flipped here; with one, the listener opens the
            // window and sets the state itself.
            if (EditorAbdockenAngefordert == null)
                // No listening window attached (e.g. test without view): at least
                // flip the state, so the VM remains usable outside of the UI shell.
                IsEditorUndocked = true;
            else
                EditorAbdockenAngefordert();
        }

        /// <summary>
        /// Reports that the detached editor window was closed. Closes the editor; if the
        /// editor was not detached, the call does nothing.
        /// </summary>
        public void AbgedocktesEditorFensterGeschlossen()
        {
            // Closing a window that was not undocked does nothing, so an extra close report cannot
            // close a docked editor.
            if (!IsEditorUndocked)
                return;

            // The editor is closed before the state is reset, so the embedded panel does not show
            // briefly with the old content.
            CloseEditorCore();
            IsEditorUndocked = false;
        }

        /// <summary>
        /// Adjusts the detached editor to the current item: follows the item, or closes
        /// the editor if no matching editor should be open.
        /// </summary>
        private void AbgedocktenEditorNachfuehren()
        {
            RouteItemViewModel item = CurrentItem;
            AbgedockterEditor zweig = EditorDockingRules.WaehleAbgedocktenEditor(
                isTrackValid: item?.SourceTrack != null,
                isRouteValid: item?.SourceRoute != null,
                routenListeZuletztFokussiert: RoutesList.SelectedItem != null);

            // On the close branch an open editor is closed; when it is already closed only the
            // visibility is raised, so the shell still hears of the change.
            if (zweig == AbgedockterEditor.Keiner)
            {
                if (IsEditorOpen)
                    CloseEditorCore();
                else
                    MeldeEditorSichtbarkeit();
                return;
            }

            // The same item instance already loaded only raises visibility; any other item, or a
            // closed editor, loads the content again.
            if (IsEditorOpen && ReferenceEquals(item, _editorLoadedItem))
                MeldeEditorSichtbarkeit();
            else
                LadeEditorInhalt();
        }

        /// <summary>
        /// Signals the shell that the visibility of the track and route editors may have
        /// changed, also for transitions that happen only in the view model.
        /// </summary>
        private void MeldeEditorSichtbarkeit()
        {
            OnPropertyChanged(nameof(IsTrackEditorVisible));
            OnPropertyChanged(nameof(IsRouteEditorVisible));
        }

        /// <summary>
        /// Signals that the availability of undocking has changed and refreshes the
        /// CanExecute state of the "undock editor" command.
        /// </summary>
        private void MeldeAbdockFreigabe()
        {
            OnPropertyChanged(nameof(IsUndockEditorAvailable));
            // The command's CanExecute is not tied to a property change, so it is refreshed by
            // hand alongside the property.
            UnDockEditorCommand.NotifyCanExecuteChanged();
        }

        private void EditorAbdockenMelden(string name)
        {
            // Only these names matter for undocking; other property names are ignored.
            switch (name)
            {
                case nameof(IsTrackEditorVisible):
                case nameof(IsRouteEditorVisible):
                    MeldeAbdockFreigabe();
                    break;
                case nameof(CurrentItem):
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanEditCurrentItem)));
                    break;
                case nameof(IsEditorOpen):
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEmbeddedEditorVisible)));
                    MeldeAbdockFreigabe();
                    break;
            }
        }

        // ==========================================
        // ALLOW ALL ROUTES EXPORT
        // ==========================================

        /// <summary>
        /// True if the expert user profile is active.
        /// </summary>
        private static bool ExperteProfil => DorsaTia.App.Services.UserProfileService.Instance
            .IsEnabled(DorsaTia.App.Services.UserProfileMode.Expert);

        /// <summary>
        /// Availability of the "export all routes" action.
        /// </summary>
        public bool KannAlleRoutenExportieren => ExportStapelRegeln.KannAlleRoutenExportieren(
            fortgeschritten: Fortgeschritten,
            trackGewaehlt: TrackList.SelectedItem != null
                                    || TrackList.Items.Any(t => t.IsSelected),
            routeGewaehlt: RoutesList.SelectedItem != null,
            routenAnzahl: RoutesList.Items.Count,
            animationLaeuft: IsAnimationActive,
            videoLaeuft: IsRenderVideoActive);

        /// <summary>
        /// Availability of the "create routing overlay" action.
        /// </summary>
        public bool KannRoutingOverlayErstellen => RoutingOverlayRegeln.KannErstellen(
            experte: DorsaTia.App.Services.UserProfileService.Instance
                .IsEnabled(DorsaTia.App.Services.UserProfileMode.Expert),
            hatEintrag: CurrentItem != null,
            animationLaeuft: IsAnimationActive,
            quickRoutingAktiv: QuickRouting.IsActive,
            auswahlUnvollstaendig: HasIncompleteSelection,
            videoLaeuft: IsRenderVideoActive);

        /// <summary>
        /// True if tracks are selected but not all of them have a loaded source track.
        /// </summary>
        public bool HasIncompleteSelection
        {
            get
            {
                // The selection is listed once and counted twice: all checked tracks, and those
                // with a loaded source track.
                var selected = TrackList.Items.Where(t => t.IsSelected).ToList();
                return RoutingOverlayRegeln.IstAuswahlUnvollstaendig(
                    selected.Count,
                    selected.Count(t => t.SourceTrack != null));
            }
        }

        /// <summary>
        /// Name of the first selected track without a loaded source track, or null.
        /// </summary>
        public string FirstUnloadableTrackName =>
            TrackList.Items.FirstOrDefault(t => t.IsSelected && t.SourceTrack == null)?.Name;

        public void WireExportAlleRouten()
        {
            PropertyChanged += (_, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(CurrentItem):
                    case nameof(IsAnimationActive):
                    case nameof(IsRenderVideoActive):
                        MeldeExportAlleRoutenPraedikate();
                        break;
                }
            };

            QuickRouting.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(QuickRouting.IsActive))
                    MeldeExportAlleRoutenPraedikate();
            };

            // A change of the user profile changes the availability as well.
            DorsaTia.App.Services.UserProfileService.Instance.PropertyChanged += (_, _) =>
                MeldeExportAlleRoutenPraedikate();

            TrackList.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(TrackList.SelectedItem))
                    MeldeExportAlleRoutenPraedikate();
            };

            RoutesList.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(RoutesList.SelectedItem))
                    MeldeExportAlleRoutenPraedikate();
            };

            // Adding or removing items changes counts and selections, so both lists raise the
            // availability again.
            TrackList.Items.CollectionChanged += (_, _) => MeldeExportAlleRoutenPraedikate();
            RoutesList.Items.CollectionChanged += (_, _) => MeldeExportAlleRoutenPraedikate();

            // Multi selection: react to the check mark of each track (IsSelected).
            TrackList.Items.CollectionChanged += (_, e) =>
            {
                // Only added tracks are subscribed; removed tracks keep their handler.
                if (e.NewItems == null) return;
                foreach (var track in e.NewItems.OfType<RouteItemViewModel>())
                    track.PropertyChanged += MeldeBeiHaken;
            };
            // Tracks already in the list when wiring starts are subscribed here, since the
            // collection handler only sees later additions.
            foreach (var track in TrackList.Items)
                track.PropertyChanged += MeldeBeiHaken;
        }

        private void MeldeBeiHaken(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RouteItemViewModel.IsSelected))
                MeldeExportAlleRoutenPraedikate();
        }

        private void MeldeExportAlleRoutenPraedikate()
        {
            // All three values depend on the same inputs, so they are always raised together.
            OnPropertyChanged(nameof(KannAlleRoutenExportieren));
            OnPropertyChanged(nameof(KannRoutingOverlayErstellen));
            OnPropertyChanged(nameof(HasIncompleteSelection));
        }

        // ==========================================
        // PROFIL-SCHALTER IM MENUBAR
        // ==========================================

        /// <summary>
        /// Visibility of the user profile switch in the menu bar.
        /// </summary>
        public bool IsUserProfileSwitchVisible => DorsaTia.App.Services.UserProfileService.Instance.IsSwitchEnabled;

        /// <summary>
        /// Displayed name of the current user profile.
        /// </summary>
        public string UserProfileDisplayName => DorsaTia.App.Services.UserProfileService.Instance.CurrentDisplayName;

        /// <summary>
        /// Colour of the current user profile as hex text.
        /// </summary>
        public string UserProfileColor => DorsaTia.App.Services.UserProfileService.Instance.CurrentColorHex;

        public void WireUserProfile()
        {
            // Profile changes may come from a background thread – notify on the UI thread.
            DorsaTia.App.Services.UserProfileService.Instance.PropertyChanged += (_, _) =>
                Dispatcher.UIThread.Post(() =>
                {
                    OnPropertyChanged(nameof(IsUserProfileSwitchVisible));
                    OnPropertyChanged(nameof(UserProfileDisplayName));
                    OnPropertyChanged(nameof(UserProfileColor));
                });
        }

        // ==========================================
        // HASHTAG FILTER
        // ==========================================

        /// <summary>True, as long as a hashtag filter is active.</summary>
        public bool IsHashTagFilterActive => !string.IsNullOrEmpty(HashTagFilter);

        /// <summary>
        /// Synchronises the hashtag selection of the shell with the given tag. An empty tag
        /// clears the selection; an unknown tag keeps the previous selection.
        /// </summary>
        private void SyncShellHashTagSelection(string tag)
        {
            // An empty or null tag clears the selection; a tag missing from the shell list leaves
            // the current selection unchanged.
            string target = string.IsNullOrEmpty(tag)
                ? null
                : ShellHashTags.Contains(tag) ? tag : _selectedShellHashTag;
            // The selection is compared before it is raised, so setting the same tag again raises
            // no notification.
            if (_selectedShellHashTag == target) return;
            _selectedShellHashTag = target;
            OnPropertyChanged(nameof(SelectedShellHashTag));
        }

        /// <summary>
        /// Raised after a hashtag link was handled, with the parsed tag and the chosen action.
        /// </summary>
        public event Action<string, HashTagLinkAction> HashTagClicked;

        /// <summary>
        /// Handles a clicked hashtag link: filters the database view, selects the matching
        /// smart folder, or filters the track and route lists, then raises
        /// <see cref="HashTagClicked"/>.
        /// </summary>
        public void RaiseHashTagClicked(string hashTag, HashTagLinkAction action)
        {
            // Only the first tag parsed from the link text is used; when parsing yields none,
            // nothing is filtered and no event is raised.
            string tag = DorsaTia.Data.HashTagHelper.Parse(hashTag).FirstOrDefault();
            if (tag == null) return;

            switch (action)
            {
                case HashTagLinkAction.FilterDatabase:
                    RequestFilterDatabaseByHashTag(tag);
                    break;

                case HashTagLinkAction.FilterSmartFolders:
                    SmartFoldersVm?.SelectFolderByName(tag);
                    break;

                default:
                    // Filter route and track lists on this hashtag.
                    HashTagFilter = tag;
                    StatusText = $"{Loc.Instance["Ht_Filter"]}: {tag}";
                    break;
            }

            // The event is raised for every action, after the list filter or folder selection has
            // been applied.
            HashTagClicked?.Invoke(tag, action);
        }

        // ==========================================
        // PANEL DIALOG HELPERS
        // ==========================================

        /// <summary>
        /// Asks for confirmation and returns the user's choice. Set by the shell view;
        /// when null, the request is confirmed automatically.
        /// </summary>
        public Func<string, string, Task<bool>> ConfirmHandler { get; set; }

        public Task<bool> RequestConfirmAsync(string message, string title)
            => ConfirmHandler?.Invoke(message, title) ?? Task.FromResult(true);

        /// <summary>
        /// Shows an info or error message. When null, the message goes to the status text.
        /// </summary>
        public Func<string, string, MessageBoxIcon, Task> MessageHandler { get; set; }

        public Task RequestMessageAsync(string message, string title, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // With no handler set, the message lands in the status text and the icon is ignored.
            if (MessageHandler != null)
                return MessageHandler(message, title, icon);

            StatusText = message;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Asks for the new name of a smart folder; returns null if the dialog was cancelled.
        /// </summary>
        public Func<string, Task<string>> RenameSmartFolderHandler { get; set; }

        // ==========================================
        // FOLDER OVERVIEWS (separate Dock documents)
        // ==========================================

        /// <summary>
        /// Requests the smart folder overview as a separate document.
        /// </summary>
        public event Action UndockSmartFoldersRequested;

        /// <summary>
        /// Requests the track/route cache overview as a separate document.
        /// </summary>
        public event Action UndockCacheExplorerRequested;

        /// <summary>
        /// Raises <see cref="UndockSmartFoldersRequested"/>.
        /// </summary>
        public void RequestUndockSmartFolders() => UndockSmartFoldersRequested?.Invoke();

        /// <summary>
        /// Raises <see cref="UndockCacheExplorerRequested"/>.
        /// </summary>
        public void RequestUndockCacheExplorer() => UndockCacheExplorerRequested?.Invoke();

        // ==========================================
        // HASHTAG LIST
        // ==========================================

        /// <summary>
        /// Collects the distinct hashtags of all loaded tracks and routes, sorted.
        /// </summary>
        public List<string> CollectLoadedHashTags()
        {
            // Tags are deduplicated case-insensitively, keeping the spelling met first; tracks
            // come before routes, so a track's spelling wins.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var list = new List<string>();
            foreach (RouteItemViewModel item in TrackList.Items.Concat(RoutesList.Items))
            {
                // Null entries in either list are skipped.
                if (item == null)
                    continue;
                foreach (string tag in DorsaTia.Data.HashTagHelper.Parse(item.HashTags))
                    if (seen.Add(tag))
                        list.Add(tag);
            }

            // The sort uses the current culture, so the order may differ between user languages.
            list.Sort(StringComparer.CurrentCulture);
            return list;
        }

        /// <summary>
        /// Rebuilds the shell's hashtag list from the loaded datasets, keeps the previous
        /// selection if it still exists and refreshes the list filters.
        /// </summary>
        public void RefreshLoadedHashTagFilter()
        {
            EnsureLoadedHashTagFilterWired();
            List<string> tags = CollectLoadedHashTags();

            string previous = SelectedShellHashTag;
            ShellHashTags.Clear();
            // The empty entry is kept first and stands for "all"; SyncShellHashTagSelection and
            // RestoreShellHashTagSelection treat an empty tag as no selection.
            ShellHashTags.Add(string.Empty); // "alle"
            foreach (string tag in tags)
                ShellHashTags.Add(tag);

            OnPropertyChanged(nameof(HasShellHashTags));
            RestoreShellHashTagSelection(previous);

            TrackList.RefreshFilter();
            RoutesList.RefreshFilter();
        }

        /// <summary>
        /// Restores the previous hashtag selection if the tag is still in the list.
        /// </summary>
        private void RestoreShellHashTagSelection(string previous)
        {
            // The selection field is set directly and the change is raised once, whether or not
            // the value differs, so the shell always rebinds after the list was rebuilt.
            bool keep = !string.IsNullOrEmpty(previous) && ShellHashTags.Contains(previous);
            _selectedShellHashTag = keep ? previous : null;
            OnPropertyChanged(nameof(SelectedShellHashTag));
            // The selected tag vanished (e.g. removed from all items): drop the filter on it.
            if (!keep && !string.IsNullOrEmpty(HashTagFilter) && HashTagFilter == previous)
                HashTagFilter = null;
        }

        /// <summary>
        /// Attaches the hashtag filter to both lists once and keeps the hashtag list
        /// up to date when items are added or removed.
        /// </summary>
        public void EnsureLoadedHashTagFilterWired()
        {
            // The flag is set before wiring so the handlers are attached once; a second call would
            // add another pair of CollectionChanged handlers and refresh twice per change.
            if (_loadedHashTagFilterWired)
                return;
            _loadedHashTagFilterWired = true;
            TrackList.Filter = MatchesHashTagFilter;
            RoutesList.Filter = MatchesHashTagFilter;
            // RefreshLoadedHashTagFilter calls back into this method, but the flag set above stops
            // any further wiring.
            TrackList.Items.CollectionChanged += (_, _) => RefreshLoadedHashTagFilter();
            RoutesList.Items.CollectionChanged += (_, _) => RefreshLoadedHashTagFilter();
        }

        /// <summary>
        /// List filter: an item matches if no hashtag filter is set or its hashtags contain
        /// the filter. Items hidden by the filter lose their selection.
        /// </summary>
        public bool MatchesHashTagFilter(RouteItemViewModel item)
        {
            if (string.IsNullOrEmpty(HashTagFilter))
                return true;
            // This is an ordinal substring test on the raw hashtag text, not a match on whole
            // tags; a null hashtag text never matches an active filter.
            if (item.HashTags != null && item.HashTags.Contains(HashTagFilter, StringComparison.Ordinal))
                return true;
            // Deselection is a side effect of filtering: any refresh of either list drops the
            // check mark of every item that does not match.
            if (item.IsSelected)
                item.IsSelected = false;
            return false;
        }

        /// <summary>
        /// Applies the current hashtag filter to both lists. Selected tracks that still match
        /// stay selected, of the selected routes the first matching one stays selected, and
        /// selected items that are no longer visible are deselected.
        /// </summary>
        public void UpdateHashtagFilter()
        {
            // The guard is handed this method so it can run it again where it must run; when it
            // returns false the call goes no further, and nothing is refreshed twice.
            if (!ListenFilterFaden.Sicher(UpdateHashtagFilter))
                return;

            EnsureLoadedHashTagFilterWired();
            var selectedTracks = TrackList.Items.Where(t => t.IsSelected).ToList();
            var selectedRoutes = RoutesList.Items.Where(r => r.IsSelected).ToList();

            // All selections are cleared before the filter refresh so that MatchesHashTagFilter
            // does not meet selected items; the saved lists decide afterwards what is selected
            // again.
            foreach (var track in TrackList.Items)
                track.IsSelected = false;
            foreach (var route in RoutesList.Items)
                route.IsSelected = false;

            TrackList.RefreshFilter();
            RoutesList.RefreshFilter();

            if (selectedTracks.Count > 0)
            {
                // Tags are matched by ordinal substring containment, so a filter that is part of a
                // longer tag also keeps an item selected.
                var keepTracks = IsHashTagFilterActive
                    ? selectedTracks.Where(t => t.HasHashTags && t.HashTags.Contains(HashTagFilter, StringComparison.Ordinal)).ToList()
                    : selectedTracks;
                foreach (var track in keepTracks)
                    track.IsSelected = true;
            }

            if (selectedRoutes.Count > 0)
            {
                // Routes keep at most one selection: with a filter, the first selected route whose
                // hashtags contain the filter; without one, the first selected route. If none
                // match, no route stays selected.
                RouteItemViewModel keepRoute = IsHashTagFilterActive
                    ? selectedRoutes.FirstOrDefault(r => r.HasHashTags && r.HashTags.Contains(HashTagFilter, StringComparison.Ordinal))
                    : selectedRoutes.First();
                if (keepRoute != null)
                    keepRoute.IsSelected = true;
            }

            // A selected item that the filter has hidden is cleared here so no hidden item stays
            // the current selection of its list.
            if (TrackList.SelectedItem != null && !TrackList.VisibleItems.Contains(TrackList.SelectedItem))
                TrackList.SelectedItem = null;
            if (RoutesList.SelectedItem != null && !RoutesList.VisibleItems.Contains(RoutesList.SelectedItem))
                RoutesList.SelectedItem = null;

            OnPropertyChanged(nameof(AreAllTracksSelected));
            OnPropertyChanged(nameof(AreNotAllTracksSelected));
            OnPropertyChanged(nameof(AreAllRoutesSelected));
        }

        private void WireInfoseitenKnoepfe()
        {
            if (_infoseitenWired) return;
            _infoseitenWired = true;

            // The settings view model may be created or replaced later; follow it.
            PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(SettingsVm))
                    HaengeInfoseitenAnSettingsVm();
            };
            HaengeInfoseitenAnSettingsVm();
        }

        private void HaengeInfoseitenAnSettingsVm()
        {
            // The same settings instance is not wired twice; a replaced one is unsubscribed before
            // the new one is subscribed.
            if (ReferenceEquals(_infoseitenSettingsVm, SettingsVm))
                return;
            if (_infoseitenSettingsVm != null)
                _infoseitenSettingsVm.PropertyChanged -= OnInfoseitenSettingChanged;
            _infoseitenSettingsVm = SettingsVm;
            if (_infoseitenSettingsVm != null)
                _infoseitenSettingsVm.PropertyChanged += OnInfoseitenSettingChanged;
        }

        private void OnInfoseitenSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only these settings change info site visibility; any other setting change is
                // ignored.
                case nameof(SettingsViewModel.IsCampSiteFinderAvailable):
                case nameof(SettingsViewModel.IsGoogleMapsViewerEnabled):
                case nameof(SettingsViewModel.IsRvParkingPitchFinderAvailable):
                case nameof(SettingsViewModel.IsGeoCachingEnabled):
                case nameof(SettingsViewModel.IsOnlineShopEnabled):
                case nameof(SettingsViewModel.Is3DTerrainViewerEnabled):
                case nameof(SettingsViewModel.IsGoogleEarthViewerEnabled):
                    RefreshInfoseitenKnoepfe();
                    break;
            }
        }

        /// <summary>
        /// Notifies the visibility of all info site buttons, e.g. after a settings change.
        /// </summary>
        public void RefreshInfoseitenKnoepfe()
        {
            OnPropertyChanged(nameof(IsCampSiteFinderVisible));
            OnPropertyChanged(nameof(IsRvParkingFinderVisible));
            OnPropertyChanged(nameof(IsTerrain3DViewerVisible));
            OnPropertyChanged(nameof(IsGoogleEarthViewerVisible));
            OnPropertyChanged(nameof(IsGoogleMapsViewerVisible));
            OnPropertyChanged(nameof(IsGeoCachingVisible));
            OnPropertyChanged(nameof(IsPartnerShopVisible));
            // Online state is raised along with the buttons although it reads the map's offline
            // mode, not a setting.
            OnPropertyChanged(nameof(IsInfoSitesOnline));
        }

        /// <summary>
        /// Each button reads its stored setting and is visible by default when the key is not set.
        /// </summary>
        public bool IsCampSiteFinderVisible        => _settings.Get("IsCampSiteFinderAvailable", true);
        public bool IsRvParkingFinderVisible        => _settings.Get("IsRVParkingPitchFinderAvailable", true);
        public bool IsTerrain3DViewerVisible        => _settings.Get("Is3DTerrainViewerEnabled", true);
        public bool IsGoogleEarthViewerVisible      => _settings.Get("IsGoogleEarthViewerEnabled", true);
        public bool IsGoogleMapsViewerVisible       => _settings.Get("IsGoogleMapsViewerEnabled", true);
        public bool IsGeoCachingVisible             => _settings.Get("IsGeoCachingEnabled", true);
        public bool IsPartnerShopVisible            => _settings.Get("IsOnlineShopEnabled", true);
        /// <summary>
        /// True while the map is not in offline mode, so the online info sites can be used.
        /// </summary>
        public bool IsInfoSitesOnline
            => !Map.IsOfflineModeActive;

        /// <summary>
        /// The offline Valhalla routing provider, if registered.
        /// </summary>
        internal IRoutingProvider OfflineAnbieter
            => Routing.Providers
                      .FirstOrDefault(p => p.Name == "ValhallaOffline");

        /// <summary>
        /// The routing profile used for curvy-road routing.
        /// </summary>
        internal RoutingProfile AllanexProfil
            => DorsaTia.Core.Allanex.AllanexRegeln.RoutingProfil(Routing.Profiles);

        /// <summary>
        /// Determines what, if anything, blocks curvy-road routing: the curvy data file,
        /// the visible curvy tiers, the offline routing provider and the active profile.
        /// </summary>
        public DorsaTia.Core.Allanex.AllanexSperre AllanexSperrgrund()
        {
            var katalog = App.Services?.GetService(typeof(DorsaTia.Core.OfflineMaps.DisplayMapCatalog))
                          as DorsaTia.Core.OfflineMaps.DisplayMapCatalog;
            // The curvy file counts as present when a path resolves from the map override or the
            // catalog; the catalog may be missing, and then only the override is tried.
            bool curvyDateiVorhanden = DorsaTia.App.Maps.CurvyDataLocator
                .ResolveEffectivePath(Map.CurvyDataPathOverride, katalog?.CurvyPmtilesPath()) != null;
            var tiers = Map.CurvyTiers;
            // The rules module gets four facts in this order: data file, any tier visible, offline
            // provider available, and profile preference equal to 8.
            return DorsaTia.Core.Allanex.AllanexRegeln.Pruefe(
                curvyDateiVorhanden,
                tiers.IsAnyEnabled,
                OfflineAnbieter?.IsAvailable == true,
                AllanexProfil.RoutingPreferenceEnum == 8);
        }
    }
}
