namespace DorsaTia.Core.Teilen;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Die E-Mail, die beim Teilen aufgeht.
/// <para>
/// Sie kommt als <b>EML</b>: eine <c>multipart/mixed</c>-Nachricht mit dem HTML-Text als erstem
/// Teil und den Anhaengen danach, alles base64-kodiert.
/// </para>
/// </summary>
public static class EmlNachricht
{
    /// <summary>Der HTML-Text der E-Mail.</summary>
    public const string HtmlText =
        "I would like to share this GPX track with you.<br/><br/>" +
        "Please visit: <a href=\"https://www.trail-portal.example\">www.trail-portal.example<a/>";

    /// <summary>
    /// Derselbe Text als Klartext.
    /// </summary>
    public const string KlarText =
        "I would like to share this GPX track with you.\r\n\r\n"
        + "Please visit: https://www.trail-portal.example";

    /// <summary>Absender, der in der Nachricht steht.</summary>
    public const string Absender = "your@email.com";

    /// <summary>Der Betreff zu einem Track.</summary>
    public static string Betreff(string trackName) => "GPX-Track: " + trackName;

    /// <summary>
    /// Baut die EML als Text.
    /// </summary>
    /// <param name="betreff">Betreff der E-Mail</param>
    /// <param name="htmlText">HTML-Text der E-Mail</param>
    /// <param name="anhaenge">Anhaenge der E-Mail, in ihrer Reihenfolge</param>
    /// <param name="grenze">Grenze zwischen den Teilen; ohne Angabe wird eine erzeugt.</param>
    /// <returns>Ungesendete E-Mail als Text, fertig zum Schreiben in eine .eml-Datei</returns>
    public static string Baue(string betreff, string htmlText, IReadOnlyList<EmlAnhang> anhaenge, string grenze = null)
    {
        // A fresh boundary per message, so it cannot clash with base64 body lines, which never
        // contain "----=_".
        grenze ??= "----=_DorsaTia_" + Guid.NewGuid().ToString("N");
        var sb = new StringBuilder();
        // MIME lines end in CRLF, so every header and body line is written through this helper.
        void Zeile(string s) => sb.Append(s).Append("\r\n");

        // Mail clients honouring X-Unsent open the file as an editable draft instead of a received
        // message.
        Zeile("X-Unsent: 1"); // als ungesendeter Entwurf oeffnen
        Zeile("MIME-Version: 1.0");
        Zeile("From: " + Absender);
        // A subject with non-ASCII characters or quotes becomes an RFC 2047 encoded word.
        Zeile("Subject: " + KopfWort(betreff));
        Zeile("Content-Type: multipart/mixed; boundary=\"" + grenze + "\"");
        // The blank line ends the headers; the first boundary must follow it.
        Zeile("");

        // The first part is the text of the e-mail
        Zeile("--" + grenze);
        // The HTML body is base64, so any UTF-8 text passes unchanged through 7-bit transport.
        Zeile("Content-Type: text/html; charset=utf-8");
        Zeile("Content-Transfer-Encoding: base64");
        Zeile("");
        Base64Zeilen(sb, Encoding.UTF8.GetBytes(htmlText));

        // The next parts are the attachments on the GPX track
        foreach (var a in anhaenge)
        {
            // The same encoded name is used for both name= and filename=, so quotes inside cannot
            // break the quoted header value.
            var kopfWort = KopfWort(a.Dateiname);
            Zeile("--" + grenze);
            Zeile($"Content-Type: {a.MimeTyp}; name=\"{kopfWort}\"");
            Zeile("Content-Transfer-Encoding: base64");
            Zeile("Content-Disposition: attachment; filename=\"" + kopfWort + "\"");
            Zeile("");
            // Empty content writes no body lines; the part is then empty but still valid.
            Base64Zeilen(sb, a.Inhalt);
        }

        // Closing end of the message
        Zeile("--" + grenze + "--");

        return sb.ToString();
    }

    /// <summary>Mime-Typ einer Datei nach ihrer Endung; unbekannt kommt als beliebiger Anhang.</summary>
    public static string MimeTypFuer(string dateiname)
        => Path.GetExtension(dateiname).ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gpx" => "application/gpx+xml",
            _ => "application/octet-stream"
        };

    /// <summary>
    /// Ein Wort im Kopf: druckbares ASCII ohne Anfuehrungszeichen bleibt, alles andere wird
    /// nach RFC 2047 kodiert.
    /// </summary>
    /// <param name="text">Text fuer den Kopf</param>
    /// <returns>Der Text unveraendert oder als kodiertes Wort.</returns>
    public static string KopfWort(string text)
    {
        // Throws on null. Quotes are excluded because the result is also placed inside quoted
        // parameters.
        if (text.All(c => c >= ' ' && c < 127 && c != '"'))
            return text;

        // The whole text becomes one encoded word with no line folding, so very long names give
        // long header lines.
        var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        return "=?utf-8?B?" + base64 + "?=";
    }

    /// <summary>Schreibt die Daten base64-kodiert in Zeilen zu hoechstens 76 Zeichen.</summary>
    static void Base64Zeilen(StringBuilder sb, byte[] daten)
    {
        // 76 characters per line is the MIME limit for base64 bodies; e.g. 100 bytes give 136
        // characters, split into 76 and 60.
        var b64 = Convert.ToBase64String(daten);
        for (var i = 0; i < b64.Length; i += 76)
            sb.Append(b64, i, Math.Min(76, b64.Length - i)).Append("\r\n");
    }
}

/// <summary>Ein Anhang der EML.</summary>
/// <param name="Dateiname">Name des Anhangs.</param>
/// <param name="Inhalt">Inhalt in Bytes.</param>
/// <param name="MimeTyp">Mime-Typ des Anhangs.</param>
public sealed record EmlAnhang(string Dateiname, byte[] Inhalt, string MimeTyp);
