/*
 * Draws a string of text into a WPF DrawingVisual and passes it to
 * RenderVisualService.RenderToPNGFile, which writes the PNG file.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace DorsaTia.Helpers
{
    public class FontIconHelper
    {
        [Obsolete]
        public static void RenderFontIcon(string filename, Typeface fontFace, SolidColorBrush foreGround, SolidColorBrush backGround, double fontSize, string text, int width, int height, CultureInfo culture)
        {
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                var formattedText = new FormattedText(text, culture, FlowDirection.LeftToRight, fontFace, fontSize, foreGround)
                {
                    MaxTextWidth = width,
                    MaxTextHeight = height
                };

                // Adds 4 and converts points to WPF device-independent units, replacing the size
                // given to the constructor; fontSize 12 becomes 16 × 96/72 ≈ 21.3.
                formattedText.SetFontSize((fontSize + 4) * (96.0 / 72.0));
                formattedText.SetFontWeight(FontWeights.Normal);
                formattedText.SetForegroundBrush(foreGround);
                formattedText.SetFontStyle(FontStyles.Normal);

                // The text starts 10 units from the left edge; width and height only bound its
                // layout box.
                dc.DrawText(formattedText, new Point(10, 0));
            }
            RenderVisualService.RenderToPNGFile(visual, filename);
        }
    }
}
