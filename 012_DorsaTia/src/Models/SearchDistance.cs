/*
 * Pairs an integer search distance with its display text; ToString prints both, so a distance of 5
 * with text "x" gives "Distance: 5 - x".
 */
namespace DorsaTia.Models
{
    public class SearchDistance
    {
        public int Distance { get; set; }
        public string DisplayText { get; set; }

        public SearchDistance(int distance, string displayText)
        {
            this.Distance = distance;
            this.DisplayText = displayText;
        }

        public override string ToString()
        {
            return $"Distance: {this.Distance} - {this.DisplayText}";
        }
    }
}
