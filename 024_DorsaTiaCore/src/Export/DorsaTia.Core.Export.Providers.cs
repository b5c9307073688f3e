/*
 * Defines which targets, formats and behaviour flags each export provider supports, and how each
 * provider's display name is found. ExportProviderRegistry fills one dictionary with descriptors
 * when the type is first used, and Get or All read it from then on. Each ExportProviderDescriptor
 * works out its Name on every access through ExportProviderInfo.GetName. ExportResult holds the
 * extension and bytes that come out of serialising one route.
 */
using System.Collections.Generic;

namespace DorsaTia.Core.Export;

/// <summary>
/// Behavioural switches for an export provider. All flags default to <c>false</c>
/// except <see cref="Prefix"/>, which defaults to <c>true</c>.
/// </summary>
public record ExportCapabilities
{
    /// <summary>
    /// Only this property has an initialiser. Among the registered providers, only BaseCamp sets it
    /// to false; every other provider leaves it true, including those built with an empty
    /// ExportCapabilities.
    /// </summary>
    public bool Prefix { get; init; } = true;
    public bool OpenAfterExport { get; init; }
    public bool AutoReduce { get; init; }
    /// <summary>
    /// Only GoogleMaps sets this flag. It is separate from TrackAutoSplit, which the BMW
    /// ConnectedRide providers and Track set instead.
    /// </summary>
    public bool AutoSplit { get; init; }
    public bool TrackAutoSplit { get; init; }
    public bool EmbedTrack { get; init; }
    public bool EmbedPOIs { get; init; }
    public bool AppendPOIName { get; init; }
    public bool AutoRefine { get; init; }
    /// <summary>
    /// Only the Application provider sets this flag, and that provider's only target is
    /// ExportRouteTarget.Application.
    /// </summary>
    public bool Application { get; init; }
    public bool ShapingPoints { get; init; }
    /// <summary>
    /// The registry sets this flag only through the shared device flag set, where ShapingPoints is
    /// also on. BaseCamp and JSON turn on ShapingPoints without it.
    /// </summary>
    public bool ShapingPointsNeedsOptimizedFormat { get; init; }
    public bool GarminMemoryCard { get; init; }
    public bool RefineIgnoreHighways { get; init; }
    public bool OpenInPortal { get; init; }
    public bool CloudExport { get; init; }
}

/// <summary>
/// Bundles a provider's identity (type + display name) with its capabilities and
/// the available targets/formats.
/// </summary>
/// <param name="ProviderType">Export provider identity.</param>
/// <param name="Targets">Ordered list of supported targets.</param>
/// <param name="Formats">Ordered list of supported formats.</param>
/// <param name="Capabilities">Boolean behavioural switches.</param>
public record ExportProviderDescriptor(ExportRouteProviderType ProviderType, IReadOnlyList<ExportRouteTarget> Targets, IReadOnlyList<ExportRouteFormat> Formats, ExportCapabilities Capabilities)
{
    /// <summary>Display name for the provider (forwarded from <see cref="ExportProviderInfo.GetName"/>).</summary>
    public string Name => ExportProviderInfo.GetName(ProviderType);
}

/// <summary>
/// Display-name lookup keyed on <see cref="ExportRouteProviderType"/>. Names with a resource key are
/// translated via <see cref="CoreLocalization.Tr"/>; the others are fixed literals.
/// </summary>
public static class ExportProviderInfo
{
    /// <summary>
    /// GetName checks this table first. A type listed here and in NamesLiteral would therefore get
    /// the translated name, and the literal would never be used.
    /// </summary>
    private static readonly Dictionary<ExportRouteProviderType, string> NameKeys = new()
    {
        [ExportRouteProviderType.GarminOther]  = "ExportProvider_GarminOther",
        [ExportRouteProviderType.JSON]         = "ExportProvider_JSON",
        [ExportRouteProviderType.GenericGPX]   = "ExportProvider_GenericGPX",
        [ExportRouteProviderType.Application]  = "ExportProvider_Application",
    };

    /// <summary>
    /// These strings are returned exactly as written, with no translation. A type found in neither
    /// table falls through to its enum name via ToString.
    /// </summary>
    private static readonly Dictionary<ExportRouteProviderType, string> NamesLiteral = new()
    {
        [ExportRouteProviderType.TDNative]                  = "Dorsatia - Natives Format",
        [ExportRouteProviderType.GarminNavigator]           = "Garmin/BMW Navigator VI",
        [ExportRouteProviderType.GarminXT]                  = "Garmin zūmo® XT",
        [ExportRouteProviderType.GarminXT2]                 = "Garmin zūmo® XT2",
        [ExportRouteProviderType.TomTomITN]                 = "TomTom Rider - ITN",
        [ExportRouteProviderType.TomTomGPX]                 = "TomTom Rider - GPX",
        [ExportRouteProviderType.BaseCamp]                  = "Garmin BaseCamp",
        [ExportRouteProviderType.BMWConnectedRideApp]       = "BMW ConnectedRide App",
        [ExportRouteProviderType.BMWConnectedRideNavigator] = "BMW ConnectedRide Navigator",
        [ExportRouteProviderType.BMWBimmer]                 = "BMW Bimmer Navigation (XML)",
        [ExportRouteProviderType.Scenic]                    = "Scenic - iPhone & iPad App",
        [ExportRouteProviderType.GoogleMaps]                = "Google Maps - iOS & Android",
        [ExportRouteProviderType.Track]                     = "Track - GPX-Device",
        [ExportRouteProviderType.BoschFlow]                 = "Bosch Flow App",
        [ExportRouteProviderType.DMDHub]                    = "DMD-Hub",
        [ExportRouteProviderType.MRA]                       = "MRA (MyRoute-app)",
        [ExportRouteProviderType.DorsaTiaMobile]       = "DorsaTia Mobile (TDM)",
    };

    /// <summary>Display name for the provider; translated where a resource key exists, otherwise the literal or the enum name.</summary>
    public static string GetName(ExportRouteProviderType type)
        => NameKeys.TryGetValue(type, out var key) ? CoreLocalization.Tr(key) :
        NamesLiteral.TryGetValue(type, out var lit) ? lit : type.ToString();
}

/// <summary>
/// Capability map for every <see cref="ExportRouteProviderType"/>: the supported targets,
/// formats and behavioural switches of each provider.
/// </summary>
public static class ExportProviderRegistry
{
    /// <summary>
    /// Runs once, from the static initialiser of Map. The order of the Add calls does not affect
    /// lookups, because the dictionary is keyed by provider type.
    /// </summary>
    private static Dictionary<ExportRouteProviderType, ExportProviderDescriptor> Build()
    {
        var map = new Dictionary<ExportRouteProviderType, ExportProviderDescriptor>();

        // Uses indexer assignment rather than Dictionary.Add. A second call for the same type
        // therefore replaces the earlier descriptor instead of throwing. The arrays passed in
        // become the descriptor's Targets and Formats directly.
        void Add(ExportRouteProviderType type, ExportRouteTarget[] targets, ExportRouteFormat[] formats, ExportCapabilities caps)
            => map[type] = new ExportProviderDescriptor(type, targets, formats, caps);

        // This one array instance is shared by GarminOther and the three Garmin models. All four
        // descriptors hold a reference to it, so changing it would change all of them.
        var gpsRouteFormats = new[]
        {
            ExportRouteFormat.ViaPoints, ExportRouteFormat.MaxViaPoints, ExportRouteFormat.Track,
            ExportRouteFormat.BaseCampOptimizedRoute, ExportRouteFormat.BaseCampOptimizedRouteAutoRefine,
        };
        // Shared by reference in the same way across every provider that offers file system,
        // device and instant sharing targets.
        var standardTargets = new[]
        {
            ExportRouteTarget.FileSystem, ExportRouteTarget.Device, ExportRouteTarget.InstantSharing,
        };

        // ── Native providers ──────────────────────────────────────────────────

        Add(ExportRouteProviderType.TDNative,
            new[] { ExportRouteTarget.FileSystem, ExportRouteTarget.InstantSharing },
            new[] { default(ExportRouteFormat) },
            new ExportCapabilities { CloudExport = true });

        // Uses the same two targets as TDNative but has its own format. It also turns on opening
        // after export and opening in the portal.
        Add(ExportRouteProviderType.DorsaTiaMobile,
            new[] { ExportRouteTarget.FileSystem, ExportRouteTarget.InstantSharing },
            new[] { ExportRouteFormat.TdmGpx },
            new ExportCapabilities { OpenAfterExport = true, EmbedTrack = true, EmbedPOIs = true, OpenInPortal = true, CloudExport = true });

        // ── GPS-device providers ──────────────────────────────────────────────

        var deviceCaps = new ExportCapabilities
        {
            EmbedTrack = true, EmbedPOIs = true, AppendPOIName = true,
            CloudExport = true,
            ShapingPoints = true,
            ShapingPointsNeedsOptimizedFormat = true,
            RefineIgnoreHighways = true,
        };

        // Shares deviceCaps with GarminOther but has a different format list. It offers AllPoints
        // and WayPointList instead of Track and the two BaseCamp optimised formats.
        Add(ExportRouteProviderType.GenericGPX, standardTargets, new[] { ExportRouteFormat.AllPoints, ExportRouteFormat.ViaPoints, ExportRouteFormat.MaxViaPoints, ExportRouteFormat.WayPointList }, deviceCaps);

        // Gets the full device flag set, but without AutoRefine and GarminMemoryCard, which only
        // the Garmin models below add.
        Add(ExportRouteProviderType.GarminOther, standardTargets, gpsRouteFormats, deviceCaps);

        // The `with` expression copies deviceCaps and sets two more flags on the copy. deviceCaps
        // itself is not changed, so GenericGPX and GarminOther still have AutoRefine and
        // GarminMemoryCard false.
        var garminCaps = deviceCaps with { AutoRefine = true, GarminMemoryCard = true };

        // The three Garmin models below have the same targets, formats and capability instance, so
        // they differ only in ProviderType and display name.
        Add(ExportRouteProviderType.GarminNavigator, standardTargets, gpsRouteFormats, garminCaps);
        Add(ExportRouteProviderType.GarminXT, standardTargets, gpsRouteFormats, garminCaps);
        Add(ExportRouteProviderType.GarminXT2, standardTargets, gpsRouteFormats, garminCaps);

        // An object initialiser that sets only AppendPOIName, so Prefix keeps its default of true
        // and every other flag stays false.
        Add(ExportRouteProviderType.TomTomITN, standardTargets,
            new[] { ExportRouteFormat.ITN },
            new ExportCapabilities { AppendPOIName = true });

        // The only provider that offers the TomTomPlan target. Its capabilities are all defaults,
        // so only Prefix is true.
        Add(ExportRouteProviderType.TomTomGPX,
            new[] { ExportRouteTarget.FileSystem, ExportRouteTarget.Device, ExportRouteTarget.InstantSharing, ExportRouteTarget.TomTomPlan },
            new[] { ExportRouteFormat.ViaPoints, ExportRouteFormat.MaxViaPoints, ExportRouteFormat.Track },
            new ExportCapabilities());

        // The only provider whose single target is BaseCamp. It is also the only one that turns
        // off Prefix.
        Add(ExportRouteProviderType.BaseCamp,
            new[] { ExportRouteTarget.BaseCamp },
            new[] { ExportRouteFormat.BaseCampOptimizedRoute, ExportRouteFormat.BaseCampOptimizedRouteAutoRefine },
            new ExportCapabilities
            {
                Prefix = false, EmbedTrack = true, EmbedPOIs = true, AppendPOIName = true,
                AutoRefine = true, ShapingPoints = true, RefineIgnoreHighways = true,
            });

        // ── Mobile / desktop providers ───────────────────────────────────────

        Add(ExportRouteProviderType.BMWConnectedRideApp,
            new[] { ExportRouteTarget.FileSystem, ExportRouteTarget.InstantSharing },
            new[] { ExportRouteFormat.BMWConnectedRide, ExportRouteFormat.BMWConnectedRideAutoRefine },
            new ExportCapabilities
            {
                EmbedTrack = true, AppendPOIName = true, AutoRefine = true,
                TrackAutoSplit = true, RefineIgnoreHighways = true, CloudExport = true,
            });

        // Has the same flag values as BMWConnectedRideApp, but in a separate instance; record
        // value equality still treats the two as equal. It adds the device target and the
        // BMWWptList format.
        Add(ExportRouteProviderType.BMWConnectedRideNavigator, standardTargets,
            new[] { ExportRouteFormat.BMWConnectedRide, ExportRouteFormat.BMWConnectedRideAutoRefine, ExportRouteFormat.BMWWptList },
            new ExportCapabilities
            {
                EmbedTrack = true, AppendPOIName = true, AutoRefine = true,
                TrackAutoSplit = true, RefineIgnoreHighways = true, CloudExport = true,
            });

        // Default capabilities, so only Prefix is true.
        Add(ExportRouteProviderType.BMWBimmer, new[] { ExportRouteTarget.FileSystem, ExportRouteTarget.InstantSharing }, new[] { ExportRouteFormat.BMWBimmerXML }, new ExportCapabilities());

        // Turns on ShapingPoints without ShapingPointsNeedsOptimizedFormat, the same as BaseCamp.
        Add(ExportRouteProviderType.JSON, new[] { ExportRouteTarget.FileSystem, ExportRouteTarget.InstantSharing }, new[] { ExportRouteFormat.JSON }, new ExportCapabilities { EmbedTrack = true, EmbedPOIs = true, AppendPOIName = true, ShapingPoints = true });

        // Has the longest format list, covering formats from several other providers, but it is
        // reachable only through the Application target.
        Add(ExportRouteProviderType.Application,
            new[] { ExportRouteTarget.Application },
            new[] { ExportRouteFormat.AllPoints, ExportRouteFormat.ViaPoints, ExportRouteFormat.MaxViaPoints,
                    ExportRouteFormat.BMWConnectedRide, ExportRouteFormat.BaseCampOptimizedRoute,
                    ExportRouteFormat.BaseCampOptimizedRouteAutoRefine,
                    ExportRouteFormat.Track, ExportRouteFormat.ITN, ExportRouteFormat.WayPointList,
                    ExportRouteFormat.BMWBimmerXML, ExportRouteFormat.JSON },
            new ExportCapabilities
            {
                Application = true,
                EmbedTrack = true,
            });

        // ── Link-based providers ──────────────────────────────────────────────

        Add(ExportRouteProviderType.Scenic,
            new[] { ExportRouteTarget.ScenicWebApp, ExportRouteTarget.InstantSharing, ExportRouteTarget.FileSystem },
            new[] { ExportRouteFormat.ViaPoints, ExportRouteFormat.Scenic },
            new ExportCapabilities { CloudExport = true });

        // Has no FileSystem-first ordering; InstantSharing is listed before FileSystem in its
        // Targets.
        Add(ExportRouteProviderType.GoogleMaps,
            new[] { ExportRouteTarget.InstantSharing, ExportRouteTarget.FileSystem },
            new[] { ExportRouteFormat.GoogleMaps },
            new ExportCapabilities { OpenAfterExport = true, AutoReduce = true, AutoSplit = true });

        // Offers the single TrackAutoSplit format and also sets the TrackAutoSplit flag.
        Add(ExportRouteProviderType.Track, standardTargets, new[] { ExportRouteFormat.TrackAutoSplit },
            new ExportCapabilities { TrackAutoSplit = true, CloudExport = true });

        Add(ExportRouteProviderType.BoschFlow,
            new[] { ExportRouteTarget.FileSystem, ExportRouteTarget.InstantSharing },
            new[] { ExportRouteFormat.BoschFlow },
            new ExportCapabilities { CloudExport = true });

        // The only provider listing DMDHubAutoRefine. It also has AutoRefine on, unlike Scenic and
        // BoschFlow.
        Add(ExportRouteProviderType.DMDHub,
            new[] { ExportRouteTarget.FileSystem, ExportRouteTarget.InstantSharing },
            new[] { ExportRouteFormat.ViaPoints, ExportRouteFormat.AllPoints, ExportRouteFormat.Track, ExportRouteFormat.DMDHubAutoRefine },
            new ExportCapabilities { OpenAfterExport = true, EmbedTrack = true, EmbedPOIs = true, AppendPOIName = true, AutoRefine = true });

        // Uses the BaseCamp optimised auto-refine format as its refined option and has AutoRefine
        // on.
        Add(ExportRouteProviderType.MRA,
            new[] { ExportRouteTarget.FileSystem, ExportRouteTarget.InstantSharing },
            new[] { ExportRouteFormat.ViaPoints, ExportRouteFormat.AllPoints, ExportRouteFormat.Track, ExportRouteFormat.BaseCampOptimizedRouteAutoRefine },
            new ExportCapabilities
            {
                OpenAfterExport = true, EmbedTrack = true, EmbedPOIs = true, AppendPOIName = true, AutoRefine = true,
            });

        // Returned without copying, so Map holds this same dictionary.
        return map;
    }

    /// <summary>
    /// Built once when the type initialises. Get's fallback depends on Build registering TDNative;
    /// without that entry, Map[ExportRouteProviderType.TDNative] would throw KeyNotFoundException
    /// for any type that has no descriptor.
    /// </summary>
    private static readonly Dictionary<ExportRouteProviderType, ExportProviderDescriptor> Map = Build();

    /// <summary>
    /// Returns the descriptor for the given provider, or the <c>TDNative</c> descriptor for any
    /// type without an entry.
    /// </summary>
    public static ExportProviderDescriptor Get(ExportRouteProviderType type)
        => Map.TryGetValue(type, out var d) ? d : Map[ExportRouteProviderType.TDNative];

    /// <summary>Read-only enumeration of every descriptor.</summary>
    public static IReadOnlyCollection<ExportProviderDescriptor> All => Map.Values;
}

/// <summary>
/// Result of serialising a route for a single <see cref="ExportRouteProviderType"/>.
/// </summary>
/// <param name="Extension">File extension of the produced file.</param>
/// <param name="Content">Raw bytes of the produced file.</param>
public readonly record struct ExportResult(string Extension, byte[] Content);
