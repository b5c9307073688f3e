using System.IO;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace DorsaTia.Data.Backup;

/// <summary>
/// Prueft den Datenbestand auf intakte Verweise und auf verwaiste Dateien.
/// </summary>
public static class DatabaseIntegrityChecker
{
	/// <summary>
	/// Fortschrittsmeldung aus der Pruefung heraus — nur ein Wert, ob die Anzeige etwas
	/// damit anfaengt, ist ihre Sache. <c>Database</c> meldet den Lauf ueber die
	/// Datenbankdatei, <c>Orphans</c> den Waisenlauf: beide werden nicht gezaehlt, und eine
	/// Anzeige muss wissen, <em>welchen</em> sie vor sich hat, damit sie weiss, was sie
	/// hinschreibt.
	/// </summary>
	public readonly record struct ProgressStep
		(DatabaseFileKind? Kind, int Rows, bool Database = false, bool Orphans = false);

	/// <summary>
	/// Prueft den Datenbestand und gibt den Befund zurueck. Ein Fehlschlag landet in
	/// <see cref="IntegrityReport.Error"/>, nicht als Ausnahme beim Aufrufer.
	/// </summary>
	/// <param name="db">Der Bestand der laufenden Anwendung.</param>
	/// <param name="progress">
	/// Erhaelt Fortschrittsmeldungen je Tabelle, je zehn Zeilen und fuer den Waisenlauf;
	/// darf <c>null</c> sein.
	/// </param>
	public static IntegrityReport Check (TdDatabase db, Action<ProgressStep>? progress = null)
	{
		var report = new IntegrityReport ();

		try
		{
			if (!db.IsInitialized)
			{
				report.Error = DataTexte.TrOr ("Suite_DbNone", "Es ist noch keine Datenbank vorhanden.");
				return report;
			}

			progress?.Invoke (new ProgressStep (Kind: null, Rows: 0, Database: true));

			CheckDatabaseFile (db, report);

			// Keys use OrdinalIgnoreCase so a name stored as "A.GPX" still covers "a.gpx" on disk
			// when orphans are matched.
			var referenced = DatabaseFileHelper.AllKinds.ToDictionary (k => k, _ => new HashSet<string> (StringComparer.OrdinalIgnoreCase));

			// Must run before CheckOrphans: the orphan pass treats every name not collected here
			// as unreferenced, so an empty set would list every file as an orphan.
			CheckRecords (db, report, referenced, progress);
			CheckOrphans (report, referenced, progress);

			report.Completed = true;

			TdbDiag.Write ($"DatabaseIntegrityChecker: {report.Findings.Count} Befunde.");
		}
		catch (Exception ex)
		{
			// Findings gathered before the exception stay in the report, but Completed is false,
			// so IsClean is false too.
			report.Completed = false;
			report.Error = ex.Message;
			TdbDiag.Write ("DatabaseIntegrityChecker.Check failed: " + ex);
		}

		return report;
	}

	/// <summary>
	/// Die Datei selbst. Eine zerstoerte .db&#xA0;faellt hier auf — jede SQL-Pruefung daneben
	/// wuerde nichts mehr liefern, ohne zu sagen warum.
	/// </summary>
	private static void CheckDatabaseFile (TdDatabase db, IntegrityReport report)
	{
		using var conn = db.OpenConnection ();
		using (var cmd = conn.CreateCommand ())
		{
			cmd.CommandText = "PRAGMA quick_check";

			using var reader = cmd.ExecuteReader ();
			var rows = new List<string> ();

			while (reader.Read ())
			{
				// A null cell becomes an empty line, which is not "ok" and so is reported as
				// corruption.
				var line = Convert.ToString (reader [0]) ?? "";
				rows.Add (line);

				if (!string.Equals (line, "ok", StringComparison.OrdinalIgnoreCase))
					report.Findings.Add (new Finding
					{
						Kind = FindingKind.DatabaseCorrupt,
						Severity = FindingSeverity.Problem,
						Label = line,
					});
			}

			// quick_check normally returns one row "ok"; zero rows is also reported as "ok",
			// several rows are joined with "; ".
			report.PragmaResult = rows.Count == 0 ? "ok" : string.Join ("; ", rows);
		}

		// Verweise der POIs auf Typen und Kategorien, die es nicht mehr gibt.
		foreach (var (sql, label) in new [] {
			("SELECT COUNT(*) FROM POIs p WHERE p.POITypeId IS NOT NULL AND p.POITypeId <> 0 AND NOT EXISTS (SELECT 1 FROM POITypes t WHERE t.Id = p.POITypeId)", "POITypeId"),
			("SELECT COUNT(*) FROM POIs p WHERE p.POICategoryId IS NOT NULL AND p.POICategoryId <> 0 AND NOT EXISTS (SELECT 1 FROM POICategories c WHERE c.Id = p.POICategoryId)", "POICategoryId")})
			using (var cmd = conn.CreateCommand ())
			{
				cmd.CommandText = sql;
				// A POITypeId or POICategoryId of 0 or NULL counts as "none set", not as a broken
				// reference.
				var n = Convert.ToInt32 (cmd.ExecuteScalar ());

				if (n > 0)
					report.Findings.Add (new Finding
					{
						Kind = FindingKind.BrokenReference, Severity = FindingSeverity.Problem,
						Label = label, Detail = label, Count = n,
					});
			}
	}

	/// <summary>
	/// Was jeder Datensatz jeder Tabelle sagt — und was das jeweils auf der Platte heisst.
	/// Jeder Dateiname, der hier vorkommt, wandert zugleich in <paramref name="referenced"/>,
	/// weil der Waisenlauf sich auf genau diese Menge beruft.
	/// </summary>
	private static void CheckRecords (TdDatabase db, IntegrityReport report,
		Dictionary<DatabaseFileKind, HashSet<string>> referenced, Action<ProgressStep>? progress)
	{
		using var conn = db.OpenConnection ();

		foreach (var kind in DatabaseFileHelper.AllKinds)
		{
			progress?.Invoke (new ProgressStep (kind, 0));

			var count = 0;
			using var cmd = conn.CreateCommand ();

			// Nur was geprueft wird, steht im SELECT.
			cmd.CommandText = $"SELECT \"Id\", \"Name\", \"GUID\", \"Attachment\" FROM \"{DatabaseFileHelper.TableOf (kind)}\"";

			using var reader = cmd.ExecuteReader ();

			while (reader.Read ())
			{
				count++;

				// Reports at rows 10, 20, 30 and so on; a table with 7 rows only sends the 0 step
				// from the start of the loop.
				if (count % 10 == 0)
					progress?.Invoke (new ProgressStep (kind, count));

				CheckOneRecord (report, referenced, kind,
					id: reader.IsDBNull (0) ? 0 : Convert.ToInt64 (reader [0]),
					name: reader.IsDBNull (1) ? "?" : Convert.ToString (reader [1]) ?? "?",
					guid: reader.IsDBNull (2) ? null : Convert.ToString (reader [2]),
					attachment: reader.IsDBNull (3) ? null : Convert.ToString (reader [3]));
			}

			switch (kind)
			{
				case DatabaseFileKind.Track:
					report.TrackCount = count;
					break;
				case DatabaseFileKind.Route:
					report.RouteCount = count;
					break;
				// Any kind other than Track and Route is counted as a POI, so another kind added
				// to AllKinds would overwrite PoiCount.
				default:
					report.PoiCount = count;
					break;
			}
		}
	}

	/// <summary>
	/// Prueft einen einzelnen Datensatz und seine Datei.
	/// </summary>
	private static void CheckOneRecord (IntegrityReport report,
		Dictionary<DatabaseFileKind, HashSet<string>> referenced, DatabaseFileKind kind,
		long id, string name, string? guid, string? attachment)
	{
		var label = $"{kind} #{id} „{name}“";

		// Das Bild eines POI heisst nach seiner GUID und gilt damit als referenziert.
		if (kind == DatabaseFileKind.POI
			&& !string.IsNullOrEmpty (guid))
			referenced [kind].Add (guid + ".jpg");

		if (string.IsNullOrWhiteSpace (attachment))
		{
			// Ein POI ohne Anhang ist kein Befund.
			if (kind != DatabaseFileKind.POI)
				report.Findings.Add (new Finding
				{
					Kind = FindingKind.RecordWithoutAttachment, Severity = FindingSeverity.Problem,
					FileKind = kind, Label = label,
				});

			return;
		}

		var norm = DatabaseFileHelper.ToAttachmentValue (attachment);

		// The normalised value is added even when the file is missing, so a file with that name
		// elsewhere is not also reported as an orphan.
		if (norm != null)
			referenced [kind].Add (norm);

		if (DatabaseFileHelper.NeedsNormalization (attachment))
			report.Findings.Add (new Finding
			{
				Kind = FindingKind.AttachmentNotNormalized, Severity = FindingSeverity.Problem,
				FileKind = kind, Label = label, Detail = attachment,
			});

		var path = DatabaseFileHelper.Resolve (kind, attachment);

		// After a missing file the remaining checks are skipped, so a record gets at most one
		// file-related finding of this kind.
		if (string.IsNullOrEmpty (path) || !File.Exists (path))
		{
			report.Findings.Add (new Finding
			{
				Kind = FindingKind.RecordWithoutFile, Severity = FindingSeverity.Problem,
				FileKind = kind, Label = label, Detail = norm,
			});
			return;
		}

		// Counts only existing files; missing ones appear as RecordWithoutFile instead.
		report.FilesChecked++;

		// Eine Datei im alten Ordner ist kein Schaden, nur ein Hinweis auf eine
		// Hinterlassenschaft.
		if (DatabaseFileHelper.IsUnder (DatabaseFileHelper.GetLegacyFolder (kind), path))
			report.Findings.Add (new Finding
			{
				Kind = FindingKind.LegacyLeftover, Severity = FindingSeverity.Hint,
				FileKind = kind, Label = label, Detail = DatabaseFileHelper.ToDisplayPath (path), Path = path,
				Bytes = Length (path),
			});

		// A legacy file is still inspected, so one file can give both a Hint and a Problem.
		var (problem, detail) = InspectFile (kind, path);

		if (problem != FileProblem.None)
			report.Findings.Add (new Finding
			{
				Kind = FindingKind.FileUnreadable, Severity = FindingSeverity.Problem,
				FileKind = kind, Label = label, Problem = problem,
				Detail = detail, Path = path,
			});
	}

	/// <summary>
	/// Prueft, ob eine Datei leer ist und ob eine Fahrt- oder Routendatei lesbares XML mit
	/// einem GPX-Wurzelelement ist.
	/// </summary>
	private static (FileProblem Problem, string? Detail) InspectFile (DatabaseFileKind kind, string path)
	{
		try
		{
			if (new FileInfo (path).Length == 0)
				return (FileProblem.Empty, null);

			// Ein POI-Bild ist kein XML; dort reicht die Groesse.
			if (kind == DatabaseFileKind.POI)
				return (FileProblem.None, null);

			// FileShare.ReadWrite lets the check read a file that another part of the app is
			// writing.
			using var strom = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			// With DTDs prohibited and no resolver, no external entities are loaded during the
			// check.
			using var reader = XmlReader.Create (strom,
				new XmlReaderSettings
				{
					DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null,
					IgnoreComments = true, IgnoreWhitespace = true,
				});

			var root = false;

			while (reader.Read ())
				if (reader.NodeType == XmlNodeType.Element && !root)
				{
					root = String.Equals (reader.LocalName, "gpx", StringComparison.OrdinalIgnoreCase);

					if (!root)
						return (FileProblem.NotGpx, reader.LocalName);
				}

			// Reaching here with root false means the file has no element at all, e.g. only a
			// declaration or comments.
			return root ? (FileProblem.None, null) : (FileProblem.NoGpxRoot, null);
		}
		catch (XmlException ex)
		{
			return (FileProblem.XmlBroken, ex.Message);
		}
		catch (Exception ex)
		{
			return (FileProblem.Other, ex.Message);
		}
	}

	/// <summary>
	/// Die verwaisten Dateien: was im Datenordner liegt und von keinem Datensatz gehalten
	/// wird.
	/// </summary>
	private static void CheckOrphans (IntegrityReport report,
		Dictionary<DatabaseFileKind, HashSet<string>> referenced, Action<ProgressStep>? progress)
	{
		progress?.Invoke (new ProgressStep (Kind: null, Rows: 0, Orphans: true));

		// Jede Datei nur einmal, auch wenn sich Ordner ueberschneiden.
		var gesehen = new HashSet<string> (StringComparer.OrdinalIgnoreCase);

		foreach (var kind in DatabaseFileHelper.AllKinds)
			foreach (var path in DatabaseFileHelper.EnumerateFiles (kind, includeLegacy: true))
			{
				// A path that two kinds enumerate is judged only under the first kind in AllKinds.
				if (!gesehen.Add (path))
					continue;

				var name = Path.GetFileName (path);

				// Im Bildordner zaehlen nur POI-Bilder.
				if (kind == DatabaseFileKind.POI && !DatabaseFileHelper.IsPoiImage (name))
					continue;

				if (referenced [kind].Contains (name))
					continue;

				// Von einer anderen Art referenziert — keine Waise.
				if (kind != DatabaseFileKind.POI
					&& referenced.Any (kv => kv.Key != kind && kv.Value.Contains (name)))
					continue;

				// Orphans are only Hints, so they do not appear in Problems, but they still make
				// IsClean false.
				report.Findings.Add (new Finding
				{
					Kind = FindingKind.OrphanFile, Severity = FindingSeverity.Hint,
					FileKind = kind, Label = DatabaseFileHelper.ToDisplayPath (path),
					Path = path, Bytes = Length (path),
				});
			}
	}

	/// <summary>
	/// Loescht die Dateien der Befunde, sofern sie in den Datenbankordnern liegen. Gibt die
	/// Zahl der wirklich entfernten Dateien zurueck; Pfade, die sich nicht loeschen liessen
	/// oder ausserhalb liegen, stehen in <paramref name="failures"/>.
	/// </summary>
	public static int DeleteFiles (IEnumerable<Finding> findings, out List<string> failures)
	{
		failures = new List<string> ();
		var done = 0;

		foreach (var finding in findings ?? Enumerable.Empty<Finding> ())
		{
			var path = finding?.Path;

			if (String.IsNullOrEmpty (path))
				continue;

			// The path comes from the finding, so it is checked again here before deletion; a path
			// outside the folders counts as a failure.
			if (!DatabaseFileHelper.IsDatabaseFile (path))
			{
				// Nur Dateien der Datenbankordner werden geloescht.
				failures.Add (path);
				TdbDiag.Write ("DatabaseIntegrityChecker.DeleteFiles: " + path + " liegt ausserhalb der Datenbankordner — uebersprungen.");
				continue;
			}

			try
			{
				// A file that is already gone is neither counted nor a failure.
				if (File.Exists (path))
				{
					File.Delete (path);
					done++;
					TdbDiag.Write ("DatabaseIntegrityChecker: verwaiste Datei geloescht: " + path);
				}
			}
			catch (Exception ex)
			{
				failures.Add (path);
				TdbDiag.Write ("DatabaseIntegrityChecker.DeleteFiles(" + path + ") failed: " + ex.Message);
			}
		}

		return done;
	}

	private static long Length (string path)
	{
		try
		{
			var fi = new FileInfo (path);
			// A file that is missing or unreadable gives 0, so the Bytes value shown is 0 rather
			// than an exception.
			return fi.Exists ? fi.Length : 0L;
		}
		catch
		{
			return 0L;
		}
	}
}
