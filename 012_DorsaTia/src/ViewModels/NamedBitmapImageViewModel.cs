using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using DorsaTia.Helpers;
using DorsaTia.Managers;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// View model implementing a named icon
    /// </summary>
    public class NamedBitmapImageViewModel : ViewModelBase
    {
        /// <summary>
        /// OriginalName tracks the name of the file currently on disk and moves forward after each
        /// rename.
        /// </summary>
        public string OriginalName { get; private set; }
        
        /// <summary>
        /// Gets or sets the name of the image
        /// </summary>
        private string name;
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value, "Name"); }
        }

        /// <summary>
        /// Gets or sets the bitmap image
        /// </summary>
        private BitmapImage image;
        public BitmapImage Image
        {
            get { return this.image; }
            set { this.SetProperty(ref this.image, value, "Image"); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the image</param>
        /// <param name="image">Bitmap image</param>
        public NamedBitmapImageViewModel(string name, BitmapImage image)
        {
            this.OriginalName = name;
            this.Name = name;
            this.Image = image;
        }

        /// <summary>
        /// Callback on property changed
        /// </summary>
        /// <param name="propertyName">Current property name</param>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "Name")
            {
                // An empty name or an unchanged name is reverted to the stored name; the
                // re-entrant set then matches OriginalName and stops.
                if (!string.IsNullOrEmpty(this.Name) && this.Name != OriginalName)
                {
                    string oldFile = Path.Combine(PathHelper.GetPoiIconsFolder(), OriginalName);
                    string newFile = Path.Combine(PathHelper.GetPoiIconsFolder(), this.Name);
                    if (File.Exists(oldFile))
                    {
                        // File.Move throws if the new name already exists, and the name is then
                        // reverted. No rename is done when the old file is missing, yet
                        // OriginalName still moves forward.
                        try
                        {
                            File.Move(oldFile, newFile);
                        }
                        catch (IOException)
                        {
                            this.Name = this.OriginalName;
                            return;
                        }
                    }
                    this.OriginalName = this.Name;

                    // The icon cache is reloaded so that views pick up the renamed file.
                    POIIconManager.Current.RefreshAllIcons();
                }
                else
                {
                    this.Name = this.OriginalName;
                }
            }

            base.OnPropertyChanged(propertyName);
        }
    }
}
