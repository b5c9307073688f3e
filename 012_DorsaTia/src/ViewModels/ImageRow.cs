/*
 * Groups image sources for display under an owner object. Images is created on first read and is
 * never null, so bindings always get the same observable collection.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace DorsaTia.ViewModels
{
    public class ImageRow
    {
        public object Owner { get; private set; }

        public ImageRow(object owner)
        {
            Owner = owner;
        }

        private ObservableCollection<ImageSource> images;
        public ObservableCollection<ImageSource> Images
        {
            get
            {
                if (images == null)
                {
                    images = new ObservableCollection<ImageSource>();
                }

                return images;
            }
        }

    }
}
