/*
 * Pairs a routing preference value with its display text and adds static helpers. The helpers read
 * the saved preference from the application settings. GetNumberOfCalculations turns the saved
 * preference into a count of route calculations. GetDisplayText turns any preference value into
 * its localized label. CurrentPreference and GetNumberOfCalculations both read the stored integer,
 * not the instance's Preference, so they follow the setting even on an instance built with another
 * value.
 */
using DorsaTia.Properties;

namespace DorsaTia.Models
{
    public class RoutingPreference
    {
        public RoutingPreferenceEnum Preference { get; set; }
        public string DisplayText { get; set; }

        public RoutingPreference(RoutingPreferenceEnum preference, string displayText)
        {
            Preference = preference;
            DisplayText = displayText;
        }

        /// <summary>
        /// The cast does not check its input, so an integer that matches no enum member is returned
        /// unchanged rather than rejected.
        /// </summary>
        public RoutingPreferenceEnum CurrentPreference
        {
            get
            {
                return (RoutingPreferenceEnum)Properties.Settings.Default.RoutingPreference;
            }
        }

        /// <summary>
        /// Manually and Curvy_04 give 4, Time_01 gives 1, Fast_02 gives 2, Balanced_03 gives 3, and
        /// each Windingness level gives 1; e.g. a saved Balanced_03 yields 3.
        /// </summary>
        public static int GetNumberOfCalculations()
        {
            switch ((RoutingPreferenceEnum)Properties.Settings.Default.RoutingPreference)
            {
                case RoutingPreferenceEnum.Manually: return 4;
                case RoutingPreferenceEnum.Time_01: return 1;
                case RoutingPreferenceEnum.Fast_02: return 2;
                case RoutingPreferenceEnum.Balanced_03: return 3;
                case RoutingPreferenceEnum.Curvy_04: return 4;
                case RoutingPreferenceEnum.WindingnessLow: return 1;
                case RoutingPreferenceEnum.WindingnessNormal: return 1;
                case RoutingPreferenceEnum.WindingnessHigh: return 1;
            }

            // Any setting value not matched above, such as an integer outside the enum, falls back
            // to 4, the same as Manually.
            return 4;
        }

        public static string GetDisplayText(RoutingPreferenceEnum routingPreferenceEnum)
        {
            switch (routingPreferenceEnum)
            {
                case RoutingPreferenceEnum.Manually: return Properties.Resources.Routing_PreferenceManual;
                case RoutingPreferenceEnum.Time_01: return Properties.Resources.Routing_PreferenceTime;
                case RoutingPreferenceEnum.Fast_02: return Properties.Resources.Routing_PreferenceFast;
                case RoutingPreferenceEnum.Balanced_03: return Properties.Resources.Routing_PreferenceBalanced;
                case RoutingPreferenceEnum.Curvy_04: return Properties.Resources.Routing_PreferenceWinding;
                case RoutingPreferenceEnum.WindingnessLow: return Properties.Resources.Routing_PreferenceWindingnessLow;
                case RoutingPreferenceEnum.WindingnessNormal: return Properties.Resources.Routing_PreferenceWindingnessNormal;
                case RoutingPreferenceEnum.WindingnessHigh: return Properties.Resources.Routing_PreferenceWindingnessHigh;
            }

            // A value without a case gives null rather than an exception.
            return null;
        }
    }
}
