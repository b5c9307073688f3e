/*
 * Handles messages for the main window's view model and turns them into changes on the WPF map
 * control, the POI list, the database and the docked or modal browser views. Many handlers run
 * their work through Parent.Dispatcher.Invoke inside a try/catch that writes failures to Trace, so
 * a failing message is logged rather than passed back to its sender. CreatePOI and UpdatePOI
 * follow the same flow: they save any attached image as a new GUID-named file, show a modal
 * POIEditView, delete the new file on cancel, remove the temporary pushpin, copy the edited fields
 * into the database entity and save. The browser handlers switch the docked view between street
 * view and hotel map, and move the shared HotelPushpin, HomePushpin and street view pushpins on
 * and off the map.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DorsaTia.Contracts;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {	
        #region Public Methods

        /// <summary>
        /// Puts an incoming POI on the map and into the POIs list without duplicating it. A pushpin
        /// is created for the view model on every call. The map skips the add when any pushpin
        /// already sits at a matching location. The list compares both name and location, so two
        /// POIs with the same name at different places are both kept.
        /// </summary>
        private void DisplayPOIOnMap(AddPOIToPOIsMessage message, PoiViewModel poi)
        {
            poi.CreatePushPin(Parent);
            // The map check uses location only and ignores the name, unlike the list check below.
            if (!Map.Children.OfType<Pushpin>().Any(p => p.Location.IsMatch(message.POI.Location)))
            {
                Map.TryAddPOI(message.POI);
            }
            if (!POIs.Any(p => p.Name == message.POI.Name && p.Location.IsMatch(message.POI.Location)))
            {
                POIs.TryAddPOI(message.POI);
                // HasParent is set only when the POI was actually added here; a duplicate leaves
                // the flag unchanged.
                message.POI.HasParent = true;
            }
            // The POI layer is made visible even when nothing new was added.
            IsPOIsVisible = true;
        }

        /// <summary>
        /// Lets the user edit a new POI in a modal dialog and then stores it as a new database
        /// entity. Returns null when the dialog is cancelled; otherwise returns the saved entity.
        /// </summary>
        public POI CreatePOI(AddPOIToPOIsMessage message)
        {
            var poi = message.POI;

            // create edit mask
            var poiViewModel = new POIEditViewModel(this, poi);
            var poiView = new POIEditView();
            // The dialog is owned by the window named in the message, falling back to the main
            // window.
            poiView.Owner = message.Owner != null ? message.Owner : Parent;
            poiView.DataContext = poiViewModel;
            if (message.Image != null)
            {
                // A fresh GUID file name is used so that a new image never overwrites an existing
                // attachment. The image is written before the dialog opens, so the edit view can
                // already refer to the attachment.
                var image = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, $"{Guid.NewGuid()}.jpg");

                poi.Attachment = DatabaseFileHelper.ToAttachmentValue(image);
                ImageHelper.SaveBitmapSourceToJPG(message.Image, image, (int)message.Image.Width, (int)message.Image.Height);
            }
            // edit POI
            var result = poiView.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit false is handled as a
            // cancel here. On cancel the image file written above is deleted, so no orphan file
            // stays behind in the POI folder.
            if (result == false)
            {
                DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.POI, poi.Attachment);
                return null;
            }

            // remove standard pushpin
            if (Map.ContainsPOI(poi))
            {
                // The plain pushpin that marked the unsaved POI is removed and the reference
                // cleared. This lets a later display step create the pushpin for the stored entity
                // instead of leaving two markers.
                Map.TryRemovePOI(poi);
                poi.Pushpin = null;
            }

            // The entity is added to the context before its fields are filled; nothing is written
            // until SaveChanges below.
            var newPoi = DB.POIs.Create();
            DB.POIs.Add(newPoi);
            newPoi.GUID = poi.GUID;
            // Type and category are looked up by display name. If no row has that name,
            // FirstOrDefault yields null and the POI is stored without a type or category.
            newPoi.POIType = DB.POITypes.FirstOrDefault(t => t.Name == poi.Type);
            newPoi.POICategory = DB.POICategories.FirstOrDefault(c => c.Name == poi.Category);
            newPoi.Name = poi.Name;
            newPoi.Address = poi.Address;
            newPoi.Phone = poi.Phone;
            newPoi.WebSite = poi.WebSite;
            newPoi.Description = poi.Description;
            newPoi.Comment = poi.Comment;
            // A POI without a Location gets null latitude and longitude rather than throwing.
            newPoi.Latitude = poi.Location?.Latitude;
            newPoi.Longitude = poi.Location?.Longitude;
            newPoi.Attachment = DatabaseFileHelper.ToAttachmentValue(poi.Attachment);
            // The hash tags chosen in the dialog's selector are copied to both the in-memory POI
            // and the entity so that the two agree after the save.
            poi.HashTags = poiViewModel.HashTagSelectorViewModel.SelectedHashTags;
            newPoi.HashTags = poiViewModel.HashTagSelectorViewModel.SelectedHashTags;
            DB.SaveChanges();
            return newPoi;
        }

        /// <summary>
        /// Edits an existing database POI in the same dialog and writes the changes back to that
        /// entity. Returns null when cancelled, otherwise the same entity that was passed in.
        /// </summary>
        public POI UpdatePOI(AddPOIToPOIsMessage message, POI poiDatabaseItem)
        {
            // The edit model starts from the stored entity, but its web site is taken from the
            // incoming message, so the dialog opens with the newer URL.
            var poi = new PoiViewModel(poiDatabaseItem)
            {
                WebSite = message.POI.WebSite,
            };
            if (message.Image != null)
            {
                var image = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, $"{Guid.NewGuid()}.jpg");
                poi.Attachment = DatabaseFileHelper.ToAttachmentValue(image);
                // Unlike CreatePOI, this path saves the image with SaveBitmapSourceToFile and
                // passes no explicit width or height.
                ImageHelper.SaveBitmapSourceToFile(message.Image, image);
            }
            var poiViewModel = new POIEditViewModel(this, poi);
            var poiView = new POIEditView
            {
                Owner = message.Owner != null ? message.Owner : Parent,
                DataContext = poiViewModel
            };
            // edit POI
            var result = poiView.ShowDialog();
            if (result == false)
            {
                // Only a file created by this call is deleted on cancel. The entity's existing
                // attachment stays untouched because it is still in use.
                if (message.Image != null)
                {
                    DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.POI, poi.Attachment);
                }
                return null;
            }

            // remove standard pushpin
            if (Map.ContainsPOI(poi))
            {
                Map.TryRemovePOI(poi);
                poi.Pushpin = null;
            }
            // The entity is overwritten field by field from the edited view model. Type and
            // category go through the same name lookup as in CreatePOI.
            poiDatabaseItem.GUID = poi.GUID;
            poiDatabaseItem.POIType = DB.POITypes.FirstOrDefault(t => t.Name == poi.Type);
            poiDatabaseItem.POICategory = DB.POICategories.FirstOrDefault(c => c.Name == poi.Category);
            poiDatabaseItem.Name = poi.Name;
            poiDatabaseItem.Address = poi.Address;
            poiDatabaseItem.Phone = poi.Phone;
            poiDatabaseItem.WebSite = poi.WebSite;
            poiDatabaseItem.Description = poi.Description;
            poiDatabaseItem.Comment = poi.Comment;
            poiDatabaseItem.Latitude = poi.Location?.Latitude;
            poiDatabaseItem.Longitude = poi.Location?.Longitude;
            // Hash tags are replaced only when the edited value is non-empty. Clearing all tags in
            // the dialog therefore leaves the stored tags as they were. The text is parsed and
            // then serialized again, so the stored string uses the format that GetHashTagsString
            // produces.
            if (!string.IsNullOrEmpty(poi.HashTags))
            {
                var hashTags = poiViewModel.PoiViewModel.HashTags.ParseHashTags();
                poiDatabaseItem.HashTags = hashTags.GetHashTagsString();
            }
            var attachment = DatabaseFileHelper.ToAttachmentValue(poi.Attachment);
            // The old attachment file is deleted only when the new attachment value differs,
            // ignoring case. For example, old "a.jpg" and new "b.jpg" deletes a.jpg, while old
            // "A.jpg" and new "a.jpg" keeps the file.
            if (!string.Equals(poiDatabaseItem.Attachment, attachment, StringComparison.OrdinalIgnoreCase))
            {
                DatabaseFileHelper.TryDeleteFile(DatabaseFileKind.POI, poiDatabaseItem.Attachment);
            }
            poiDatabaseItem.Attachment = attachment;
            DB.SaveChanges();
            return poiDatabaseItem;
        }
        
        #endregion

        #region Event Handler

        /// <summary>
        /// Removes a POI from the list and its pushpin from the map, on the UI thread.
        /// </summary>
        private void OnRemovePOIFromPOIs(RemovePOIFromPOIsMessage message)
        {
            try
            {
                Parent.Dispatcher.Invoke(() =>
                {
                    if (POIs.Contains(message.POI))
                    {
                        POIs.Remove(message.POI);

                        // This removal runs only when the POI was in the list.
                        if (Map.Children.Contains(message.POI.Pushpin))
                        {
                            Map.Children.Remove(message.POI.Pushpin);
                        }
                    }
                    // remove pushpin
                    if (message.POI.Pushpin != null && Map.Children.Contains(message.POI.Pushpin))
                    {
                        Map.Children.Remove(message.POI.Pushpin);
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.OnRemovePOIFromPOIs failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Opens the docked street view at the clicked POI. A POI without a location is ignored.
        /// </summary>
        private void OnPOILocationClicked(POILocationClickedMessage message)
        {
            try
            {
                Parent.Dispatcher.Invoke(() =>
                {
                    if (message.POI != null && message.POI.Location != null)
                    {
                        // Street view and hotel map share the docked browser area, so the hotel
                        // map is switched off first.
                        if (IsHotelMapActive)
                        {
                            // change active browser -> Google Street View
                            IsHotelMapActive = false;
                        }
                        // The docked street view is switched on only if no street view is already
                        // shown, docked or external. An undocked street view therefore receives
                        // the new URL without a second docked view being opened.
                        if (!IsStreetViewActive && !IsExternalStreetViewActive)
                        {
                            IsStreetViewActive = true;
                        }

                        // The "0,0.000000" format uses the invariant culture, so the decimal
                        // separator is always a dot and cannot clash with the comma between the
                        // two coordinates. It has two integer placeholders, so latitude 7.25 with
                        // longitude 11.5 gives "07.250000,11.500000".
                        string geometry = message.POI.Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," +
                                            message.POI.Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);

                        // The single format argument is 0, so the cbp part always reads
                        // "11,0,0,0,0".
                        StreetViewUrl = "https://maps.google.com/?cbll=" + geometry + string.Format("&cbp=11,{0},0,0,0&layer=c", 0);

                        IsStreetViewUrlValid = true;
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.OnPOILocationClicked failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Opens a POI link either in the modal browser window or in the docked hotel map view; any
        /// other browser mode is ignored.
        /// </summary>
        private void OnOpenPOIHyperLink(OpenPOIHyperLinkMessage message)
        {
            try
            {
                if (message.BrowserMode == WebBrowserMode.ModalWindow)
                {
                    // The modal path does not go through the dispatcher and leaves the docked view
                    // flags unchanged.
                    ModalBrowserView2.NavigateTo(message.Url, false, false, true, null);
                }
                else if (message.BrowserMode == WebBrowserMode.BrowserViewControl)
                {
                    Parent.Dispatcher.Invoke(() =>
                    {
                        // The docked area shows one view at a time, so street view is switched off
                        // before the hotel map takes over.
                        if (IsStreetViewActive)
                        {
                            // change active browser -> Hotel Search
                            IsStreetViewActive = false;
                        }

                        // The hotel view is switched on if needed, and the URL is then assigned in
                        // either case.
                        if (!IsHotelMapActive)
                        {
                            IsHotelMapActive = true;
                        }
                        HotelMapUrl = message.Url;
                    });
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.OnOpenPOIHyperLink failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// User is browsing HotelMap
        /// </summary>
        private void OnHotelPreviewPOIChanged(HotelPreviewPOIChangedMessage message)
        {
            // Moves the single shared HotelPushpin to the POI being previewed in the hotel map.
            // The try/catch sits inside the dispatched action, so exceptions raised while the
            // action runs on the UI thread are traced there.
            Parent.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // Invalid previews are ignored, and the pushpin stays wherever it was.
                    if (message.IsValid)
                    {
                        // A preview that matches a POI already in the list by name and location
                        // gets no extra pushpin, because that POI already has its own.
                        if (!POIs.Any(p => p.Name == message.POI.Name && p.Location.IsMatch(message.POI.Location)))
                        {
                            HotelPushpin.DataContext = message.POI;
                            HotelPushpin.Location = message.POI.Location;
                            // The pushpin object is reused, so it is added to the map only once
                            // and afterwards just moved.
                            if (!Map.Children.Contains(HotelPushpin))
                            {
                                Map.TryAddPushPin(HotelPushpin);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"MainViewModel.OnHotelPreviewPOIChanged failed: {ex}", "Error");
                }
            }));
        }

        /// <summary>
        /// Reacts to toolbar actions of the docked browser. Every handled action first removes the
        /// hotel preview pushpin, because the previewed hotel no longer matches the page. Actions
        /// not listed in the switch do nothing.
        /// </summary>
        private void OnBrowserViewNotification(BrowserViewMessage message)
        {
            try
            {
                Parent.Dispatcher.Invoke(() =>
                {
                    switch (message.Action)
                    {
                        case BrowserViewMessage.ActionEnum.Home:
                        case BrowserViewMessage.ActionEnum.Prev:
                        case BrowserViewMessage.ActionEnum.Next:
                        case BrowserViewMessage.ActionEnum.Navigate:
                            RemoveHotelPOIPushpin();
                            break;
                        // Undock reopens each active docked view in the modal browser and clears
                        // its docked flag. Each flag is checked separately, so more than one view
                        // can be moved in one call.
                        case BrowserViewMessage.ActionEnum.Undock:
                            {
                                RemoveHotelPOIPushpin();

                                if (IsHotelMapActive)
                                {
                                    // The hotel map is reopened at the saved search URL, not at
                                    // the page the docked view currently shows.
                                    ModalBrowserView2.NavigateTo(Settings.Default.HotelSearchUrl, false, true, false, null);
                                    IsHotelMapActive = false;
                                }
                                if (IsStreetViewActive)
                                {
                                    // Street view prefers the URL carried by the message and falls
                                    // back to the last StreetViewUrl. It opens under the
                                    // "StreetViewInstance" name that OnModalWebBrowserClosed
                                    // checks when the window closes.
                                    if (message.HasUrl)
                                    {
                                        ModalBrowserView2.NavigateTo(message.Url, false, true, false, "StreetViewInstance");
                                    }
                                    else
                                    {
                                        ModalBrowserView2.NavigateTo(StreetViewUrl, false, true, false, "StreetViewInstance");
                                    }
                                    IsStreetViewActive = false;
                                    // External street view stays marked active, so
                                    // OnModalWebBrowserClosed can clear it and remove the street
                                    // view pushpins later.
                                    IsExternalStreetViewActive = true;
                                }
                                if (IsInfoSitesViewActive)
                                {
                                    if (message.HasUrl)
                                    {
                                        ModalBrowserView2.NavigateTo(message.Url, false, true, false, null);
                                    }
                                    else
                                    {
                                        // Without a URL in the message, the info sites view
                                        // reopens at the saved favorite.
                                        ModalBrowserView2.NavigateTo(Settings.Default.InfoSitesFavoriteUrl, false, true, false, null);
                                    }
                                    IsInfoSitesViewActive = false;
                                }
                            }
                            break;
                        // Close turns off all four browser view flags, docked and external alike.
                        case BrowserViewMessage.ActionEnum.Close:
                            {
                                RemoveHotelPOIPushpin();

                                if (IsHotelMapActive)
                                {
                                    IsHotelMapActive = false;
                                }
                                if (IsStreetViewActive)
                                {
                                    IsStreetViewActive = false;
                                }
                                if (IsInfoSitesViewActive)
                                {
                                    IsInfoSitesViewActive = false;
                                }
                                if (IsExternalStreetViewActive)
                                {
                                    IsExternalStreetViewActive = false;
                                }
                            }
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.OnBrowserViewNotification failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Tidies up after the modal browser closes. It keeps a usable street view URL, clears the
        /// external street view flag for its instance, and removes street view pushpins once no
        /// street view is shown.
        /// </summary>
        private void OnModalWebBrowserClosed(ModalWebBrowserClosedMessage message)
        {
            try
            {
                Parent.Dispatcher.Invoke(() =>
                {
                    if (!string.IsNullOrEmpty(message.CurrentUrl))
                    {
                        // Only a final URL matching this Google Maps "@…/data=" pattern replaces
                        // StreetViewUrl. A URL from any other page keeps the previous location for
                        // the next time street view opens.
                        var streetViewRegexPatterns = new Regex[]
                        {
                            new Regex(@"^(http|https)://www.google.[a-z]*/maps/@.*/data=.*"),
                        };
                        if (streetViewRegexPatterns.Any(r => r.IsMatch(message.CurrentUrl)))
                        {
                            StreetViewUrl = message.CurrentUrl;
                        }
                    }
                    // This name must match the one passed to NavigateTo for street view in
                    // OnBrowserViewNotification; with any other name the flag stays set.
                    if (message.InstanceName == "StreetViewInstance")
                    {
                        IsExternalStreetViewActive = false;
                    }
                    // Each of the three street view pushpins is removed only when neither the
                    // docked nor the external street view is still active and that pushpin exists.
                    if (!IsStreetViewActive && !IsExternalStreetViewActive && StreetViewPushpin != null)
                    {
                        Map.TryRemovePushpin(StreetViewPushpin);
                    }
                    if (!IsStreetViewActive && !IsExternalStreetViewActive && StreetViewRoutePointPushpin != null)
                    {
                        Map.TryRemovePushpin(StreetViewRoutePointPushpin);
                    }
                    if (!IsStreetViewActive && !IsExternalStreetViewActive && StreetViewTrackPointPushpin != null)
                    {
                        Map.TryRemovePushpin(StreetViewTrackPointPushpin);
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.OnModalWebBrowserClosed failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Takes the shared hotel pushpin off the map and clears its data and location, so a stale
        /// preview is not shown when the pushpin is added again.
        /// </summary>
        private void RemoveHotelPOIPushpin()
        {
            if (Map.Children.Contains(HotelPushpin))
            {
                Map.Children.Remove(HotelPushpin);
            }
            HotelPushpin.DataContext = null;
            HotelPushpin.Location = null;
        }

        /// <summary>
        /// Stores a new home address and location in the settings and moves the map and home
        /// pushpin to match. A null Location clears the home instead.
        /// </summary>
        private void OnUpdateHomeLocation(UpdateHomeLocationMessage message)
        {
            try
            {
                Settings.Default.HomeAddress = message.HomeAddress;
                Settings.Default.HomeLocation = message.HomeLocation;

                if (message.Location != null)
                {
                    // The backing field is assigned directly, and the map center is then read back
                    // through the MyLocation property.
                    myLocation = message.Location;
                    Map.Center = MyLocation;
                    // Zoom 15 centers closely on the new home. The clearing branch below uses zoom
                    // 5 for a wide view.
                    Map.ZoomLevel = 15;
                    HomePushpin.Location = message.Location;
                    if (!Map.Children.Contains(HomePushpin))
                    {
                        Map.TryAddPushPin(HomePushpin);
                    }
                }
                else
                {
                    // clear home location
                    myLocation = null;
                    HomePushpin.Location = null;
                    Map.Center = MyLocation;
                    Map.ZoomLevel = 5;
                    if (Map.Children.Contains(HomePushpin))
                    {
                        Map.Children.Remove(HomePushpin);
                    }
                }

                // The range marker is reset and drawn again in both branches, so it follows the
                // new or cleared home location.
                ResetRangeMarker();
                DisplayRangeMarker();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.OnUpdateHomeLocation failed: {ex}", "Error");
            }
        }
        
        private void OnIsBrowserInitializedChanged(BrowserIsInitializedMessage message)
        {
        }

        /// <summary>
        /// Wraps the changed track in a new view model and redraws it. The track info panel is
        /// updated only while it is visible; a hidden panel keeps its old track.
        /// </summary>
        private void OnTrackMetricsChanged(TrackMetricsChangedMessage message)
        {
            CurrentTrack = new CurrentTrackViewModel(message.Track);

            DisplayTrackOnMap(CurrentTrack, true, false);

            if (TrackInfo.IsVisible)
            {
                TrackInfo.CurrentTrack = CurrentTrack;
            }
        }
        
        /// <summary>
        /// A message with a route replaces the current route and redraws it. A message with only a
        /// route point just refreshes the visible route info. A message with neither does nothing.
        /// </summary>
        private void OnRouteMetricsChanged(RouteMetricsChangedMessage message)
        {
            if (message.Route != null)
            {
                CurrentRoute = message.Route;

                DisplayRouteOnMap(CurrentRoute, true, false);

                if (RouteInfo.IsVisible)
                {
                    RouteInfo.CurrentRoute = CurrentRoute;
                    RouteInfo.RefreshRouteInfos();
                }
            }
            else if (message.RoutePoint != null)
            {
                if (RouteInfo.IsVisible)
                {
                    RouteInfo.RefreshRouteInfos();
                }
            }
        }

        /// <summary>
        /// Stores the selected favorite as the start URL of the active browser view and saves the
        /// settings at once.
        /// </summary>
        private void OnFavoritesSelectionChanged(FavoritesSelectionChangedMessage message)
        {
            if (message.Favorite != null)
            {
                // The hotel search URL changes only when the hotel map is active and the URL is
                // one of the hotel map favorites.
                if (IsHotelMapActive && BrowserFavorites.HotelMapFavorites.Any(f => f.Url == message.Favorite.Url))
                {
                    Settings.Default.HotelSearchUrl = message.Favorite.Url;
                    Settings.Default.Save();
                }
                if (IsInfoSitesViewActive)
                {
                    // For the info sites view, portal URLs are accepted as well as listed info
                    // site favorites.
                    if (BrowserFavorites.IsPortalUrl(message.Favorite.Url) || BrowserFavorites.InfoSitesFavorites.Any(f => f.Url == message.Favorite.Url))
                    {
                        Settings.Default.InfoSitesFavoriteUrl = message.Favorite.Url;
                        Settings.Default.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first info site favorite whose URL contains the given text. If none matches,
        /// nothing changes. A null URL makes Contains throw, and the exception is caught and
        /// traced.
        /// </summary>
        private void OnSelectedInfoSiteChanged(SelectedInfoSiteChangedMessage message)
        {
            try
            {
                // select favorite by URL
                var favorite = BrowserFavorites.InfoSitesFavorites.FirstOrDefault(s => s.Url.Contains(message.URL));
                if (favorite != null)
                {
                    // The info sites view is activated before the message is sent, so when
                    // OnFavoritesSelectionChanged receives that message it finds the view active
                    // and can store the URL.
                    IsInfoSitesViewActive = true;

                    InfoSitesBrowserViewModel.CurrentFavorite = favorite;
                    Messenger.Default.Send(new FavoritesSelectionChangedMessage(favorite));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.OnSelectedInfoSiteChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Marks the database view closed and rebuilds the map if nothing is left to show. Because
        /// of the short-circuit, a null CurrentTrack triggers InitMap even when a route is
        /// selected. A track that is invalid triggers it only when no route is selected.
        /// </summary>
        private void OnDatabaseViewClosed(DatabaseViewClosedMessage message)
        {
            IsDatabaseViewActive = false;
            if (CurrentTrack == null || (!CurrentTrack.IsValid && !Routes.Any(r => r.IsSelected)))
            {
                // InitMap is started without being awaited, and failures are only traced.
                InitMap(false).FireAndForgetSafe(ex => System.Diagnostics.Trace.WriteLine($"InitMap failed: {ex}", "Error"));
            }
        }

        /// <summary>
        /// Starts InitMap without awaiting it, so the track or route drawing below can run before
        /// the map setup has finished. A valid track takes precedence, and the route is drawn only
        /// when no valid track exists.
        /// </summary>
        private void OnInitializeMap(InitializeMapMessage message)
        {
            InitMap(message.CenterMap).FireAndForgetSafe(ex => System.Diagnostics.Trace.WriteLine($"InitMap failed: {ex}", "Error"));
            if (CurrentTrack != null && CurrentTrack.IsValid)
            {
                DisplayTrackOnMap(CurrentTrack, true, false);
            }
            else if (CurrentRoute != null && CurrentRoute.IsValid)
            {
                DisplayRouteOnMap(CurrentRoute, true, false);
            }
        }

        /// <summary>
        /// Redraws in a fixed order of preference: a non-empty list of tracks, then a single valid
        /// track, then a valid route. Only the first match is drawn.
        /// </summary>
        private void OnRedrawTrackOfRoute(RedrawTrackOfRouteMessage message)
        {
            if (message.Tracks != null && message.Tracks.Count > 0)
            {
                CurrentTrack = new CurrentTrackViewModel(message.Tracks);
                DisplayTrackOnMap(CurrentTrack, false, false);
            }
            else if (message.Track != null && message.Track.IsValid)
            {
                CurrentTrack = new CurrentTrackViewModel(message.Track);
                DisplayTrackOnMap(CurrentTrack, false, false);
            }
            else if (message.Route != null && message.Route.IsValid)
            {
                CurrentRoute = message.Route;
                DisplayRouteOnMap(CurrentRoute, false, false);
            }
        }

        /// <summary>
        /// Applies map control actions, but only those addressed to this map by name. Other maps
        /// that share the message type are ignored.
        /// </summary>
        private void OnMapControlsChanged(MapControlsMessage message)
        {
            if (message.ParentName != Map.Name)
            {
                // other map was the sender
                return;
            }
            try
            {
                var zoomLevel = Map.ZoomLevel;

                if (message.ActionName == MapControlsAction.In)
                {
                    // Zoom moves in 0.5 steps and only while below 21 or above 4.5. From 20.8 one
                    // step gives 21.3, and from 4.6 one step out gives 4.1, so the final values
                    // can go slightly past these limits.
                    if (zoomLevel < 21)
                    {
                        zoomLevel += 0.5;
                        Map.ZoomLevel = zoomLevel;
                    }
                }
                else if (message.ActionName == MapControlsAction.Out)
                {
                    if (zoomLevel > 4.5)
                    {
                        zoomLevel -= 0.5;
                        Map.ZoomLevel = zoomLevel;
                    }
                }
                else if (message.ActionName == MapControlsAction.HeadingNorth)
                {
                    Map.Heading = 0;
                }
                else if (message.ActionName == MapControlsAction.HeadingNorthLocked)
                {
                    IsMapHeadingLocked = true;
                }
                else if (message.ActionName == MapControlsAction.HeadingNorthUnLocked)
                {
                    IsMapHeadingLocked = false;
                }
                else if (message.ActionName == MapControlsAction.Home)
                {
                    // Home recenters only when a valid home location exists. While a street view
                    // is shown, its URL is moved to the home location too.
                    if (MyLocation != null && MyLocation.IsValid())
                    {
                        Map.Center = MyLocation;
                        Map.TryAddPushPin(HomePushpin);
                        if (IsStreetViewActive || IsExternalStreetViewActive)
                        {
                            StreetViewUrl = StreetViewHelper.CreateURLFromLocation(MyLocation);
                        }
                    }
                }
                else if (message.ActionName == MapControlsAction.CenterTrackOrRoute)
                {
                    ExecuteCenterRouteOrTrackOnMapCommand();
                }
                else if (message.ActionName == MapControlsAction.ChangeMapMode)
                {
                    // A given map mode is set directly; without one, the toggle command cycles the
                    // mode if it can run.
                    if (message.MapModeEnum.HasValue)
                    {
                        SetMapMode(message.MapModeEnum.Value, true);
                    }
                    else
                    {
                        if (ToggleMapModeCommand.CanExecute(null))
                        {
                            ToggleMapModeCommand.Execute(null);
                        }
                    }
                }
                else if (message.ActionName == MapControlsAction.Rotate)
                {
                    Map.Heading = message.Heading;
                }
                else
                {
                    // An unknown action throws here, and the catch below traces the exception, so
                    // the call returns without any effect.
                    throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.OnMapControlsChanged failed: {ex}", "Error");
            }
        }
        
        /// <summary>
        /// Opens or hides the database view depending on its current state, through the matching
        /// command and only when that command can execute.
        /// </summary>
        private void OnToggleDatabaseViewVisibility(ToggleDatabaseViewMessage message)
        {
            if (!IsDatabaseViewActive)
            {
                if (OpenDatabaseViewCommand.CanExecute(null))
                {
                    OpenDatabaseViewCommand.Execute(null);
                }
            }
            else
            {
                if (HideDatabaseViewCommand.CanExecute(null))
                {
                    HideDatabaseViewCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Forwards the toggle to StreetViewCommand, honoring its CanExecute state.
        /// </summary>
        private void OnToggleStreetViewVisibility(ToggleStreetViewMessage message)
        {
            if (StreetViewCommand.CanExecute(null))
            {
                StreetViewCommand.Execute(null);
            }
        }
        #endregion
    }
}
