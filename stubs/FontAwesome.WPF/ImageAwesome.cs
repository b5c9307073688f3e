// Stand-in for FontAwesome.WPF (made for the old .NET Framework): the attributes on the icon enum
// and ImageAwesome.CreateImageSource, which draws an icon's glyph in the FontAwesome font family
// (as far as it is installed) with the given brush.

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FontAwesome.WPF
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class IconCategoryAttribute : Attribute
    {
        public IconCategoryAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class IconIdAttribute : Attribute
    {
        public IconIdAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class ImageAwesome : Image
    {
        private static readonly Typeface FontAwesomeTypeface = new Typeface(new FontFamily("FontAwesome"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

        public static ImageSource CreateImageSource(FontAwesomeIcon icon, Brush foregroundBrush, double emSize = 100)
        {
            string glyph = char.ConvertFromUtf32((int)icon);
            var text = new FormattedText(glyph, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, FontAwesomeTypeface, emSize, foregroundBrush, 1.0);
            var drawing = new GeometryDrawing(foregroundBrush, null, text.BuildGeometry(new Point(0, 0)));
            return new DrawingImage(drawing);
        }
    }
}
