using System.ComponentModel.DataAnnotations;

namespace DorsaTia.Core.Models
{
    public enum RoutingPreferenceEnum
    {
        /// <summary>
        /// Manually comes first, so the default value is manual choice.
        /// </summary>
        Manually,
        Time_01,
        Fast_02,
        Balanced_03,
        Curvy_04,
        WindingnessLow,
        WindingnessNormal,
        WindingnessHigh,
        Scenic,
        // Von 012 benutzt: keine Vorliebe, wenn der Anbieter keine anbietet; hinten angefuegt.
        Unknown,

    }
}
