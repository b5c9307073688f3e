using DorsaTia.App.Helpers;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.GPIWriterReader;

namespace DorsaTia.App.Services.Pois;

/// <summary>Bildet GPI-Punkte (Position, Name, Telefon, Kategorie, Kommentar, Beschreibung, Adresse,
/// Annaeherungsradius, Bild, Bitmap) auf POI-Importeintraege ab. Der Typ kann ueber das Punktsymbol
/// zurueckgefuehrt werden.</summary>
public static class GpiPoiParser
{
    /// <summary>Liest eine GPI-Datei zuerst strikt und bei einem Fehler erneut im toleranten Modus.</summary>
    public static GpiFile ReadTolerant(string? file)
    {
        GpiEncodings.Ensure();
        try { return GpiReader.ReadFile(file, false); }
        catch (Exception ex)
        {
            DebugLog.Write($"GpiPoiParser: strict read of '{file}' failed ({ex.Message}) - retrying tolerant");
            return GpiReader.ReadFile(file, true);
        }
    }

    /// <summary>Liest eine GPI-Datei in POI-Importeintraege ein und vermerkt die Quelldatei.</summary>
    public static List<PoiImportItem> ParseFile(string? file, TdDatabase db, string? defaultType = null, string? defaultCategory = null)
    {
        var items = ToItems(ReadTolerant(file), db, defaultType, defaultCategory);
        foreach (var it in items) it.SourceFile = file;
        return items;
    }

    public static List<PoiImportItem> ToItems(GpiFile? gpi, TdDatabase db, string? defaultType = null, string? defaultCategory = null)
    {
        var list = new List<PoiImportItem>();
        if (gpi == null) return list;
        // BMP vom Punktsymbol -> POI-Typ - nur aufbauen, falls Symbole vorhanden sind
        Dictionary<string, string>? typeByIcon = null;
        // The icon lookup is built only when a point has a bitmap, because building it decodes and
        // hashes every type thumbnail.
        if (db != null && gpi.Categories.Any(c => c.Points.Any(p => p.BitmapBmp is { Length: > 0 })))
            typeByIcon = BuildTypeIconLookup(db.PoiTypes.GetAll());
        foreach (var cat in gpi.Categories)
        {
            foreach (var p in cat.Points)
            {
                var item = new PoiImportItem
                {
                    Latitude = p.Latitude, Longitude = p.Longitude,
                    Name = p.Name, Phone = p.PhoneNumber,
                    CategoryName = !string.IsNullOrWhiteSpace(cat.Name) ? cat.Name : defaultCategory,
                    TypeName = defaultType
                };
                var iconType = ResolveTypeFromIcon(p.BitmapBmp, typeByIcon);
                // The icon match overrides defaultType; a marker type below overrides both.
                if (!string.IsNullOrEmpty(iconType)) item.TypeName = iconType;
                var meta = GpiMetadata.Parse(p.Comment);
                if (meta.HasMetadata)
                {
                    // Kommentar ohne Markierungszeilen wird zur Anmerkung, die Beschreibung bleibt unveraendert
                    item.Description = p.Description;
                    item.Comment = meta.Comment;
                    if (!string.IsNullOrEmpty(meta.HashTags)) item.HashTags = meta.HashTags;
                    if (!string.IsNullOrEmpty(meta.Web)) item.WebSite = meta.Web;
                    // Typ: bevorzugt aus der Markierung, sonst Bitmap-Zurueckfuehrung/Standard
                    if (!string.IsNullOrEmpty(meta.Type)) item.TypeName = meta.Type;
                }
                else
                {
                    // GPIs ohne Markierungen: Kommentar ersetzt eine fehlende Beschreibung, sonst bleibt er Anmerkung
                    item.Description = !string.IsNullOrEmpty(p.Description) ? p.Description : p.Comment;
                    // Without metadata, a comment is kept as the item comment only when there is
                    // also a description; otherwise it has already become the description.
                    if (!string.IsNullOrEmpty(p.Description) && !string.IsNullOrEmpty(p.Comment)) item.Comment = p.Comment;
                }
                item.Address = FormatAddress(p.Address);
                // Proximity is taken only when it is positive, so a zero alert keeps the item's
                // default.
                if (p.Alert?.ProximityMeters > 0) item.ProximityMeters = p.Alert.ProximityMeters;
                item.ImageJpeg = p.ImageJpeg;
                // Points without a location are dropped after all mapping.
                if (item.HasLocation) list.Add(item);
            }
        }
        return list;
    }

    /// <summary>SHA-1 der als BMP kodierten Icons der POI-Typen -&gt; Typname; bei gleichen Icons gewinnt
    /// der erste Typ.</summary>
    public static Dictionary<string, string> BuildTypeIconLookup(IEnumerable<POIType> types)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var t in types)
            if (t.HasThumbnailName && !string.IsNullOrWhiteSpace(t.Name))
            {
                // Thumbnails go through the same 24bpp encoder as exported point symbols, so
                // byte-identical hashes match between export and import.
                var bytes = GpiBitmapEncoder.FromImageFile(PoiIcons.ResolveIconPath(t.ThumbnailName));
                if (bytes != null)
                {
                    var sha1File = GpiBitmapEncoder.Key(bytes);
                    // The first type keeps a shared icon hash; later duplicates are ignored.
                    if (!map.ContainsKey(sha1File)) map[sha1File] = t.Name;
                }
            }
        return map;
    }

    /// <summary>Typname zum Bitmap eines Punktes ueber das Icon-Verzeichnis; null ohne Treffer.</summary>
    public static string? ResolveTypeFromIcon(byte[]? pointBitmap, Dictionary<string, string>? lookup)
    {
        if (pointBitmap == null || pointBitmap.Length == 0 || lookup == null || lookup.Count == 0) return null;
        var key = GpiBitmapEncoder.Key(pointBitmap);
        return lookup.TryGetValue(key, out var name) ? name : null;
    }

    /// <summary>Einzeilige GPI-Adresse (Strasse, PLZ Ort, Bundesland, Land) - null, wenn alle Adressfelder
    /// leer sind.</summary>
    private static string? FormatAddress(GpiAddress? a)
    {
        if (a == null || a.IsEmpty) return null;
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(a.Street)) parts.Add(a.Street.Trim());
        // Postal code and city are joined with a space; if either is empty the trim drops the
        // stray space, e.g. "80331 Muenchen" or "Muenchen".
        var cityLine = (a.PostalCode + " " + a.City).Trim();
        if (cityLine.Length > 0) parts.Add(cityLine);
        if (!string.IsNullOrWhiteSpace(a.State)) parts.Add(a.State.Trim());
        if (!string.IsNullOrWhiteSpace(a.Country)) parts.Add(a.Country.Trim());
        return parts.Count > 0 ? string.Join(", ", parts) : null;
    }
}
