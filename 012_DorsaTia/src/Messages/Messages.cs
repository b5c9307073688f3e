/*
 * Defines the message classes of the DorsaTia.Messages namespace: small data carriers whose
 * constructors copy their arguments into properties and do nothing else. Messages with no payload
 * carry meaning through their type alone. Where a class has more than one constructor, each
 * overload fills only its own properties and leaves the rest at their default (null, false or the
 * first enum member), so a reader of a message must check which properties are set. Most
 * properties are get-only and fixed once the constructor returns; a few have public setters and so
 * can be changed after construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.DataModel;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Messages
{
    /// <summary>
    /// Names a step direction together with the current track and route, each of which may be null
    /// if the caller passes null.
    /// </summary>
    public class SelectTrackOrRouteMessage
    {
        /// <summary>
        /// Previous is the first member, so a DirectionEnum left at its default value reads as
        /// Previous.
        /// </summary>
        public enum DirectionEnum
        {
            Previous,
            Next
        }

        public DirectionEnum Direction { get; set; }
        public CurrentTrackViewModel SelectedTrack { get; set; }
        public RouteViewModel SelectedRoute { get; set; }
        /// <summary>
        /// Takes both a track and a route, so one message can carry either or both; the setters let
        /// any holder of the message replace them later.
        /// </summary>
        public SelectTrackOrRouteMessage(DirectionEnum direction, CurrentTrackViewModel selectedTrack, RouteViewModel selectedRoute)
        {
            Direction=direction;
            SelectedTrack=selectedTrack;
            SelectedRoute=selectedRoute;
        }
    }

    /// <summary>
    /// Has no payload; only its type carries meaning.
    /// </summary>
    public class ToggleMapControlsMessage
    {
        public ToggleMapControlsMessage()
        {
        }
    }

    /// <summary>
    /// Internal, so only this assembly can create or read it, unlike the public messages around it.
    /// </summary>
    internal class MatchingRegionalOfferChangedMessage
    {
        public RegionalOffer Offer { get; }

        /// <summary>
        /// Leaves Offer null, which lets a message say that no offer currently matches.
        /// </summary>
        public MatchingRegionalOfferChangedMessage()
        {
        }

        /// <summary>
        /// Offer has no setter, so the offer given here stays fixed for the message's life.
        /// </summary>
        public MatchingRegionalOfferChangedMessage(RegionalOffer offer)
        {
            Offer=offer;
        }
    }

    /// <summary>
    /// Has no payload; only its type carries meaning.
    /// </summary>
    public class AddRoutePointMessage
    {
        public AddRoutePointMessage()
        {
        }
    }

    public class ApplicationShutdownRequestMessage
    {
        public ApplicationShutdownRequestMessage()
        {
        }
    }

    /// <summary>
    /// Carries only the new on or off state.
    /// </summary>
    public class AutomaticRoutingChangedMessage
    {
        public bool IsEnabled { get; }

        public AutomaticRoutingChangedMessage(bool isEnabled)
        {
            IsEnabled=isEnabled;
        }
    }

    /// <summary>
    /// Stores the speed as given; this class does no range check, so zero or negative values pass
    /// through unchanged.
    /// </summary>
    public class AverageDrivingSpeedChangedMessage
    {
        public double AverageDrivingSpeed { get; }

        public AverageDrivingSpeedChangedMessage(double averageDrivingSpeed)
        {
            AverageDrivingSpeed=averageDrivingSpeed;
        }
    }

    /// <summary>
    /// Identifies a browser either by enum or by name; each constructor sets exactly one of the
    /// two.
    /// </summary>
    public class BrowserFrameLoadStartMessage
    {
        /// <summary>
        /// Nullable so that a message built from a string can report no enum value; with the string
        /// constructor this stays null.
        /// </summary>
        public BrowserInstanceEnum? InstanceNameEnum { get; }
        public string InstanceName { get; }

        /// <summary>
        /// Leaves InstanceName null.
        /// </summary>
        public BrowserFrameLoadStartMessage(BrowserInstanceEnum instanceNameEnum)
        {
            InstanceNameEnum = instanceNameEnum;
        }

        /// <summary>
        /// Leaves InstanceNameEnum null, so a check for HasValue tells which constructor built the
        /// message.
        /// </summary>
        public BrowserFrameLoadStartMessage(string instanceName)
        {
            InstanceName=instanceName;
        }
    }

    /// <summary>
    /// Asks one browser instance to run one action, with an optional address.
    /// </summary>
    public class BrowserViewMessage
    {
        public enum ActionEnum
        {
            Home,
            Close,
            Prev,
            Next,
            Refresh,
            Navigate,
            Undock
        }

        public BrowserInstanceEnum BrowserInstance { get; }
        public ActionEnum Action { get; }
        public string Url { get; }

        /// <summary>
        /// True only for a non-empty address: null and the empty string both give false, so a
        /// Navigate with no address reads as having none.
        /// </summary>
        public bool HasUrl => ! string.IsNullOrEmpty(Url);

        /// <summary>
        /// The url parameter defaults to null, so actions such as Home or Close can be sent without
        /// an address.
        /// </summary>
        public BrowserViewMessage(BrowserInstanceEnum browserInstance, ActionEnum action, string url=null)
        {
            BrowserInstance=browserInstance;
            Action=action;
            Url=url;
        }
    }

    /// <summary>
    /// Reports a browser's name, address and instance together, all set at construction.
    /// </summary>
    public class BrowserIsInitializedMessage
    {
        public string Name { get; }
        public string Url { get; }
        public BrowserInstanceEnum Instance { get; }

        public BrowserIsInitializedMessage(string name, string url, BrowserInstanceEnum instance)
        {
            Name=name;
            Url=url;
            Instance=instance;
        }
    }

    /// <summary>
    /// Carries the route whose segment calculation finished.
    /// </summary>
    public class CalculateSegmentCompleteMessage
    {
        public RouteViewModel Route { get; }

        public CalculateSegmentCompleteMessage(RouteViewModel route)
        {
            Route=route;
        }
    }

    /// <summary>
    /// Pairs a point of interest with a validity flag; the flag is stored as given and not derived
    /// from the point.
    /// </summary>
    public class CamperParkgroundFoundMessage
    {
        public PoiViewModel POI { get; }
        public bool IsValid { get; }

        public CamperParkgroundFoundMessage(PoiViewModel poi, bool isValid)
        {
            POI=poi;
            IsValid=isValid;
        }
    }

    /// <summary>
    /// Carries whoever requested the cancel as a plain object, so any type can be passed.
    /// </summary>
    public class CancelCurrentOperationMessage
    {
        public object Sender { get; }

        public CancelCurrentOperationMessage(object sender)
        {
            Sender=sender;
        }
    }

    /// <summary>
    /// Carries the single location to center on.
    /// </summary>
    public class CenterMapMessage
    {
        public GoogleMapsLocation MapLocation { get; }

        public CenterMapMessage(GoogleMapsLocation mapLocation)
        {
            MapLocation=mapLocation;
        }
    }

    /// <summary>
    /// Describes a routing profile request; which properties are filled depends on the constructor
    /// used.
    /// </summary>
    public class ChangeRoutingProfileRequestMessage
    {
        public enum ActionEnum
        {
            ResetAll,
            ResetCurrent,
            SetProfile
        }

        public ActionEnum Action { get; }
        public RoutingProfileReference Reference { get; }
        public EditGpxRoutePointViewModel RoutePoint { get; }

        /// <summary>
        /// Sets only Action; Reference and RoutePoint stay null, as for ResetAll.
        /// </summary>
        public ChangeRoutingProfileRequestMessage(ActionEnum action)
        {
            Action=action;
        }
        /// <summary>
        /// Sets Action and the affected route point; Reference stays null.
        /// </summary>
        public ChangeRoutingProfileRequestMessage(EditGpxRoutePointViewModel routePoint, ActionEnum action)
        {
            Action=action;
            RoutePoint=routePoint;
        }

        /// <summary>
        /// Always sets Action to SetProfile, so a message built with a reference never carries
        /// another action; RoutePoint stays null.
        /// </summary>
        public ChangeRoutingProfileRequestMessage(RoutingProfileReference reference)
        {
            Action=ActionEnum.SetProfile;
            Reference=reference;
        }
    }

    /// <summary>
    /// Pairs a format with its data.
    /// </summary>
    public class ClipboardChangedMessage
    {
        public ClipboardFormat Format { get; }
        /// <summary>
        /// Typed as object, so the reader must cast it to the type that Format implies.
        /// </summary>
        public object Data { get; }

        public ClipboardChangedMessage(ClipboardFormat format, object data)
        {
            Format=format;
            Data=data;
        }
    }

    /// <summary>
    /// Names a target and says whether to collapse (true) or expand (false).
    /// </summary>
    public class CollapseMessage
    {
        public string Name { get; }
        public bool IsCollapse { get; }

        public CollapseMessage(string name, bool isCollapse)
        {
            Name=name;
            IsCollapse=isCollapse;
        }
    }

    /// <summary>
    /// Carries either a new palette or a refresh flag, never both through its constructors.
    /// </summary>
    public class ColorPaletteChangedMessage
    {
        public List<ColorItemViewModel> ColorPalette { get; }
        public bool IsRefreshRequired { get; }

        /// <summary>
        /// Leaves ColorPalette null.
        /// </summary>
        public ColorPaletteChangedMessage(bool isRefreshRequired)
        {
            IsRefreshRequired=isRefreshRequired;
        }

        /// <summary>
        /// Leaves IsRefreshRequired false, so a palette message never asks for a refresh.
        /// </summary>
        public ColorPaletteChangedMessage(List<ColorItemViewModel> colorPalette)
        {
            ColorPalette=colorPalette;
        }
    }

    /// <summary>
    /// Holds the list passed in, not a copy.
    /// </summary>
    public class ConvertRouteFromDatabaseMessage
    {
        public List<Route> Routes { get; }

        public ConvertRouteFromDatabaseMessage(List<Route> routes)
        {
            Routes=routes;
        }
    }

    public class ConvertTrackFromDatabaseMessage
    {
        public List<Track> Tracks { get; }

        public ConvertTrackFromDatabaseMessage(List<Track> tracks)
        {
            Tracks=tracks;
        }
    }

    /// <summary>
    /// Holds the route points list passed in.
    /// </summary>
    public class CreateRouteFromRoutePointsMessage
    {
        public List<GpxRoutePoint> RoutePoints { get; }

        public CreateRouteFromRoutePointsMessage(List<GpxRoutePoint> routePoints)
        {
            RoutePoints=routePoints;
        }
    }

    public class DatabaseViewClosedMessage
    {
        public DatabaseViewClosedMessage()
        {
        }
    }

    /// <summary>
    /// Carries the route point whose warnings are cleared, or none.
    /// </summary>
    public class ClearWarningsMessage
    {
        public EditGpxRoutePointViewModel RoutePoint { get; }

        public ClearWarningsMessage(EditGpxRoutePointViewModel routePoint)
        {
            RoutePoint=routePoint;
        }

        /// <summary>
        /// Leaves RoutePoint null, which distinguishes this message from one naming a single point.
        /// </summary>
        public ClearWarningsMessage()
        {
        }
    }

    /// <summary>
    /// Undock is the only action, so it is also the default value of ActionEnum.
    /// </summary>
    public class DatabaseViewMessage
    {
        public enum ActionEnum
        {
            Undock
        }

        public ActionEnum Action { get; set; }

        public DatabaseViewMessage(ActionEnum action)
        {
            Action=action;
        }
    }

    /// <summary>
    /// Carries the item to delete and whether the deletion is permanent.
    /// </summary>
    public class DeletePOIMessage
    {
        public IInfoProvider InfoProvider { get; }
        public bool DeletePermanently { get; }

        /// <summary>
        /// deletePermanently defaults to false, so callers that omit it get a non-permanent delete.
        /// </summary>
        public DeletePOIMessage(IInfoProvider infoProvider, bool deletePermanently=false)
        {
            InfoProvider=infoProvider;
            DeletePermanently=deletePermanently;
        }
    }

    /// <summary>
    /// Keeps two separate lists, one of removed items and one of deleted items; either may be null
    /// if the caller passes null.
    /// </summary>
    public class DeletePOIsMessage
    {
        public List<PoiViewModel> RemovedPOIs { get; }
        public List<PoiViewModel> DeletedPOIs { get; }

        public DeletePOIsMessage(List<PoiViewModel> removedPOIs, List<PoiViewModel> deletedPOIs)
        {
            RemovedPOIs=removedPOIs;
            DeletedPOIs=deletedPOIs;
        }
    }

    public class DeleteRoutePointMessage
    {
        public DeleteRoutePointMessage()
        {
        }
    }

    /// <summary>
    /// Carries either pushpins or points of interest plus a preview flag; each constructor fills
    /// only one list.
    /// </summary>
    public class DisplayDatabaseItemsOnMapMessage
    {
        public List<PoiViewModel> POIs { get; }
        public List<PushpinViewModel> PushpinViewModels { get; }
        public bool IsDatabaseItemPreviewActive { get; }

        /// <summary>
        /// Leaves POIs null.
        /// </summary>
        public DisplayDatabaseItemsOnMapMessage(List<PushpinViewModel> pushpinViewModels, bool isDatabaseItemPreviewActive)
        {
            PushpinViewModels=pushpinViewModels;
            IsDatabaseItemPreviewActive=isDatabaseItemPreviewActive;
        }

        /// <summary>
        /// Leaves PushpinViewModels null, so a reader can test which list is set.
        /// </summary>
        public DisplayDatabaseItemsOnMapMessage(List<PoiViewModel> pois, bool isDatabaseItemPreviewActive)
        {
            POIs=pois;
            IsDatabaseItemPreviewActive=isDatabaseItemPreviewActive;
        }
    }

    public class DisplayRouteFinishedMessage
    {
        public DisplayRouteFinishedMessage()
        {
        }
    }

    public class DisplayRouteVersionsMessage
    {
        public DisplayRouteVersionsMessage()
        {
        }
    }

    /// <summary>
    /// Carries a track, a route, or neither.
    /// </summary>
    public class DisplaySingleTrackOrRouteOnMapMessage
    {
        public CurrentTrackViewModel Track { get; }
        public RouteViewModel Route { get; }

        /// <summary>
        /// Leaves both Track and Route null.
        /// </summary>
        public DisplaySingleTrackOrRouteOnMapMessage()
        {
        }

        /// <summary>
        /// Leaves Route null.
        /// </summary>
        public DisplaySingleTrackOrRouteOnMapMessage(CurrentTrackViewModel track)
        {
            Track=track;
        }

        /// <summary>
        /// Leaves Track null.
        /// </summary>
        public DisplaySingleTrackOrRouteOnMapMessage(RouteViewModel route)
        {
            Route=route;
        }
    }

    /// <summary>
    /// Holds the sequence as given, so if it is a lazy query it is evaluated each time it is
    /// enumerated.
    /// </summary>
    public class DownloadResultMessage
    {
        public IEnumerable<FileInfo> FileInfos { get; }

        public DownloadResultMessage(IEnumerable<FileInfo> fileInfos)
        {
            FileInfos=fileInfos;
        }
    }

    public class EditCurrentTrackOrRouteMessage
    {
        public EditCurrentTrackOrRouteMessage()
        {
        }
    }
    
    public class EditMapModeMessage
    {
        public EditMapModeMessage()
        {
        }
    }

    /// <summary>
    /// Identifies the point of interest by GUID string and has a slot for a dialog result.
    /// </summary>
    public class EditPOIMessage
    {
        public string GUID { get; }
        /// <summary>
        /// Settable and null until someone assigns it, so a handler can write a result back into
        /// the same message.
        /// </summary>
        public bool? DialogResult { get; set; }

        public EditPOIMessage(string guid)
        {
            GUID = guid;
        }
    }
    
    /// <summary>
    /// Carries a point of interest, a photo action and an identifier of its own.
    /// </summary>
    public class EditPOIPhotoMessage
    {
        public PoiViewModel POI { get; }
        public EditPOIPhotoAction Action { get; }
        /// <summary>
        /// Public setter, so the generated identifier can be replaced after construction.
        /// </summary>
        public string GUID { get; set; }

        public EditPOIPhotoMessage(PoiViewModel poi, EditPOIPhotoAction action)
        {
            // Gives each message a new GUID string, so two messages for the same photo still have
            // different identifiers.
            GUID = Guid.NewGuid().ToString();
            POI = poi;
            Action = action;
        }
    }

    public class EditRouteFromDatabaseMessage
    {
        public Route Route { get; }

        public EditRouteFromDatabaseMessage(Route route)
        {
            Route=route;
        }
    }

    public class EditTrackFromDatabaseMessage
    {
        public Track Track { get; }

        public EditTrackFromDatabaseMessage(Track track)
        {
            Track=track;
        }
    }

    /// <summary>
    /// Pairs an identifier string with one waypoint; one message carries exactly one waypoint.
    /// </summary>
    public class EmbeddedWayPointsFoundMessage
    {
        public string GUID { get; }
        public GpxWayPoint WayPoint { get; }

        public EmbeddedWayPointsFoundMessage(string guid, GpxWayPoint wayPoint)
        {
            GUID=guid;
            WayPoint=wayPoint;
        }
    }

    /// <summary>
    /// Carries only the enabled flag.
    /// </summary>
    public class EnableAllanexMessage
    {
        public bool IsAllanexEnabled { get; }

        public EnableAllanexMessage(bool isAllanexEnabled)
        {
            IsAllanexEnabled=isAllanexEnabled;
        }
    }

    public class EnlargeInfoPopupViewMessage
    {
        public IInfoProvider InfoProvider { get; }

        public EnlargeInfoPopupViewMessage(IInfoProvider infoProvider)
        {
            InfoProvider=infoProvider;
        }
    }

    public class ExportAllDatabaseItemsRequestMessage
    {
        public ExportAllDatabaseItemsRequestMessage()
        {
        }
    }

    public class FavoritesSelectionChangedMessage
    {
        public BrowserFavorite Favorite { get; }

        public FavoritesSelectionChangedMessage(BrowserFavorite favorite)
        {
            Favorite=favorite;
        }
    }

    /// <summary>
    /// True asks for full screen and false asks to leave it.
    /// </summary>
    public class FullScreenRequestMessage
    {
        public bool IsFullScreen { get; }

        public FullScreenRequestMessage(bool isFullScreen)
        {
            IsFullScreen=isFullScreen;
        }
    }

    public class HashTagChangedMessage
    {
        public HashTagItemViewModel HashTag { get; }

        public HashTagChangedMessage(HashTagItemViewModel hashTag)
        {
            HashTag=hashTag;
        }
    }

    /// <summary>
    /// Carries a tag text and the kind of action taken on it.
    /// </summary>
    public class HashTagClickedMessage
    {
        public string HashTag { get; }
        /// <summary>
        /// The enum is nested in the view class HashTagLinkView, so this message depends on that
        /// type.
        /// </summary>
        public HashTagLinkView.ActionTypeEnum ActionType { get; }

        public HashTagClickedMessage(string hashTag, HashTagLinkView.ActionTypeEnum actionType)
        {
            HashTag=hashTag;
            ActionType=actionType;
        }
    }

    /// <summary>
    /// Pairs a point of interest with a validity flag, stored as given.
    /// </summary>
    public class HotelPreviewPOIChangedMessage
    {
        public PoiViewModel POI { get; }
        public bool IsValid { get; }

        public HotelPreviewPOIChangedMessage(PoiViewModel poi, bool isValid)
        {
            POI=poi;
            IsValid=isValid;
        }
    }

    public class ImportDatabaseItemsRequestMessage
    {
        public ImportDatabaseItemsRequestMessage()
        {
        }
    }

    /// <summary>
    /// Carries the info source and whether the popup is open (true) or closed (false).
    /// </summary>
    public class InfoPopupActionMessage
    {
        public IInfoProvider InfoProvider { get; }
        public bool IsOpen { get; }

        public InfoPopupActionMessage(IInfoProvider infoProvider, bool isOpen)
        {
            InfoProvider=infoProvider;
            IsOpen=isOpen;
        }
    }

    public class InstallGpsBabelRequestedMessage
    {
        public InstallGpsBabelRequestedMessage()
        {
        }
    }

    public class InstallPOILoaderRequestedMessage
    {
        public InstallPOILoaderRequestedMessage()
        {
        }
    }

    /// <summary>
    /// Carries the route to share.
    /// </summary>
    public class InstantShareRouteMessage
    {
        public RouteViewModel RouteViewModel { get; }

        public InstantShareRouteMessage(RouteViewModel routeViewModel)
        {
            RouteViewModel=routeViewModel;
        }
    }

    /// <summary>
    /// Carries either a track view model or a current track view model; each constructor sets one
    /// and leaves the other null.
    /// </summary>
    public class InstantShareTrackMessage
    {
        public TrackViewModel TrackViewModel { get; }
        public CurrentTrackViewModel CurrentTrackViewModel { get; }

        /// <summary>
        /// Leaves CurrentTrackViewModel null.
        /// </summary>
        public InstantShareTrackMessage(TrackViewModel trackViewModel)
        {
            TrackViewModel=trackViewModel;
        }

        /// <summary>
        /// Leaves TrackViewModel null.
        /// </summary>
        public InstantShareTrackMessage(CurrentTrackViewModel currentTrackViewModel)
        {
            CurrentTrackViewModel=currentTrackViewModel;
        }
    }

    public class InstantSharingChangedMessage
    {
        public bool IsInstantSharingEnabled { get; }

        public InstantSharingChangedMessage(bool isInstantSharingEnabled)
        {
            IsInstantSharingEnabled=isInstantSharingEnabled;
        }
    }

    /// <summary>
    /// Pairs a video item with the action to take on it.
    /// </summary>
    public class JumpStartDownloadMessage
    {
        public enum ActionEnum
        {
            Refresh,
            Watch
        }

        public ShareFileItemViewModel Video { get; }
        /// <summary>
        /// Settable, so the action can change after construction while Video stays fixed.
        /// </summary>
        public ActionEnum Action { get; set; }

        public JumpStartDownloadMessage(ShareFileItemViewModel video, ActionEnum action)
        {
            Video=video;
            Action=action;
        }
    }

    /// <summary>
    /// Reports the map center, zoom level and visible rectangle together, so all three describe the
    /// same moment.
    /// </summary>
    public class MainMapViewChangedMessage
    {
        public Location Center { get; }
        public double ZoomLevel { get; }
        public LocationRect BoundingRectangle { get; }

        public MainMapViewChangedMessage(Location center, double zoomLevel, LocationRect boundingRectangle)
        {
            Center=center;
            ZoomLevel=zoomLevel;
            BoundingRectangle=boundingRectangle;
        }
    }

    public class ManageHashTagsToRouteOrTrackMessage
    {
        public ManageHashTagsToRouteOrTrackMessage()
        {
        }
    }

    /// <summary>
    /// Carries the parent's name together with the WPF size-changed arguments.
    /// </summary>
    public class MapSizeChangedMessage
    {
        public string ParentName { get; }
        public SizeChangedEventArgs Args { get; }

        public MapSizeChangedMessage(string parentName, SizeChangedEventArgs args)
        {
            ParentName=parentName;
            Args=args;
        }
    }

    /// <summary>
    /// Carries a heading and, optionally, the touched location.
    /// </summary>
    public class MapTouchCaptureMessage
    {
        /// <summary>
        /// Nullable in type, but both constructors assign it, so any message built through them has
        /// a heading.
        /// </summary>
        public double? Heading { get; }
        public Location TouchedLocation { get; }

        /// <summary>
        /// Leaves TouchedLocation null.
        /// </summary>
        public MapTouchCaptureMessage(double heading)
        {
            Heading=heading;
        }

        /// <summary>
        /// Sets both heading and location.
        /// </summary>
        public MapTouchCaptureMessage(double heading, Location touchedLocation)
        {
            Heading=heading;
            TouchedLocation=touchedLocation;
        }
    }

    /// <summary>
    /// Carries the home address, the last address and the instance name; all three have setters.
    /// </summary>
    public class ModalWebBrowserClosedMessage
    {
        public string HomeUrl { get; set; }
        public string CurrentUrl { get; set; }
        public string InstanceName { get; set; }

        public ModalWebBrowserClosedMessage(string homeUrl, string currentUrl, string instanceName)
        {
            HomeUrl=homeUrl;
            CurrentUrl=currentUrl;
            InstanceName=instanceName;
        }
    }

    /// <summary>
    /// Identifies a point of interest by GUID and names one image action.
    /// </summary>
    public class ModifyPOIImageMessage
    {
        public enum ActionEnum
        {
            RotateLeft,
            RotateRight,
            Delete,
            OpenStreetView,
            FindStreetSide,
            AddUserImage
        }

        public string GUID { get; }
        public ActionEnum Action { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null unless assigned afterwards.
        /// </summary>
        public string ExifInfo { get; set; }

        public ModifyPOIImageMessage(string guid, ActionEnum action)
        {
            GUID=guid;
            Action=action;
        }
    }

    public class OpenGaragePopupMessage
    {
        public OpenGaragePopupMessage()
        {
        }
    }

    public class OpenLocationInStreetViewMessage
    {
        public Location Location { get; }

        public OpenLocationInStreetViewMessage(Location location)
        {
            Location = location;
        }
    }

    public class OpenMapModesDialogMessage
    {
        public OpenMapModesDialogMessage()
        {
        }
    }

    public class OpenRoutingProfilesPopupMessage
    {
        public OpenRoutingProfilesPopupMessage()
        {
        }
    }
    
    public class OpenRouteInGoogleMapsMessage
    {
        public OpenRouteInGoogleMapsMessage()
        {
        }
    }

    /// <summary>
    /// Optionally names the settings section to show.
    /// </summary>
    public class OpenSettingsMessage
    {
        public SettingsActiveSectionEnum? ActiveSection { get; }

        /// <summary>
        /// activeSection defaults to null, which leaves the section unspecified.
        /// </summary>
        public OpenSettingsMessage(SettingsActiveSectionEnum? activeSection=null)
        {
            ActiveSection=activeSection;
        }
    }

    public class POICategoryChangedMessage
    {
        public POICategoryViewModel Category { get; }

        public POICategoryChangedMessage(POICategoryViewModel category)
        {
            Category=category;
        }
    }

    public class POIChangedMessage
    {
        public PoiViewModel POI { get; }

        public POIChangedMessage(PoiViewModel poi)
        {
            POI=poi;
        }
    }
    
    /// <summary>
    /// Identifies the changed item by GUID string only.
    /// </summary>
    public class POIDatabaseItemChangedMessage
    {
        public string GUID { get; }

        public POIDatabaseItemChangedMessage(string guid)
        {
            GUID = guid;
        }
    }

    /// <summary>
    /// Carries a distance and a point count as given; the units of Distance are not fixed here.
    /// </summary>
    public class QuickRoutingInfoMessage
    {
        public double Distance { get; }
        public int Points { get; }

        public QuickRoutingInfoMessage(double distance, int points)
        {
            Distance=distance;
            Points=points;
        }
    }

    public class QuickRoutingVisibilityChangedMessage
    {
        public bool IsVisible { get; }

        public QuickRoutingVisibilityChangedMessage(bool isVisible)
        {
            IsVisible=isVisible;
        }
    }

    /// <summary>
    /// Carries a list of tracks, one track, or one route; each constructor fills exactly one and
    /// leaves the other two null.
    /// </summary>
    public class RedrawTrackOfRouteMessage
    {
        public List<TrackViewModel> Tracks { get; }
        public TrackViewModel Track { get; }
        public RouteViewModel Route { get; }

        public RedrawTrackOfRouteMessage(List<TrackViewModel> tracks)
        {
            Tracks=tracks;
        }

        public RedrawTrackOfRouteMessage(TrackViewModel track)
        {
            Track=track;
        }

        public RedrawTrackOfRouteMessage(RouteViewModel route)
        {
            Route=route;
        }
    }
    
    /// <summary>
    /// Identifies an item by GUID and its type.
    /// </summary>
    public class RefreshDatabaseItemMessage
    {
        public string GUID { get; }
        /// <summary>
        /// A System.Type, so the reader can compare it with typeof checks to pick the item kind.
        /// </summary>
        public Type Type { get; }

        public RefreshDatabaseItemMessage(string gUID, Type type)
        {
            GUID = gUID;
            Type = type;
        }
    }

    public class RefreshDatabaseViewMessage
    {
        public RefreshDatabaseViewMessage()
        {
        }
    }

    public class RefreshRouteMetricsMessage
    {
        public RouteViewModel Route { get; }

        public RefreshRouteMetricsMessage(RouteViewModel route)
        {
            Route=route;
        }
    }

    public class RenameRouteOrTrackMessage
    {
        public RenameRouteOrTrackMessage()
        {
        }
    }

    public class RenderVideoMessage
    {
        public RenderVideoMessage()
        {
        }
    }

    public class RestoreSettingsCompleteMessage
    {
        public RestoreSettingsCompleteMessage()
        {
        }
    }

    /// <summary>
    /// Carries a mouse action, an optional location and a handled flag.
    /// </summary>
    public class RouteMouseActionMessage
    {
        public RouteMouseAction Action { get; }
        public Location Location { get; }
        /// <summary>
        /// Starts false and is settable, so a handler can mark the action as handled on the shared
        /// message.
        /// </summary>
        public bool IsHandled { get; set; }

        /// <summary>
        /// Leaves Location null.
        /// </summary>
        public RouteMouseActionMessage(RouteMouseAction action)
        {
            Action=action;
        }

        public RouteMouseActionMessage(RouteMouseAction action, Location location)
        {
            Action=action;
            Location=location;
        }
    }

    public class RoutePointSelectedChangedMessage
    {
        public EditGpxRoutePointViewModel RoutePoint { get; }

        public RoutePointSelectedChangedMessage(EditGpxRoutePointViewModel routePoint)
        {
            RoutePoint=routePoint;
        }
    }

    /// <summary>
    /// Carries the selected route point and the mouse arguments of the click.
    /// </summary>
    public class RoutePointSelectedMessage
    {
        public EditGpxRoutePointViewModel RoutePoint { get; }
        public MouseButtonEventArgs Args { get; }

        public RoutePointSelectedMessage(EditGpxRoutePointViewModel routePoint, MouseButtonEventArgs args)
        {
            RoutePoint=routePoint;
            Args=args;
        }

        /// <summary>
        /// Three-state: null when there are no mouse arguments, otherwise true only if the changed
        /// button is the left one.
        /// </summary>
        public bool? IsLeftClick
        {
            get
            {
                if (Args==null) return null;
                // Args is known non-null here, so the result is just the button comparison; a
                // middle-button click gives false.
                return Args!=null&&Args.ChangedButton==MouseButton.Left;
            }
        }

        /// <summary>
        /// Works like IsLeftClick: null without arguments, true only for the right button.
        /// </summary>
        public bool? IsRightClick
        {
            get
            {
                if (Args==null) return null;
                return Args!=null&&Args.ChangedButton==MouseButton.Right;
            }
        }
    }

    /// <summary>
    /// Carries the moved route point and whether a route calculation is requested.
    /// </summary>
    public class RoutePointMovedMessage
    {
        public EditGpxRoutePointViewModel RoutePoint { get; }
        public bool IsCalculateRouteRouteRequested { get; }

        /// <summary>
        /// isCalculateRouteRouteRequested defaults to true, so a caller must pass false to move a
        /// point without asking for a recalculation.
        /// </summary>
        public RoutePointMovedMessage(EditGpxRoutePointViewModel routePoint, bool isCalculateRouteRouteRequested=true)
        {
            RoutePoint=routePoint;
            IsCalculateRouteRouteRequested=isCalculateRouteRouteRequested;
        }
    }

    /// <summary>
    /// Carries a route point and its new type; both have setters.
    /// </summary>
    public class RoutePointTypeChangedMessage
    {
        public EditGpxRoutePointViewModel RoutePoint { get; set; }
        public RoutePointTypeEnum Type { get; set; }

        public RoutePointTypeChangedMessage(EditGpxRoutePointViewModel routePoint, RoutePointTypeEnum type)
        {
            RoutePoint=routePoint;
            Type=type;
        }
    }

    public class ToggleRangeMarkerMessage
    {
        public ToggleRangeMarkerMessage()
        {
        }
    }

    public class TrackVersionsViewClosedMessage
    {
        public TrackVersionsViewClosedMessage()
        {
        }
    }

    public class RouteVersionsViewClosedMessage
    {
        public RouteVersionsViewClosedMessage()
        {
        }
    }

    public class RoutingOptionsChangedMessage
    {
        public RoutingOptionsChangedMessage()
        {
        }
    }

    public class RunAllanexMessage
    {
        public RunAllanexMessage()
        {
        }
    }

    public class SaveSettingsRequestMessage
    {
        public SaveSettingsRequestMessage()
        {
        }
    }

    /// <summary>
    /// Carries only the scale type.
    /// </summary>
    public class ScaleUIMessage
    {
        public UIScaleType ScaleType { get; }

        public ScaleUIMessage(UIScaleType scaleType)
        {
            ScaleType=scaleType;
        }
    }

    /// <summary>
    /// Carries a routing profile and what happened to it.
    /// </summary>
    public class SelectedRoutingProfileChangedMessage
    {
        /// <summary>
        /// SelectionChanged is the first member and so the default value.
        /// </summary>
        public enum ActionEnum
        {
            SelectionChanged,
            Added,
            Deleted
        }

        public RoutingProfileViewModel SelectedRoutingProfile { get; }
        public ActionEnum Action { get; }

        public SelectedRoutingProfileChangedMessage(RoutingProfileViewModel selectedRoutingProfile, ActionEnum action)
        {
            SelectedRoutingProfile=selectedRoutingProfile;
            Action=action;
        }
    }

    public class SelectedVehicleChangedMessage
    {
        public VehicleViewModel SelectedVehicle { get; }

        public SelectedVehicleChangedMessage(VehicleViewModel selectedVehicle)
        {
            SelectedVehicle=selectedVehicle;
        }
    }

    public class ShowHelpMessage
    {
        public ShowHelpMessage()
        {
        }
    }

    public class ShowAllanexOptionsMessage
    {
        public ShowAllanexOptionsMessage()
        {
        }
    }

    /// <summary>
    /// Identifies a photo point of interest by GUID, with a navigation step and a display size.
    /// </summary>
    public class ShowPhotoPOIMessage
    {
        public enum NavigationEnum
        {
            /// <summary>
            /// Unknow is the first member, so a NavigationEnum left at its default means no step.
            /// </summary>
            Unknow,
            Previous,
            Next
        }

        public enum SizeEnum
        {
            Small,
            Large
        }

        public string GUID { get; set; }
        public NavigationEnum Navigation { get; set; }
        public SizeEnum Size { get; set; }

        public ShowPhotoPOIMessage(string gUID, NavigationEnum navigation, SizeEnum size)
        {
            GUID=gUID;
            Navigation=navigation;
            Size=size;
        }
    }

    public class SplashScreenClosedMessage
    {
        public SplashScreenClosedMessage()
        {
        }
    }

    /// <summary>
    /// Carries a target device type and, optionally, the points of interest to export.
    /// </summary>
    public class StartExportPOIsToComputerMessage
    {
        public POITargetDeviceType POITargetDeviceType { get; }
        public List<PoiViewModel> POIs { get; }
        /// <summary>
        /// False both when POIs is null, as after the single-argument constructor, and when the
        /// list is empty; true only if it holds at least one item.
        /// </summary>
        public bool HasPOIs => POIs!=null&&POIs.Any();

        /// <summary>
        /// Leaves POIs null, so HasPOIs is false.
        /// </summary>
        public StartExportPOIsToComputerMessage(POITargetDeviceType poiTargetDeviceType)
        {
            POITargetDeviceType=poiTargetDeviceType;
        }

        /// <summary>
        /// Holds the given list; an empty list is stored as is and still gives HasPOIs false.
        /// </summary>
        public StartExportPOIsToComputerMessage(POITargetDeviceType poiTargetDeviceType, List<PoiViewModel> pois)
        {
            POITargetDeviceType=poiTargetDeviceType;
            POIs=pois;
        }
    }
}
