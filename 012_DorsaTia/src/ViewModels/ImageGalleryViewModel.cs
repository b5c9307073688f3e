/*
 * Holds a gallery of images loaded from a list of file names and exposes the first one as a title
 * image. ReadImages replaces the stored name list. It then loads every file that exists under the
 * export route settings user folder into Images. Any change to Images re-announces TitleImage.
 * OpenImageCommand passes the local path of an existing image file to ImageHelper to open it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using System.Diagnostics;
using DorsaTia.Helpers;

namespace DorsaTia.ViewModels
{
    public class ImageGalleryViewModel : ViewModelBase
    {
        #region fields

        /// <summary>
        /// Holds relative names. ReadImagesCore reads this field directly and combines each entry
        /// with the user folder.
        /// </summary>
        private List<string> filenames;

        private ObservableCollection<ImageSource> images;
        private ImageSource selectedImage;
        private bool isVisible;
        private ICommand openImageCommand;

        #endregion


        #region constructor

        public ImageGalleryViewModel(string baseDirectory)
        {
            this.BaseDirectory = baseDirectory;
        }

        #endregion


        #region public properties

        public string BaseDirectory { get; }


        public List<string> Filenames
        {
            get
            {
                return filenames ?? (filenames = new List<string>());
            }
        }

        /// <summary>
        /// The collection is created together with its CollectionChanged subscription, so every add
        /// or clear made through this property re-raises TitleImage.
        /// </summary>
        public ObservableCollection<ImageSource> Images
        {
            get
            {
                if(images == null)
                {
                    images = new ObservableCollection<ImageSource>();

                    images.CollectionChanged += Images_CollectionChanged;
                }
                return images;
            }
        }

        private void Images_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("TitleImage");
        }

        public ImageSource SelectedImage
        {
            get
            {
                return selectedImage;
            }
            set
            {
                this.SetProperty(ref selectedImage, value);
            }
        }

        /// <summary>
        /// Null until an image is loaded; after that, the first image in collection order, which is
        /// the first readable file in the name list.
        /// </summary>
        public BitmapImage TitleImage
        {
            get 
            {
                if (images != null && images.Any())
                {
                    return (BitmapImage)images.First();
                }
                return null;
            }
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                this.SetProperty(ref isVisible, value);
            }
        }

        #endregion

        #region public methods 

        public void Clear()
        {
            // Uses the field as a guard so clearing an unloaded gallery does not create the
            // collection and its event subscription.
            if (images != null)
            {
                Images.Clear();
            }
        }

        /// <summary>
        /// Copies the argument's entries into Filenames, so later changes to the caller's list do
        /// not reach the gallery.
        /// </summary>
        public void ReadImages(List<string> filenames)
        {
            Images.Clear();
            Filenames.Clear();
            Filenames.AddRange(filenames);

            ReadImagesCore();
        }

        public void ReadImagesCore()
        {
            if (filenames != null && filenames.Any())
            {
                foreach (string file in filenames)
                {
                    // Names are resolved against the export route settings user folder, not
                    // BaseDirectory. A name such as a.jpg becomes a.jpg inside that folder.
                    string filename = Path.Combine(PathHelper.GetExportRouteSettingsUserFolder(), file);

                    if (File.Exists(filename))
                    {
                        // Skips any file whose combined path equals a loaded bitmap's UriSource
                        // local path. Calling ReadImagesCore again therefore adds only files that
                        // are not shown yet.
                        if(Images == null || !Images.OfType<BitmapImage>().Any(i => i.UriSource != null && i.UriSource.LocalPath.Equals(filename)))
                        {
                            try
                            {                 
                                BitmapImage bitmap = new BitmapImage();
                                bitmap.BeginInit();
                                bitmap.CreateOptions = BitmapCreateOptions.DelayCreation;
                                // OnLoad reads the whole image into memory at EndInit, so the file
                                // is not held open afterward. Freeze then makes the bitmap
                                // immutable and usable from other threads.
                                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                                bitmap.UriSource = new Uri(filename);
                                bitmap.EndInit();
                                bitmap.Freeze();

                                Images.Add(bitmap);
                            }
                            catch (Exception ex)
                            {
                                // A file that cannot be loaded is logged and skipped, and the
                                // remaining files still load.
                                Trace.WriteLine(string.Format("ImageGalleryViewModel.ReadImages failed: '{0}' Error: {1}", filename, ex), "Error");
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region commands

        public ICommand OpenImageCommand
        {
            get
            {
                // The command parameter is cast to Uri, and the cast fails for any other type. A
                // null parameter reaches the null check below.
                return openImageCommand ?? (openImageCommand = new CommandHandler(uri =>
                {
                    ExecuteOpenImageCommand((Uri)uri);
                }, () => { return true; }));
            }
        }

        private void ExecuteOpenImageCommand(Uri uri)
        {
            // Nothing happens unless the Uri names an existing local file.
            if (uri != null && !string.IsNullOrEmpty(uri.LocalPath) && File.Exists(uri.LocalPath))
            {
                ImageHelper.OpenPhotoInWindowsPhotosApp(uri.LocalPath);
            }
        }

        #endregion
    }
}
