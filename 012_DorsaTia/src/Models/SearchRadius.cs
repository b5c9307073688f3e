/*
 * Pairs an integer search radius with its display text; ToString prints both, so a radius of 5
 * with text "x" gives "Radius: 5 - x".
 */
namespace DorsaTia.Models
{
    public class SearchRadius
    {
        public int Radius { get; set; }
        public string DisplayText { get; set; }

        public SearchRadius(int radius, string displayText)
        {
            this.Radius = radius;
            this.DisplayText = displayText;
        }

        public override string ToString()
        {
            return $"Radius: {this.Radius} - {this.DisplayText}";
        }
    }
}
