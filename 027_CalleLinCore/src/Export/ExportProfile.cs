/*
 * Holds one user-defined export configuration as a JSON-serialized settings object.
 * ExportFormatRegistry reads its point limit, auto-reduce and track-embedding flags when it builds
 * a writer. Computed properties are marked JsonIgnore, so they are derived on each read and never
 * stored. JSON properties with no matching member are kept in Extra.
 */
using System.Text.Json.Serialization;

namespace CalleLin.Core.Export
{
    public class ExportProfile
    {
        /// <summary>
        /// Defaults: GUID and DisplayName are empty, IsValid is true and Culture is de-DE. The
        /// other string and list properties start as null.
        /// </summary>
        public string GUID { get; set; } = "";
        public bool IsEnabled { get; set; }
        public bool IsValid { get; set; } = true;
        public string DisplayName { get; set; } = "";
        public ExportRouteProviderType ProviderType { get; set; }
        public ExportRouteFormat ExportRouteFormat { get; set; }
        public ExportRouteTarget ExportRouteTarget { get; set; }
        public string ExportFormatShortName { get; set; }
        public string ExportFilenamePrefix { get; set; }
        public string Culture { get; set; } = "de-DE";
        public string Description { get; set; }
        public List<string> ImageFilenames { get; set; }
        public int RoutingPointsMaximum { get; set; }
        public bool IsAutoReduceEnabled { get; set; }
        public bool IsAutoSplitEnabled { get; set; }
        public double AutoSplitMinDistance { get; set; }
        public bool IsTrackAutoSplitEnabled { get; set; }
        public int TrackAutoSplitOption { get; set; }
        public bool IsOpenAfterExportEnabled { get; set; }
        public bool IsEmbedTrackIntoRouteEnabled { get; set; }
        public bool IsEmbedPOIsIntoRouteEnabled { get; set; }
        public bool IsAREnabled { get; set; }
        public int ARMaxNumber { get; set; }
        public int ARIndividualNumber { get; set; }
        public bool IsARIndividualNumberEnabled { get; set; }
        public bool IsExportShapingPointsEnabled { get; set; }
        public bool IsRefineIgnoreHighwaysEnabled { get; set; }

        /// <summary>
        /// BaseCampOptimizedRouteAutoRefine always targets 100 points. Other formats use
        /// ARIndividualNumber when IsARIndividualNumberEnabled is set, otherwise ARMaxNumber. For
        /// example, 40 and 25 with the flag on give 25.
        /// </summary>
        [JsonIgnore]
        public int AutoRefineTargetPoints => ExportRouteFormat == ExportRouteFormat.BaseCampOptimizedRouteAutoRefine
            ? 100
            : IsARIndividualNumberEnabled ? ARIndividualNumber : ARMaxNumber;

        /// <summary>
        /// On read, this captures JSON properties that have no matching member, and on save it
        /// writes them back, so they survive a round trip.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, System.Text.Json.JsonElement>? Extra { get; set; }

        [JsonIgnore] public string ProviderName => ExportProviderInfo.GetName(ProviderType);
        /// <summary>
        /// Returns the part before the first hyphen in upper case, so de-DE gives DE. A null or
        /// empty Culture gives an empty string.
        /// </summary>
        [JsonIgnore] public string CultureBadge => (Culture ?? "").Split('-', System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.ToUpperInvariant() ?? "";
        /// <summary>
        /// InstantSharing and Cloud share one glyph. Any target not listed gets the fallback glyph.
        /// </summary>
        [JsonIgnore] public string TargetIcon => ExportRouteTarget switch
        {
            ExportRouteTarget.FileSystem => "\uE105",
            ExportRouteTarget.Device => "\uE88E",
            ExportRouteTarget.BaseCamp => "\uE17C",
            ExportRouteTarget.InstantSharing => "\uE753",
            ExportRouteTarget.Cloud => "\uE753",
            ExportRouteTarget.Application => "\uE756",
            ExportRouteTarget.TomTomPlan => "\uE128",
            ExportRouteTarget.ScenicWebApp => "\uE819",
            _ => "\uE1DE"
        };

        public override string ToString() => DisplayName;
    }
}
