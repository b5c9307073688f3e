using System.Collections.Generic;
using System.IO;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Video;
using DorsaTia.Core.Video;

namespace DorsaTia.App.ViewModels.Video;

/// <summary>
/// Leinwand des Video-Cockpits: Tempo-, Höhen- und Kurs-Balken, Fahrzeug-
/// Symbol und bis zu zwei frei einblendbare Bilder, je komplett aus
/// Einstellungen und WMV-Befehlen gesteuert.
/// </summary>
public sealed partial class CockpitViewModel : ObservableObject
{
	/// <summary>
	/// Decodes every path ahead of time so later display calls only hit the cache; each result,
	/// null included, stays until Aufraeumen.
	/// </summary>
	public void BilderVorladen(IEnumerable<string> pfade)
	{
		foreach (string pfad in pfade)
		{
			SeitenBild(pfad);
		}
	}

	/// <summary>
	/// Prüft, ob ein Seitenbild ladbar ist. Fehlt es, darf der Hintergrund
	/// nicht eingeblendet werden: Der Media-Foundation-Writer kann ein WMV
	/// ohne Eingangsbilder nicht abschließen.
	/// </summary>
	public bool SeitenBildLadbar(string pfad)
	{
		return SeitenBild(pfad) is not null;
	}

	/// <summary>
	/// Zeigt das Seitenbild links (Hintergrund-Dia, Befehl DS). Ein leerer
	/// Pfad blendet das Bild wieder aus.
	/// </summary>
	public void ZeigeLinks(string pfad)
	{
		Bitmap? bild = SeitenBild(pfad);
		// Assigns only when the bitmap instance changes, so repeated commands with the same path
		// raise no change notification.
		if (!ReferenceEquals(SlideImage, bild))
		{
			SlideImage = bild;
		}
		// An empty or unreadable path hides the left image instead of leaving the previous one
		// shown.
		IsSlideShowEnabled = bild is not null;
	}

	/// <summary>
	/// Zeigt das Seitenbild rechts (Point-of-Interest-Bild, Befehl DP).
	/// </summary>
	public void ZeigeRechts(string pfad)
	{
		Bitmap? bild = SeitenBild(pfad);
		if (!ReferenceEquals(PoiImage, bild))
		{
			PoiImage = bild;
		}
		IsPoiImageViewerEnabled = bild is not null;
	}

	/// <summary>
	/// Failed loads are cached as null too, so a missing file is tried only once per image
	/// sequence; keys ignore case.
	/// </summary>
	private Bitmap? SeitenBild(string pfad)
	{
		if (string.IsNullOrWhiteSpace(pfad))
		{
			return null;
		}
		if (_seitenBilder.TryGetValue(pfad, out Bitmap? bild))
		{
			return bild;
		}
		bild = BilderLader.Lade(pfad, BildKante);
		_seitenBilder[pfad] = bild;
		return bild;
	}

	private void BilderAufraeumen()
	{
		// Die dekodierten Seitenbilder bleiben für die ganze Bildfolge im
		// Speicher und müssen offen gefreut werden.
		foreach (Bitmap? bild in _seitenBilder.Values)
		{
			bild?.Dispose();
		}
		_seitenBilder.Clear();
	}

	public void Initialize(CockpitBreitenOption option, bool meilen, string symbolPfad,
		double tempoMax, double hoeheMax)
	{
		MaxWidth = option.Breite;
		DistanceDisplayText = meilen ? "0mi" : "0km";
		TimeDisplayText = "--:--";
		TempoDisplayText = string.Empty;
		ElevationDisplayText = string.Empty;
		Tempo = 0;
		Elevation = 0;
		// Clamped to at least 1 so the bar ratio never divides by zero; a maximum of 0 or a
		// negative one becomes 1.
		TempoMax = System.Math.Max(1, tempoMax);
		ElevationMax = System.Math.Max(1, hoeheMax);
		Bearing = 0;
		Icon = Laden(symbolPfad);
	}

	/// <summary>
	/// Zeigt die Werte eines Rahmens an – ein gemeinsamer Verlauf pro
	/// Bildfolge, Rückspulen folgt einfach der Zeit des Rahmens.
	/// </summary>
	public void Zeige(CockpitWerte w, bool meilen)
	{
		DistanceDisplayText = VideoBildfolge.DistanzText(w.DistanzKm, meilen);
		TimeDisplayText = VideoBildfolge.ZeitText(w.Zeit, w.Fahrzeit);
		TempoDisplayText = VideoBildfolge.TempoText(w.TempoKmh, meilen);
		// Converts km/h to mph for the bar; with miles the value is truncated to an integer, so
		// 100 km/h gives 62.
		Tempo = meilen ? (int)(w.TempoKmh * 0.6213711922373339) : w.TempoKmh;
		// Without an elevation the previous height text and bar stay as they were.
		if (w.HoeheM is { } hoehe)
		{
			ElevationDisplayText = VideoBildfolge.HoeheText(hoehe, meilen);
			Elevation = hoehe;
		}
		Bearing = w.Kurs;
	}

	public void ZeigeDia(string pfad)
	{
		SlideImage = Laden(pfad);
		IsSlideShowEnabled = SlideImage is not null;
	}

	public void ZeigePoiBild(string pfad)
	{
		PoiImage = Laden(pfad);
		IsPoiImageViewerEnabled = PoiImage is not null;
	}

	/// <summary>
	/// Prüft, ob ein Bild ladbar ist. Fehlt es, darf das POI-Bild nicht
	/// eingeblendet werden: Der Media-Foundation-Writer kann ein WMV ohne
	/// Eingangsbilder nicht abschließen.
	/// </summary>
	public bool KannLaden(string pfad)
	{
		return Laden(pfad) is not null;
	}

	private Bitmap? Laden(string pfad)
	{
		if (string.IsNullOrWhiteSpace(pfad))
		{
			return null;
		}
		if (_bilder.TryGetValue(pfad, out Bitmap? bild))
		{
			return bild;
		}
		// A file that fails to decode, or does not exist, ends up as a cached null rather than
		// being retried.
		bild = null;
		try
		{
			if (File.Exists(pfad))
			{
				using FileStream stream = File.OpenRead(pfad);
				bild = Bitmap.DecodeToWidth(stream, BildKante, BitmapInterpolationMode.HighQuality);
			}
		}
		catch (System.Exception ex)
		{
			DebugLog.Write("[Video] Bild nicht lesbar: " + pfad + ": " + ex.Message);
		}
		_bilder[pfad] = bild;
		return bild;
	}

	/// <summary>
	/// Clears the bound images before disposing them, so the view never holds a freed bitmap.
	/// </summary>
	public void Aufraeumen()
	{
		IsVisible = false;
		SlideImage = null;
		PoiImage = null;
		Icon = null;
		foreach (Bitmap? bild in _bilder.Values)
		{
			bild?.Dispose();
		}
		_bilder.Clear();
		// Side images live in a separate cache and must be freed here too, or they outlast the
		// sequence.
		BilderAufraeumen();
	}

	private readonly Dictionary<string, Bitmap?> _bilder =
		new(System.StringComparer.OrdinalIgnoreCase);
	private readonly Dictionary<string, Bitmap?> _seitenBilder =
		new(System.StringComparer.OrdinalIgnoreCase);
	/// <summary>
	/// Target decode width in pixels for every cockpit image.
	/// </summary>
	private const int BildKante = 800;

	[ObservableProperty]
	public partial bool IsVisible { get; set; }

	[ObservableProperty]
	public partial double MaxWidth { get; set; } = 1000;

	[ObservableProperty]
	public partial string DistanceDisplayText { get; set; } = "0km";

	[ObservableProperty]
	public partial string TimeDisplayText { get; set; } = "--:--";

	[ObservableProperty]
	public partial string TempoDisplayText { get; set; } = string.Empty;

	[ObservableProperty]
	public partial string ElevationDisplayText { get; set; } = string.Empty;

	[ObservableProperty]
	public partial double Tempo { get; set; }

	[ObservableProperty]
	public partial double TempoMax { get; set; } = 100;

	[ObservableProperty]
	public partial double Elevation { get; set; }

	[ObservableProperty]
	public partial double ElevationMax { get; set; } = 1000;

	[ObservableProperty]
	public partial double Bearing { get; set; }

	[ObservableProperty]
	public partial Bitmap? Icon { get; set; }

	[ObservableProperty]
	public partial bool IsSlideShowEnabled { get; set; }

	[ObservableProperty]
	public partial Bitmap? SlideImage { get; set; }

	[ObservableProperty]
	public partial bool IsPoiImageViewerEnabled { get; set; }

	[ObservableProperty]
	public partial Bitmap? PoiImage { get; set; }
}
