/*
 * Shows one point of interest with its attached photo in a popup. DisplayInfos copies the fields
 * from another IInfoProvider and clears the cached picture. Reading Image then loads the picture
 * from disk, and the popup is sized from its shape and opened only if a picture loaded. Every
 * command sets IsOpen to false and then acts, except the previous/next picture commands. Route
 * commands load the POI by GUID from the database and pass it to MainViewModel.Current. Edit,
 * enlarge, delete and picture navigation send messages through Messenger.Default, and the website
 * and location commands open ModalBrowserView2.
 */
namespace DorsaTia.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using GalaSoft.MvvmLight.Messaging;
    using DorsaTia.Commands;
    using DorsaTia.Contracts;
    using DorsaTia.CustomControls;
    using DorsaTia.DataModel;
    using DorsaTia.Extensions;
    using DorsaTia.Helpers;
    using DorsaTia.Managers;
    using DorsaTia.Messages;
    using DorsaTia.Properties;
    using DorsaTia.Views;

    /// <summary>
    /// Implements IInfoProvider itself, so the enlarge and delete commands can pass this instance,
    /// with every displayed field, as the message payload.
    /// </summary>
    public class PhotoPopupViewModel : ViewModelBase, IInfoProvider, IPopupProvider, IPopupCommandProvider
    {
        /// <summary>
        /// Layout state, written only by DisplayInfos and bound by the view; the popup opens at the
        /// end of DisplayInfos once these are set.
        /// </summary>
        private bool isOpen;
        private bool isPortraitMode;
        private double adaptiveHeight;
        private double adaptiveWidth;

        /// <summary>
        /// Key of the displayed POI; the route commands look it up in the database, and the edit
        /// and picture navigation messages carry it.
        /// </summary>
        private string guid;
        private string category;
        private string type;
        private string name;
        private string description;
        private string comment;
        private string address;
        private string phone;
        private string website;
        private double? latitude;
        private double? longitude;
        private double? elevation;
        /// <summary>
        /// Set only when both coordinates are present, so a POI without coordinates keeps the text
        /// of the previously shown POI.
        /// </summary>
        private string locationDisplayText;
        private string attachment;
        private string exifInfo;
        private bool isPrewiewItem;
        private string hashTags;

        /// <summary>
        /// Cache behind Image; null means "not loaded yet", so the next read of Image tries to load
        /// from disk again.
        /// </summary>
        private BitmapSource image;

        /// <summary>
        /// Each command is created on first read of its property and the same instance is returned
        /// afterwards.
        /// </summary>
        private ICommand startRouteHereCommand;
        private ICommand createViaPointHereCommand;
        private ICommand endRouteHereCommand;
        private ICommand closeCommand;
        private ICommand editCommand;
        private ICommand editPhotoCommand;
        private ICommand enlargeCommand;
        private ICommand openWebSiteCommand;
        private ICommand deletePermanentlyCommand;
        private ICommand deleteCommand;
        private ICommand openLocationCommand;
        private ICommand showPreviousPictureCommand;
        private ICommand showNextPictureCommand;
        private ICommand getWikipediaInfosCommand;
        private ICommand getAiInfosCommand;

        /// <summary>
        /// Popup starts closed. The registration uses this instance as recipient, so the handler
        /// runs for every HashTagClickedMessage sent through Messenger.Default, whatever POI it
        /// came from.
        /// </summary>
        public PhotoPopupViewModel()
        {
            this.IsOpen = false;

            // Register to clicked HashTag message
            Messenger.Default.Register<HashTagClickedMessage>(this, this.OnHashTagClicked);
        }

        /// <summary>
        /// Drops the cached bitmap without raising a change notification; a later read of Image
        /// loads the file again if the attachment is still a photo.
        /// </summary>
        public void CleanUp()
        {
            this.image = null;
        }

        /// <summary>
        /// The previous/next picture commands set this to true; the hashtag handler, the close
        /// command and most other actions set it to false before acting.
        /// </summary>
        public bool RemainOpen { get; set; }

        /// <summary>
        /// A click on any hashtag closes the popup, whatever this popup is showing.
        /// </summary>
        private void OnHashTagClicked(HashTagClickedMessage obj)
        {
            this.RemainOpen = false;
            this.IsOpen = false;
        }

        public bool IsOpen
        {
            get => this.isOpen;
            set => base.SetProperty(ref this.isOpen, value);
        }

        public bool IsPortraitMode
        {
            get => this.isPortraitMode;
            set => base.SetProperty(ref this.isPortraitMode, value);
        }

        public double AdaptiveHeight
        {
            get => this.adaptiveHeight;
            set => base.SetProperty(ref this.adaptiveHeight, value);
        }

        public double AdaptiveWidth
        {
            get => this.adaptiveWidth;
            set => base.SetProperty(ref this.adaptiveWidth, value);
        }

        public string GUID
        {
            get
            {
                return this.guid;
            }

            set
            {
                base.SetProperty(ref this.guid, value);
            }
        }

        public string Category
        {
            get
            {
                return this.category;
            }

            set
            {
                base.SetProperty(ref this.category, value);
            }
        }

        public string Type
        {
            get
            {
                return this.type;
            }

            set
            {
                base.SetProperty(ref this.type, value);
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                base.SetProperty(ref this.name, value);
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                base.SetProperty(ref this.description, value);
            }
        }

        public string Comment
        {
            get
            {
                return this.comment;
            }

            set
            {
                base.SetProperty(ref this.comment, value);
            }
        }

        public string Address
        {
            get => this.address;
            set => base.SetProperty(ref this.address, value);
        }

        public string Phone
        {
            get => this.phone;
            set => base.SetProperty(ref this.phone, value);
        }

        public string WebSite
        {
            get => this.website;
            set => base.SetProperty(ref this.website, value);
        }

        public double? Latitude
        {
            get => this.latitude;
            set => base.SetProperty(ref this.latitude, value);
        }

        public double? Longitude
        {
            get => this.longitude;
            set => base.SetProperty(ref this.longitude, value);
        }

        public double? Elevation
        {
            get => this.elevation;
            set => base.SetProperty(ref this.elevation, value);
        }

        public string LocationDisplayText
        {
            get
            {
                return this.locationDisplayText;
            }

            set
            {
                base.SetProperty(ref this.locationDisplayText, value);
            }
        }

        public string Attachment
        {
            get
            {
                return this.attachment;
            }

            set
            {
                base.SetProperty(ref this.attachment, value);
            }
        }

        public string ExifInfo
        {
            get
            {
                return this.exifInfo;
            }

            set
            {
                base.SetProperty(ref this.exifInfo, value);
            }
        }

        public bool IsPrewiewItem
        {
            get
            {
                return this.isPrewiewItem;
            }

            set
            {
                base.SetProperty(ref this.isPrewiewItem, value);
            }
        }

        public string HashTags
        {
            get => this.hashTags;
            set => base.SetProperty(ref this.hashTags, value);
        }

        /// <summary>
        /// Loads the picture once and serves the cached bitmap after that. Any exception is
        /// swallowed and null is returned, leaving the cache empty so the next read retries.
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                try
                {
                    // Loads only when nothing is cached, the attachment name maps to an existing
                    // file, and its extension marks it as a photo; otherwise whatever is cached,
                    // possibly null, is returned.
                    if (this.image is null &&
                        !string.IsNullOrEmpty(this.Attachment) &&
                        File.Exists(CachedFileHelper.GetAttachedPicturePath(this.Attachment)) &&
                        this.IsAttachmentTypePhoto)
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad reads the whole file during EndInit, so the file is not kept open
                        // after loading. IgnoreImageCache makes WPF read the file again instead of
                        // reusing an earlier decode of the same URI.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        bitmap.UriSource = new Uri(CachedFileHelper.GetAttachedPicturePath(this.Attachment));
                        bitmap.EndInit();
                        // Freezing makes the bitmap read-only so it can be shared with the binding
                        // engine on any thread.
                        bitmap.Freeze();

                        this.image = bitmap;
                    }

                    return this.image;
                }
                catch (Exception)
                {
                }

                return null;
            }
        }

        /// <summary>
        /// False for a null or empty attachment name, otherwise true only if the mapped path exists
        /// on disk at the moment of the call.
        /// </summary>
        public bool IsAttachmentValid
        {
            get
            {
                if (string.IsNullOrEmpty(this.Attachment))
                {
                    return false;
                }

                var path = CachedFileHelper.GetAttachedPicturePath(this.Attachment);
                return File.Exists(path);
            }
        }

        /// <summary>
        /// Decides by file extension alone, lowercased first: "IMG_01.JPG" gives ".jpg" and counts,
        /// while "map.png" or a name without extension (empty extension) does not.
        /// </summary>
        private bool IsAttachmentTypePhoto
        {
            get
            {
                if (!this.IsAttachmentValid)
                {
                    return false;
                }

                var extension = Path.GetExtension(this.Attachment.ToLowerInvariant());
                if (extension == ".jpg" || extension == ".jpeg" || extension == ".heic")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The entry point for showing a POI: it replaces every field, recomputes layout and
        /// decides whether the popup opens.
        /// </summary>
        public void DisplayInfos(IInfoProvider infos)
        {
            this.GUID = infos.GUID;
            this.Category = infos.Category;
            this.Type = infos.Type;
            this.Name = infos.Name;
            this.Description = infos.Description;
            this.Comment = infos.Comment;
            this.Address = infos.Address;
            this.Phone = infos.Phone;
            this.WebSite = infos.WebSite;
            this.Latitude = infos.Latitude;
            this.Longitude = infos.Longitude;
            this.Elevation = infos.Elevation;
            this.Attachment = infos.Attachment;
            this.ExifInfo = infos.ExifInfo;
            this.HashTags = infos.HashTags;
            // Clearing the cache and raising "Image" makes bindings read the property again, which
            // loads the new POI's picture instead of the previous one.
            this.image = null;
            this.OnPropertyChanged("Image");

            if (this.Latitude.HasValue)
            {
                if (this.Longitude.HasValue)
                {
                    // Invariant culture keeps "." as the decimal point with five decimals, e.g.
                    // 48.137154 and -122.419416 give "48.13715, -122.41942".
                    var lat = this.Latitude.Value.ToString("0,0.00000", CultureInfo.InvariantCulture);
                    var lon = this.Longitude.Value.ToString("0,0.00000", CultureInfo.InvariantCulture);
                    this.LocationDisplayText = lat + ", " + lon;
                }
            }

            // Reading Image here is what triggers the load; without a loadable photo the popup
            // stays closed and no size is computed.
            if (this.Image is null)
            {
                this.IsOpen = false;
                return;
            }

            // Height over width: a 4000 x 3000 photo gives 0.75, which is at least 0.7 and counts
            // as portrait, while 1920 x 1080 gives 0.5625 and counts as landscape.
            var aspectRatio = this.Image.Height / this.Image.Width;
            this.IsPortraitMode = aspectRatio >= 0.7;
            if (this.IsPortraitMode)
            {
                // Portrait: height is 90% of the main window and width follows the ratio plus a
                // fixed 210; a 1000-high window and ratio 0.75 give 900 high and 900 / 0.75 + 210
                // = 1410 wide.
                this.AdaptiveHeight = MainViewModel.GetMainWindow().ActualHeight * 0.9;
                this.AdaptiveWidth = (this.AdaptiveHeight / aspectRatio) + 210;
            }
            else
            {
                // Landscape: width is 90% of the main window and height follows the ratio plus a
                // fixed 150; a 1600-wide window and ratio 0.5625 give 1440 wide and 1440 * 0.5625
                // + 150 = 960 high.
                this.AdaptiveWidth = MainViewModel.GetMainWindow().ActualWidth * 0.9;
                this.AdaptiveHeight = (this.AdaptiveWidth * aspectRatio) + 150;
            }

            this.IsOpen = true;
        }

        /// <summary>
        /// Always executable; if the POI is not found in the database, running it only closes the
        /// popup.
        /// </summary>
        public ICommand StartRouteHereCommand
        {
            get
            {
                return this.startRouteHereCommand ??
                    (this.startRouteHereCommand = new CommandHandler(() => this.ExecuteStartRouteHereCommand(), () => true));
            }
        }

        /// <summary>
        /// Closes the popup first, then reads the POI by GUID through a fresh database context. The
        /// POI is wrapped in a PoiViewModel so MainViewModel can build the route from it. Any
        /// failure is shown in an error box.
        /// </summary>
        private void ExecuteStartRouteHereCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;
                var db = MainViewModel.GetDatabaseContext();
                var poi = db.POIs.FirstOrDefault(p => p.GUID == this.GUID);
                if (poi != null)
                {
                    MainViewModel.Current.CreateRouteFromPOI(new PoiViewModel(poi));
                    // The map is centered on the new route.
                    MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, setMapCenter: true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to start the route at this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Enabled only while a valid current route with at least two points exists and this POI's
        /// guid appears among MainViewModel.Current.POIs, since a via point needs a route to insert
        /// into.
        /// </summary>
        public ICommand CreateViaPointHereCommand
        {
            get
            {
                return this.createViaPointHereCommand ??
                    (this.createViaPointHereCommand = new CommandHandler(() => this.ExecuteCreateViaPointHereCommand(), () => MainViewModel.Current.CurrentRoute != null && MainViewModel.Current.IsCurrentRouteValid && MainViewModel.Current.CurrentRoute.RoutePoints != null && MainViewModel.Current.CurrentRoute.RoutePoints.Count >= 2 && MainViewModel.Current.POIs != null && MainViewModel.Current.POIs.Count > 0 && MainViewModel.Current.POIs.Any(p => p.GUID == this.guid)));
            }
        }

        /// <summary>
        /// Same lookup and error handling as the start command, but the POI is added to the current
        /// route as a via point.
        /// </summary>
        private void ExecuteCreateViaPointHereCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;
                var db = MainViewModel.GetDatabaseContext();
                var poi = db.POIs.FirstOrDefault(p => p.GUID == this.GUID);
                if (poi != null)
                {
                    MainViewModel.Current.CreateViaPointFromPOI(new PoiViewModel(poi));
                    // The map center stays where it is, unlike the start and end commands, which
                    // recenter.
                    MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, setMapCenter: false);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to start the route at this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand EndRouteHereCommand
        {
            get
            {
                return this.endRouteHereCommand ??
                    (this.endRouteHereCommand = new CommandHandler(() => this.ExecuteEndRouteHereCommand(), () => true));
            }
        }

        /// <summary>
        /// Same lookup as the start command; the POI becomes the destination of a new route and the
        /// map recenters on it.
        /// </summary>
        private void ExecuteEndRouteHereCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;
                var db = MainViewModel.GetDatabaseContext();
                var poi = db.POIs.FirstOrDefault(p => p.GUID == this.GUID);
                if (poi != null)
                {
                    MainViewModel.Current.CreateRouteToPOI(new PoiViewModel(poi));
                    MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, setMapCenter: true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to craete a route to this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return this.closeCommand ??
                    (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(), () => true));
            }
        }

        /// <summary>
        /// Clears RemainOpen before closing.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            this.RemainOpen = false;
            this.IsOpen = false;
        }

        public ICommand EditCommand
        {
            get
            {
                return this.editCommand ??
                    (this.editCommand = new CommandHandler(() => this.ExecuteEditCommand(), () => true));
            }
        }

        /// <summary>
        /// Only the GUID is sent; whoever receives EditPOIMessage loads and edits the POI itself.
        /// </summary>
        private void ExecuteEditCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                var message = new EditPOIMessage(this.GUID);
                Messenger.Default.Send(message);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"{ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand EditPhotoCommand
        {
            get
            {
                return this.editPhotoCommand ??
                    (this.editPhotoCommand = new CommandHandler(() => this.ExecuteEditPhotoCommand(), () => true));
            }
        }

        /// <summary>
        /// Opens the attached file in the external Windows Photos app, and only if the mapped path
        /// exists; otherwise the popup just closes.
        /// </summary>
        private void ExecuteEditPhotoCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;
                var path = CachedFileHelper.GetAttachedPicturePath(this.Attachment);
                if (File.Exists(path))
                {
                    ImageHelper.OpenPhotoInWindowsPhotosApp(path);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"{ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand EnlargeCommand
        {
            get
            {
                return this.enlargeCommand ??
                    (this.enlargeCommand = new CommandHandler(() => this.ExecuteEnlargeCommand(), () => true));
            }
        }

        /// <summary>
        /// Sends this view model itself, so the receiver can show an enlarged view with all the
        /// current fields and the loaded picture.
        /// </summary>
        private void ExecuteEnlargeCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                var message = new EnlargeInfoPopupViewMessage(this);
                Messenger.Default.Send(message);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"{ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand OpenWebSiteCommand
        {
            get
            {
                return this.openWebSiteCommand ??
                    (this.openWebSiteCommand = new CommandHandler(() => this.ExecuteOpenWebSiteCommand(), () => true));
            }
        }

        /// <summary>
        /// Does nothing beyond closing when WebSite is null or empty. Otherwise it opens a modal
        /// browser titled with the POI's type, name, category and coordinates.
        /// </summary>
        private void ExecuteOpenWebSiteCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;
                if (!string.IsNullOrEmpty(this.WebSite))
                {
                    // Each part gets a trailing " - " only when non-empty: Type "Museum", empty
                    // Name, Category "Culture" and location "48.13715, 11.57612" give the title
                    // "POI: Museum - Culture - 48.13715, 11.57612".
                    var type = !string.IsNullOrEmpty(this.Type) ? this.Type + " - " : string.Empty;
                    var name = !string.IsNullOrEmpty(this.Name) ? this.Name + " - " : string.Empty;
                    var category = !string.IsNullOrEmpty(this.Category) ? this.Category + " - " : string.Empty;

                    // A street view link is not opened as stored; a Google Maps street view URL is
                    // rebuilt from the POI's own coordinates with six decimals.
                    if (PoiViewModel.IsStreetViewUrl(this.WebSite))
                    {
                        var coordinates = this.Latitude.Value.ToString("0,0.000000", System.Globalization.CultureInfo.InvariantCulture) + "," +
                                                        this.Longitude.Value.ToString("0,0.000000", System.Globalization.CultureInfo.InvariantCulture);
                        var url = "https://maps.google.com?cbll=" + coordinates + "&cbp=11,0,0,0,0&layer=c";
                        ModalBrowserView2.NavigateTo("POI: " + type + name + category + this.LocationDisplayText, url);
                    }
                    else
                    {
                        ModalBrowserView2.NavigateTo("POI: " + type + name + category + this.LocationDisplayText, this.WebSite);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to open the website: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand DeletePermanentlyCommand
        {
            get
            {
                return this.deletePermanentlyCommand ??
                    (this.deletePermanentlyCommand = new CommandHandler(() => this.ExecuteDeletePermanentlyCommand(), () => true));
            }
        }

        /// <summary>
        /// The popup closes before the Yes/No question. Only a Yes answer sends the delete message
        /// with deletePermanently set to true.
        /// </summary>
        private void ExecuteDeletePermanentlyCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;
                if (MessageBoxEx.Show(Resources.Message_DeletePOIPermanently, Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    var message = new DeletePOIMessage(this, deletePermanently: true);
                    Messenger.Default.Send(message);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"{ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return this.deleteCommand ??
                    (this.deleteCommand = new CommandHandler(() => this.ExecuteDeleteCommand(), () => true));
            }
        }

        /// <summary>
        /// Sends the delete message at once, with no confirmation and without the deletePermanently
        /// argument, unlike the permanent variant.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                var message = new DeletePOIMessage(this);
                Messenger.Default.Send(message);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"{ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand OpenLocationCommand
        {
            get
            {
                return this.openLocationCommand ??
                    (this.openLocationCommand = new CommandHandler(() => this.ExecuteOpenLocationCommand(), () => true));
            }
        }

        /// <summary>
        /// Opens Google Maps street view at the POI's coordinates in the modal browser, titled like
        /// the website command.
        /// </summary>
        private void ExecuteOpenLocationCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                // Nothing is opened unless both coordinates pass DoubleExtensions.IsValid; the
                // popup is still closed.
                if (DoubleExtensions.IsValid(this.Latitude) && DoubleExtensions.IsValid(this.Longitude))
                {
                    var type = !string.IsNullOrEmpty(this.Type) ? this.Type + " - " : string.Empty;
                    var name = !string.IsNullOrEmpty(this.Name) ? this.Name + " - " : string.Empty;
                    var category = !string.IsNullOrEmpty(this.Category) ? this.Category + " - " : string.Empty;

                    // Six decimals in invariant culture, joined without a space, e.g.
                    // "48.137154,11.576124" as the cbll parameter.
                    var coordinates = this.Latitude.Value.ToString("0,0.000000", System.Globalization.CultureInfo.InvariantCulture) + "," +
                                        this.Longitude.Value.ToString("0,0.000000", System.Globalization.CultureInfo.InvariantCulture);
                    var url = "https://maps.google.com/?cbll=" + coordinates + "&cbp=11,0,0,0,0&layer=c";
                    ModalBrowserView2.NavigateTo("POI: " + type + name + category + this.LocationDisplayText, url);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to open the location: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public ICommand ShowPreviousPictureCommand
        {
            get
            {
                return this.showPreviousPictureCommand ??
                    (this.showPreviousPictureCommand = new CommandHandler(() => this.ExecuteShowPreviousPictureCommand(), () => true));
            }
        }

        /// <summary>
        /// The only command that leaves IsOpen untouched. RemainOpen is set to true and the message
        /// asks for the picture before this GUID, in large size.
        /// </summary>
        private void ExecuteShowPreviousPictureCommand()
        {
            // Show previous picture
            try
            {
                this.RemainOpen = true;
                var message = new ShowPhotoPOIMessage(this.GUID, ShowPhotoPOIMessage.NavigationEnum.Previous, ShowPhotoPOIMessage.SizeEnum.Large);
                Messenger.Default.Send(message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("PhotoPopupViewModel.ExecuteShowPreviousPictureCommand failed: {0}", ex), "Error");
            }
        }

        public ICommand ShowNextPictureCommand
        {
            get
            {
                return this.showNextPictureCommand ??
                    (this.showNextPictureCommand = new CommandHandler(() => this.ExecuteShowNextPictureCommand(), () => true));
            }
        }

        /// <summary>
        /// Mirror of the previous-picture command, asking for the picture after this GUID.
        /// </summary>
        private void ExecuteShowNextPictureCommand()
        {
            // Show next picture
            try
            {
                this.RemainOpen = true;
                var message = new ShowPhotoPOIMessage(this.GUID, ShowPhotoPOIMessage.NavigationEnum.Next, ShowPhotoPOIMessage.SizeEnum.Large);
                Messenger.Default.Send(message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("PhotoPopupViewModel.ExecuteShowNextPictureCommand failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Enabled only with both coordinates present and while neither quick routing nor offline
        /// mode is active.
        /// </summary>
        public ICommand GetWikipediaInfosCommand
        {
            get
            {
                // CommandHandler takes the async lambda as a plain action, so nothing awaits it;
                // errors are handled inside ExecuteGetWikipediaInfosCommand.
                return this.getWikipediaInfosCommand ??
                    (this.getWikipediaInfosCommand = new CommandHandler(async () => await this.ExecuteGetWikipediaInfosCommand(), () => this.Latitude.HasValue && this.Longitude.HasValue && !MainViewModel.Current.IsQuickRoutingActive && !MainViewModel.Current.IsOfflineModeActive));
            }
        }

        /// <summary>
        /// Closes the popup without touching RemainOpen, then looks up Wikipedia entries for the
        /// coordinates; failures are only traced.
        /// </summary>
        private async Task ExecuteGetWikipediaInfosCommand()
        {
            try
            {
                this.IsOpen = false;
                await WikipediaHelper.TryGetWikipediaInfosAsync(this.Latitude.Value, this.Longitude.Value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("PhotoPopupViewModel.ExecuteGetWikipediaInfosCommand failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Enabled only while online, outside quick routing and outside the free edition.
        /// </summary>
        public ICommand GetAiInfosCommand
        {
            get
            {
                return this.getAiInfosCommand ??
                    (this.getAiInfosCommand = new CommandHandler(() => this.ExecuteGetAiInfosCommand(), () => !MainViewModel.Current.IsQuickRoutingActive && !MainViewModel.Current.IsOfflineModeActive && !LicenseManager.Current.IsFreeEdition));
            }
        }

        /// <summary>
        /// Opens the AI manager on the main view model only if it is not already open, so an open
        /// session is reused. It then queries it with this POI's name and address; failures are
        /// only traced.
        /// </summary>
        private void ExecuteGetAiInfosCommand()
        {
            try
            {
                this.IsOpen = false;
                if (!AIManager.Current.IsOpen)
                {
                    AIManager.Current.Open(MainViewModel.Current);
                }

                AIManager.Current.ShowPOIInfos(this.name, this.address);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("PhotoPopupViewModel.ExecuteGetAiInfosCommand failed: {0}", ex), "Error");
            }
        }
    }
}
