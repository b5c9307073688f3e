using System;
using System.Collections.Generic;

namespace DorsaTia.TdmFormat;

/// <summary>
/// Carrier for the file-level TDM information: schema version and origin app.
/// </summary>
public class TdmDocumentInfo
{
    public int Version { get; set; }
    public TdmOrigin Origin { get; set; }

    /// <summary>
    /// Symbol library of the document (format 3): referenced by the POIs via Id.
    /// </summary>
    public List<TdmSymbolImage> SymbolCatalog { get; set; } = new();

    /// <summary>
    /// Image of the symbol library with the given Id; null when none matches.
    /// </summary>
    public TdmSymbolImage FindSymbol(string id)
    {
        // Null, empty or all-whitespace ids never match, so a POI without SymbolRef finds no
        // image.
        if (string.IsNullOrEmpty(id) || SymbolCatalog == null)
            return null;

        // Only the query is trimmed; catalog ids are compared as stored, ordinal and
        // case-sensitive.
        string wanted = id.Trim();
        if (wanted.Length == 0)
            return null;

        for (int i = 0; i < SymbolCatalog.Count; i++)
        {
            TdmSymbolImage image = SymbolCatalog[i];
            // The first match wins; duplicates later in the list are never returned.
            if (image != null && string.Equals(image.Id, wanted, StringComparison.Ordinal))
                return image;
        }

        return null;
    }
}
