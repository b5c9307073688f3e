/*
 * Turns contact files into PoiImportItem records, reading vCard text and Outlook .msg messages.
 * vCard content is first unfolded into single lines and split into separate cards. For each card,
 * the GEO and URL lines are read from the raw text and then stripped before vCardLib parses the
 * rest. VonVCard merges the parsed fields with those pre-read values, while MsgReader supplies a
 * contact object that VonOutlookKontakt maps field by field. Both mappers start with NaN
 * coordinates and return null for a contact that ends up with neither a location nor an address.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MsgReader.Outlook;
using DorsaTia.App.Services.Pois;
using vCardLib.Deserialization;
using vCardLib.Models;

namespace DorsaTia.App.Services.Contacts;

/// <summary>
/// Liest Kontakt-Dateien ein: das offene Format vCard (.vcf) und die Outlook-Nachricht (.msg).
/// Kontakte ohne Adresse und ohne Koordinate liefern kein PoiImportItem.
/// </summary>
public static class ContactPoiReader
{
    /// <summary>
    /// Source value set on every item built from a vCard.
    /// </summary>
    public const string SourceVCard = "vCard";
    /// <summary>
    /// Source value set on every item built from an Outlook message.
    /// </summary>
    public const string SourceMsg = "Outlook";

    /// <summary>Liest eine .vcf-Datei und liefert daraus die PoiImportItems.</summary>
    /// <exception cref="FileNotFoundException">Die Datei existiert nicht.</exception>
    public static List<PoiImportItem> ReadVCardFile(string dateiname)
    {
        // A missing file fails with FileNotFoundException before any reading is attempted.
        if (!File.Exists(dateiname))
            throw new FileNotFoundException(dateiname);

        // The file is read as UTF-8, and every item then gets the file name as SourceFile, which
        // ReadVCardContent alone cannot know.
        List<PoiImportItem> pois = ReadVCardContent(File.ReadAllText(dateiname, Encoding.UTF8));
        foreach (PoiImportItem poi in pois)
            poi.SourceFile = dateiname;
        return pois;
    }

    /// <summary>
    /// Liest vCard-Inhalt. GEO- und URL-Zeilen werden vorab selbst ausgewertet und vor dem
    /// Parsen durch die Bibliothek entfernt; Karten, die sich nicht lesen lassen, werden
    /// übersprungen.
    /// </summary>
    public static List<PoiImportItem> ReadVCardContent(string inhalt)
    {
        var ergebnis = new List<PoiImportItem>();
        // Null, empty or whitespace-only content yields an empty list.
        if (string.IsNullOrWhiteSpace(inhalt))
            return ergebnis;

        // Der Inhalt darf mehrere Karten enthalten; jede wird einzeln auf dem entfalteten
        // Inhalt ausgewertet.
        foreach (string block in Karten(Entfalten(inhalt)))
        {
            // Each card has its own try, so a card that throws is logged and skipped while the
            // remaining cards are still returned.
            try
            {
                (double Latitude, double Longitude)? geo = GeoAusRohtext(block);
                string webseite = UrlAusRohtext(block);
                // Only the first parsed card is used; Karten already cut the block to a single
                // BEGIN/END pair.
                vCard karte = vCardDeserializer.FromContent(OhneGeoUndUrl(block)).FirstOrDefault();
                if (karte == null)
                    continue;
                // VonVCard returns null for a card with neither an address nor a coordinate, and
                // such cards are dropped without a log entry.
                PoiImportItem poi = VonVCard(karte, geo, webseite);
                if (poi != null)
                    ergebnis.Add(poi);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"ContactPoiReader: vCard übersprungen: {ex.Message}");
            }
        }
        return ergebnis;
    }

    /// <summary>Teilt entfalteten vCard-Inhalt in einzeln parsebare Karten auf.</summary>
    static List<string> Karten(string entfalteterInhalt)
    {
        var ergebnis = new List<string>();
        var zeilen = new List<string>();
        // Splitting on Environment.NewLine matches how Entfalten joined the lines.
        foreach (string zeile in entfalteterInhalt.Split(Environment.NewLine))
        {
            // A BEGIN line discards whatever was collected before it, so text between cards is
            // dropped.
            if (zeile.StartsWith("BEGIN:VCARD", StringComparison.OrdinalIgnoreCase))
                zeilen.Clear();
            zeilen.Add(zeile);
            // A card is emitted only at its END line; trailing lines without an END never form a
            // card.
            if (zeile.StartsWith("END:VCARD", StringComparison.OrdinalIgnoreCase))
            {
                ergebnis.Add(string.Join(Environment.NewLine, zeilen));
                zeilen.Clear();
            }
        }
        return ergebnis;
    }

    /// <summary>Entfernt die GEO- und URL-Zeilen vor dem Parsen durch die Bibliothek.</summary>
    static string OhneGeoUndUrl(string block) => string.Join(Environment.NewLine, block
        .Split(Environment.NewLine)
        .Where(z => !IstFeld(z, "GEO") && !IstFeld(z, "URL")));

    /// <summary>
    /// Ob die Zeile das gesuchte Feld ist: der Feldname am Zeilenanfang, gefolgt von
    /// ':' oder ';'.
    /// </summary>
    static bool IstFeld(string zeile, string feld)
    {
        // The prefix comparison ignores case, and the next character must be ':' or ';'. So
        // "GEO:48.1,11.5" and "geo;TYPE=work:..." match "GEO", but "GEOGRAPHY:x" does not.
        if (!zeile.StartsWith(feld, StringComparison.OrdinalIgnoreCase))
            return false;
        string rest = zeile.Substring(feld.Length);
        return rest.StartsWith(":", StringComparison.Ordinal)
            || rest.StartsWith(";", StringComparison.Ordinal);
    }

    /// <summary>Der Wert einer vCard-Zeile — alles nach dem ersten Doppelpunkt.</summary>
    static string Feldwert(string zeile)
    {
        int doppelpunkt = zeile.IndexOf(':');
        return doppelpunkt < 0 ? null : zeile.Substring(doppelpunkt + 1).Trim();
    }

    /// <summary>Die Koordinate aus der ersten lesbaren GEO-Zeile (geo:Breite,Länge oder
    /// Breite;Länge).</summary>
    static (double Latitude, double Longitude)? GeoAusRohtext(string block)
    {
        foreach (string zeile in block.Split(Environment.NewLine))
        {
            if (!IstFeld(zeile, "GEO"))
                continue;
            string wert = Feldwert(zeile);
            if (string.IsNullOrWhiteSpace(wert))
                continue;
            // A "geo:" URI prefix is removed, so "GEO:geo:48.1,11.5" and
            // "GEO;VALUE=float:48.1;11.5" both give (48.1, 11.5).
            if (wert.StartsWith("geo:", StringComparison.OrdinalIgnoreCase))
                wert = wert.Substring("geo:".Length);
            string[] teile = wert.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Both parts are parsed with the invariant culture, and the first GEO line that yields
            // two numbers wins; later GEO lines are ignored.
            if (teile.Length >= 2
                && double.TryParse(teile[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(teile[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
            {
                return (lat, lon);
            }
        }
        return null;
    }

    /// <summary>Der Wert der ersten nicht leeren URL-Zeile.</summary>
    static string UrlAusRohtext(string block)
    {
        // Returns null when no URL line carries a non-blank value.
        foreach (string zeile in block.Split(Environment.NewLine))
        {
            if (!IstFeld(zeile, "URL"))
                continue;
            string wert = Feldwert(zeile);
            if (!string.IsNullOrWhiteSpace(wert))
                return wert;
        }
        return null;
    }

    /// <summary>
    /// Fügt umgebrochene vCard-Zeilen (Folgezeilen beginnen mit Leerzeichen oder Tabulator)
    /// wieder zu einer Zeile zusammen und entfernt leere Zeilen.
    /// </summary>
    static string Entfalten(string inhalt)
    {
        // CRLF, CR and LF are all normalised to '\n' before splitting, so every line-ending style
        // unfolds the same way.
        string[] zeilen = inhalt.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var ergebnis = new List<string>();
        foreach (string zeile in zeilen)
        {
            if (zeile.Length == 0)
                continue;
            // Only a line that follows an earlier line counts as a continuation, and exactly one
            // leading character is removed. "NOTE:Hello" followed by "  world" (two spaces)
            // becomes "NOTE:Hello world".
            if ((zeile[0] == ' ' || zeile[0] == '\t') && ergebnis.Count > 0)
            {
                // Eine Fortsetzungszeile — genau ein führendes Leerzeichen ist der vCard-
                // Umbruch; weitere gehören zum Wert.
                ergebnis[ergebnis.Count - 1] += zeile.Substring(1);
                continue;
            }
            // Whitespace-only lines that are not continuations are dropped.
            if (zeile.Trim().Length == 0)
                continue;
            ergebnis.Add(zeile);
        }
        // The lines are joined with Environment.NewLine, which Karten and the GEO and URL readers
        // split on.
        return string.Join(Environment.NewLine, ergebnis);
    }

    /// <summary>Baut einen PoiImportItem aus einem geparsten vCard-Objekt; null, wenn die
    /// Karte weder eine Adresse noch eine Koordinate mitbringt.</summary>
    public static PoiImportItem VonVCard(vCard karte, (double Latitude, double Longitude)? koordinate = null, string webseite = null)
    {
        // A null card gives null.
        if (karte == null)
            return null;

        // Coordinates start as NaN and change only if a GEO value is found; Name and Description
        // both start from the formatted name.
        var poi = new PoiImportItem
        {
            Guid = Guid.NewGuid().ToString(),
            Latitude = double.NaN,
            Longitude = double.NaN,
            Source = SourceVCard,
            Name = karte.FormattedName,
            Description = karte.FormattedName
        };

        // The title comes from Title or, failing that, from a custom field, and is appended to the
        // description: "Bakery" and "Owner" become "Bakery, Owner". Afterwards every ';' is
        // removed from the description.
        string titel = karte.Title;
        if (string.IsNullOrEmpty(titel))
            titel = TitelAusEigenfeldern(karte.CustomFields);
        if (!string.IsNullOrEmpty(titel))
            poi.Description = string.IsNullOrEmpty(poi.Description) ? titel : poi.Description + ", " + titel;
        if (!string.IsNullOrEmpty(poi.Description))
            poi.Description = poi.Description.Replace(";", string.Empty);

        poi.Comment = karte.Note;
        poi.Phone = TelefonnummernCsv(karte.PhoneNumbers);
        // The URL read from the raw text wins over the library's Url; custom fields whose name
        // contains "URL" are the next fallback.
        poi.WebSite = string.IsNullOrWhiteSpace(webseite) ? karte.Url : webseite;
        if (string.IsNullOrEmpty(poi.WebSite))
        {
            var urls = UrlsAusEigenfeldern(karte.CustomFields);
            if (urls.Count > 0)
                poi.WebSite = urls[0];
        }

        // Ohne Webseite wird die E-Mail-Adresse zur Webseite, sonst zum Kommentar, falls leer.
        if (string.IsNullOrEmpty(poi.WebSite))
            poi.WebSite = EMailAdresse(karte.CustomFields);
        else if (string.IsNullOrEmpty(poi.Comment))
            poi.Comment = EMailAdresse(karte.CustomFields);

        // Custom ADR fields are consulted only when AdressenCsv returns null.
        poi.Address = AdressenCsv(karte.Addresses);
        if (poi.Address == null)
        {
            var adressen = AdressenAusEigenfeldern(karte.CustomFields);
            if (adressen.Count == 1)
                poi.Address = adressen[0];
            else if (adressen.Count > 1)
                poi.Address = string.Join(", ", adressen.Select(a => a + " | "));
        }

        // Die GEO-Angabe aus dem Rohtext hat Vorrang vor der der Bibliothek.
        if (koordinate.HasValue)
        {
            poi.Latitude = koordinate.Value.Latitude;
            poi.Longitude = koordinate.Value.Longitude;
        }
        else if (karte.Geo.HasValue)
        {
            poi.Latitude = karte.Geo.Value.Latitude;
            poi.Longitude = karte.Geo.Value.Longitude;
        }

        // A card with neither a coordinate nor a non-blank address is rejected here.
        if (!poi.HasLocation && string.IsNullOrWhiteSpace(poi.Address))
            return null;
        return poi;
    }

    /// <summary>Liest eine Outlook-Nachricht (.msg) und liefert einen Kontakt daraus; null,
    /// wenn sie keinen Kontakt enthält.</summary>
    /// <exception cref="FileNotFoundException">Die Datei existiert nicht.</exception>
    public static PoiImportItem ReadMsgFile(string dateiname)
    {
        if (!File.Exists(dateiname))
            throw new FileNotFoundException(dateiname);
        // The message is disposed on leaving the using block, including on the early null return.
        using (var nachricht = new MsgReader.Outlook.Storage.Message(dateiname, FileAccess.Read))
        {
            MsgReader.Outlook.Storage.Contact kontakt = nachricht.Contact;
            // A message that holds no contact gives null rather than an exception.
            if (kontakt == null)
                return null;
            PoiImportItem poi = VonOutlookKontakt(kontakt);
            if (poi != null)
                poi.SourceFile = dateiname;
            return poi;
        }
    }

    /// <summary>
    /// No coordinate is read for Outlook contacts, so whether an item is returned depends only on
    /// having an address.
    /// </summary>
    public static PoiImportItem VonOutlookKontakt(MsgReader.Outlook.Storage.Contact kontakt)
    {
        if (kontakt == null)
            return null;

        var poi = new PoiImportItem
        {
            Guid = Guid.NewGuid().ToString(),
            Latitude = double.NaN,
            Longitude = double.NaN,
            Source = SourceMsg,
            Name = kontakt.DisplayName,
            Description = kontakt.Company
        };

        // The first non-blank number among primary, mobile and business is taken, trimmed.
        poi.Phone = ErsteNichtLeere(kontakt.PrimaryTelephoneNumber, kontakt.CellularTelephoneNumber,
            kontakt.BusinessTelephoneNumber);

        // Abteilung und Funktion in einem Feld, als Kommentar.
        string funktion = (kontakt.Department + " " + kontakt.Function).Trim();
        // When both department and function are blank, the joined text is empty and the comment
        // becomes null.
        poi.Comment = string.IsNullOrEmpty(funktion) ? null : funktion;

        // Zuerst die E-Mail-Adressen, danach das HTML-Feld und die geschäftliche Webseite.
        poi.WebSite = ErsteNichtLeere(
            kontakt.Email1EmailAddress, kontakt.Email2EmailAddress, kontakt.Email3EmailAddress,
            kontakt.Html, kontakt.BusinessHomePage);

        // The business address is preferred, then home, then other.
        poi.Address = ErsteNichtLeere(
            Adresse(kontakt.BusinessAddressStreet, kontakt.BusinessAddressPostalCode,
                kontakt.BusinessAddressCity, kontakt.BusinessAddressState, kontakt.BusinessAddressCountry),
            Adresse(kontakt.HomeAddressStreet, kontakt.HomeAddressPostalCode,
                kontakt.HomeAddressCity, kontakt.HomeAddressState, kontakt.HomeAddressCountry),
            Adresse(kontakt.OtherAddressStreet, kontakt.OtherAddressPostalCode,
                kontakt.OtherAddressCity, kontakt.OtherAddressState, kontakt.OtherAddressCountry));

        // Without an address the contact is rejected, because its coordinates are still NaN.
        if (string.IsNullOrWhiteSpace(poi.Address))
            return null;
        return poi;
    }

    static string Adresse(string strasse, string plz, string ort, string region, string land)
    {
        // Blank parts are skipped and the rest are trimmed and joined with single spaces: "Main St
        // 1", "12345", null, "", "DE" gives "Main St 1 12345 DE". All-blank input gives null.
        string zeile = string.Join(" ", new[] { strasse, plz, ort, region, land }
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .Select(t => t.Trim())).Trim();
        return zeile.Length == 0 ? null : zeile;
    }

    /// <summary>
    /// Returns the first non-blank value, trimmed, or null when every value is blank or none is
    /// given.
    /// </summary>
    static string ErsteNichtLeere(params string[] werte) =>
        werte.FirstOrDefault(w => !string.IsNullOrWhiteSpace(w))?.Trim();

    static string TelefonnummernCsv(List<TelephoneNumber> nummern)
    {
        if (nummern == null || nummern.Count == 0)
            return null;
        // Value is preferred, and Number is used when Value is blank; blank entries are dropped
        // and several numbers are joined with ", ".
        List<string> werte = nummern
            .Select(n => string.IsNullOrWhiteSpace(n.Value) ? n.Number : n.Value)
            .Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
        if (werte.Count == 0)
            return null;
        return werte.Count == 1 ? werte[0] : string.Join(", ", werte);
    }

    static string AdressenCsv(List<Address> adressen)
    {
        if (adressen == null || adressen.Count == 0)
            return null;
        // Only the StreetAddress of each address is used.
        return adressen.Count == 1 ? adressen[0].StreetAddress
            : string.Join(", ", adressen.Select(a => a.StreetAddress));
    }

    /// <summary>
    /// Der Titel aus dem ersten Eigenfeld, dessen Name "TITLE" enthält; die durch ';'
    /// getrennten Teile werden mit ", " verbunden.
    /// </summary>
    static string TitelAusEigenfeldern(List<KeyValuePair<string, string>> eigenfelder)
    {
        if (eigenfelder == null)
            return null;
        foreach (var feld in eigenfelder)
        {
            // Contains is case-sensitive, so the key must hold "TITLE" in capitals. A value
            // "Head;Sales" becomes "Head, Sales".
            if (feld.Key == null || !feld.Key.Contains("TITLE"))
                continue;
            string[] teile = (feld.Value ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries);
            if (teile.Length != 0)
                return string.Join(", ", teile);
        }
        return null;
    }

    /// <summary>Die Adressen aus allen Eigenfeldern, deren Name "ADR" enthält; die durch ';'
    /// getrennten Teile werden mit ", " verbunden.</summary>
    static List<string> AdressenAusEigenfeldern(List<KeyValuePair<string, string>> eigenfelder)
    {
        var ergebnis = new List<string>();
        if (eigenfelder == null)
            return ergebnis;
        foreach (var feld in eigenfelder)
        {
            // Unlike the title lookup, every matching field contributes an entry.
            if (feld.Key == null || !feld.Key.Contains("ADR"))
                continue;
            string[] teile = (feld.Value ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries);
            if (teile.Length != 0)
                ergebnis.Add(string.Join(", ", teile));
        }
        return ergebnis;
    }

    static List<string> UrlsAusEigenfeldern(List<KeyValuePair<string, string>> eigenfelder)
    {
        var ergebnis = new List<string>();
        if (eigenfelder == null)
            return ergebnis;
        foreach (var feld in eigenfelder)
        {
            if (feld.Key == null || !feld.Key.Contains("URL"))
                continue;
            string[] teile = (feld.Value ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries);
            if (teile.Length == 0)
                continue;
            string url = string.Join(", ", teile);
            if (url.StartsWith("http//", StringComparison.InvariantCultureIgnoreCase))
            {
                if (IstEMailAdresse(url.Replace("http//", string.Empty)))
                    continue; // E-Mail-Adresse, keine Webadresse
                url = url.Replace("http//", "http://");
            }
            else if (url.StartsWith("https//", StringComparison.InvariantCultureIgnoreCase))
            {
                if (IstEMailAdresse(url.Replace("https//", string.Empty)))
                    continue;
                url = url.Replace("https//", "https://");
            }
            ergebnis.Add(url);
        }
        return ergebnis;
    }

    static string EMailAdresse(List<KeyValuePair<string, string>> eigenfelder)
    {
        if (eigenfelder == null)
            return null;
        var emails = new List<string>();
        foreach (var feld in eigenfelder)
        {
            // Reads the same "URL" custom fields as UrlsAusEigenfeldern but keeps only values that
            // are e-mail addresses once the "http//" or "https//" prefix is removed.
            if (feld.Key == null || !feld.Key.Contains("URL"))
                continue;
            string[] teile = (feld.Value ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries);
            if (teile.Length == 0)
                continue;
            string wert = string.Join(", ", teile);
            if (wert.StartsWith("http//", StringComparison.InvariantCultureIgnoreCase))
                wert = wert.Replace("http//", string.Empty);
            else if (wert.StartsWith("https//", StringComparison.InvariantCultureIgnoreCase))
                wert = wert.Replace("https//", string.Empty);
            if (IstEMailAdresse(wert))
                emails.Add(wert);
        }
        if (emails.Count == 0)
            return null;
        return string.Join(", ", emails.Select(a => a + " ")).Trim();
    }

    static bool IstEMailAdresse(string wert)
    {
        if (string.IsNullOrWhiteSpace(wert))
            return false;
        try
        {
            return new System.Net.Mail.MailAddress(wert.Trim()).Address == wert.Trim();
        }
        catch
        {
            // Any text MailAddress cannot parse is treated as not an e-mail address.
            return false;
        }
    }
}
