/*
 * Plain data holder for a routing profile's settings, with auto-properties only and no validation
 * or defaults. Routing type and preference are kept as raw integers, and the option lists as
 * strings.
 */
using DorsaTia.DataModel;
using DorsaTia.Helpers;
using DorsaTia.Properties;

namespace DorsaTia.Migrations
{
  public class RoutingProfileV602
  {
    /// <summary>
    /// A stored flag only; nothing in this class sets or checks it.
    /// </summary>
    public bool IsValidateSuccess { get; set; }
    public string GUID { get; set; }
    public string DisplayName { get; set; }
    public int RoutingType { get; set; }
    public string Description { get; set; }
    public string Icon { get; set; }
    public string RoutingOptimizations { get; set; }
    public string RoutingAvoids { get; set; }
    public string RoutingTravelMode { get; set; }
    public string RoutingDistanceUnit { get; set; }
    public int RoutingAverageDrivingSpeed { get; set; }
    public int RoutingPreferenceEnum { get; set; }
    public bool IsSnapToRoadEnabled { get; set; }


    public bool IsProcessWarningsEnabled { get; set; }
    public bool IsCreateItineraryEnabled { get; set; }
    public bool HasUserDefinedAverageSpeed { get; set; }

  }


}
