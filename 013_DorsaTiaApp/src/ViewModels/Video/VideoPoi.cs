/*
 * Wraps one VideoRechtsEintrag as a bindable item for the right-hand POI image bar: the POI
 * constructor copies a database or map POI into a new entry, turning a missing name into an empty
 * string and missing coordinates into 0, and the read-only properties all read from that entry.
 * StationKm is observable, and setting it also announces StationText.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Services.Video;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels.Video;

/// <summary>
/// POI, der für das Video ein Bild beisteuern kann, angezeigt auf dem
/// POI-Bild-Balken rechts.
/// </summary>
public sealed partial class VideoPoi : ObservableObject
{
	public VideoPoi(VideoRechtsEintrag e)
	{
		Eintrag = e;
	}

	/// <summary>
	/// POI aus der Datenbank oder von der Karte; sein Anhang ist das Bild.
	/// </summary>
	public VideoPoi(DorsaTia.Data.Entities.POI poi, VideoBildQuelle quelle)
		: this(new VideoRechtsEintrag
		{
			Name = poi.Name ?? string.Empty,
			Pfad = poi.AttachmentFullPath,
			Latitude = poi.Latitude ?? 0,
			Longitude = poi.Longitude ?? 0,
			Quelle = quelle,
			PoiId = poi.Id,
			TypName = poi.POIType?.Name,
			KategorieName = poi.POICategory?.Name,
		})
	{
	}

	public VideoRechtsEintrag Eintrag { get; }

	/// <summary>
	/// A missing PoiId yields 0.
	/// </summary>
	public int Id => Eintrag.PoiId ?? 0;

	public string Name => Eintrag.Name;

	public string TypName => Eintrag.TypName ?? string.Empty;

	public string KategorieName => Eintrag.KategorieName ?? string.Empty;

	public string BildPfad => Eintrag.Pfad;

	public GeoLocation Ort => new(Eintrag.Latitude, Eintrag.Longitude);

	public VideoBildQuelle Quelle => Eintrag.Quelle;

	public bool Meilen { get; set; }

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(StationText))]
	public partial double StationKm { get; set; }

	/// <summary>
	/// Meilen raises no change notification, so StationText is refreshed only when StationKm
	/// changes; for example, 10 km becomes 6.2137… before ZahlKurz formats it.
	/// </summary>
	public string StationText => Meilen
		? Einheiten.ZahlKurz(StationKm * 0.6213711922373339, 1) + " mi"
		: Einheiten.ZahlKurz(StationKm, 1) + " km";

	public string QuelleGlyph
	{
		get
		{
			return Quelle switch
			{
				VideoBildQuelle.Datei => "\uEB9F",
				VideoBildQuelle.Karte => "\uE826",
				VideoBildQuelle.StreetView => "\uE913",
				_ => "\uE1D3",
			};
		}
	}

	/// <summary>
	/// Each read calls BilderLader.Lade again with edge 500; this class keeps no cached copy.
	/// </summary>
	public Bitmap? Vorschau => BilderLader.Lade(BildPfad, 500);
}
