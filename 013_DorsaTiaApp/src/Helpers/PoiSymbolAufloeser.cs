/*
 * Looks up categories and types by name, ignoring case, and hands them to PoiIcons to get a symbol
 * file name or a resolved path. Fuellen must run first; until then every lookup misses and both
 * methods return the PoiIcons defaults.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Loest den Namen einer Kategorie oder eines Typs auf den Symbol-Dateinamen bzw. -Pfad auf. Die Ablageorte der Dateien traegt
/// <see cref="PoiIcons"/>.
/// </summary>
public sealed class PoiSymbolAufloeser
{
    private readonly Dictionary<string, POICategory> _kategorien = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, POIType> _typen = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Replaces both lookups completely; entries with blank names are skipped, and a later entry
    /// whose name matches an earlier one in any case replaces it.
    /// </summary>
    public void Fuellen(IEnumerable<POICategory> kategorien, IEnumerable<POIType> typen)
    {
        _kategorien.Clear();
        _typen.Clear();
        foreach (var kategorie in kategorien)
        {
            if (!string.IsNullOrWhiteSpace(kategorie.Name))
                _kategorien[kategorie.Name] = kategorie;
        }
        foreach (var typ in typen)
        {
            if (!string.IsNullOrWhiteSpace(typ.Name))
                _typen[typ.Name] = typ;
        }
    }

    /// <summary>
    /// Blank or unknown names leave the entity null, so PoiIcons.GetIconFileName falls back to the
    /// other entity or to POI.png.
    /// </summary>
    public string Dateiname(string? kategorieName, string? typName) {
        POICategory? kategorie = null;
        POIType? typ = null;
        if (!string.IsNullOrWhiteSpace(kategorieName))
            _kategorien.TryGetValue(kategorieName, out kategorie);
        if (!string.IsNullOrWhiteSpace(typName))
            _typen.TryGetValue(typName, out typ);
        return PoiIcons.GetIconFileName(kategorie, typ);
    }

    /// <summary>
    /// Same lookup as Dateiname, but the result goes through PoiIcons.GetIconPath and its fallback
    /// chain to a path or URI.
    /// </summary>
    public string Pfad(string? kategorieName, string? typName) {
        POICategory? kategorie = null;
        POIType? typ = null;
        if (!string.IsNullOrWhiteSpace(kategorieName))
            _kategorien.TryGetValue(kategorieName, out kategorie);
        if (!string.IsNullOrWhiteSpace(typName))
            _typen.TryGetValue(typName, out typ);
        return PoiIcons.GetIconPath(kategorie, typ);
    }
}
