namespace DorsaTia.Data.Backup;

/// <summary>
/// Ein einzelner Befund der Pruefung (<see cref="DatabaseIntegrityChecker"/>).
/// </summary>
public sealed class Finding
{
	public FindingKind Kind { get; init; }
	public FindingSeverity Severity { get; init; }

	/// <summary>Art der betroffenen Datei; leer bei Befunden zur Datenbank selbst.</summary>
	public DatabaseFileKind? FileKind { get; init; }

	/// <summary>Bezeichnung des Datensatzes oder der Datei.</summary>
	public string Label { get; init; } = "";

	/// <summary>Zusatzangabe; ihre Bedeutung haengt an der Art des Befunds.</summary>
	public string? Detail { get; init; }

	/// <summary>Pfad der betroffenen Datei.</summary>
	public string? Path { get; init; }

	/// <summary>Groesse der Datei in Bytes.</summary>
	public long Bytes { get; init; }

	/// <summary>Anzahl betroffener Datensaetze bei <c>BrokenReference</c>.</summary>
	public int Count { get; init; }
	
	/// <summary>
	/// Set only on FileUnreadable findings; None elsewhere.
	/// </summary>
	public FileProblem Problem { get; init; }
}

/// <summary>
/// Die Rueckgabe des Integritaetspruefers.
/// </summary>
public sealed class IntegrityReport
{
	/// <summary>
	/// Die Pruefung lief vollstaendig durch; sonst steht der Grund in <see cref="Error"/>.
	/// </summary>
	public bool Completed { get; set; }

	/// <summary>
	/// Either the "no database" text or the message of the exception that stopped the check.
	/// </summary>
	public string? Error { get; set; }

	/// <summary>
	/// Alle Befunde der Pruefung.
	/// </summary>
	public List<Finding> Findings { get; } = [];

	/// <summary>
	/// Without Hints such as legacy leftovers and orphan files.
	/// </summary>
	public IEnumerable<Finding> Problems
		=> Findings.Where (f => f.Severity == FindingSeverity.Problem);

	/// <summary>
	/// Stricter than Problems being empty: Hints also count, and an aborted run is never clean.
	/// </summary>
	public bool IsClean => Completed && Findings.Count == 0;

	
	/// <summary>Verwaiste POI-Bilder mit bekanntem Pfad.</summary>
	public List<Finding> OrphanPoiImages =>
		Findings.Where (f => f.Kind == FindingKind.OrphanFile && f.FileKind == DatabaseFileKind.POI
			&& !string.IsNullOrEmpty (f.Path)).ToList ();

	/// <summary>Verwaiste Fahrt- und Routendateien mit bekanntem Pfad.</summary>
	public List<Finding> OrphanGpxFiles =>
		Findings.Where (f => f.Kind == FindingKind.OrphanFile && f.FileKind != DatabaseFileKind.POI
			&& !string.IsNullOrEmpty (f.Path)).ToList ();


	/// <summary>Datensatzzahl je Tabelle.</summary>
	public int TrackCount { get; set; }

	/// <summary>
	/// The number of rows in the route table.
	/// </summary>
	public int RouteCount { get; set; }

	/// <summary>
	/// The number of rows in the POI table, and of every kind other than Track and Route.
	/// </summary>
	public int PoiCount { get; set; }

	/// <summary>Anzahl der vorhandenen Anhangsdateien, die geprueft wurden.</summary>
	public int FilesChecked { get; set; }

	/// <summary>Ergebnis von <c>PRAGMA quick_check</c>.</summary>
	public string PragmaResult { get; set; } = "";
}
