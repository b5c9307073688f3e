/*
 * Shows the details of one map item in a popup and runs the actions offered on it. DisplayInfos
 * copies the fields of an IInfoProvider into bindable properties, or first looks up a stored POI
 * by a pushpin's GUID. It then sets the delete, open and import flags from whether that GUID is
 * among MainViewModel's POIs, opens the popup and broadcasts InfoPopupActionMessage. Each command
 * closes the popup or holds it open through RemainOpen, and hands the work to MainViewModel, to
 * the MVVM Light messenger or to another popup, keyed by GUID. The picture is loaded lazily from
 * the cached attachment file and reloaded after RefreshImage clears it. Database refresh messages
 * arrive only between RegisterEvents and UnregisterEvents.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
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
using DatabaseContext = DorsaTia.DataModel.GpxDataModel;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The class also implements IInfoProvider, so the popup's own copy of the fields can travel as
    /// the item itself, as in DeletePOIMessage and EnlargeInfoPopupViewMessage, which both receive
    /// this instance.
    /// </summary>
    public class InfoPopupViewModel : ViewModelBase, IInfoProvider, IPopupProvider, IPopupCommandProvider
    {
        /// <summary>
        /// Holds the PoiViewModel passed to DisplayInfos, or null for any other provider; HasPOI,
        /// HasStreetSideImage and the database refresh paths all depend on it.
        /// </summary>
        private PoiViewModel poi;
        private Boolean isOpen;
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
        /// Assigned only when both coordinates have values; DisplayInfos does not reset it when
        /// they are missing.
        /// </summary>
        private string locationDisplayText;
        /// <summary>
        /// Backs Attachment, a name that CachedFileHelper.GetAttachedPicturePath turns into a file
        /// path before any file check or load.
        /// </summary>
        private string additionalDataPath;
        private string exifInfo;
        private string hashTags;
        /// <summary>
        /// The three Is...Enabled flags are written by DisplayInfos; IsImportEnabled also gates the
        /// edit, import and routing commands.
        /// </summary>
        private Boolean isDeleteEnabled;
        private Boolean isOpenEnabled;
        private Boolean isImportEnabled;
        private Boolean isQuickRoutingActive;

        /// <summary>
        /// Runtime type of the item last shown, passed on in OpenDatabaseItemMessage so the
        /// receiver knows which kind of record the GUID names.
        /// </summary>
        private Type itemType;
        /// <summary>
        /// Cache for the Image getter; null means the next read tries to load the attachment from
        /// disk again.
        /// </summary>
        private BitmapSource image;

        /// <summary>
        /// The command fields stay null until their property is first read, then the same
        /// CommandHandler is returned on every later read.
        /// </summary>
        private ICommand startRouteHereCommand;
        private ICommand createViaPointHereCommand;
        private ICommand endRouteHereCommand;
        private ICommand openWebSiteCommand;
        private ICommand enlargeCommand;
        private ICommand editCommand;
        private ICommand openCommand;
        private ICommand importCommand;
        private ICommand getWikipediaInfosCommand;
        private ICommand getAiInfosCommand;
        private ICommand closeCommand;
        private ICommand deleteCommand;
        private ICommand deletePermanentlyCommand;
        private ICommand openLocationCommand;
        private ICommand showPreviousPictureCommand;
        private ICommand showNextPictureCommand;
        private ICommand rotateLeftCommand;
        private ICommand rotateRightCommand;
        private ICommand deleteImageCommand;
        private ICommand getStreetViewImage;
        private ICommand getStreetSideImage;
        private ICommand openUserImage;

        //*********************************************************************

        public new void CleanUp()
        {
            // Dropping the cached bitmap frees its memory; a later read of Image reloads it from
            // the attachment file.
            this.image = null;
        }

        //*********************************************************************
        /// <summary>
        /// True, if the popup shall not close
        /// </summary>
        public Boolean RemainOpen
        {
            // This class only writes the flag: picture, rotate and street view commands set it
            // true, while commands that close the popup set it false.
            get;
            set;
        }

        //*********************************************************************

        public InfoPopupViewModel()
        {
            // A new popup starts closed; it opens only through DisplayInfos.
            this.IsOpen = false;

            // This subscription is made here rather than in RegisterEvents, so UnregisterEvents
            // leaves it in place.
            Messenger.Default.Register<HashTagClickedMessage>(this, this.OnHashTagClicked);
        }

        //*********************************************************************

        private void OnHashTagClicked(HashTagClickedMessage obj)
        {
            // RemainOpen is cleared before closing so that clicking a hashtag closes the popup
            // even after a picture command asked to keep it open.
            this.RemainOpen = false;
            this.IsOpen = false;
        }

        //*********************************************************************

        public void RegisterEvents()
        {
            // Pairs with UnregisterEvents; without this call OnRefreshDatabaseItem is not reached.
            Messenger.Default.Register<RefreshDatabaseItemMessage>(this, this.OnRefreshDatabaseItem);
        }

        //*********************************************************************

        public void UnregisterEvents()
        {
            // Removes only the refresh subscription; the hashtag subscription made in the
            // constructor stays.
            Messenger.Default.Unregister<RefreshDatabaseItemMessage>(this, this.OnRefreshDatabaseItem);
        }

        //*********************************************************************

        private void OnRefreshDatabaseItem(RefreshDatabaseItemMessage message)
        {
            try
            {
                // Only a shown PoiViewModel is reloaded; for any other item the handler just
                // refreshes the image bindings.
                if (this.HasPOI == true)
                {
                    // The POI is looked up again by GUID in MainViewModel.Current.DB; when no row
                    // matches, the shown fields keep their values.
                    var poi = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == this.GUID);

                    if (poi != null)
                    {
                        // The existing view model is updated in place and its map pushpin
                        // refreshed, then DisplayInfos copies the new values back into the popup,
                        // which also sets IsOpen to true and sends InfoPopupActionMessage again.
                        this.POI.Update(poi);
                        MainViewModel.Current.Map.TryUpdatePOI(poi);

                        this.DisplayInfos(this.POI);
                    }
                }

                // Runs whether or not a POI was found, so a changed or removed attachment file is
                // picked up from disk.
                this.RefreshImage();
            }
            catch (Exception ex)
            {
                // Failures are written to the trace and not shown, so a failed refresh leaves the
                // popup as it was.
                Trace.WriteLine($"InfoPopupViewModel.OnRefreshDatabaseItem failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        public PoiViewModel POI 
        { 
            get { return this.poi; }
            set 
            { 
                // HasPOI is computed from this field and has no setter of its own, so its change
                // notice is raised here by hand.
                this.SetProperty(ref this.poi, value, () => this.POI);
                this.OnPropertyChanged(() => this.HasPOI);
            }
        }

        //*********************************************************************

        public Boolean HasPOI
        {
            get { return this.poi != null; }
        }

        //*********************************************************************
        
        public Boolean IsOpen 
        { 
            get { return this.isOpen; }
            set 
            { 
                this.SetProperty(ref this.isOpen, value, () => this.IsOpen); 
            }
        }

        //*********************************************************************
        
        public string GUID 
        { 
            get { return this.guid; }
            set 
            { 
                this.SetProperty(ref this.guid, value, () => this.GUID); 
            }
        }

        //*********************************************************************

        public string Category
        {
            get { return this.category; }
            set
            {
                this.SetProperty(ref this.category, value, () => this.Category);
            }
        }

        //*********************************************************************

        public string Type
        {
            get { return this.type; }
            set
            {
                this.SetProperty(ref this.type, value, () => this.Type);
            }
        }

        //*********************************************************************

        public string Name
        {
            get { return this.name; }
            set 
            { 
                this.SetProperty(ref this.name, value, () => this.Name); 
            }
        }
        
        //*********************************************************************

        public string Description
        {
            get { return this.description; }
            set 
            { 
                this.SetProperty(ref this.description, value, () => this.Description); 
            }
        }

        //*********************************************************************

        public string Comment
        {
            get { return this.comment; }
            set
            {
                this.SetProperty(ref this.comment, value, () => this.Comment);
            }
        }

        //*********************************************************************

        public String Address
        {
            get { return this.address; }
            set 
            { 
                this.SetProperty(ref this.address, value, () => this.Address); 
            }
        }

        //*********************************************************************

        public String Phone
        {
            get { return this.phone; }
            set
            {
                this.SetProperty(ref this.phone, value, () => this.Phone);
            }
        }

        //*********************************************************************

        public String WebSite
        {
            get { return this.website; }
            set
            {
                this.SetProperty(ref this.website, value, () => this.WebSite);
            }
        }

        //*********************************************************************

        public double? Latitude
        {
            get { return this.latitude; }
            set 
            { 
                this.SetProperty(ref this.latitude, value, () => this.Latitude); 
            }
        }
        
        //*********************************************************************

        public double? Longitude
        {
            get { return this.longitude; }
            set 
            { 
                this.SetProperty(ref this.longitude, value, () => this.Longitude); 
            }
        }

        //*********************************************************************

        public double? Elevation
        {
            get { return this.elevation; }
            set
            {
                this.SetProperty(ref this.elevation, value, () => this.Elevation);
            }
        }

        //*********************************************************************

        public string LocationDisplayText
        {
            get { return this.locationDisplayText; }
            set 
            { 
                this.SetProperty(ref this.locationDisplayText, value, () => this.LocationDisplayText); 
            }
        }

        //*********************************************************************

        public string Attachment
        {
            // The public name differs from its backing field; the value is the stored attachment
            // name, not a resolved path.
            get { return this.additionalDataPath; }
            set 
            { 
                this.SetProperty(ref this.additionalDataPath, value, () => this.Attachment); 
            }
        }

        //*********************************************************************

        public string ExifInfo
        {
            // Besides DisplayInfos, the rotate commands write this from the reply carried back in
            // ModifyPOIImageMessage.
            get { return this.exifInfo; }
            set
            {
                this.SetProperty(ref this.exifInfo, value, () => this.ExifInfo);
            }
        }

        //*********************************************************************

        public string HashTags
        {
            get { return this.hashTags; }
            set
            {
                this.SetProperty(ref this.hashTags, value, () => this.HashTags);
            }
        }

        //*********************************************************************
        
        public Boolean IsDeleteEnabled
        {
            // The pushpin overload of DisplayInfos overwrites the value set by the IInfoProvider
            // overload, so the pushpin's own setting wins.
            get { return this.isDeleteEnabled; }
            set 
            { 
                this.SetProperty(ref this.isDeleteEnabled, value, () => this.IsDeleteEnabled); 
            }
        }
        
        //*********************************************************************

        public Boolean IsOpenEnabled
        {
            get { return this.isOpenEnabled; }
            set 
            { 
                this.SetProperty(ref this.isOpenEnabled, value, () => this.IsOpenEnabled); 
            }
        }
        
        //*********************************************************************

        public Boolean IsImportEnabled
        {
            get { return this.isImportEnabled; }
            set 
            { 
                this.SetProperty(ref this.isImportEnabled, value, () => this.IsImportEnabled); 
            }
        }

        //*********************************************************************

        public Boolean IsQuickRoutingActive
        {
            // A copy taken when DisplayInfos runs; the command predicates read
            // MainViewModel.Current.IsQuickRoutingActive directly instead of this copy.
            get { return this.isQuickRoutingActive; }
            set 
            { 
                this.SetProperty(ref this.isQuickRoutingActive, value, () => this.IsQuickRoutingActive); 
            }
        }
        
        //*********************************************************************

        public Boolean HasImage
        {
            get
            {
                // True when the shown POI has a street-side image or the attachment is a photo
                // file on disk; because it is computed, DisplayInfos and RefreshImage raise its
                // change notice explicitly.
                return this.HasStreetSideImage || this.IsAttachmentTypePhoto;
            }
        }

        //*********************************************************************

        public Boolean HasStreetSideImage
        {
            get
            {
                // False whenever no PoiViewModel is shown, without touching the null POI property.
                return this.HasPOI == true && this.POI.HasStreetSideImage == true;
            }
        }

        //*********************************************************************
        
        public Type ItemType
        {
            get
            {
                return this.itemType;
            }
            set 
            { 
                this.SetProperty(ref this.itemType, value, () => this.ItemType); 
            }
        }

        //*********************************************************************
        
        public BitmapSource Image
        {
            get
            {
                try
                {
                    // Loading happens only while the cache is empty and an attachment name is set;
                    // a blank or whitespace name returns the cached value, which is then null.
                    if ((this.image == null) && (String.IsNullOrWhiteSpace(this.Attachment) == false))
                    {
                        // The file must exist at the cached path and have one of the photo
                        // extensions; otherwise nothing is loaded and null is returned.
                        if ((File.Exists(CachedFileHelper.GetAttachedPicturePath(this.Attachment)) == true) && (this.IsAttachmentTypePhoto == true))
                        {
                            BitmapImage bitmapImage = new BitmapImage();
                            
                            bitmapImage.BeginInit();
                            // OnLoad decodes the whole file during EndInit and releases it, so
                            // rotate and delete actions can change the file while it is displayed;
                            // IgnoreImageCache makes WPF read the file again instead of reusing an
                            // earlier decode of the same URI.
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                            bitmapImage.UriSource = new Uri(CachedFileHelper.GetAttachedPicturePath(this.Attachment));
                            bitmapImage.EndInit();

                            // A frozen bitmap is read-only and can be used from threads other than
                            // the one that created it.
                            bitmapImage.Freeze();

                            this.image = bitmapImage;
                        }
                    }

                    // When no photo is available the cache stays null, so each later read repeats
                    // the file checks.
                    return this.image;
                }
                catch (Exception )
                {
                }

                // Any load or decode failure ends here with null and leaves the cache empty, so
                // the next read tries again.
                return null;     
            }
        }

        //*********************************************************************

        public Boolean IsAttachmentValid
        {
            get
            {
                // Only existence of the resolved file is tested here; the extension is checked by
                // IsAttachmentTypePhoto.
                if (String.IsNullOrEmpty(this.Attachment) == true)
                {
                    return false;
                }

                if (File.Exists(CachedFileHelper.GetAttachedPicturePath(this.Attachment)) == true)
                {
                    return true;
                }

                return false;
            }
        }
        //*********************************************************************

        public Boolean IsAttachmentTypePhoto
        {
            get
            {
                if (this.IsAttachmentValid == false)
                {
                    return false;
                }

                // The name is lowercased before taking the extension, so "IMG_01.JPG" gives ".jpg"
                // and counts as a photo.
                var ext = Path.GetExtension(this.Attachment.ToLowerInvariant());

                if (ext == ".jpeg") return true;
                if (ext == ".jpg") return true;
                if (ext == ".heic") return true;
                if (ext == ".bmp") return true;
                if (ext == ".png") return true;

                // Any other extension, such as ".gif" or ".pdf", makes the attachment a non-photo,
                // and Image then returns null.
                return false;
            }
        }

        //*********************************************************************

        public void DisplayInfos(PushpinViewModel pushpinViewModel)
        {
            try
            {
                // A null pushpin or one without an item type is ignored and the popup stays as it
                // was.
                if (pushpinViewModel == null || pushpinViewModel.ItemType == null)
                {
                    return;
                }

                this.IsQuickRoutingActive = MainViewModel.Current.IsQuickRoutingActive;

                // Uses the context returned by MainViewModel.GetDatabaseContext, while the refresh
                // paths read MainViewModel.Current.DB.
                DatabaseContext context = MainViewModel.GetDatabaseContext();

                // Only POI pushpins copy fields into the popup; for other types just the flags and
                // ItemType below change, and the text fields keep their earlier values.
                if (pushpinViewModel.ItemType.Equals(typeof(POI)))
                {
                    var poi = context.POIs.FirstOrDefault(p => p.GUID == pushpinViewModel.GUID);

                    if (poi != null)
                    {
                        // The inner overload fills the fields, sets the three flags, sets ItemType
                        // to the entity's type and opens the popup; the lines below then replace
                        // the delete and open flags and ItemType with the pushpin's values.
                        this.DisplayInfos(poi);
                    }
                }

                this.IsDeleteEnabled = pushpinViewModel.IsDeleteEnabled;
                this.IsOpenEnabled = pushpinViewModel.IsOpenEnabled;
                this.ItemType = pushpinViewModel.ItemType;

                // The attachment may have changed with the new item, so bindings on the computed
                // photo flag are told to read it again.
                this.OnPropertyChanged(() => this.IsAttachmentTypePhoto);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"InfoPopupViewModel.DisplayInfos failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        public void DisplayInfos(IInfoProvider infos)
        {
            // The provider must not be null: its fields are read without a check and this overload
            // has no catch.
            this.IsQuickRoutingActive = MainViewModel.Current.IsQuickRoutingActive;

            this.GUID = infos.GUID;
            this.Type = infos.Type;
            this.Category = infos.Category;
            this.Name = infos.Name;
            this.Description = infos.Description;
            this.Comment = infos.Comment;
            this.Phone = infos.Phone;
            this.Address = infos.Address;
            this.WebSite = infos.WebSite;
            this.Latitude = infos.Latitude;
            this.Longitude = infos.Longitude;
            this.Elevation = infos.Elevation;
            this.Attachment = infos.Attachment;
            this.ExifInfo = infos.ExifInfo;
            this.HashTags = infos.HashTags;
            // Clearing the cache and raising the Image notice makes the binding load the new
            // item's attachment instead of keeping the previous picture.
            this.image = null;
            this.OnPropertyChanged("Image");

            if (this.Latitude.HasValue == true)
            {
                if (this.Latitude.HasValue == true && this.Longitude.HasValue == true)
                {
                    // Five decimals in invariant culture with at least two integer digits, so
                    // latitude 48.137154 and longitude 11.576124 give "48.13715, 11.57612", and
                    // 7.5 becomes "07.50000".
                    string lat = this.Latitude.Value.ToString("0,0.00000", CultureInfo.InvariantCulture);
                    string lon = this.Longitude.Value.ToString("0,0.00000", CultureInfo.InvariantCulture);

                    this.LocationDisplayText = lat + ", " + lon;
                }
            }

            // An item whose GUID is among the loaded POIs is a stored one: it can be deleted but
            // neither opened nor imported.
            if (MainViewModel.GetPOIs().Any(p => p.GUID == this.GUID) == true)
            {
                this.IsDeleteEnabled = true;
                this.IsOpenEnabled = false;
                this.IsImportEnabled = false;
            }
            else
            {
                this.IsDeleteEnabled = false;
                this.IsOpenEnabled = false;
                // An item not yet stored can be imported unless it is itself a POI entity; any
                // other provider type enables import.
                this.IsImportEnabled = (infos as POI) == null;
            }

            // GetType gives the runtime type, so passing a PoiViewModel sets PoiViewModel here
            // rather than the interface type.
            this.ItemType = infos.GetType();
            this.OnPropertyChanged(() => this.IsAttachmentTypePhoto);

            // POI is only set when a PoiViewModel is passed. For other providers it is cleared,
            // so HasPOI and HasStreetSideImage never describe an earlier item.
            if (infos is PoiViewModel)
            {
                this.POI = (PoiViewModel)infos;
                // These computed values depend on POI, so their notices must follow the assignment
                // above to be read with the new value.
                this.OnPropertyChanged(() => this.HasImage);
                this.OnPropertyChanged(() => this.HasStreetSideImage);
            }
            else
            {
                this.POI = null;
                this.OnPropertyChanged(() => this.HasImage);
                this.OnPropertyChanged(() => this.HasStreetSideImage);
            }

            // Opening happens only after all fields and flags are set, so the popup does not show
            // a mix of old and new values.
            this.IsOpen = true;

            // Other parts of the application learn which item the popup now shows and that it is
            // open.
            Messenger.Default.Send(new InfoPopupActionMessage(infos, this.IsOpen));
        }

        //*********************************************************************
        
        public ICommand StartRouteHereCommand
        {
            get
            {
                // Start is offered only when no track is loaded and quick routing is off; for an
                // item that cannot be imported its GUID must also be among
                // MainViewModel.Current.POIs, while an importable item skips that test because
                // execution imports it first.
                return this.startRouteHereCommand ?? (this.startRouteHereCommand = new CommandHandler(() => this.ExecuteStartRouteHereCommand(),
                     () =>
                     {
                         if (MainViewModel.Current.CurrentTrack != null)
                         {
                             return false;
                         }

                         if (this.IsImportEnabled == false)
                         {
                             if (MainViewModel.Current.POIs == null || MainViewModel.Current.POIs.Count == 0)
                             {
                                 return false;
                             }

                             // The predicate compares the guid field, which is the value the GUID
                             // property returns.
                             if (MainViewModel.Current.POIs.Any(p => p.GUID == this.guid) == false)
                             {
                                 return false;
                             }
                         }

                         if (true == MainViewModel.Current.IsQuickRoutingActive)
                         {
                             return false;
                         }

                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteStartRouteHereCommand()
        {
            try
            {
                // The popup closes before routing starts, and RemainOpen is cleared so it is not
                // held open.
                this.RemainOpen = false;
                this.IsOpen = false;

                // A stored POI is found by GUID in the database context and wrapped in a new
                // PoiViewModel before it becomes the route start.
                var poi = MainViewModel.GetDatabaseContext().POIs.FirstOrDefault(p => p.GUID == this.GUID);

                if (poi != null)
                {
                    MainViewModel.Current.CreateRouteFromPOI(new PoiViewModel(poi));
                    MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                }
                else if (this.IsImportEnabled == true)
                {
                    // An item not found in the database is imported first, and the returned view
                    // model becomes the route start.
                    var p = this.ImportPOI();
                    MainViewModel.Current.CreateRouteFromPOI(p);
                    MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                }
            }
            catch (Exception ex)
            {
                // Any routing or import failure is shown to the user in a message box instead of
                // only being traced.
                MessageBoxEx.Show("Failed to start the route at this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************

        public ICommand CreateViaPointHereCommand
        {
            get
            {
                // Besides the start rules, a via point on a stored item needs a current route that
                // is valid and has at least two route points; a route of one point is rejected,
                // two are enough.
                return this.createViaPointHereCommand ?? (this.createViaPointHereCommand = new CommandHandler(() => this.ExecuteCreateViaPointHereCommand(),
                     () =>
                     {
                         if (MainViewModel.Current.CurrentTrack != null)
                         {
                             return false;
                         }

                         if (this.IsImportEnabled == false)
                         {
                             if (MainViewModel.Current.CurrentRoute == null || MainViewModel.Current.IsCurrentRouteValid == false)
                             {
                                 return false;
                             }

                             if (MainViewModel.Current.CurrentRoute.RoutePoints == null || MainViewModel.Current.CurrentRoute.RoutePoints.Count < 2)
                             {
                                 return false;
                             }

                             if (MainViewModel.Current.POIs == null || MainViewModel.Current.POIs.Count == 0)
                             {
                                 return false;
                             }

                             if (MainViewModel.Current.POIs.Any(p => p.GUID == this.guid) == false)
                             {
                                 return false;
                             }
                         }

                         if (true == MainViewModel.Current.IsQuickRoutingActive)
                         {
                             return false;
                         }

                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteCreateViaPointHereCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                // Same lookup-or-import sequence as the start command, but the POI is inserted
                // into the current route as a via point.
                var poi = MainViewModel.GetDatabaseContext().POIs.FirstOrDefault(p => p.GUID == this.GUID);

                if (poi != null)
                {
                    MainViewModel.Current.CreateViaPointFromPOI(new PoiViewModel(poi));
                    MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                }
                else if (this.IsImportEnabled == true)
                {
                    var p = this.ImportPOI();
                    MainViewModel.Current.CreateViaPointFromPOI(p);
                    MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to start the route at this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************

        public ICommand EndRouteHereCommand
        {
            get
            {
                // Uses the same rules as StartRouteHereCommand: no loaded track, no quick routing,
                // and a stored item must be among the loaded POIs.
                return this.endRouteHereCommand ?? (this.endRouteHereCommand = new CommandHandler(() => this.ExecuteEndRouteHereCommand(),
                     () =>
                     {
                         if (MainViewModel.Current.CurrentTrack != null)
                         {
                             return false;
                         }

                         if (this.IsImportEnabled == false)
                         {
                             if (MainViewModel.Current.POIs == null || MainViewModel.Current.POIs.Count == 0)
                             {
                                 return false;
                             }

                             if (MainViewModel.Current.POIs.Any(p => p.GUID == this.guid) == false)
                             {
                                 return false;
                             }
                         }

                         if (true == MainViewModel.Current.IsQuickRoutingActive)
                         {
                             return false;
                         }

                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteEndRouteHereCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                // Looks up the stored POI by GUID, or imports the item, and builds a route ending
                // at it.
                var poi = MainViewModel.GetDatabaseContext().POIs.FirstOrDefault(p => p.GUID == this.GUID);

                if (poi != null)
                {
                    MainViewModel.Current.CreateRouteToPOI(new PoiViewModel(poi));
                    MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                }
                else if (this.IsImportEnabled == true)
                {
                    var p = this.ImportPOI();
                    MainViewModel.Current.CreateRouteToPOI(p);
                    MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to craete a route to this POI: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************

        public ICommand OpenWebSiteCommand
        {
            get
            {
                // Always enabled; execution does nothing beyond closing the popup when WebSite is
                // empty.
                return this.openWebSiteCommand ?? (this.openWebSiteCommand = new CommandHandler(() => this.ExecuteOpenWebSiteCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteOpenWebSiteCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                if (String.IsNullOrEmpty(this.WebSite) == false)
                {
                    // Each non-empty part gets a " - " suffix, so Type "Museum", Name "Zoo", an
                    // empty Category and LocationDisplayText "48.13715, 11.57612" give the title
                    // "POI: Museum - Zoo - 48.13715, 11.57612".
                    var type = String.IsNullOrEmpty(this.Type) == false ? this.Type + " - " : "";
                    var name = String.IsNullOrEmpty(this.Name) == false ? this.Name + " - " : "";
                    var category = String.IsNullOrEmpty(this.Category) == false ? this.Category + " - " : "";

                    // When the stored website is a street view address, as
                    // PoiViewModel.IsStreetViewUrl decides, a street view link is built from the
                    // coordinates; if either coordinate is null, Value throws and the catch shows
                    // the error.
                    if (PoiViewModel.IsStreetViewUrl(this.WebSite) == true)
                    {
                        string lat1 = this.Latitude.Value.ToString("0,0.000000", CultureInfo.InvariantCulture);
                        string lon1 = this.Longitude.Value.ToString("0,0.000000", CultureInfo.InvariantCulture);
                        string pos = lat1 + "," + lon1;

                        string url = "https://maps.google.com?cbll="+ pos + "&cbp=11,0,0,0,0&layer=c";

                        ModalBrowserView2.NavigateTo("POI: " + type + name + category + this.LocationDisplayText, url, false, true, false, "POIPreview");
                    }
                    else
                    {
                        // Any other website is opened as stored, in the same modal browser with
                        // the same title.
                        ModalBrowserView2.NavigateTo("POI: " + type + name + category + this.LocationDisplayText, this.WebSite, false, true, false, "POIPreview");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************

        public ICommand EnlargeCommand
        {
            get
            {
                // Always enabled; the enlarged view is built by whoever receives the message.
                return this.enlargeCommand ?? (this.enlargeCommand = new CommandHandler(() => this.ExecuteEnlargeCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteEnlargeCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;
                // The view model passes itself, so the receiver works with the popup's current
                // field values.
                Messenger.Default.Send(new EnlargeInfoPopupViewMessage(this));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************

        public ICommand EditCommand
        {
            get
            {
                // Editing is offered only for items that are neither openable nor importable, and
                // not during quick routing.
                return this.editCommand ?? (this.editCommand = new CommandHandler(() => this.ExecuteEditCommand(),
                     () =>
                     {
                         return this.IsOpenEnabled == false && this.IsImportEnabled == false && MainViewModel.Current.IsQuickRoutingActive == false;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteEditCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;
                // The edit request carries only the GUID; the receiver loads the record itself.
                Messenger.Default.Send(new EditPOIMessage(this.GUID));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************

        public ICommand OpenCommand
        {
            get
            {
                // Always enabled; execution sends ItemType with GUID so the receiver can find the
                // right kind of record.
                return this.openCommand ?? (this.openCommand = new CommandHandler(() => this.ExecuteOpenCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteOpenCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                Messenger.Default.Send(new OpenDatabaseItemMessage(this.ItemType, this.GUID));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************
        
        public ICommand ImportCommand
        {
            get
            {
                // Enabled exactly when DisplayInfos found the item not yet stored and not a POI
                // entity.
                return this.importCommand ?? (this.importCommand = new CommandHandler(() => this.ExecuteImportCommand(),
                     () =>
                     {
                         return this.IsImportEnabled;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteImportCommand()
        {
            try
            {
                // Closes the popup but leaves RemainOpen as it is.
                this.IsOpen = false;

                var poi = this.ImportPOI();

                if (poi != null)
                {
                    // A successfully imported POI is made visible, announced, and the POI layer is
                    // switched on and redrawn so the new point appears at once.
                    poi.IsVisible = true;

                    Messenger.Default.Send(new POIChangedMessage(poi));

                    MainViewModel.Current.IsPOIsVisible = true;
                    MainViewModel.Current.DisplayPOIsOnMap();
                }
            }
            catch (Exception ex)
            {
                // Import failures are only traced; ImportPOI shows its own errors in a message
                // box.
                Trace.WriteLine($"InfoPopupViewModel.ExecuteImportCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        public ICommand GetWikipediaInfosCommand
        {
            get
            {
                // Wrapping the awaited call lets the command start the asynchronous lookup; the
                // method catches its own exceptions. Enabled only outside quick routing and
                // offline mode.
                return this.getWikipediaInfosCommand ?? (this.getWikipediaInfosCommand = new CommandHandler(async () => await this.ExecuteGetWikipediaInfosCommand(),
                     () =>
                     {
                         return !MainViewModel.Current.IsQuickRoutingActive && !MainViewModel.Current.IsOfflineModeActive;
                     }));
            }
        }

        //*********************************************************************

        private async Task ExecuteGetWikipediaInfosCommand()
        {
            try
            {
                this.IsOpen = false;

                // The nullable coordinates are passed as they are; handling of missing values is
                // left to WikipediaHelper.
                await WikipediaHelper.TryGetWikipediaInfosAsync(this.Latitude, this.Longitude);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"InfoPopupViewModel.ExecuteGetWikipediaInfosCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        public ICommand GetAiInfosCommand
        {
            get
            {
                // Needs the same conditions as the Wikipedia command and, in addition, a non-free
                // edition according to LicenseManager.
                return this.getAiInfosCommand ?? (this.getAiInfosCommand = new CommandHandler(() => this.ExecuteGetAiInfosCommand(),
                     () =>
                     {
                         return !MainViewModel.Current.IsQuickRoutingActive && !MainViewModel.Current.IsOfflineModeActive && !LicenseManager.Current.IsFreeEdition;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteGetAiInfosCommand()
        {
            try
            {
                this.IsOpen = false;

                // The AI window is opened with the main view model only if it is not open yet,
                // then asked for information by the raw name and address fields.
                if (AIManager.Current.IsOpen == false)
                {
                    AIManager.Current.Open(MainViewModel.Current);
                }

                AIManager.Current.ShowPOIInfos(this.name, this.address);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"InfoPopupViewModel.ExecuteGetAiInfosCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************
        
        private PoiViewModel ImportPOI()
        {
            // Builds a new PoiViewModel from the popup fields and sends it off to be added;
            // latitude, longitude and a non-empty name are required, otherwise null is returned
            // without a message.
            try
            {
                if (this.Latitude.HasValue == true)
                {
                    if (this.Longitude.HasValue == true && String.IsNullOrEmpty(this.Name) == false)
                    {
                        var poi = new PoiViewModel();
                        poi.Name = this.Name;
                        // An existing GUID is kept so later lookups by GUID find the imported POI;
                        // a new one is generated only when none is set.
                        poi.GUID = String.IsNullOrEmpty(this.GUID) ? System.Guid.NewGuid().ToString() : this.GUID;
                        poi.Location = new Location() { Latitude = this.Latitude.Value, Longitude = this.Longitude.Value };
                        poi.Address = this.Address;
                        poi.Description = this.Description;
                        poi.Comment = this.Comment;
                        poi.Phone = this.Phone;
                        poi.Elevation = this.Elevation;
                        poi.WebSite = this.WebSite;

                        if (String.IsNullOrEmpty(this.Type) == false)
                        {
                            // The type is looked up by name through POITypeManager, which adds it
                            // when missing.
                            poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(this.Type, false);
                        }
                        else
                        {
                            //suggest bing maps
                            poi.POIType = POITypeManager.Current.GetItemAddIfNotExists("Bing Maps", false);
                        }

                        if (String.IsNullOrEmpty(this.Category) == false)
                        {
                            // The category is looked up by name the same way; an empty category
                            // falls back to the localized user-defined category.
                            poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(this.Category, false);
                        }
                        else
                        {
                            //suggest user defined
                            poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Resources.POICategories_Items_User_defined, false);
                        }

                        // The import action and TryFindStreetviewImage travel with the message;
                        // the returned view model is the same object that was sent.
                        var message = new AddPOIToPOIsMessage(poi, AddPOIAction.ImportPOI);
                        message.TryFindStreetviewImage = true;
                        Messenger.Default.Send(message);

                        return poi;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and null is returned, so callers must cope with a
                // null result.
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return null;
        }
        
        //*********************************************************************

        public ICommand CloseCommand
        {
            get
            {
                // Always enabled; closing clears RemainOpen first so the popup really closes.
                return this.closeCommand ?? (this.closeCommand = new CommandHandler(() => this.ExecuteCloseCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteCloseCommand()
        {
            this.RemainOpen = false;
            this.IsOpen = false;
        }

        //*********************************************************************
        
        public ICommand DeleteCommand
        {
            get
            {
                // Always enabled; sends the popup itself with false, while the permanent variant
                // sends true after confirmation.
                return this.deleteCommand ?? (this.deleteCommand = new CommandHandler(() => this.ExecuteDeleteCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteDeleteCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                Messenger.Default.Send(new DeletePOIMessage(this, false));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************

        public ICommand DeletePermanentlyCommand
        {
            get
            {
                // Permanent deletion is refused while quick routing is active.
                return this.deletePermanentlyCommand ?? (this.deletePermanentlyCommand = new CommandHandler(() => this.ExecuteDeletePermanentlyCommand(),
                     () =>
                     {
                         return MainViewModel.Current.IsQuickRoutingActive == false;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteDeletePermanentlyCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                // The popup is closed before the confirmation box appears; answering No leaves the
                // item untouched.
                if (MessageBoxEx.Show(Resources.Message_DeletePOIPermanently, Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Messenger.Default.Send(new DeletePOIMessage(this, true));
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************

        public ICommand OpenLocationCommand
        {
            get
            {
                // Always enabled; execution does nothing beyond closing when the coordinates fail
                // IsValid.
                return this.openLocationCommand ?? (this.openLocationCommand = new CommandHandler(() => this.ExecuteOpenLocationCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteOpenLocationCommand()
        {
            try
            {
                this.RemainOpen = false;
                this.IsOpen = false;

                // Both coordinates must pass the IsValid extension before their values are
                // formatted.
                if (this.Latitude.IsValid() == true && this.Longitude.IsValid() == true)
                {
                    var type = String.IsNullOrEmpty(this.Type) == false ? this.Type + " - " : "";
                    var name = String.IsNullOrEmpty(this.Name) == false ? this.Name + " - " : "";
                    var category = String.IsNullOrEmpty(this.Category) == false ? this.Category + " - " : "";

                    string lat = this.Latitude.Value.ToString("0,0.000000", CultureInfo.InvariantCulture);
                    string lon = this.Longitude.Value.ToString("0,0.000000", CultureInfo.InvariantCulture);
                    string pos = lat + "," + lon;

                    // Builds the same street view link as the website command, from six-decimal
                    // coordinates.
                    string url = "https://maps.google.com?cbll=" + pos + "&cbp=11,0,0,0,0&layer=c";

                    ModalBrowserView2.NavigateTo("POI: " + type + name + category + this.LocationDisplayText, url, false, true, false, "POIPreview");
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to open the location: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //*********************************************************************

        public ICommand ShowPreviousPictureCommand
        {
            get
            {
                // Always enabled; the receiver decides which picture is previous for this GUID.
                return this.showPreviousPictureCommand ?? (this.showPreviousPictureCommand = new CommandHandler(() => this.ExecuteShowPreviousPictureCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteShowPreviousPictureCommand()
        {
            try
            {
                // RemainOpen keeps the popup up while the receiver moves to the previous photo in
                // the small view.
                this.RemainOpen = true;
                Messenger.Default.Send(new ShowPhotoPOIMessage(this.GUID, ShowPhotoPOIMessage.NavigationEnum.Previous, ShowPhotoPOIMessage.SizeEnum.Small));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PhotoPopupViewModel.ExecuteShowPreviousPictureCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        public ICommand ShowNextPictureCommand
        {
            get
            {
                // Always enabled; mirrors the previous-picture command in the other direction.
                return this.showNextPictureCommand ?? (this.showNextPictureCommand = new CommandHandler(() => this.ExecuteShowNextPictureCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteShowNextPictureCommand()
        {
            try
            {
                this.RemainOpen = true;
                // Same as the previous-picture step but asks the receiver for the next photo.
                Messenger.Default.Send(new ShowPhotoPOIMessage(this.GUID, ShowPhotoPOIMessage.NavigationEnum.Next, ShowPhotoPOIMessage.SizeEnum.Small));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PhotoPopupViewModel.ExecuteShowNextPictureCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************
        
        public ICommand RotateLeftCommand
        {
            get
            {
                // Always enabled; the rotation itself is done by the message receiver.
                return this.rotateLeftCommand ?? (this.rotateLeftCommand = new CommandHandler(() => this.ExecuteRotateLeftCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteRotateLeftCommand()
        {
            try
            {
                this.RemainOpen = true;
                // Messenger.Default.Send delivers to the receivers before it returns, so the
                // ExifInfo filled into the message by a receiver is readable on the next line.
                var message = new ModifyPOIImageMessage(this.GUID, ModifyPOIImageMessage.ActionEnum.RotateLeft);
                Messenger.Default.Send(message);

                this.ExifInfo = message?.ExifInfo;
                // The rotated file is read again because the cache is cleared and the bitmap
                // ignores WPF's image cache.
                this.RefreshImage();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PhotoPopupViewModel.ExecuteRotateLeftCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        public ICommand RotateRightCommand
        {
            get
            {
                // Always enabled; same sequence as RotateLeftCommand with the right rotation.
                return this.rotateRightCommand ?? (this.rotateRightCommand = new CommandHandler(() => this.ExecuteRotateRightCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteRotateRightCommand()
        {
            try
            {
                this.RemainOpen = true;
                var message = new ModifyPOIImageMessage(this.GUID, ModifyPOIImageMessage.ActionEnum.RotateRight);
                // The receiver rotates the file and writes the new EXIF text back into the message
                // before the popup reads it.
                Messenger.Default.Send(message);

                this.ExifInfo = message?.ExifInfo;
                this.RefreshImage();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PhotoPopupViewModel.RotateRightCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        public ICommand DeleteImageCommand
        {
            get
            {
                // Always enabled; deletion is done by the message receiver for this GUID.
                return this.deleteImageCommand ?? (this.deleteImageCommand = new CommandHandler(() => this.ExecuteDeleteImageCommand(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteDeleteImageCommand()
        {
            try
            {
                this.RemainOpen = true;
                // After the delete request the attachment name is cleared here, so
                // IsAttachmentValid turns false and Image returns null.
                var message = new ModifyPOIImageMessage(this.GUID, ModifyPOIImageMessage.ActionEnum.Delete);
                Messenger.Default.Send(message);

                this.Attachment = null;

                // A street view website entry is cleared with the image, so the website command no
                // longer builds a street view link for this item.
                if (PoiViewModel.IsStreetViewUrl(this.WebSite) == true)
                {
                    this.WebSite = null;
                }

                this.RefreshImage();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PhotoPopupViewModel.RotateRightCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        private void RefreshImage()
        {
            // Clears the cached bitmap, then notifies every value the image commands may change,
            // including WebSite and ExifInfo.
            this.image = null;

            this.OnPropertyChanged(() => this.Image);
            this.OnPropertyChanged(() => this.HasImage);
            this.OnPropertyChanged(() => this.HasStreetSideImage);
            this.OnPropertyChanged(() => this.WebSite);
            this.OnPropertyChanged(() => this.ExifInfo);
        }

        //*********************************************************************

        public ICommand GetStreetViewImage
        {
            get
            {
                // Always enabled; execution does nothing unless a PoiViewModel is shown.
                return this.getStreetViewImage ?? (this.getStreetViewImage = new CommandHandler(() => this.ExecuteGetStreetViewImage(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteGetStreetViewImage()
        {
            try
            {
                if (this.HasPOI == true)
                {
                    this.RemainOpen = true;
                    // The info popup is held open while the street view snapshot popup opens at
                    // the POI's location.
                    this.OpenSteetviewPopup(this.POI.Location);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PhotoPopupViewModel.RotateRightCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        private void OpenSteetviewPopup(Location location)
        {
            try
            {
                // Coordinates come from the POI's Location, not from the Latitude and Longitude
                // fields, with six decimals in invariant culture.
                string lat = location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                string lon = location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                string pos = lat + "," + lon;

                // The interpolated value is the constant 0, so the link has the same parameters as
                // the other street view links.
                string url = "https://maps.google.com/?cbll=" + pos + $"&cbp=11,{0},0,0,0&layer=c";

                // The snapshot popup gets its POI, mode and address first and is opened last, so
                // it opens with everything set.
                MainViewModel.Current.StreetviewSnapshotPopupViewModel.POI = this.POI;
                MainViewModel.Current.StreetviewSnapshotPopupViewModel.IsSnapshotMode = true;
                MainViewModel.Current.StreetviewSnapshotPopupViewModel.StreetViewUrl = url;
                MainViewModel.Current.StreetviewSnapshotPopupViewModel.IsOpen = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"InfoPopupViewModel.OpenStreetviewPopup failed: {ex}", "Error");
            }

        }

        //*********************************************************************

        public ICommand GetStreetSideImage
        {
            get
            {
                // Always enabled; the street-side search is done by the message receiver.
                return this.getStreetSideImage ?? (this.getStreetSideImage = new CommandHandler(() => this.ExecuteGetStreetSideImage(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteGetStreetSideImage()
        {
            try
            {
                this.RemainOpen = true;

                // After the search request, a shown POI is reloaded from the database, refreshed
                // on the map and displayed again, so a newly found image appears.
                var message = new ModifyPOIImageMessage(this.GUID, ModifyPOIImageMessage.ActionEnum.FindStreetSide);
                Messenger.Default.Send(message);

                if (this.HasPOI == true)
                {
                    var poi = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == this.GUID);

                    if (poi != null)
                    {
                        this.POI.Update(poi);
                        MainViewModel.Current.Map.TryUpdatePOI(poi);

                        this.DisplayInfos(this.POI);
                    }
                }

                this.RefreshImage();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PhotoPopupViewModel.RotateRightCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************

        public ICommand OpenUserImage
        {
            get
            {
                // Always enabled; adding the image is done by the message receiver.
                return this.openUserImage ?? (this.openUserImage = new CommandHandler(() => this.ExecuteOpenUserImage(),
                     () =>
                     {
                         return true;
                     }));
            }
        }

        //*********************************************************************

        private void ExecuteOpenUserImage()
        {
            try
            {
                // The popup is closed first, but if the POI is found below, DisplayInfos sets
                // IsOpen back to true.
                this.RemainOpen = false;
                this.IsOpen = false;

                // After the request, a shown POI is reloaded by GUID and displayed again so the
                // new picture is shown.
                var message = new ModifyPOIImageMessage(this.GUID, ModifyPOIImageMessage.ActionEnum.AddUserImage);
                Messenger.Default.Send(message);

                if (this.HasPOI == true)
                {
                    var poi = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == this.GUID);

                    if (poi != null)
                    {
                        this.POI.Update(poi);
                        MainViewModel.Current.Map.TryUpdatePOI(poi);

                        this.DisplayInfos(this.POI);
                    }
                }

                // Runs whether or not a POI was reloaded, so the image bindings read the
                // attachment again.
                this.RefreshImage();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"PhotoPopupViewModel.RotateRightCommand failed: {ex}", "Error");
            }
        }

        //*********************************************************************
    }
}
