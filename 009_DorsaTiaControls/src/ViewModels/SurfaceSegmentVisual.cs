/*
 * Holds one run of consecutive points with the same surface: its index range in the source list,
 * its brush and its pixel width. Width raises change notifications so a bound view can resize the
 * run.
 */
using System.Windows.Media;
using DorsaTia.Controls.Models;
using DorsaTia.Controls.Properties;

namespace DorsaTia.Controls.ViewModels
{
    public class SurfaceSegmentVisual : ViewModelBase
    {
        private double width;

        public SurfaceEnum Surface { get; set; }

        public string SurfaceDisplayText
        {
            get
            {
                // Looks up the resource key "SurfaceEnum_" plus the enum name; when no such string
                // exists it falls back to the raw enum name.
                string text = Resources.ResourceManager.GetString("SurfaceEnum_" + Surface.ToString());
                return text ?? Surface.ToString();
            }
        }
        public Brush Color { get; set; }
        public double Width
        {
            get => width;
            set => SetProperty(ref width, value);
        }

        public int StartIndex { get; set; }
        public int EndIndex { get; set; }

        /// <summary>
        /// The range is inclusive at both ends, so StartIndex 2 and EndIndex 4 give three points.
        /// </summary>
        public int PointCount
        {
            get => EndIndex - StartIndex + 1;
        }
    }
}
