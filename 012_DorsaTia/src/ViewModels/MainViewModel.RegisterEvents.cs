/*
 * Subscribes the main view model to a long list of message types on the MVVM Light default
 * messenger, wiring each one to its own handler method on the same instance. Any component that
 * sends one of these types through Messenger.Default therefore reaches this view model without
 * holding a reference to it. Delivery is synchronous, so each handler runs on the thread that
 * called Send, before Send returns. Messages sent before the registration method has run are not
 * queued and never reach these handlers.
 */
#nullable enable
namespace DorsaTia.ViewModels;

using System.Windows;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Services;
using DorsaTia.Controls;
using DorsaTia.Contracts;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DorsaTia.Messages;
using DorsaTia.Common;
using DorsaTia.Common.Messages;
using GalaSoft.MvvmLight.Messaging;
using AppSettings = Properties.Settings;
using DorsaTia.VideoPlayer;
using DorsaTia.VideoPlayer.Messages;

public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
{
    #region Private methods
    /// <summary>
    /// Call this once per view model instance. Each Register call adds a separate entry, so running
    /// it again would make every message invoke its handler twice. Because every entry is
    /// registered with this instance as the recipient, Messenger.Default.Unregister(this) removes
    /// all of them together.
    /// </summary>
    private void RegisterEvents()
    {
        // The two-argument Register overload uses no token and does not receive derived types.
        // Only messages of exactly this class, sent without a token, reach the handler; a subclass
        // instance or a token-tagged Send bypasses it.
        Messenger.Default.Register<TrackPointItemsChangedMessage>(this, OnTrackPointsChanged);
        Messenger.Default.Register<RoutePointItemsChangedMessage>(this, OnRoutePointsChanged);
        // The method group becomes an Action of the message type bound to this instance. The
        // messenger holds it through a weak reference, so the registration does not by itself keep
        // the view model alive.
        Messenger.Default.Register<TaskFinishedMessage>(this, OnTaskFinished);
        Messenger.Default.Register<TrackColoringChangedMessage>(this, OnTrackColoringChanged);
        // A handler runs inside the sender's Send call, so whatever thread raises the message is
        // the thread the handler runs on. Code that touches WPF elements depends on such messages
        // being sent from the UI thread.
        Messenger.Default.Register<SettingsChangedMessage>(this, OnSettingsChanged);
        Messenger.Default.Register<CurrentCalculatedRouteChangedMessage>(this, OnCurrentCalculatedRouteChanged);
        // Double-click messages for tracks and routes are separate types with separate handlers. A
        // message of one type never reaches the other's handler, because matching is on the exact
        // class.
        Messenger.Default.Register<TrackDoubleClickedMessage>(this, OnTrackDoubleClicked);
        Messenger.Default.Register<RouteDoubleClickedMessage>(this, OnRouteDoubleClicked);
        Messenger.Default.Register<ListViewFocusChangedMessage>(this, OnListViewFocusChanged);
        Messenger.Default.Register<TrackEditorClosedMessage>(this, OnTrackEditorClosed);
        Messenger.Default.Register<RouteEditorClosedMessage>(this, OnRouteEditorClosed);
        // Save requests for tracks and routes also go to separate handlers. A component that wants
        // both saved must send both message types.
        Messenger.Default.Register<SaveTrackRequestedMessage>(this, OnSaveTrackRequested);
        Messenger.Default.Register<SaveRouteRequestedMessage>(this, OnSaveRouteRequested);
        Messenger.Default.Register<RouteExportedToDeviceMessage>(this, OnRouteExportedToDevice);
        Messenger.Default.Register<RouteChangedMessage>(this, OnRouteChanged);
        Messenger.Default.Register<SelectedRoutePointChangedMessage>(this, OnSelectedRoutePointChanged);
        // The handler receives the message instance itself, so any data it needs has to travel on
        // that message object.
        Messenger.Default.Register<FileDownloadedMessage>(this, OnFileDownloaded);
        Messenger.Default.Register<RefreshTrackMetricsMessage>(this, OnRefreshTrackMetrics);
        Messenger.Default.Register<RefreshRouteMetricsMessage>(this, OnRefreshRouteMetrics);
        // The POI add and remove messages are distinct types. Sending one never triggers the other
        // handler.
        Messenger.Default.Register<AddPOIToPOIsMessage>(this, OnAddPOIToPOIs);
        Messenger.Default.Register<RemovePOIFromPOIsMessage>(this, OnRemovePOIFromPOIs);
        Messenger.Default.Register<POILocationClickedMessage>(this, OnPOILocationClicked);
        Messenger.Default.Register<OpenPOIHyperLinkMessage>(this, OnOpenPOIHyperLink);
        Messenger.Default.Register<HotelPreviewPOIChangedMessage>(this, OnHotelPreviewPOIChanged);
        // Browser-related messages arrive through the same global messenger as everything else.
        // The sender does not need to know that this view model is the one listening.
        Messenger.Default.Register<BrowserViewMessage>(this, OnBrowserViewNotification);
        Messenger.Default.Register<ModalWebBrowserClosedMessage>(this, OnModalWebBrowserClosed);
        Messenger.Default.Register<UpdateHomeLocationMessage>(this, OnUpdateHomeLocation);
        // Initialization messages such as this one and InitializeMap below are only seen if sent
        // after this registration has run. An earlier send is lost, because the messenger keeps no
        // backlog.
        Messenger.Default.Register<BrowserIsInitializedMessage>(this, OnIsBrowserInitializedChanged);
        Messenger.Default.Register<TrackMetricsChangedMessage>(this, OnTrackMetricsChanged);
        Messenger.Default.Register<RouteMetricsChangedMessage>(this, OnRouteMetricsChanged);
        Messenger.Default.Register<FavoritesSelectionChangedMessage>(this, OnFavoritesSelectionChanged);
        Messenger.Default.Register<SelectedInfoSiteChangedMessage>(this, OnSelectedInfoSiteChanged);
        // Closing the database view is signalled by its own message type, kept separate from the
        // toggle and general database-view messages registered further down.
        Messenger.Default.Register<DatabaseViewClosedMessage>(this, OnDatabaseViewClosed);
        Messenger.Default.Register<InitializeMapMessage>(this, OnInitializeMap);
        Messenger.Default.Register<RedrawTrackOfRouteMessage>(this, OnRedrawTrackOfRoute);
        Messenger.Default.Register<MapControlsMessage>(this, OnMapControlsChanged);
        Messenger.Default.Register<ToggleDatabaseViewMessage>(this, OnToggleDatabaseViewVisibility);
        Messenger.Default.Register<ToggleStreetViewMessage>(this, OnToggleStreetViewVisibility);
        // The database open, edit, preview and convert requests each have their own type, one per
        // item kind, so each kind is dispatched to a dedicated handler.
        Messenger.Default.Register<OpenTrackFromDatabaseMessage>(this, OnOpenTrackFromDatabase);
        Messenger.Default.Register<OpenRouteFromDatabaseMessage>(this, OnOpenRouteFromDatabase);
        Messenger.Default.Register<OpenPOIFromDatabaseMessage>(this, OnOpenPOIFromDatabase);
        Messenger.Default.Register<EditTrackFromDatabaseMessage>(this, OnEditTrackFromDatabase);
        Messenger.Default.Register<EditRouteFromDatabaseMessage>(this, OnEditRouteFromDatabase);
        Messenger.Default.Register<PreViewTracksFromDatabaseMessage>(this, OnPreViewTrackFromDatabase);
        Messenger.Default.Register<PreViewRoutesFromDatabaseMessage>(this, OnPreViewRoutesFromDatabase);
        Messenger.Default.Register<ViewPOIsFromDatabaseMessage>(this, OnViewPOIFromDatabase);
        Messenger.Default.Register<ConvertTrackFromDatabaseMessage>(this, OnConvertTrackFromDatabase);
        Messenger.Default.Register<ConvertRouteFromDatabaseMessage>(this, OnConvertRouteFromDatabase);
        // The handler runs while the sender's Send call is still in progress. Any long work it
        // does directly blocks the sending component until it returns.
        Messenger.Default.Register<DisplayDatabaseItemsOnMapMessage>(this, OnDisplayDatabaseItemsOnMap);
        Messenger.Default.Register<RefreshPOIsMessage>(this, OnRefreshPOIs);
        Messenger.Default.Register<ShowPOIDetailsMessage>(this, OnShowPOIDetails);
        Messenger.Default.Register<ShowPushpinDetailsMessage>(this, OnShowPushpinDetails);
        Messenger.Default.Register<EnlargeInfoPopupViewMessage>(this, OnEnlargeInfoPopupView);
        Messenger.Default.Register<EditPOIMessage>(this, OnEditPOI);
        // Export to device and export to computer are separate message types with separate
        // handlers.
        Messenger.Default.Register<StartExportPOIsToDeviceMessage>(this, OnStartExportPOIsToDevice);
        Messenger.Default.Register<StartExportPOIsToComputerMessage>(this, OnStartExportPOIsToComputer);
        // The install request messages for the two external tools are handled independently of
        // each other.
        Messenger.Default.Register<InstallGpsBabelRequestedMessage>(this, OnInstallGpsBabelRequested);
        Messenger.Default.Register<InstallPOILoaderRequestedMessage>(this, OnInstallPOILoaderRequested);
        Messenger.Default.Register<OpenWebsiteMessage>(this, OnOpenWebsite);
        // Street View location changes and requests to open a location in Street View are distinct
        // types, so the handlers need no check to tell them apart.
        Messenger.Default.Register<StreetviewLocationChangedMessage>(this, OnStreetviewLocationChanged);
        Messenger.Default.Register<OpenLocationInStreetViewMessage>(this, OnOpenLocationInStreetView);
        Messenger.Default.Register<DeletePOIMessage>(this, OnDeletePOI);
        Messenger.Default.Register<DeletePOIsMessage>(this, OnDeletePOIs);
        Messenger.Default.Register<OpenDatabaseItemMessage>(this, OnOpenDatabaseItem);
        // Mouse actions on routes and map touch capture arrive as messages rather than direct
        // control events, keeping the view model free of references to the map control.
        Messenger.Default.Register<RouteMouseActionMessage>(this, OnRouteMouseAction);
        Messenger.Default.Register<InstantShareTrackMessage>(this, OnInstantShareTrack);
        Messenger.Default.Register<InstantShareRouteMessage>(this, OnInstantShareRoute);
        Messenger.Default.Register<MapTouchCaptureMessage>(this, OnMapTouchCapture);
        Messenger.Default.Register<AutomaticRoutingChangedMessage>(this, OnAutomaticRoutingChanged);
        Messenger.Default.Register<POIChangedMessage>(this, OnPOIChanged);
        Messenger.Default.Register<QuickRoutingVisibilityChangedMessage>(this, OnQuickRoutingVisibiltyChanged);
        // The toggle messages here each flip their state through their own handler. Sending one
        // twice in a row runs the handler twice.
        Messenger.Default.Register<ToggleMenuMessage>(this, OnToggleMenu);
        Messenger.Default.Register<EditCurrentTrackOrRouteMessage>(this, OnEditCurrentTrackOrRoute);
        Messenger.Default.Register<ToggleAutoRoutingMessage>(this, OnToggleAutoRouting);
        // The video rendering, scaling and help messages are registered unconditionally, like
        // every entry in this method.
        Messenger.Default.Register<RenderVideoMessage>(this, OnRenderVideo);
        Messenger.Default.Register<ScaleUIMessage>(this, OnScaleUI);
        Messenger.Default.Register<ShowHelpMessage>(this, OnShowHelp);
        Messenger.Default.Register<UnSelectMessage>(this, OnUnSelect);
        // Showing the route versions view and handling its close are two separate subscriptions.
        Messenger.Default.Register<DisplayRouteVersionsMessage>(this, OnDisplayRouteVersions);
        Messenger.Default.Register<FullScreenRequestMessage>(this, OnFullScreenRequest);
        Messenger.Default.Register<RouteVersionsViewClosedMessage>(this, OnRouteVersionsViewClosed);
        Messenger.Default.Register<UpdateDependedRoutesMessage>(this, OnUpdateDependedRoutes);
        // The cancel message is handled synchronously like the others. Its handler runs only after
        // any handler that is already executing on the same thread has returned.
        Messenger.Default.Register<CancelCurrentOperationMessage>(this, OnCancelCurrentOperation);
        Messenger.Default.Register<RoutePointSelectedMessage>(this, OnRoutePointSelected);
        // Undo and redo are separate message types, so each Send invokes exactly the matching
        // handler once.
        Messenger.Default.Register<UndoMessage>(this, OnUndo);
        Messenger.Default.Register<RedoMessage>(this, OnRedo);
        Messenger.Default.Register<CenterMapMessage>(this, OnCenterMap);
        Messenger.Default.Register<RenameRouteOrTrackMessage>(this, OnRenameRouteOrTrack);
        Messenger.Default.Register<DeleteRouteOrTrackMessage>(this, OnDeleteRouteOrTrack);
        Messenger.Default.Register<RefreshDatabaseViewMessage>(this, OnRefreshDatabaseView);
        Messenger.Default.Register<CreateRouteFromRoutePointsMessage>(this, OnCreateRouteFromRoutePoints);
        // Requests to open a track or route in external planners are received here, with one type
        // per service.
        Messenger.Default.Register<OpenTrackOrRouteInTomTomPlanMessage>(this, OnOpenRouteInTomTomPlan);
        Messenger.Default.Register<OpenRouteInGoogleMapsMessage>(this, OnOpenRouteInGoogleMaps);
        // USB device change notifications arrive through the messenger like user-driven messages,
        // on whichever thread sends them.
        Messenger.Default.Register<USBDevicesChangedMessage>(this, OnUsbDevicesChanged);
        Messenger.Default.Register<ShareVideoMessage>(this, OnShareVideo);
        // Each popup or dialog request has its own message type and handler.
        Messenger.Default.Register<OpenGaragePopupMessage>(this, OnOpenGaragePopup);
        Messenger.Default.Register<OpenRoutingProfilesPopupMessage>(this, OnOpenRoutingProfilesPopup);
        Messenger.Default.Register<OpenMapModesDialogMessage>(this, OnOpenMapModesDialog);
        Messenger.Default.Register<EditMapModeMessage>(this, OnEditMapMode);
        Messenger.Default.Register<TileDownloaderMessage>(this, OnTileDownloader);
        Messenger.Default.Register<ClearWarningsMessage>(this, OnClearWarnings);
        Messenger.Default.Register<CollapseMessage>(this, OnCollapse);
        // The video renderer and database view general messages are registered in addition to the
        // more specific video and database messages above. Because matching is by exact type, both
        // kinds are handled independently.
        Messenger.Default.Register<VideoRendererMessage>(this, OnVideoRendererMessage);
        Messenger.Default.Register<DatabaseViewMessage>(this, OnDatabaseViewMessage);
        // Dropped files are passed to the view model as a message object rather than through a
        // direct drag-and-drop event handler.
        Messenger.Default.Register<DroppedFilesMessage>(this, OnDroppedFilesMessage);
        Messenger.Default.Register<ManageHashTagsToRouteOrTrackMessage>(this, OnManageHashTagsToRouteOrTrack);
        Messenger.Default.Register<HashTagClickedMessage>(this, OnHashTagClicked);
        Messenger.Default.Register<StartSharingMessage>(this, OnStartSharing);
        // Clipboard changes arrive as messages, so whichever component raises them decides the
        // thread the handler runs on.
        Messenger.Default.Register<ClipboardChangedMessage>(this, OnClipboardChanged);
        Messenger.Default.Register<OpenSettingsMessage>(this, OnOpenSettings);
        Messenger.Default.Register<ShowPhotoPOIMessage>(this, OnShowPhotoPOI);
        Messenger.Default.Register<ModifyPOIImageMessage>(this, OnModifyStreetSideImage);
        Messenger.Default.Register<EmbeddedWayPointsFoundMessage>(this, OnEmbeddedWayPointsFound);
        // Profile, palette, map-control toggle and license-key changes are each handled by a
        // dedicated method.
        Messenger.Default.Register<ChangeUserProfileRequestedMessage>(this, OnChangeUserProfileRequested);
        Messenger.Default.Register<ColorPaletteChangedMessage>(this, OnColorPaletteChanged);
        Messenger.Default.Register<ToggleMapControlsMessage>(this, OnToggleMapControls);
        Messenger.Default.Register<LicenseKeyChangedMessage>(this, OnLicenseKeyChanged);
        Messenger.Default.Register<ExportRouteRequestMessage>(this, OnExportRouteRequest);
        Messenger.Default.Register<SelectTrackOrRouteMessage>(this, OnSelectTrackOrRoute);
        Messenger.Default.Register<CacheExplorerViewMessage>(this, OnCacheExplorerView);
        Messenger.Default.Register<SmartFolderViewMessage>(this, OnSmartFolderView);
        Messenger.Default.Register<DisplayTrackOrRouteDescriptionMessage>(this, OnDisplayRouteDescription);
        // The track-changing and route-changing messages are registered separately from the
        // changed messages above. Each one reaches only its own handler.
        Messenger.Default.Register<CurrentTrackChangingMessage>(this, OnCurrentTrackChanging);
        Messenger.Default.Register<CurrentRouteChangingMessage>(this, OnCurrentRouteChanging);
        // Segment calculation completion arrives as a message, so the component doing the
        // calculation does not need a reference to this view model.
        Messenger.Default.Register<CalculateSegmentCompleteMessage>(this, OnCalculateSegmentComplete);
        Messenger.Default.Register<DisplayItineraryItemsMessage>(this, OnDisplayItineraryItems);
        Messenger.Default.Register<ToggleRangeMarkerMessage>(this, OnToggleRangeMarker);
        // Restoring factory settings goes through the same messenger path as ordinary settings
        // changes, but under its own message type.
        Messenger.Default.Register<RestoreFactorySettingsMessage>(this, OnRestoreFactorySettings);
        // This is the final subscription. Once it is registered, every listed message type is live
        // for this instance until it is unregistered or collected.
        Messenger.Default.Register<ElevationProfileCurrentIndexChangedMessage>(this, OnElevationProfileCurrentIndexChanged);
    }

    #endregion // Private methods
}
