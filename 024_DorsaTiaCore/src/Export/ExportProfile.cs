/*
 * Holds one export profile as it is stored in JSON: the format and target, naming, and the
 * switches that exporters read for reduction, splitting, auto-refine and POI or track embedding.
 * JSON fields without a matching property are kept in Extra, so they survive a load and save and
 * can be read by name, as ExportFormatRegistry does for ShapingPointOption. Properties marked
 * JsonIgnore are derived on each read and never stored. Clone copies a profile through a JSON
 * round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorsaTia.Core.Export;

/// <summary>
/// Export-Profil.
/// JSON-Speicherung; unbekannte Felder bleiben in <see cref="Extra"/> erhalten.
/// </summary>
public class ExportProfile
{
    public bool IsValid { get; set; } = true;
    public bool IsEnabled { get; set; }

    public ExportRouteProviderType ProviderType { get; set; }

    public ExportRouteFormat ExportRouteFormat { get; set; }
    public ExportRouteTarget ExportRouteTarget { get; set; }

    public string ExportFormatShortName { get; set; }

    public string ExportFilenamePrefix { get; set; }
    public string GUID { get; set; } = "";
    public string DisplayName { get; set; } = "";

    /// <summary>Kultur-Tag, z. B. de-DE; Badge = Sprachteil (DE).</summary>
    public string Culture { get; set; } = "de-DE";

    public string Description { get; set; }
    public List<string> ImageFilenames { get; set; }

    /// <summary>
    /// Read by the MaxViaPoints writer; values below 2 switch reduction off.
    /// </summary>
    public int RoutingPointsMaximum { get; set; }
    /// <summary>
    /// For GoogleMaps, this switch caps the via points at 16.
    /// </summary>
    public bool IsAutoReduceEnabled { get; set; }

    public bool IsAutoSplitEnabled { get; set; }
    public double AutoSplitMinDistance { get; set; }
    public bool IsTrackAutoSplitEnabled { get; set; }
    public int TrackAutoSplitOption { get; set; }
    public bool IsOpenAfterExportEnabled { get; set; }
    /// <summary>
    /// The ViaPoints writer treats a missing profile as true, while BuildTdmOptions treats it as
    /// false.
    /// </summary>
    public bool IsEmbedTrackIntoRouteEnabled { get; set; }
    /// <summary>
    /// Gates POI embedding both in ExportPoiOptions.PoisToEmbed and in the TDM options.
    /// </summary>
    public bool IsEmbedPOIsIntoRouteEnabled { get; set; }

    /// <summary>Bei POI-Einblendung Name an nahe Routenstützpunkte anhängen (nativer GPX-Export).</summary>
    public bool IsAppendPOINameToRoutePointsEnabled { get; set; }
    public bool IsExportToMemoryCardEnabled { get; set; }
    public bool IsOpenInPortalEnabled { get; set; }
    public bool IsAREnabled { get; set; }
    /// <summary>
    /// ARMaxNumber and ARIndividualNumber feed AutoRefineTargetPoints. The individual number is
    /// used when IsARIndividualNumberEnabled is set and the maximum otherwise, while
    /// BaseCampOptimizedRouteAutoRefine ignores both and uses a fixed 100.
    /// </summary>
    public int ARMaxNumber { get; set; }
    public int ARIndividualNumber { get; set; }
    public bool IsARIndividualNumberEnabled { get; set; }

    public bool IsExportShapingPointsEnabled { get; set; }
    public bool IsRefineIgnoreHighwaysEnabled { get; set; }

    /// <summary>Zielanzahl der Stützpunkte beim Auto-Refine.</summary>
    [JsonIgnore]
    public int AutoRefineTargetPoints => ExportRouteFormat == ExportRouteFormat.BaseCampOptimizedRouteAutoRefine
        ? 100
        : IsARIndividualNumberEnabled ? ARIndividualNumber : ARMaxNumber;

    /// <summary>Unbekannte JSON-Felder für Format-Kompatibilität.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Extra { get; set; }

    /// <summary>
    /// Only the Cloud target is excluded.
    /// </summary>
    [JsonIgnore]
    public bool IsSupportedInFreeEdition => ExportRouteTarget != ExportRouteTarget.Cloud;

    [JsonIgnore]
    public string ProviderName => ExportProviderInfo.GetName(ProviderType);

    /// <summary>Sprach-Badge (erster Teil des Kultur-Tags, in Großbuchstaben).</summary>
    [JsonIgnore]
    public string CultureBadge =>
        (Culture ?? "").Split('-', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.ToUpperInvariant()
        ?? "";

    /// <summary>
    /// Each target maps to one icon character; InstantSharing and Cloud share one, and unlisted
    /// targets get the fallback.
    /// </summary>
    [JsonIgnore]
    public string TargetIcon => ExportRouteTarget switch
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

    /// <summary>
    /// Round-trips through JSON with default serializer options, so JsonIgnore properties are
    /// recomputed and Extra entries are copied. The result is a separate object, so
    /// ExportProfileStore.Remove will not remove a clone.
    /// </summary>
    public ExportProfile Clone()
    {
        var json = JsonSerializer.Serialize(this);
        return JsonSerializer.Deserialize<ExportProfile>(json) ?? new ExportProfile();
    }

    public override string ToString() => DisplayName;
}
