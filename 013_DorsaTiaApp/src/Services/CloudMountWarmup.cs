using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.App.Services;

/// <summary>
/// Hängt eingebundene Cloud-Laufwerke beim Start an und listet ihre obersten Ebenen vor.
/// </summary>
/// <remarks>
/// Nur unter Linux: dort liegen die Einbindungen unter <c>/run/user/&lt;uid&gt;/gvfs</c> und
/// werden über <c>gio</c> angehängt. Dazu kommen bekannte Cloud-Ordner im Heimverzeichnis.
/// </remarks>
public static class CloudMountWarmup
{
    /// <summary>Einstellungsfeld, das die Funktion an- oder abschaltet.</summary>
    public const string SettingKey = "WarmUpCloudFoldersOnStart";

    /// <summary>Wie viele Ebenen beim Vorwärmen gelesen werden.</summary>
    private const int MaxTiefe = 2;

    /// <summary>Obergrenze der vorgelesenen Verzeichnisse.</summary>
    private const int MaxVerzeichnisse = 400;

    /// <summary>Gesamtfrist des Vorwärmens — ohne sie hinge ein langsames Netz unbegrenzt.</summary>
    private static readonly TimeSpan Gesamtfrist = TimeSpan.FromSeconds(45);

    /// <summary>Frist für einen einzelnen <c>gio</c>-Aufruf.</summary>
    private static readonly TimeSpan Prozessfrist = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Startet das Vorwärmen. Kehrt sofort zurück; das Warten geschieht im Hintergrund.
    /// </summary>
    public static void Start(bool aktiviert = true)
    {
        // Off other platforms and when the setting is off, nothing starts and nothing is logged.
        if (!OperatingSystem.IsLinux() || !aktiviert)
            return;

        // Fire and forget: any exception is logged here and never reaches the caller.
        _ = Task.Run(async () =>
        {
            try
            {
                // One 45 s budget covers mounting and listing; each gio call links its own 15 s
                // limit to it.
                using var cts = new CancellationTokenSource(Gesamtfrist);
                await WarmUpAsync(cts.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[Cloud] Vorwärmen fehlgeschlagen: {ex.Message}");
            }
        });
    }

    private static async Task WarmUpAsync(CancellationToken ct)
    {
        // 1) Eingebundenes, aber nicht angehängtes Laufwerk anhängen: ohne das wäre der Wurzelordner
        //    leer.
        foreach (var adresse in await GioAdressenAsync(ct).ConfigureAwait(false))
        {
            // Cancellation is checked between gio calls, so an expired budget skips the remaining
            // mounts.
            if (ct.IsCancellationRequested)
                return;
            DebugLog.Write($"[Cloud] hänge ein: {adresse}");
            await ProzessAsync("gio", new[] { "mount", adresse }, ct).ConfigureAwait(false);
        }

        // 2) Danach sind die Wurzeln sichtbar.
        var wurzeln = new List<string>(Einhaengepunkte());
        // Mounting may fail silently, so the roots that really exist are collected afresh.
        if (wurzeln.Count == 0)
        {
            DebugLog.Write("[Cloud] kein Cloud-Ordner gefunden — nichts vorzuwärmen.");
            return;
        }

        // 3) Die obersten Ebenen lesen.
        foreach (var wurzel in wurzeln)
        {
            if (ct.IsCancellationRequested)
                return;
            var sw = Stopwatch.StartNew();
            // The count starts at 0 for each root, so the limit of 400 applies per root, not in
            // total.
            var anzahl = Auflisten(wurzel, MaxTiefe, ct);
            DebugLog.Write($"[Cloud] vorgewärmt: {wurzel} ({anzahl} Verzeichnisse, {sw.ElapsedMilliseconds} ms)");
        }
    }

    /// <summary>
    /// Die vorhandenen Wurzeln der eingebundenen Cloud-Laufwerke, ohne Doppelte:
    /// die <c>gvfs</c>-Einbindungen des eigenen Benutzers und bekannte Cloud-Ordner im
    /// Heimverzeichnis.
    /// </summary>
    public static IEnumerable<string> Einhaengepunkte()
    {
        // Ordinal comparison keeps paths that differ only in case, as Linux paths do.
        var gesehen = new HashSet<string>(StringComparer.Ordinal);

        foreach (var pfad in GvfsEinhaengepunkte().Concat(BekannteOrdner()))
        {
            // The same path from both sources is checked and returned only once.
            if (!gesehen.Add(pfad))
                continue;
            bool vorhanden;
            // An exception while checking a path counts as missing instead of ending the
            // enumeration.
            try { vorhanden = Directory.Exists(pfad); } catch { vorhanden = false; }
            if (vorhanden)
                yield return pfad;
        }
    }

    private static IEnumerable<string> GvfsEinhaengepunkte()
    {
        // Die eigene Benutzernummer, nicht die Annahme 1000.
        var gvfs = $"/run/user/{Getuid()}/gvfs";
        string[] eintraege;
        // An unreadable gvfs folder ends this source with no entries; the known home folders are
        // still tried.
        try { eintraege = Directory.Exists(gvfs) ? Directory.GetDirectories(gvfs) : Array.Empty<string>(); }
        catch { yield break; }

        foreach (var eintrag in eintraege)
            if (IstCloudName(Path.GetFileName(eintrag)))
                yield return eintrag;
    }

    private static IEnumerable<string> BekannteOrdner()
    {
        // Übliche Namen von Cloud-Ordnern im Heimverzeichnis
        // (`Directory.Exists` in Einhaengepunkte filtert unvorhandene).
        var heim = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (string.IsNullOrEmpty(heim))
            yield break;

        // Case variants are listed separately because Linux paths are case-sensitive.
        foreach (var name in new[] { "OneDrive", "onedrive", "OneDrive - Persönlich", "GoogleDrive", "Google Drive", "gdrive", "Insync" })
            yield return Path.Combine(heim, name);
    }

    /// <summary>
    /// Ob ein Name oder eine Adresse auf Google Drive oder OneDrive verweist.
    /// </summary>
    public static bool IstCloudName(string? name) =>
        name is not null
        && (name.Contains("google-drive", StringComparison.OrdinalIgnoreCase)
            || name.Contains("onedrive", StringComparison.OrdinalIgnoreCase)
            || name.Contains("msgraph", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Die Aktivierungsadressen der Cloud-Einbindungen laut <c>gio mount -li</c>.
    /// </summary>
    private static async Task<IReadOnlyList<string>> GioAdressenAsync(CancellationToken ct)
    {
        // Null means gio is missing, failed or timed out; then nothing is mounted, but existing
        // roots are still listed.
        var ausgabe = await ProzessAsync("gio", new[] { "mount", "-li" }, ct).ConfigureAwait(false);
        return ausgabe is null ? Array.Empty<string>() : ParseGioListe(ausgabe);
    }

    /// <summary>
    /// Aus der Ausgabe von <c>gio mount -li</c> die Adressen hinter <c>activation_root=</c>,
    /// die auf einen Cloud-Dienst verweisen — ohne Doppelte.
    /// </summary>
    public static IReadOnlyList<string> ParseGioListe(string ausgabe)
    {
        var treffer = new List<string>();
        // Splitting on \n with Trim also removes a trailing \r and leading indentation.
        foreach (var zeile in ausgabe.Split('\n'))
        {
            var teil = zeile.Trim();
            var idx = teil.IndexOf("activation_root=", StringComparison.Ordinal);
            if (idx < 0)
                continue;
            var adresse = teil[(idx + "activation_root=".Length)..].Trim();
            // Addresses that are empty or not cloud addresses are dropped, and duplicates keep
            // their first position.
            if (adresse.Length > 0 && IstCloudName(adresse) && !treffer.Contains(adresse))
                treffer.Add(adresse);
        }
        return treffer;
    }

    private static async Task<string?> ProzessAsync(string datei, string[] argumente, CancellationToken ct)
    {
        try
        {
            var psi = new ProcessStartInfo(datei)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            foreach (var a in argumente)
                psi.ArgumentList.Add(a);

            using var prozess = Process.Start(psi);
            if (prozess is null)
                return null;

            using var frist = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // This limit applies to one call; the outer token can end it earlier.
            frist.CancelAfter(Prozessfrist);

            // Ausgabe lesen, bevor das Warten beginnt, sonst blockiert ein voller Puffer das Ende.
            var lesen = prozess.StandardOutput.ReadToEndAsync();
            try
            {
                await prozess.WaitForExitAsync(frist.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // The whole process tree is killed on timeout so helpers do not outlive the call;
                // a timeout gives null.
                try { prozess.Kill(entireProcessTree: true); } catch { }
                return null;
            }
            return await lesen.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Cloud] {datei} nicht ausführbar: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Liest Dateien und Unterverzeichnisse eines Ordners und steigt rekursiv bis zur
    /// angegebenen Tiefe ab. Gibt die Zahl der gelesenen Verzeichnisse zurück, höchstens
    /// <see cref="MaxVerzeichnisse"/>.
    /// </summary>
    private static int Auflisten(string pfad, int tiefe, CancellationToken ct, int gezaehlt = 0)
    {
        // Tiefe, Abbruch und Zählung vor dem Lesen prüfen.
        if (tiefe <= 0 || ct.IsCancellationRequested || gezaehlt >= MaxVerzeichnisse)
            return gezaehlt;

        string[] verzeichnisse;
        try
        {
            // Dateien mitlesen, damit auch sie vorgeholt werden.
            _ = Directory.GetFiles(pfad);
            verzeichnisse = Directory.GetDirectories(pfad);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Cloud] {pfad} nicht lesbar: {ex.Message}");
            return gezaehlt;
        }

        // A folder is counted only after it was read; an unreadable one does not count.
        gezaehlt++;

        foreach (var v in verzeichnisse)
        {
            if (gezaehlt >= MaxVerzeichnisse)
                break;
            // At depth 2 the root and its direct subfolders are read; the children of those return
            // at depth 0 without reading.
            gezaehlt = Auflisten(v, tiefe - 1, ct, gezaehlt);
        }
        return gezaehlt;
    }

    [DllImport("libc", EntryPoint = "getuid")]
    private static extern uint getuid();

    private static uint Getuid()
    {
        // The fallback of 1000 is used only when the libc call fails.
        try { return getuid(); } catch { return 1000; }
    }
}
