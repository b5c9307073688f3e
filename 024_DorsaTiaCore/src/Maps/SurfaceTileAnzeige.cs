/*
 * Shows the stored surface tiles that fall inside the map's visible area. ShowTilesAsync acts as a
 * toggle: a call while a run is active only cancels it; otherwise it removes drawn tiles, splits
 * the visible area into 0.5° cells, keeps the cells whose file exists in the store, reads each
 * file's hull and hands the tiles to the map in blocks of ten. A CancellationTokenSource shared
 * with Cancel and ClearAsync stops a run between tiles, and each flag change raises
 * ZustandGeaendert.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DorsaTia.Core.Maps;

/// <summary>
/// Zeigt alle vorhandenen Kachel-JSONs im sichtbaren Ausschnitt der Karte.
///
/// Die Darstellung ist darstellungs-lokal:
/// - Kartenansicht (Blockgröße, Scrollen)
/// - Sichtbarer Ausschnitt auf der Karte
/// </summary>
public sealed class SurfaceTileAnzeige
{
    /// <summary>Kacheln pro Draw-Task.</summary>
    public const int BlockGroesse = 10;

    private readonly ISurfaceTileKarte _karte;
    private readonly ISurfaceTileAblage _ablage;

    /// <summary>
    /// Null until the first run, so Cancel before that does nothing; each new run disposes the
    /// previous source.
    /// </summary>
    private CancellationTokenSource? _abbruch;

    public bool IsShown { get; private set; }

    public bool IsRunning { get; private set; }

    /// <summary>
    /// Set by Cancel and cleared only when the next run starts, so it stays true after a cancelled
    /// run ends.
    /// </summary>
    public bool IsCancelled { get; private set; }

    /// <summary>Wird nach UI-sichtbaren Zustandsänderungen ausgelöst.</summary>
    public event Action? ZustandGeaendert;

    /// <summary>Es liegen noch keine Cache-Kacheldaten vor (Hinweis ans UI).</summary>
    public event Action? KeineDatenVorhanden;

    public SurfaceTileAnzeige(ISurfaceTileKarte karte, ISurfaceTileAblage ablage)
    {
        _karte = karte ?? throw new ArgumentNullException(nameof(karte));
        _ablage = ablage ?? throw new ArgumentNullException(nameof(ablage));
    }

    /// <summary>Toggle „Anzeigen“: sichtbare Kacheln zeigen oder abbrechen.</summary>
    public async Task ShowTilesAsync()
    {
        if (IsRunning)
        {
            Cancel();
            return;
        }

        try
        {
            InitCancellation();
            _karte.NurKachelnEntfernen();
            IsRunning = true;
            Melde();

            var ausschnittNull = _karte.SichtbarerAusschnitt();
            // Without a visible area the run ends here; the finally block still clears IsRunning.
            if (ausschnittNull is not { } ausschnitt)
                return;

            var gitterAlle = SurfaceTileGrid.SplitBoundingBox(
                ausschnitt.minLat,
                ausschnitt.minLon,
                ausschnitt.maxLat,
                ausschnitt.maxLon,
                SurfaceResolverLogik.DefaultTileSize).ToList();

            var vorhandene = _ablage.VorhandeneDateien();

            // The hint fires only when the store holds no files at all; when files exist but none
            // lie in view, the run ends silently below.
            if (vorhandene.Count == 0)
            {
                KeineDatenVorhanden?.Invoke();
                return;
            }

            // Store paths and PfadZu results are compared as whole strings, ignoring case, so both
            // must be built in the same form.
            var vorhandenMenge = new HashSet<string>(vorhandene, StringComparer.OrdinalIgnoreCase);
            var kachelDateien = new List<(string schluessel, string pfad)>();

            foreach (var grenzen in gitterAlle)
            {
                var key = SurfaceTileGrid.TileKey(grenzen.MinLat, grenzen.MinLon,
                    SurfaceResolverLogik.DefaultTileSize);
                var pfad = _ablage.PfadZu(key);

                if (vorhandenMenge.Contains(pfad))
                    kachelDateien.Add((key, pfad));
            }

            if (kachelDateien.Count == 0)
                return;

            await _karte.EbenenSicherstellenAsync();

            var abbruchMarke = _abbruch!.Token;
            var puffer = new List<SurfaceTile>(BlockGroesse);

            foreach (var (key, pfad) in kachelDateien)
            {
                // Cancellation is checked once per tile, so a cancel takes effect before the next
                // file is read.
                if (abbruchMarke.IsCancellationRequested)
                    break;

                var huellNull = _ablage.HuelleLesen(pfad);
                if (huellNull is not { } huell)
                    continue;

                puffer.Add(new SurfaceTile(key + ".json", huell));

                // IsShown turns true as soon as a tile is buffered, before it is drawn, and the
                // state event fires once per tile.
                IsShown = true;
                Melde();

                if (puffer.Count >= BlockGroesse)
                {
                    await _karte.BlockZeichnenAsync(puffer, abbruchMarke);
                    // A fresh list is created instead of clearing, so the list already handed to
                    // the map stays unchanged.
                    puffer = new List<SurfaceTile>(BlockGroesse);
                }
            }

            if (puffer.Count > 0)
                await _karte.BlockZeichnenAsync(puffer, _abbruch!.Token);
        }
        catch (OperationCanceledException)
        {
            // Benutzer-Abbruch
        }
        catch (Exception ex)
        {
            // Other errors are only traced, not rethrown, so the caller's await does not throw for
            // them.
            Trace.WriteLine($"SurfaceTileAnzeige.ShowTilesAsync fehlgeschlagen: {ex}", "Error");
        }
        finally
        {
            IsRunning = false;
            Melde();
        }
    }

    /// <summary>Laufenden Rendervorgang abbrechen.</summary>
    public void Cancel()
    {
        if (_abbruch == null)
            return;

        _abbruch.Cancel();
        IsCancelled = true;
        Melde();
    }

    /// <summary>Alle Kacheln aus der Ansicht entfernen.</summary>
    public async Task ClearAsync()
    {
        // Cancel only requests the stop; the flags are reset here at once, not after the running
        // task has ended.
        Cancel();
        await _karte.AllesEntfernenAsync();
        IsShown = false;
        IsRunning = false;
        Melde();
    }

    private void InitCancellation()
    {
        _abbruch?.Dispose();
        _abbruch = new CancellationTokenSource();
        IsCancelled = false;
    }

    private void Melde()
    {
        ZustandGeaendert?.Invoke();
    }
}
