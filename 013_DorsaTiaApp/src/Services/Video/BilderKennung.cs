using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Video;

namespace DorsaTia.App.Services.Video;

/// <summary>
/// Kennung eines Track-/Routen-Bildersatzes — unabhängig von TrackFilePath.
/// Digitale Spuren tragen einen selbst vergebenen <see cref="GpxTrackOrRoute.VideoId"/>;
/// reine Listeneinträge eine Grobsignatur aus Name, Start und Ziel.
/// </summary>
public sealed record VideoBilderKontext(
    string ListenSchluessel,
    string GrobSchluessel,
    string Name,
    GeoLocation Start,
    GeoLocation Ziel,
    object Besitzer,
    double LaengeKm = 0,
    GeoLocation Mitte = null);

/// <summary>
/// Bauen der Bilderkontexte aus den geladenen ViewModel-Spiegeln.
/// </summary>
public static class BilderKennung
{
    /// <summary>Sperrzustand je Besitzer; ein Eintrag bedeutet gesperrt. Die Tabelle hält
    /// den Besitzer nicht am Leben.</summary>
    private static readonly ConditionalWeakTable<object, object> _sitzungsSperre = new();

    /// <summary>Öffentliche Funktion Fuer; erledigt Fuer innerhalb der App-Oberflächen- und Videoausgabe. (Methode)</summary>
    public static VideoBilderKontext Fuer(
        GpxTrackOrRoute quelle,
        string name,
        IReadOnlyList<GeoLocation> punkte)
    {
        // The ID is written back into the source on its first use, so later calls for the same
        // track return the same list key.
        if (quelle != null && string.IsNullOrWhiteSpace(quelle.VideoId))
        {
            quelle.VideoId = Guid.NewGuid().ToString("N");
        }

        // An empty point list gives null start and end and a length of 0; the middle then stays
        // null because the loop does not run.
        var start = punkte.Count > 0 ? punkte[0] : null;
        var ziel = punkte.Count > 0 ? punkte[punkte.Count - 1] : null;
        // Entries without a source are keyed only by name, so two unnamed entries share the key
        // "name:".
        var liste = quelle != null ? "id:" + quelle.VideoId : "name:" + (name ?? string.Empty);
        var prefix = BildVerteilung.KumulierteKm(punkte);
        var laenge = prefix.Length > 0 ? prefix[prefix.Length - 1] : 0d;
        GeoLocation mitte = null;
        for (var i = 0; i < prefix.Length; i++)
        {
            // The first point whose cumulative distance reaches half the length is taken; e.g.
            // with prefix 0, 3, 7, 10 the half is 5 and the point at 7 km is used.
            if (prefix[i] >= laenge / 2)
            {
                mitte = punkte[i];
                break;
            }
        }

        return new VideoBilderKontext(
            liste, GrobSchluessel(name, start, ziel), name ?? string.Empty,
            start, ziel, quelle, laenge, mitte);
    }

    /// <summary>Öffentliche Funktion GrobSchluessel; erledigt GrobSchluessel innerhalb der App-Oberflächen- und Videoausgabe. (Methode)</summary>
    public static string GrobSchluessel(string name, GeoLocation start, GeoLocation ziel) =>
        $"grob:{name}|{K(start)}|{K(ziel)}";

    /// <summary>Öffentliche Funktion SitzungGesperrt; erledigt SitzungGesperrt innerhalb der App-Oberflächen- und Videoausgabe. (Methode)</summary>
    public static bool SitzungGesperrt(object besitzer)
    {
        // A null owner is never locked.
        return besitzer != null && _sitzungsSperre.TryGetValue(besitzer, out _);
    }

    /// <summary>Öffentliche Funktion SetzeSitzungsSperre; erledigt SetzeSitzungsSperre innerhalb der App-Oberflächen- und Videoausgabe. (Methode)</summary>
    public static void SetzeSitzungsSperre(object besitzer, bool gesperrt)
    {
        if (besitzer is null)
        {
            return;
        }

        // The old entry is removed first because ConditionalWeakTable.Add throws if the key
        // already exists; setting the same state twice therefore works.
        _sitzungsSperre.Remove(besitzer);
        if (gesperrt)
        {
            _sitzungsSperre.Add(besitzer, true);
        }
    }

    private static string K(GeoLocation g) => g is null ? "-" :
        string.Create(CultureInfo.InvariantCulture, $"{g.Latitude:0.000},{g.Longitude:0.000}");
}
