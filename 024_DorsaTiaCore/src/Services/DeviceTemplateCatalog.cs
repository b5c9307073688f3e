namespace DorsaTia.Core.Services;

/// <summary>
/// Katalog der unterstützten Geräte — Quelle der Auswahlliste und der Erkennung.
/// </summary>
public static class DeviceTemplateCatalog
{
	// Standard-Garmin-Laufwerkskonstanten
	private const string StdGpx = "\\Internal Storage\\GPX";
	private const string StdMemoryCard = "\\Memory Card\\Garmin\\GPX";
	private const string StdPoi = "\\Internal Storage\\POI";
	private const string StdScreenshot = "\\Internal Storage\\Screenshot";

	/// <summary>"Leer"-Vorlage (immer der erste Eintrag).</summary>
	public static DeviceTemplate Empty => All[0];

	/// <summary>
	/// Alle Vorlagen; die "Leer"-Vorlage immer als erster Eintrag.
	/// </summary>
	public static System.Collections.Generic.IReadOnlyList<DeviceTemplate> All { get; } =
	[
		new("", "", "", "", "", ""),

		// BMW ConnectedRide Navigator
		new("BMW ConnectedRide Navigator (2023)",
			"ConnectedRide Navigator",
			"\\Interner gemeinsamer Speicher\\Routes",
			"", "", ""),

		// BMW Motorrad Navigator VI
		new("BMW Motorrad Navigator VI",
			"BMW Motorrad Navigator VI",
			StdGpx,
			StdMemoryCard,
			StdPoi,
			StdScreenshot),

		// BMW Motorrad Navigator V
		new("BMW Motorrad Navigator V",
			"BMW Motorrad Navigator V",
			StdGpx,
			StdMemoryCard,
			StdPoi,
			StdScreenshot),

		// BMW Motorrad Navigator IV
		new("BMW Motorrad Navigator IV",
			"BMW Motorrad Navigator IV",
			StdGpx,
			StdMemoryCard,
			StdPoi,
			StdScreenshot),

		// Garmin zūmo XT
		new("Garmin zūmo XT",
			"zūmo XT",
			StdGpx,
			StdMemoryCard,
			StdPoi,
			StdScreenshot),

		// Garmin zūmo XT2
		new("Garmin zūmo XT2",
			"zūmo XT2",
			StdGpx,
			StdMemoryCard,
			StdPoi,
			StdScreenshot),

		// Garmin zūmo 595
		new("Garmin zūmo 595",
			"zūmo 595",
			StdGpx,
			StdMemoryCard,
			StdPoi,
			StdScreenshot),

		// Garmin Colorado Flash
		// Hat eigene Laufwerkskonstanten (D: und E:).
		new("Garmin Colorado Flash",
			"GARMIN",
			"\\D:\\Garmin\\GPX",
			"\\E:\\Garmin\\GPX",
			"\\D:\\Garmin\\GPX",
			"\\D:\\Garmin\\scrn"),

		// --- Generische Garmin-Vorlage ---------------------------------------
		// Standard-Profil für Garmin-Geräte mit dem üblichen Ordnerlayout,
		// deren Modell keine eigene Vorlage hat.
		new("Garmin - Generic",
			"Garmin",
			StdGpx,
			StdMemoryCard,
			StdPoi,
			StdScreenshot),

		// --- TomTom RIDER xxx ------------------------------------------------
		// Jedes Modell wird eigens geführt.
		// Alle Pfade liegen auf der SD-Karte.
		new("TomTom RIDER 400",
			"TomTom RIDER 400",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom"),

		new("TomTom RIDER 450",
			"TomTom RIDER 450",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom"),

		new("TomTom RIDER 500",
			"TomTom RIDER 500",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom"),

		new("TomTom RIDER 550",
			"TomTom RIDER 550",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom",
			"\\SD-Karte\\TomTom"),
	];

	/// <summary>Sucht eine Vorlage nach Name; die "Leer"-Vorlage bei null/unbekannt.</summary>
	public static DeviceTemplate FindByName(string? name)
	{
		// Null or "" returns the empty template rather than null, so callers always get a usable
		// template.
		if (string.IsNullOrEmpty(name))
		{
			return Empty;
		}

		foreach (var template in All)
		{
			// The empty template is skipped because its Name "" could otherwise match; comparison
			// ignores case.
			if (!template.IsEmpty && string.Equals(template.Name, name,
				System.StringComparison.OrdinalIgnoreCase))
			{
				return template;
			}
		}

		return Empty;
	}

	/// <summary>
	/// Ordnet ein erkanntes Gerät einer Vorlage zu: Gerätename bzw. Modellkennung
	/// (oft enthalten) → Vorlagen-Geräteidentität. <c>null</c>, wenn nichts zutrifft.
	/// Laufwerkabhängige Vorlagen (Pfade mit ':') zählen nicht als Treffer.
	/// </summary>
	public static DeviceTemplate? MatchDetected(string? label, string? model = null)
	{
		// Label and model are tried in that order, trimmed, with blank values dropped; e.g. ("
		// zūmo XT2 ", null) becomes ["zūmo XT2"].
		var wanted = System.Linq.Enumerable.ToArray(
			System.Linq.Enumerable.Select(
				System.Linq.Enumerable.Where(new[] { label, model },
					s => !string.IsNullOrWhiteSpace(s)),
				s => s!.Trim()));
		if (wanted.Length == 0)
		{
			return null;
		}

		// Catalogue order matters: the first template whose identity is contained in a detected
		// name wins, so "Garmin zūmo XT2" matches "zūmo XT" before "zūmo XT2" is reached, and the
		// generic "Garmin" entry catches any remaining name containing "Garmin".
		foreach (var template in All)
		{
			if (template.IsEmpty || UsesDriveSpecificPaths(template))
			{
				continue;
			}

			foreach (string name in wanted)
			{
				if (Contains(name, template.SupportedDevice) || Contains(name, template.Name))
				{
					return template;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Tokens shorter than three characters never match, so very short identities cannot hit almost
	/// every device name.
	/// </summary>
	private static bool Contains(string detected, string token)
		=> !string.IsNullOrWhiteSpace(token) && token.Length >= 3 &&
		   detected.Contains(token, System.StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// Any ':' in the concatenated folders marks the template as bound to drive letters, as the
	/// Colorado Flash paths "\D:\..." are.
	/// </summary>
	private static bool UsesDriveSpecificPaths(DeviceTemplate t)
		=> (t.GpxFolder + t.PoiFolder + t.ScreenshotFolder + t.MemoryCardFolder).Contains(':');
}
