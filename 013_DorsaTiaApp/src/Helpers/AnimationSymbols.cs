using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace DorsaTia.App.Helpers;

public static class AnimationSymbols
{
	private const string AssetPrefix = "avares://DorsaTia.App/Assets/Icons/";

	public const string SettingKey = "CurrentAnimationSymbol";

	public const string KeinSymbol = "No Symbol.png";

	/// <summary>
	/// Bundled icon names; "No Symbol.png" is among them so it always appears in Alle.
	/// </summary>
	private static readonly string[] Mitgeliefert = new string[30]
	{
		"BMW.png", "BicycleBlack.png", "BicycleBlue.png", "BicycleRed.png", "BikeBlue.png", "BikeGreen.png", "BikeRed.png", "CarBlue.png", "CarGreen.png", "CarOrange.png",
		"ChopperBlue.png", "ChopperRed.png", "ChopperWhite.png", "Ducati.png", "Garmin.png", "Harley.png", "HikerBlack.png", "HikerBlue.png", "HikerGreen.png", "HikerOrange.png",
		"Honda.png", "Indian.png", "KTM.png", "Kawasaki.png", "MotoGuzzi.png", "No Symbol.png", "Norton.png", "Suzuki.png", "TomTom.png", "Yamaha.png"
	};

	/// <summary>Die Namen der mitgelieferten Symbole.</summary>
	public static IReadOnlyList<string> MitgelieferteSymbole => Mitgeliefert;

	/// <summary>
	/// Alle verfügbaren Symbolnamen ohne Duplikate: die mitgelieferten (sortiert)
	/// plus eigene PNGs aus <see cref="DorsaTia.Data.TdPaths.IconsFolder"/>.
	/// </summary>
	public static List<string> Alle()
	{
		// Bundled names come first, sorted; user icons follow, skipping any whose name already
		// exists in any case.
		List<string> list = Mitgeliefert.OrderBy((string f) => f, StringComparer.OrdinalIgnoreCase).ToList();
		HashSet<string> arbeit = new HashSet<string>(list, StringComparer.OrdinalIgnoreCase);
		foreach (string eigenes in EigeneSymbole())
		{
			if (arbeit.Add(eigenes))
			{
				list.Add(eigenes);
			}
		}
		return list;
	}

	/// <summary>
	/// Die Dateinamen der PNG-Dateien im eigenen Symbol-Ordner, alphabetisch.
	/// Leer, wenn der Ordner nicht gelesen werden kann.
	/// </summary>
	public static List<string> EigeneSymbole()
	{
		try
		{
			// Only the top folder is searched, not subfolders.
			return (from n in Directory.EnumerateFiles(DorsaTia.Data.TdPaths.IconsFolder, "*.png").Select(Path.GetFileName)
				where !string.IsNullOrEmpty(n)
				select n).OrderBy((string n) => n, StringComparer.OrdinalIgnoreCase).ToList();
		}
		catch (Exception ex)
		{
			Trace.WriteLine("AnimationSymbols.EigeneSymbole failed: " + ex.Message);
			return new List<string>();
		}
	}

	/// <summary>
	/// Liefert einen Symbolnamen, der garantiert in <see cref="Alle"/> vorkommt –
	/// unbekannte oder leere Werte fallen auf "No Symbol.png". Pfade werden auf
	/// den Dateinamen reduziert.
	/// </summary>
	public static string Normalisieren(string? gespeichert)
	{
		if (string.IsNullOrWhiteSpace(gespeichert))
		{
			return "No Symbol.png";
		}
		string text;
		try
		{
			// Reduces stored paths to the file name; if that throws, the trimmed value is kept.
			text = Path.GetFileName(gespeichert.Trim());
		}
		catch
		{
			text = gespeichert.Trim();
		}
		if (string.IsNullOrEmpty(text))
		{
			return "No Symbol.png";
		}
		// Builds the full list, including a folder scan, on every call.
		if (!Alle().Contains(text, StringComparer.OrdinalIgnoreCase))
		{
			return "No Symbol.png";
		}
		return text;
	}

	/// <summary>
	/// True bei "kein Symbol" (leer oder "No Symbol.png").
	/// </summary>
	public static bool IstKeinSymbol(string? name)
	{
		// Path.GetFileName means a path ending in "No Symbol.png" also counts as no symbol.
		return string.IsNullOrWhiteSpace(name) || string.Equals(Path.GetFileName(name), "No Symbol.png", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// file://-Quelle für ein Symbol. Null, wenn kein Dateipfad ermittelt werden kann.
	/// </summary>
	public static string? BildQuelle(string? name)
	{
		string? text = DateiPfad(name);
		if (text != null)
		{
			// Backslashes become slashes so Windows paths form a file URL.
			return "file://" + text.Replace('\\', '/');
		}
		return null;
	}

	/// <summary>
	/// Dateipfad eines Symbols. Mitgelieferte werden aus den Assets in einen
	/// temporären Ordner extrahiert; eigene kommen aus
	/// [Constants]IconsFolder (mitgelieferte haben Vorrang bei gleichem Namen).
	/// </summary>
	public static string? DateiPfad(string? name)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			return null;
		}
		string dateiName = Path.GetFileName(name.Trim());
		if (string.IsNullOrEmpty(dateiName))
		{
			return null;
		}
		// A bundled name always wins; a user file of the same name is never used.
		if (!Mitgeliefert.Contains(dateiName, StringComparer.OrdinalIgnoreCase))
		{
			string eigenerPfad = Path.Combine(DorsaTia.Data.TdPaths.IconsFolder, dateiName);
			if (!File.Exists(eigenerPfad))
			{
				return null;
			}
			return eigenerPfad;
		}
		string zwischenspeicherPfad = Path.Combine(ZwischenspeicherOrdner, dateiName);
		try
		{
			// An already extracted file is reused and never refreshed from the assets.
			if (!File.Exists(zwischenspeicherPfad))
			{
				// Escaping is needed because names such as "No Symbol.png" contain a space.
				Uri uri = new Uri("avares://DorsaTia.App/Assets/Icons/" + Uri.EscapeDataString(dateiName));
				if (!Avalonia.Platform.AssetLoader.Exists(uri, (Uri)null))
				{
					return null;
				}
				using Stream stream = Avalonia.Platform.AssetLoader.Open(uri, (Uri)null);
				using FileStream destination = File.Create(zwischenspeicherPfad);
				stream.CopyTo(destination);
			}
			return zwischenspeicherPfad;
		}
		catch (Exception ex)
		{
			Trace.WriteLine("AnimationSymbols.DateiPfad(" + dateiName + ") failed: " + ex.Message);
			return null;
		}
	}

	private static string ZwischenspeicherOrdner
	{
		get
		{
			// The temp folder is created on each access, so deletion between calls does no harm.
			string text = Path.Combine(Path.GetTempPath(), "DorsaTiaAnimationSymbols");
			Directory.CreateDirectory(text);
			return text;
		}
	}
}
