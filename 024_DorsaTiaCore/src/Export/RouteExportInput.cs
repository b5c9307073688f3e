using System;
using System.Collections.Generic;
using System.IO;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>Alle Eingaben, die ein Exporter je nach Format brauchen kann. Ein Writer liest nur das, was er braucht.</summary>
public record RouteExportInput(string Name, Gpx.GpxRoute Route, Gpx.GpxTrack Track,
   IReadOnlyList<GeoLocation> Points, IReadOnlyList<GeoLocation> Waypoints)
{
   /// <summary>POIs/Wegpunkte mit Namen.</summary>
   public IReadOnlyList<Gpx.GpxWayPoint> Pois { get; init; } = Array.Empty<Gpx.GpxWayPoint>();
   /// <summary>Routing-Profil der Route.</summary>
   public RoutingProfile RoutingProfile { get; init; }

   /// <summary>POI-Korridor-Breite in km. Default 2 km.</summary>
   public double PoiCorridorKm { get; init; } = 2.0;

   /// <summary>Verfügbare Routing-Profile.</summary>
   public IReadOnlyList<RoutingProfile> RoutingProfiles { get; init; }

   /// <summary>Quell-Kartenmodus der Route (null = unbekannt).</summary>
   public MapModeEnum? MapMode { get; init; }

   /// <summary>Quelldatei-Pfad der exportierten Route (null = nicht bekannt).</summary>
   public string SourceFilePath { get; init; }

   /// <summary>POI-Kandidatenquelle (Bounds -> POI-Einträge).</summary>
   public Func<double, double, double, double, IEnumerable<TdmPoiEintrag>> PoiKandidatenQuelle { get; init; }

   /// <summary>Liefert zu den POI-Einträgen die Symbolbilder.</summary>
   public Func<IList<TdmPoiEintrag>, List<DorsaTia.TdmFormat.TdmSymbolImage>> SymbolKatalogQuelle { get; init; }
}

/// <summary>Ein einziger Export-Weg: Dateiendung und Schreibvorgang.</summary>
public record ExportWriter(string Extension, Action<Stream> Write);
