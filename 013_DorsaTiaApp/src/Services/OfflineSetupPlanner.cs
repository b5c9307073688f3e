using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.Core.OfflineMaps;

namespace DorsaTia.App.Services;

// --------------------------------------------------------------------------
// Logic for the post-install guidance + setup wizard: given what's installed and where, it decides WHICH region to
// offer and WHAT the missing-package checklist contains.
// --------------------------------------------------------------------------
public static class OfflineSetupPlanner
{
	// Maps ISO-ish 2-letter country code → the download region's id (e.g. "germany", "switzerland"). Several codes may
	// map to one region id (Jersey and Guernsey share "guernsey-jersey").
	private static readonly Dictionary<string, string?> CountryToRegion = new(StringComparer.OrdinalIgnoreCase)
	{
		// Western Europe
		["DE"] = "germany",        ["AT"] = "austria",       ["CH"] = "switzerland",  ["SI"] = "slovenia",
		["BE"] = "belgium",        ["NL"] = "netherlands",   ["FR"] = "france",       ["IT"] = "italy",
		["ES"] = "spain",          ["PT"] = "portugal",      ["LI"] = "liechtenstein", ["LU"] = "luxembourg",
		["MC"] = "monaco",         ["SM"] = "san-marino",    ["AD"] = "andorra",
		// UK + Ireland
		["GB"] = "great-britain",  ["IE"] = "ireland",       ["IM"] = "isle-of-man",  ["JE"] = "guernsey-jersey",
		["GG"] = "guernsey-jersey",
		// Scandinavia + Baltic
		["DK"] = "denmark",        ["SE"] = "sweden",        ["NO"] = "norway",       ["FI"] = "finland",
		["IS"] = "iceland",        ["EE"] = "estonia",       ["LV"] = "latvia",       ["LT"] = "lithuania",
		// Central Europe
		["CZ"] = "czech-republic", ["SK"] = "slovakia",      ["HU"] = "hungary",      ["PL"] = "poland",
		// Eastern / Balkans / Mediterranean
		["GR"] = "greece",         ["CY"] = "cyprus",        ["MT"] = "malta",        ["TR"] = "turkey",
		["HR"] = "croatia",        ["BA"] = "bosnia-herzegovina", ["RS"] = "serbia",  ["ME"] = "montenegro",
		["XK"] = "kosovo",         ["MK"] = "macedonia",     ["AL"] = "albania",      ["RO"] = "romania",
		["BG"] = "bulgaria",       ["MD"] = "moldova",       ["UA"] = "ukraine",      ["BY"] = "belarus",
		// Atlantic islands
		["FO"] = "faroe-islands",
		// North Africa
		["MA"] = "morocco",        ["TN"] = "tunisia",
	};

	// The region id covering the given ISO-ish country code, or null when the code is empty or not mapped.
	public static string? RegionIdForCountry(string? countryCode)
	{
		// A null, empty or whitespace-only code maps to no region.
		if (string.IsNullOrWhiteSpace(countryCode))
			return null;

		// The code is trimmed, and the dictionary ignores case, so " de" and "DE" both resolve to
		// "germany".
		return CountryToRegion.TryGetValue(countryCode.Trim(), out var id) ? id : null;
	}

	// The region the given map centre most plausibly belongs to: the first of OfflineQuickToggle.RegionsInFocus among
	// regions that are not a pseudo-region and are currently offerable. Null when nothing matches.
	public static string? RegionIdAt(
		IEnumerable<KeyValuePair<string, OfflineCoverageBounds.RegionBounds>> bounds,
		double centerLon, double centerLat,
		Func<string, bool> isOfferable) =>
		OfflineQuickToggle.RegionsInFocus(bounds, centerLon, centerLat,
				id => !DisplayMapCatalog.IsPseudoRegion(id)
				      && isOfferable(id))   // offerable regions only
		      .FirstOrDefault();

	// ------------------------------------------------------------------ checklist

	// The localisation key of the "What is this?" line for one checklist item kind (Setup_<Kind>_Desc).
	public static string DescriptionKey(OfflineSetupItemKind kind) => kind switch
	{
		OfflineSetupItemKind.Region        => "Setup_RegionMap_Desc",
		OfflineSetupItemKind.WorldMap      => "Setup_WorldMap_Desc",
		OfflineSetupItemKind.CurvyData     => "Setup_CurvyData_Desc",
		OfflineSetupItemKind.ElevationData => "Setup_ElevationData_Desc",
		_                                  => "Setup_HillshadeData_Desc",
	};

	// The five things the single install offer can include, in the package's canonical listing order.
	public static readonly IReadOnlyList<OfflineSetupItemKind> PackageOrder =
		[OfflineSetupItemKind.Region, OfflineSetupItemKind.WorldMap, OfflineSetupItemKind.CurvyData,
		 OfflineSetupItemKind.ElevationData, OfflineSetupItemKind.HillshadeData];

	// Which items a target gets and which are still missing: the region map for regionId (omitted when null — no region
	// known), the world map + curvy + elevation + hillshade data always (they're global). isInstalled tells whether an
	// item is already present, sizeOf its download size. Only the still-missing items remain in the result.
	public static IReadOnlyList<OfflineSetupItem> BuildPlan(
		string? regionId,
		string? regionName,
		Func<OfflineSetupItemKind, string?, bool> isInstalled,
		Func<OfflineSetupItemKind, string?, long> sizeOf)
	{
		var all = new List<OfflineSetupItem>();

		// An empty regionId is treated like null, so no region row is added. A null regionName
		// falls back to the id as its label.
		if (!string.IsNullOrEmpty(regionId))
			all.Add(new OfflineSetupItem(OfflineSetupItemKind.Region, regionId, regionName ?? regionId,
				sizeOf(OfflineSetupItemKind.Region, regionId)));

		// Global labels are localised when the plan is built, so a later language switch needs a
		// rebuild to show new text.
		all.Add(new OfflineSetupItem(OfflineSetupItemKind.WorldMap, null, Loc.Instance["Setup_WorldMap"],
			sizeOf(OfflineSetupItemKind.WorldMap, null)));

		all.Add(new OfflineSetupItem(OfflineSetupItemKind.CurvyData, null, Loc.Instance["Setup_CurvyData"],
			sizeOf(OfflineSetupItemKind.CurvyData, null)));

		all.Add(new OfflineSetupItem(OfflineSetupItemKind.ElevationData, null, Loc.Instance["Setup_ElevationData"],
			sizeOf(OfflineSetupItemKind.ElevationData, null)));

		all.Add(new OfflineSetupItem(OfflineSetupItemKind.HillshadeData, null, Loc.Instance["Setup_HillshadeData"],
			sizeOf(OfflineSetupItemKind.HillshadeData, null)));

		// sizeOf is called for every item, including ones already installed. isInstalled receives
		// a null RegionId for the global kinds.
		return all.Where(i => !isInstalled(i.Kind, i.RegionId)).ToList();
	}
}
