/*
 * Supplies a fixed list of thirty line styles, each made of a width in pixels and an opacity, with
 * text for showing them to the user. Items builds the list on first access and returns the same
 * instance afterwards, so every caller shares one list. Each entry's Id equals its index in that
 * list.
 */
using System.Collections.Generic;

namespace DorsaTia.Models
{
    /// <summary>
    /// Defines different line widths and opacities for a selection box, which can be used for drawed polylines
    /// </summary>
    public class LineWidthAndOpacity
    {
        /// <summary>
        /// Null until Items is first read.
        /// </summary>
        private static List<LineWidthAndOpacity> items;
        public static List<LineWidthAndOpacity> Items
        { 
            get 
            { 
                if (items == null) 
                {
                    items = new List<LineWidthAndOpacity>();

                    // i counts up from 0 across all three blocks, so Id is the block index times
                    // 10, plus the width, minus 1. For example, width 4 at opacity 0.75 sits in
                    // block 1 and gets Id 13.
                    var i = 0;
                    items.Add(new LineWidthAndOpacity(id: i++, width: 1, opacity: 1));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 2, opacity: 1));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 3, opacity: 1));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 4, opacity: 1));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 5, opacity: 1));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 6, opacity: 1));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 7, opacity: 1));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 8, opacity: 1));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 9, opacity: 1));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 10, opacity: 1));

                    // The second block repeats widths 1 to 10 at 75 % opacity and covers Ids 10 to
                    // 19.
                    items.Add(new LineWidthAndOpacity(id: i++, width: 1, opacity: 0.75));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 2, opacity: 0.75));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 3, opacity: 0.75));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 4, opacity: 0.75));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 5, opacity: 0.75));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 6, opacity: 0.75));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 7, opacity: 0.75));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 8, opacity: 0.75));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 9, opacity: 0.75));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 10, opacity: 0.75));

                    // The third block repeats widths 1 to 10 at 33 % opacity and covers Ids 20 to
                    // 29.
                    items.Add(new LineWidthAndOpacity(id: i++, width: 1, opacity: 0.33));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 2, opacity: 0.33));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 3, opacity: 0.33));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 4, opacity: 0.33));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 5, opacity: 0.33));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 6, opacity: 0.33));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 7, opacity: 0.33));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 8, opacity: 0.33));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 9, opacity: 0.33));
                    items.Add(new LineWidthAndOpacity(id: i++, width: 10, opacity: 0.33));
                }
                return items;
            }
        }

        public int Id { get; }

        public double Width { get; }

        public double Opacity { get; }

        public LineWidthAndOpacity(int id, double width, double opacity)
        {
            Id = id;
            Width = width;
            Opacity = opacity;
        }

        /// <summary>
        /// Width and percentage are both truncated to int. For width 4 at opacity 0.75 the text is
        /// "4 px  -  75 %".
        /// </summary>
        public string DisplayText
        { 
            get
            {
                return $"{(int)Width} px  -  {(int)(Opacity * 100)} %";
            }
        }

        /// <summary>
        /// Puts the Id in front and drops the spaces used in DisplayText. For the same entry this
        /// gives "13: 4px 75%".
        /// </summary>
        public override string ToString()
        {
            return $"{Id}: {(int)Width}px {(int)(Opacity * 100)}%";
        }
    }
}
