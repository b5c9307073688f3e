using System;
using System.Collections.Generic;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.TdmFormat;
using GpxWayPoint = DorsaTia.Core.Gpx.GpxWayPoint;

namespace DorsaTia.Core.Export;

/// <summary>
/// Einstellungen fuer das Schreiben einer Verlaufsdatei mit Ergaenzungen.
/// </summary>
public sealed class TdmExportOptions
{
    public bool EmbedTrack { get; init; }

    /// <summary>
    /// Kandidaten-POIs; <c>null</c> oder leer, wenn ohne POI-Angaben geschrieben wird.
    /// </summary>
    public IEnumerable<GpxWayPoint>? Pois { get; init; }

    /// <summary>Breite des POI-Korridors in Kilometern.</summary>
    public double PoiCorridorKm { get; init; } = 2d;

    /// <summary>Das Profil der Sitzung, falls vorhanden.</summary>
    public RoutingProfile? RoutingProfile { get; init; }

    /// <summary>
    /// Alternative: die Angaben zum Profil bereits aufbereitet (mit Namen und Auswahlnamen).
    /// </summary>
    public TdmRoutingProfileData? RoutingProfileData { get; init; }

    /// <summary>
    /// Die vorhandenen Profile der Datenbasis.
    /// </summary>
    public IReadOnlyList<RoutingProfile>? VorhandeneProfile { get; init; }

    /// <summary>
    /// Der Kartentyp beim Speichern.
    /// </summary>
    public MapModeEnum? MapMode { get; init; }

    /// <summary>
    /// Kartenangabe aus der Datei, die gerade geoeffnet ist, oder <c>null</c>.
    /// </summary>
    public TdmMapReference? VorherigeKarte { get; init; }

    /// <summary>
    /// <c>true</c>, wenn der Nutzer den Kartentyp gewechselt hat.
    /// </summary>
    public bool KarteVomNutzerGewechselt { get; init; }

    public bool FormpunkteAus { get; init; }

    /// <summary>
    /// Liefert Kandidaten-POIs fuer einen Bereich aus vier Koordinatenwerten.
    /// </summary>
    public Func<double, double, double, double, IEnumerable<TdmPoiEintrag>>? PoiKandidatenQuelle { get; init; }

    /// <summary>
    /// Liefert das Symbolverzeichnis zu den gegebenen POIs.
    /// </summary>
    public Func<IList<TdmPoiEintrag>, List<TdmSymbolImage>>? SymbolKatalogQuelle { get; init; }

    public string? OriginVersion { get; init; }
}
