using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.App.Maps;
using DorsaTia.Core.Maps;
using SKColor = SkiaSharp.SKColor;

namespace DorsaTia.App.Services;

/// <summary>
/// Prüft die Street-View-Abdeckung an einer Position – die reine Arithmetik wohnt in
/// <c>StreetViewAbdeckung</c>/<c>StreetViewUmkreis</c>.
///
/// <para><b>Ablauf eines Tests.</b> Aus der Position die Abdeckungs-Kachel und den Versatz darin
/// ausmachen, deren Alpha-Kanal <see cref="_alphaVorrat">kurz vorhalten</see> und den Treffer per
/// <see cref="StreetViewAbdeckung.IstTreffer"/> ablesen. Keine Kachel ⇒ <c>false</c>.</para>
/// </summary>
public sealed class StreetViewCoverageHitTest
{
    /// <summary>
    /// Key is "z/x/y"; a null value is never stored, since failed reads return before insertion, so
    /// failures are refetched next time.
    /// </summary>
    private readonly Dictionary<string, byte[]?> _alphaVorrat =
        new(StringComparer.Ordinal);

    /// <summary>URL-Vorlage der Abdeckungs-Kacheln und der Kachelabruf – im Test austauschbar.</summary>
    private readonly Func<string> _vorlage;
    private readonly Func<string, CancellationToken, Task<byte[]?>> _kachelHolen;

    /// <summary>
    /// Shared across instances to reuse connections; 5 s caps the wait on each tile.
    /// </summary>
    private static readonly HttpClient TileHttpClient = new() { Timeout = TimeSpan.FromSeconds(5) };

    /// <summary>
    /// The "de" template is fixed here; the second constructor exists to substitute template and
    /// fetcher.
    /// </summary>
    public StreetViewCoverageHitTest()
        : this(() => StreetViewCoverageLayer.UrlVorlage("de"), StandardKachelAbruf)
    {
    }

    public StreetViewCoverageHitTest(
        Func<string> vorlage,
        Func<string, CancellationToken, Task<byte[]?>> kachelHolen)
    {
        _vorlage = vorlage;
        _kachelHolen = kachelHolen;
    }

    private static async Task<byte[]?> StandardKachelAbruf(string adresse, CancellationToken abbruch) =>
        await TileHttpClient.GetByteArrayAsync(adresse, abbruch).ConfigureAwait(false);

    /// <summary>Leert den Vorrat der Alpha-Kanäle.</summary>
    public void VorratLeeren()
    {
        lock (_alphaVorrat) _alphaVorrat.Clear();
    }

    /// <summary>Anzahl der vorgehaltenen Alpha-Kanäle.</summary>
    public int VorratGroesse
    {
        get
        {
            lock (_alphaVorrat) return _alphaVorrat.Count;
        }
    }

    /// <summary>
    /// Abdeckung an der Position bei Kartenansicht <paramref name="kartenZoom"/>? <c>true</c> ⇒
    /// Straßenansicht vorhanden; <c>false</c> ⇒ keine Abdeckung, Zoomstufe ohne Kacheln oder
    /// Kachel nicht abrufbar.
    /// </summary>
    public async Task<bool> HitTestAsync(
        double breite,
        double laenge,
        double kartenZoom,
        CancellationToken abbruch = default)
    {
        try
        {
            var z = StreetViewAbdeckung.PruefZoomStufe(kartenZoom);
            if (!StreetViewAbdeckung.ZoomStufeLiefertKacheln(z)) return false;

            var (x, y, versatzX, versatzY) = StreetViewAbdeckung.KachelUndVersatz(breite, laenge, z);
            // A missing tile gives a null channel, which IstTreffer must treat as no hit.
            return StreetViewAbdeckung.IstTreffer(await AlphaKanalDerKachelAsync(z, x, y, abbruch).ConfigureAwait(false), versatzX, versatzY);
        }
        catch (Exception ex)
        {
            // All failures, including cancellation, collapse to false.
            Trace.WriteLine($"StreetViewCoverageHitTest.HitTestAsync fehlgeschlagen: {ex}", "Error");
            return false;
        }
    }

    /// <summary>
    /// Sucht im Umkreis von 1.000 m auf Zoomstufe 14 den nächsten Punkt mit Abdeckung.
    /// <c>null</c> ⇒ keiner gefunden, abgebrochen oder Fehler.
    /// </summary>
    public async Task<AbdeckungsTreffer?> NaechsterAbdeckungsPunktAsync(
        double breite,
        double laenge,
        CancellationToken abbruch = default)
    {
        try
        {
            // Zoom and radius are fixed, independent of the current map zoom.
            const int z = 14;
            const double schaufelHalbmesserMeter = 1000;

            var kacheln = StreetViewUmkreis.BenoetigteKacheln(
                breite, laenge, schaufelHalbmesserMeter, z);
            // All needed tiles are loaded first so the search below runs without I/O; a failed
            // tile maps to null.
            var geholt = new Dictionary<(int X, int Y), byte[]?>();
            foreach (var (kx, ky) in kacheln)
            {
                abbruch.ThrowIfCancellationRequested();
                geholt[(kx, ky)] = await AlphaKanalDerKachelAsync(
                    z, kx, ky, abbruch).ConfigureAwait(false);
            }

            // The search runs off the calling thread; the lookup only reads the finished
            // dictionary.
            return await Task.Run(() =>
                StreetViewUmkreis.NaechsterAbdeckungsPunkt(
                    breite, laenge,
                    (kx, ky) => geholt.TryGetValue((kx, ky), out var a) ? a : null,
                    schaufelHalbmesserMeter, z),
                abbruch).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"StreetViewCoverageHitTest.NaechsterAbdeckungsPunktAsync fehlgeschlagen: {ex}", "Error");
            return null;
        }
    }

    /// <summary>
    /// Alpha-Kanal der Kachel <paramref name="z"/>/<paramref name="x"/>/<paramref name="y"/>, je Pixel 0–255 (<c>null</c>
    /// ⇒ nicht abrufbar oder nicht lesbar). Gelesene Kacheln landen im Vorrat.
    /// </summary>
    private async Task<byte[]?> AlphaKanalDerKachelAsync(
        int z, int x, int y, CancellationToken abbruch)
    {
        var schluessel = $"{z}/{x}/{y}";
        lock (_alphaVorrat)
        {
            // The lock is released during download, so two concurrent calls for the same tile may
            // both fetch it; the later store simply overwrites.
            if (_alphaVorrat.TryGetValue(schluessel, out var vorhanden)) return vorhanden;
        }

        try
        {
            var adresse = StreetViewAbdeckung.KachelAdresse(_vorlage(), x, y, z);
            var png = await _kachelHolen(adresse, abbruch).ConfigureAwait(false);
            if (png is not { Length: > 0 }) return null;

            // Das Dekodieren läuft im Hintergrund, nicht auf dem UI-Thread.
            var alpha = await Task.Run(() => AlphaKanal(png), abbruch).ConfigureAwait(false);
            if (alpha == null) return null;

            lock (_alphaVorrat)
            {
                // Crude bound: at 32 entries the whole cache is dropped rather than evicting one.
                // A 512 tile costs 256 KiB, so at most about 8 MiB.
                if (_alphaVorrat.Count >= 32) _alphaVorrat.Clear();
                _alphaVorrat[schluessel] = alpha;
            }

            return alpha;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"StreetViewCoverageHitTest: Kachel {schluessel} nicht lesbar: {ex}", "Warning");
            return null;
        }
    }

    /// <summary>
    /// Alpha-Kanal einer quadratischen Kachel mit 256 oder 512 Pixeln Kantenlänge, zeilenweise
    /// je Pixel ein Byte; andere Größen ⇒ <c>null</c>.
    /// </summary>
    internal static byte[]? AlphaKanal(byte[] png)
    {
        SkiaSharp.SKBitmap bitmap;
        try
        {
            bitmap = SkiaSharp.SKBitmap.Decode(png)!;
        }
        catch (Exception ex)
        {
            Trace.WriteLine("StreetViewCoverageHitTest: Kachel nicht dekodierbar: " + ex.Message, "Warning");
            return null;
        }

        if (bitmap == null) return null;
        using (bitmap)
        {
            var kante = bitmap.Width;
            // Only square 256 or 512 tiles are accepted, matching the row-major offsets the hit
            // test expects.
            if (bitmap.Height != kante || kante is not (256 or 512)) return null;

            var alpha = new byte[kante * kante];

            // Schneller Pfad: bei kompakter 32-Bit-Belegung liegt Alpha in Byte 3 jedes Pixels.
            var kompakt = bitmap.RowBytes == kante * 4 && bitmap.ColorType is SkiaSharp.SKColorType.Bgra8888 or SkiaSharp.SKColorType.Rgba8888;
            // Byte 3 is alpha in both BGRA and RGBA, so one loop serves both; RowBytes equal to
            // width × 4 rules out row padding.
            if (kompakt && bitmap.Bytes is { } bytes && bytes.Length >= alpha.Length * 4)
            {
                for (var i = 0; i < alpha.Length; i++) alpha[i] = bytes[(i * 4) + 3];
                return alpha;
            }

            // Sonst über die Pixelfarben.
            var farben = bitmap.Pixels;
            // Slow path for other color types; Pixels yields colors in row-major order with alpha
            // converted.
            if (farben.Length < alpha.Length) return null;
            for (var i = 0; i < alpha.Length; i++) alpha[i] = farben[i].Alpha;
            return alpha;
        }
    }
}
