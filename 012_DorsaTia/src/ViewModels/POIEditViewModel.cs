/*
 * Defines named opacity and stroke thickness levels as two enums nested in MainViewModel, each
 * member with an explicit integer value.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Properties;
using DorsaTia.HttpServer;

namespace DorsaTia.ViewModels
{
    public class POIEditViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Set by Dispose so that a second call returns at once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Supplies DB and IsInitialized for the attachment and category-list code, while the type
        /// and category editors go through MainViewModel.Current instead.
        /// </summary>
        private MainViewModel MainViewModel { get; }
        private HashTagSelectorViewModel hashTagSelectorViewModel;
        private PoiViewModel poiViewModel;
        private SearchPhotoTextboxViewModel searchPhotoTextboxViewModel;
        private SearchWebTextboxViewModel searchWebTextboxViewModel;
        /// <summary>
        /// Built lazily on first read and never rebuilt afterwards, so categories added later do
        /// not appear in it.
        /// </summary>
        private List<POICategoryViewModel> poiCategoryViewModels;
        private ICommand openLocationCommand;
        private ICommand editLocationCommand;
        private ICommand editTypeCommand;
        private ICommand editCategoryCommand;
        private ICommand closeCommand;
        /// <summary>
        /// The only resource that Dispose releases.
        /// </summary>
        SafeHandle _safeHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// With disposing false the handle is not disposed, but the object is still marked as
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // free managed resources
                if (_safeHandle != null)
                    _safeHandle.Dispose();
            }
            _disposed = true;
        }

        /// <summary>
        /// The order matters: PoiViewModel must be assigned before SearchPhotoTextboxViewModel is
        /// created because it is passed in, and the managers are refreshed before their
        /// last-selected values are read.
        /// </summary>
        public POIEditViewModel(MainViewModel mainViewModel, PoiViewModel poi)
        {
            this.MainViewModel = mainViewModel;

            this.PoiViewModel = poi;

            this.SearchPhotoTextboxViewModel = new SearchPhotoTextboxViewModel(this.PoiViewModel);
            this.SearchWebTextboxViewModel = new SearchWebTextboxViewModel(poi.WebSite);
            // Puts the web textbox into copy-URL mode instead of creating a new POI from the page.
            this.SearchWebTextboxViewModel.IsCreatePOIEnabled = false;
            this.SearchWebTextboxViewModel.IsCopyUrlAndExitEnabled = true;

            POIIconManager.Current.RefreshAllIcons();
            POITypeManager.Current.Refresh();
            POICategoryManager.Current.Refresh();

            // An existing type is never overwritten; it is only filled in when none is set and the
            // manager reports IsOpen.
            if (this.PoiViewModel.POIType == null && POITypeManager.Current.IsOpen)
            {
                this.PoiViewModel.POIType = POITypeManager.Current.LastSelectedType;
            }

            if (this.PoiViewModel.POICategory == null && POICategoryManager.Current.IsOpen)
            {
                this.PoiViewModel.POICategory = POICategoryManager.Current.LastSelectedCategory;
            }

            // Subscribed after the initial WebSite has been passed in, so the first value is not
            // echoed back.
            this.SearchWebTextboxViewModel.PropertyChanged += SearchWebTextboxViewModel_PropertyChanged;
            // Hashtags must be loaded before the ones belonging to this POI can be selected; this
            // also creates the lazy selector.
            this.HashTagSelectorViewModel.ReadHashTags();
            this.HashTagSelectorViewModel.SelectHashTags(poi);
        }

        /// <summary>
        /// Created on first access, which is in the constructor, and then reused for this dialog's
        /// lifetime.
        /// </summary>
        public HashTagSelectorViewModel HashTagSelectorViewModel
        {
            get 
            {
                if (hashTagSelectorViewModel == null)
                {
                    hashTagSelectorViewModel = new HashTagSelectorViewModel(this.MainViewModel);
                }

                return hashTagSelectorViewModel;
            }
        }

        /// <summary>
        /// Can run on every view change, because RegisterEvents is guarded by a flag against double
        /// subscription.
        /// </summary>
        public override void OnViewChanged(Window view)
        {
            RegisterEvents();

            base.OnViewChanged(view);
        }

        public override void BeforeClose(object parameter = null)
        {
            UnRegisterEvents();

            base.BeforeClose(parameter);
        }

        /// <summary>
        /// Tracks whether the messenger handlers are currently registered, so that register and
        /// unregister stay paired.
        /// </summary>
        private bool IsRegisterEventsComplete { get; set; }

        private void RegisterEvents()
        {
            if (!IsRegisterEventsComplete)
            {
                IsRegisterEventsComplete = true;
                Messenger.Default.Register<EditPOIPhotoMessage>(this, OnEditPOI, false);
                Messenger.Default.Register<ModalWebBrowserClosedMessage>(this, OnModalWebBrowserClosed, false);
            }
        }

        /// <summary>
        /// Clearing the flag lets a later OnViewChanged register again.
        /// </summary>
        private void UnRegisterEvents()
        {
            if (IsRegisterEventsComplete)
            {
                Messenger.Default.Unregister<EditPOIPhotoMessage>(this);
                Messenger.Default.Unregister<ModalWebBrowserClosedMessage>(this);
                IsRegisterEventsComplete = false;
            }
        }

        /// <summary>
        /// Any property change on the web textbox copies its Url, not only a change of Url itself.
        /// </summary>
        private void SearchWebTextboxViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.PoiViewModel.WebSite = ((SearchWebTextboxViewModel)sender).Url;
        }

        /// <summary>
        /// The URL the browser ended on replaces the POI's website.
        /// </summary>
        private void OnModalWebBrowserClosed(ModalWebBrowserClosedMessage message)
        {
            this.PoiViewModel.WebSite = message.CurrentUrl;
        }

        public PoiViewModel PoiViewModel
        {
            get
            {
                return poiViewModel;
            }
            set
            {
                SetProperty(ref poiViewModel, value);
            }
        }

        public SearchPhotoTextboxViewModel SearchPhotoTextboxViewModel
        {
            get
            {
                return searchPhotoTextboxViewModel;
            }
            set
            {
                SetProperty(ref searchPhotoTextboxViewModel, value);
            }
        }


        public SearchWebTextboxViewModel SearchWebTextboxViewModel
        {
            get
            {
                return searchWebTextboxViewModel;
            }
            set
            {
                SetProperty(ref searchWebTextboxViewModel, value);
            }
        }

        /// <summary>
        /// Passes through to the shared manager list, so ExecuteEditTypeCommand raises a change for
        /// this property to make bindings read it again.
        /// </summary>
        public ObservableCollection<POIType> POITypes
        {
            get
            {
                return POITypeManager.Current.Items;
            }
        }

        public ObservableCollection<POICategory> POICategories
        {
            get
            {
                return POICategoryManager.Current.Items;
            }
        }

        /// <summary>
        /// Returns null until the main view model is initialized; after that the first read builds
        /// the list from the manager's current categories.
        /// </summary>
        public List<POICategoryViewModel> POICategoryViewModels 
        {
            get
            {
                if (!MainViewModel.IsInitialized)
                {
                    return null;
                }

                if (poiCategoryViewModels == null)
                {
                    poiCategoryViewModels = new List<POICategoryViewModel>();
                    foreach (var item in POICategoryManager.Current.Items)
                    {
                        poiCategoryViewModels.Add(new POICategoryViewModel(MainViewModel.Current.DB, item));
                    }
                }

                return poiCategoryViewModels;
            }
        }

        /// <summary>
        /// Actions other than the three listed are ignored.
        /// </summary>
        private void OnEditPOI(EditPOIPhotoMessage message)
        {
            switch (message.Action)
            {
                case EditPOIPhotoAction.SearchPhoto:
                    SearchAndAttachPhotoToPOI(message.POI);
                    break;

                case EditPOIPhotoAction.ViewPhoto:
                    ViewAttachment(message.POI);
                    break;

                case EditPOIPhotoAction.DeletePhoto:
                    RemoveAttachment(message.POI);    
                    break;
            }
        }


        /// <summary>
        /// Looks up the database record by the GUID of the message's POI, but writes the resulting
        /// file name and EXIF data to this dialog's PoiViewModel.
        /// </summary>
        private void SearchAndAttachPhotoToPOI(PoiViewModel poi)
        {
            try
            {
                // Falls back to the Pictures known folder when the remembered folder no longer
                // exists.
                string lastJpgFolder = Directory.Exists(Settings.Default.LastJpgFolder) ? Settings.Default.LastJpgFolder :
                    KnownFolders.GetPath(KnownFolder.Pictures);

                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Title = Resources.Title_ImportPictureAsPOI,
                    Filter = "Photos|*.jpg|Apple iOS|*.HEIC",
                    DefaultExt = "jpg",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ShowReadOnly = true,
                    Multiselect = false,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(lastJpgFolder)
                };

                // ShowDialog returns a nullable bool, so comparing with true treats both a cancel
                // and null as no selection.
                if (CommonDialogHelper.ShowDialog(openFileDialog) == true)
                {
                    // The folder is remembered only for a file that exists, so a bad path never
                    // replaces the stored folder.
                    if (File.Exists(openFileDialog.FileName))
                    {
                        Settings.Default.LastJpgFolder = Path.GetDirectoryName(openFileDialog.FileName);
                        Settings.Default.Save();
                    }

                    // FirstOrDefault yields null when no stored record has this GUID, and that
                    // null is passed on to AttachPhoto.
                    POI p = ImageHelper.AttachPhoto(openFileDialog.FileName, MainViewModel.DB.POIs.FirstOrDefault(x => x.GUID == poi.GUID), MainViewModel.DB);
                    // A null result leaves the view model unchanged.
                    if (p != null)
                    {
                        // Only the file name is kept in the view model, not the full path returned
                        // on the record.
                        this.PoiViewModel.Attachment = Path.GetFileName(p.Attachment);
                        this.PoiViewModel.Exif = p.ExifInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported in a message box and the dialog stays open.
                MessageBoxEx.Show(ex.Message, Resources.Text_Error,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ViewAttachment(PoiViewModel poi)
        {
            Messenger.Default.Send(new EnlargeInfoPopupViewMessage(poi));
        }

        /// <summary>
        /// Deletes the image files first, while the attachment name is still set, then clears the
        /// name in the view model and, if a matching record exists, in the database.
        /// </summary>
        private void RemoveAttachment(PoiViewModel poi)
        {
            try
            {
                DatabaseFileHelper.DeletePoiImages(poi.Attachment, poi.GUID);
                poi.Attachment = null;
                
                var dbPoi = MainViewModel.DB.POIs.FirstOrDefault(p => p.GUID == poi.GUID);
                if (dbPoi != null)
                {
                    dbPoi.Attachment = null;
                    MainViewModel.DB.SaveChanges();
                }

                poi.Attachment = null;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        public ICommand OpenLocationCommand
        {
            // Each command is created once on first read, cached, and can always execute.
            get { return openLocationCommand ?? (openLocationCommand = new CommandHandler(() => ExecuteOpenLocationCommand(), () => { return true; })); }
        }

        private void ExecuteOpenLocationCommand()
        {
            try
            {
                // Does nothing when there is no location or when either coordinate fails IsValid.
                if (this.PoiViewModel != null && this.PoiViewModel.Location != null &&
                    this.PoiViewModel.Location.Latitude.IsValid() && this.PoiViewModel.Location.Longitude.IsValid())
                {
                    // With the invariant culture, latitude 48.8584 and longitude 12.5 give
                    // "48.858400,12.500000".
                    string loc = this.PoiViewModel.Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) +
                        "," + this.PoiViewModel.Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                    string url = "https://maps.google.com/?cbll=" + loc + "&cbp=11,0,0,0,0&layer=c";
                    // Each part is followed by " - " only when it is non-empty; for example, type
                    // "Museum", no name and category "Art" give the title "POI: Museum - Art - "
                    // followed by the location text.
                    string type = !string.IsNullOrEmpty(this.PoiViewModel.Type) ? this.PoiViewModel.Type + " - " : "";
                    string name = !string.IsNullOrEmpty(this.PoiViewModel.Name) ? this.PoiViewModel.Name + " - " : "";
                    string category = !string.IsNullOrEmpty(this.PoiViewModel.Category) ? this.PoiViewModel.Category + " - " : "";

                    ModalBrowserView2.NavigateTo("POI: " + type + name + category + this.PoiViewModel.LocationDisplayText, url, false, false, true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to open the location: " + ex.Message, Resources.Text_Error,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand EditLocationCommand
        {
            get { return editLocationCommand ?? (editLocationCommand = new CommandHandler(() => ExecuteEditLocationCommand(), () => { return true; })); }
        }

        /// <summary>
        /// Opens the picker on the current location; the POI's location changes only when the
        /// dialog returns true.
        /// </summary>
        private void ExecuteEditLocationCommand()
        {
            try
            {
                LocationSearchView popup = new LocationSearchView();
                popup.Owner = this.View;
                popup.DataContext = new LocationSearchViewModel(popup.locationSearchMap, this.PoiViewModel.Location);
                if (popup.ShowDialog() == true)
                {
                    Location location = popup.DataContext.CurrentLocation;
                    this.PoiViewModel.Location = location;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show("Failed to open the location: " + ex.Message, Resources.Text_Error,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand EditTypeCommand
        {
            get { return editTypeCommand ?? (editTypeCommand = new CommandHandler(() => ExecuteEditTypeCommand(), () => { return true; })); }
        }

        /// <summary>
        /// Unlike the location commands, this method does not catch exceptions.
        /// </summary>
        private void ExecuteEditTypeCommand()
        {
            POITypeEditView popup = new POITypeEditView();
            popup.Owner = View;
            popup.DataContext = new POITypeEditViewModel(MainViewModel.Current, this.PoiViewModel);

            if (popup.ShowDialog() == true)
            {
                // Tells bindings to read the type list again, since the editor may have added or
                // changed types.
                OnPropertyChanged(nameof(POITypes));
                // If the editor's view model or its current type is null, the POI's type is
                // cleared.
                this.PoiViewModel.POIType = popup.DataContext?.CurrentType?.POIType;
                // A POI with no stored record gets only the view-model change and nothing is
                // saved.
                var poi = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == this.PoiViewModel.GUID);
                if (poi != null)
                {
                    poi.POIType = this.PoiViewModel.POIType;
                    MainViewModel.Current.DB.SaveChanges();
                }
            }
        }

        public ICommand EditCategoryCommand
        {
            get { return editCategoryCommand ?? (editCategoryCommand = new CommandHandler(() => ExecuteEditCategoryCommand(), () => { return true; })); }
        }

        private void ExecuteEditCategoryCommand()
        {
            POICategoryEditView popup = new POICategoryEditView();
            popup.Owner = View;
            popup.DataContext = new POICategoryEditViewModel(MainViewModel.Current, this.PoiViewModel);

            if (popup.ShowDialog() == true)
            {
                OnPropertyChanged(nameof(POICategories));
                this.PoiViewModel.POICategory = popup.DataContext?.CurrentCategory?.POICategory;
                // Same rule as for types: the database is written only when a record with this
                // GUID exists.
                if (MainViewModel.Current.DB.POIs.Any(p => p.GUID == this.PoiViewModel.GUID))
                {
                    MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == this.PoiViewModel.GUID).POICategory = this.PoiViewModel.POICategory;
                    MainViewModel.Current.DB.SaveChanges();
                }
            }
        }

        public ICommand CloseCommand
        {
            // The command parameter is cast to CancelEventArgs, so the binding must pass the
            // window's closing arguments.
            get { return closeCommand ?? (closeCommand = new CommandHandler(args => ExecuteCloseCommand((CancelEventArgs)args), () => { return true; })); }
        }

        /// <summary>
        /// Only releases the hashtag selector's events and leaves args untouched, so the close goes
        /// ahead; this dialog's own messenger handlers are removed in BeforeClose.
        /// </summary>
        public void ExecuteCloseCommand(CancelEventArgs args)
        {
            this.HashTagSelectorViewModel.UnRegisterEvents();
        }
    }

}
