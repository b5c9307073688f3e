/*
 * Pairs a routing preference with the text shown for it, and says how many route calculations each
 * preference needs.
 */
namespace DorsaTia.Core.Models
{
    public class RoutingPreference
    {
        public RoutingPreferenceEnum Preference { get; set; }

        public string DisplayText { get; set; } = string.Empty;

        public RoutingPreference(RoutingPreferenceEnum preference, string displayText)
        {
            Preference = preference;
            DisplayText = displayText;
        }

        /// <summary>
        /// Time_01, the three Windingness values and Scenic need one calculation, Fast_02 needs two
        /// and Balanced_03 needs three. Every other value, including one added to the enum later,
        /// gets four.
        /// </summary>
        public static int GetNumberOfCalculations(RoutingPreferenceEnum preference)
        {
            switch (preference)
            {
                case RoutingPreferenceEnum.Time_01:
                    return 1;
                case RoutingPreferenceEnum.WindingnessLow:
                    return 1;
                case RoutingPreferenceEnum.WindingnessNormal:
                    return 1;
                case RoutingPreferenceEnum.WindingnessHigh:
                    return 1;
                case RoutingPreferenceEnum.Scenic:
                    return 1;
                case RoutingPreferenceEnum.Fast_02:
                    return 2;
                case RoutingPreferenceEnum.Balanced_03:
                    return 3;
                default:
                    return 4;
            }
        }
    }
}
