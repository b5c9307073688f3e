namespace DorsaTia.App.Services;

// One offline-data package an install offer can bundle: a download region's display map, the global world map,
// the curvy data, the elevation data, or the hillshade relief.
public enum OfflineSetupItemKind
{
	/// <summary>
	/// The numeric order matches PackageOrder, with Region first.
	/// </summary>
	Region,
	WorldMap,
	CurvyData,
	ElevationData,
	HillshadeData,
}

// One row of the setup checklist: the kind + which region it concerns (null for the global single-instance kinds) + the
// localized display label + the download size, so the UI can show it without a second lookup.
public sealed record OfflineSetupItem(OfflineSetupItemKind Kind, string? RegionId, string DisplayName, long SizeBytes)
{
	/// <summary>
	/// The key is unique per row. For example, a region gives "region:germany", while a global kind
	/// gives its enum name such as "WorldMap", of which there is only one.
	/// </summary>
	public string Key => Kind == OfflineSetupItemKind.Region ? "region:" + RegionId : Kind.ToString();
}
