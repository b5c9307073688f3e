using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Diagnostics;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Liefert einen Archiv-Startsatz mit: Ein leerer Archivordner wird mit den
/// GPX-Dateien aus der eingebetteten Ressource Assets/GPXArchive.zip gefüllt.
/// </summary>
public static class ArchiveSeeder
{
	/// <summary>
	/// Manifest resource name of the embedded ZIP.
	/// </summary>
	private const string ZipResource = "DorsaTia.App.Assets.GPXArchive.zip";

	public static string GetDefaultArchiveDirectory()
	{
		string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dorsatia", "Archive");
		// A failed create is only traced; the path is still returned and callers must cope with a
		// missing folder.
		try
		{
			Directory.CreateDirectory(directory);
		}
		catch (Exception ex)
		{
			Trace.WriteLine("ArchiveSeeder: Anlegen von '" + directory + "' fehlgeschlagen: " + ex.Message);
		}
		return directory;
	}

	/// <summary>
	/// Füllt einen Archivordner ohne Dateien einmalig mit den Touren aus der eingebetteten
	/// ZIP-Ressource. Bereits vorhandene Dateien werden nie überschrieben; enthält der Ordner
	/// schon Dateien, passiert gar nichts. Gibt true zurück, wenn Dateien entpackt wurden.
	/// </summary>
	public static bool EnsureDefaultArchive(string? archiveRoot)
	{
		try
		{
			if (string.IsNullOrWhiteSpace(archiveRoot))
			{
				return false;
			}
			Directory.CreateDirectory(archiveRoot);
			// Only files count: a folder with just subfolders is still seeded.
			if (Directory.EnumerateFiles(archiveRoot).Any())
			{
				return false;
			}
			using Stream stream = typeof(ArchiveSeeder).Assembly.GetManifestResourceStream(ZipResource);
			if (stream == null)
			{
				Trace.WriteLine("ArchiveSeeder: eingebettete Ressource '" + ZipResource + "' nicht gefunden.");
				return false;
			}
			using ZipArchive zipArchive = new ZipArchive(stream, ZipArchiveMode.Read);
			string fullPath = Path.GetFullPath(archiveRoot);
			int extractedCount = 0;
			foreach (ZipArchiveEntry entry in zipArchive.Entries)
			{
				// Entries with an empty name are directories and are skipped.
				if (string.IsNullOrEmpty(entry.Name))
				{
					continue;
				}
				string entryPath = Path.GetFullPath(Path.Combine(fullPath, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
				// Skips entries whose resolved path falls outside the archive root, and never
				// overwrites existing files.
				if (entryPath.StartsWith(fullPath, StringComparison.OrdinalIgnoreCase) && !File.Exists(entryPath))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
					entry.ExtractToFile(entryPath, overwrite: false);
					extractedCount++;
				}
			}
			Trace.WriteLine($"ArchiveSeeder: {extractedCount} Beispieldatei(en) nach '{archiveRoot}' entpackt.");
			// False when every entry was skipped, even though nothing failed.
			return extractedCount > 0;
		}
		catch (Exception ex)
		{
			Trace.WriteLine("ArchiveSeeder.EnsureDefaultArchive('" + archiveRoot + "') fehlgeschlagen: " + ex.Message);
			return false;
		}
	}
}
