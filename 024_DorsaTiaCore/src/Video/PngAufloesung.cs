namespace DorsaTia.Core.Video;

/// <summary>
/// Wie hoch PNG-Bilder skaliert werden (WPF-Faktor = 96 : dpi), rein aus den
/// Dateibytes — nichts hier ist WPF-spezifisch.
/// </summary>
public static class PngAufloesung
{
    /// <summary>Bezugs-DPI — Faktor 1.</summary>
    public const double BezugsDpi = 96;

    public const double Td8SymbolPx = 35;

    public const double Td8SymbolMitteUeberPunktPx = 20.5;

    /// <summary>
    /// dpi aus dem pHYs-Chunk (Einheit Meter), oder null (kein PNG, kein Chunk vor den
    /// Bilddaten, andere Einheit).
    /// </summary>
    public static double? LiesDpi(Stream s)
    {
        ArgumentNullException.ThrowIfNull(s);
        Span<byte> kopf = stackalloc byte[8];
        // Only the first four signature bytes are compared.
        if (s.Read(kopf) != 8 || kopf[0] != 0x89 || kopf[1] != (byte)'P' || kopf[2] != (byte)'N' || kopf[3] != (byte)'G')
            return null;
        Span<byte> chunk = stackalloc byte[8];
        while (s.Read(chunk) == 8)
        {
            // Chunk lengths are big-endian. A length with the top bit set reads as negative and
            // ends the search.
            int laenge = (chunk[0] << 24) | (chunk[1] << 16) | (chunk[2] << 8) | chunk[3];
            string art = System.Text.Encoding.ASCII.GetString(chunk.Slice(4, 4));
            if (laenge < 0) return null;
            if (art == "pHYs" && laenge >= 9)
            {
                var daten = new byte[9];
                if (s.Read(daten, 0, 9) != 9) return null;
                uint x = ((uint)daten[0] << 24) | ((uint)daten[1] << 16) | ((uint)daten[2] << 8) | daten[3];
                // Unit 1 means pixels per metre; multiplying by 0.0254 gives dpi. For example,
                // 3780 px/m gives about 96 dpi.
                return daten[8] == 1 && x > 0 ? x * 0.0254 : null;
            }
            // Vor den Bilddaten muss ein pHYs-Chunk stehen — alles danach zu lesen lohnt nicht
            if (art == "IDAT" || art == "IEND") return null;
            // Skips the chunk data plus its 4-byte CRC. This needs a seekable stream.
            s.Seek(laenge + 4, SeekOrigin.Current);
        }
        return null;
    }

    /// <summary>
    /// Breite in Pixel aus dem IHDR-Kopf. Nur Datei-Bytes, kein Dekoder. Null bei fehlender
    /// oder unbrauchbarer Datei.
    /// </summary>
    public static int? LiesBreite(string? pfad)
    {
        try
        {
            if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad)) return null;
            using var s = File.OpenRead(pfad);
            var kopf = new byte[24];
            // Bytes 12–13 are the start of the IHDR chunk type. The width follows in bytes 16–19,
            // big-endian.
            if (s.Read(kopf, 0, 24) != 24 ||
                kopf[0] != 0x89 || kopf[12] != (byte)'I' || kopf[13] != (byte)'H')
                return null;
            int b = (kopf[16] << 24) | (kopf[17] << 16) | (kopf[18] << 8) | kopf[19];
            return b > 0 ? b : null;
        }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
    }

    /// <summary>
    /// WPFs Skalierungsfaktor einer Datei. Ohne Metadaten oder ohne lesbare Datei unverändert (Faktor 1).
    /// </summary>
    public static double WpfFaktor(string? pfad)
    {
        try
        {
            if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad)) return 1;
            using var s = File.OpenRead(pfad);
            // Example: 144 dpi gives a factor of 96 / 144 ≈ 0.667, and no pHYs chunk gives 1.
            return WpfFaktor(LiesDpi(s));
        }
        catch (IOException) { return 1; }
        catch (UnauthorizedAccessException) { return 1; }
    }

    /// <summary>
    /// 96 / dpi für plausible Werte (24–2400 dpi), sonst 1.
    /// </summary>
    public static double WpfFaktor(double? dpi)
        => dpi is { } d && d is >= 24 and <= 2400 ? BezugsDpi / d : 1.0;
}
