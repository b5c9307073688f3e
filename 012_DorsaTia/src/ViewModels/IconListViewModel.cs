/*
 * Holds a bindable list of items that each pair a caption with an image file, and each item loads
 * and caches its bitmap the first time a view asks for it. Changing an item's path drops the
 * cached bitmap and announces that the image and file name changed, so the next read loads the new
 * file.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace DorsaTia.ViewModels
{
    public class IconListItem : ViewModelBase
    {
        private string displayText;
        private string iconPath;
        private BitmapSource iconSource;

        /// <summary>
        /// When IconPath changes, the cached bitmap is dropped, and the dependent properties are
        /// announced before the IconPath notification itself.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "IconPath")
            {
                iconSource = null;

                OnPropertyChanged("Icon");
                OnPropertyChanged("IconSource");
            }

            base.OnPropertyChanged(propertyName);
        }

        public string DisplayText
        {
            get
            {
                return displayText;
            }
            set
            {
                SetProperty(ref displayText, value, "DisplayText");
            }
        }

        public string Icon
        {
            get
            {
                // Only the file-name part is returned; for example, a path ending in
                // \icons\stop.png gives stop.png.
                return Path.GetFileName(IconPath);
            }
        }

        public string IconPath
        {
            get
            {
                return iconPath;
            }
            set
            {
                SetProperty(ref iconPath, value, "IconPath");
            }
        }

        public IconListItem(string iconPath, string displayText)
        {
            // Setting IconPath here goes through the same change path, so the cache starts empty.
            this.IconPath = iconPath;
            this.DisplayText = displayText;
        }

        public BitmapSource IconSource
        {
            get
            {
                try
                {
                    // OnLoad reads the whole file during EndInit, so no file handle stays open.
                    // IgnoreImageCache forces a fresh read instead of reusing a cached image for
                    // the same URI. Freeze makes the bitmap read-only so it can be shared across
                    // threads.
                    if (iconSource == null)
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        bitmap.UriSource = new Uri(this.IconPath);
                        bitmap.EndInit();
                        bitmap.Freeze();

                        iconSource = bitmap;
                    }

                    return iconSource;
                }
                catch (Exception ex)
                {
                    // A failed load, such as a null or relative path that Uri cannot parse, is
                    // traced and null is returned. The next read tries again because the cache is
                    // still empty.
                    Trace.WriteLine(string.Format("IconListItem.IconSource failed: {0}", ex), "Error");
                }

                return iconSource;
            }
        }
    }

    public class IconListViewModel : ViewModelBase
    {
        private ObservableCollection<IconListItem> items;

        public ObservableCollection<IconListItem> Items
        {
            get
            {
                if (items == null)
                    items = new ObservableCollection<IconListItem>();

                return items;
            }
        }

        public void Clear()
        {
            this.Items.Clear();
        }
    }
}
