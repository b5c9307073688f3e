using System;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Threading;

using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Common.Downloads;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Valhalla;

namespace DorsaTia.App.Services;

/// <summary>
/// Meldet einem geöffneten Fenster, dass der <b>andere</b> Programmteil eine Karte aus der
/// gemeinsamen Offline-Karten-Ablage gerade benutzt – statt stillschweigend zu warten.
/// <b>Nachrichtenbasiert</b>: die Bibliothek ruft diese Melder, sie wartet nicht.
///
/// Zwei Zustände, beide ohne Folgen für den Benutzer außer der Meldung:
/// – ein anderes Programm lädt gerade dieselbe Karte und hält die Ablage-Sperre;
/// – eine Kartensatz-Datei ist <b>in Benutzung</b> – die Aktion wird übersprungen,
///   die Datei nie berührt.
///
/// Je Meldungstext höchstens alle <see cref="EntprellSekunden"/> Sekunden eine Meldung.
/// </summary>
public static class SharedOfflineNotices
{
    /// <summary>
    /// Guards _lastText and _lastUtc together, so the compare-and-set in Show is atomic across
    /// threads raising notices at once.
    /// </summary>
    private static readonly object Gate = new();
    private static string? _lastText;
    private static DateTime _lastUtc;
    private const int EntprellSekunden = 10;

    /// <summary>Verbindet die zwei Melder der Bibliothek mit dem Eigentümer-Fenster.</summary>
    public static void Attach(Func<Window?> owner)
    {
        // The library invokes these delegates from its own threads; Show never blocks them, it
        // only posts to the UI thread.
        OfflineSharingEvents.DownloadBlockedByOtherApp = (regionId, app) =>
            Show(owner, string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Loc.Instance["SharedOffline_InUse"], NameOf(regionId), app));

        // A second Attach replaces both handlers rather than adding to them, since these are plain
        // assignments.
        OfflineSharingEvents.FileInUse = regionId =>
            Show(owner, string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Loc.Instance["SharedOffline_FileInUse"], NameOf(regionId)));
    }

    /// <summary>Anzeigename zur Kennung – über den Karten- bzw. den Routing-Katalog.</summary>
    private static string NameOf(string regionId)
    {
        // Any failure resolving the name falls back to the raw id, so a notice is still shown.
        try
        {
            // The map catalog is searched first; an id found in both catalogs takes its name from
            // the map entry.
            var mapCatalog = App.Services?.GetService(typeof(DisplayMapCatalog)) as DisplayMapCatalog;
            var map = mapCatalog?.Catalog.FirstOrDefault(r => r.Id == regionId);
            if (map != null) return OfflineRegionName.Resolve(map.Names, map.Name);

            var routingCatalog = App.Services?.GetService(typeof(ValhallaTileCatalog)) as ValhallaTileCatalog;
            var routing = routingCatalog?.Catalog.FirstOrDefault(x => x.Id == regionId);
            if (routing != null) return OfflineRegionName.Resolve(routing.Names, routing.Name);
        }
        catch { /* Kennung bleibt als Platzhalter */ }
        return regionId;
    }

    /// <summary>Eine Meldung anzeigen – entprellt auf den Meldungstext, im Ui-Thread.</summary>
    private static void Show(Func<Window?> owner, string text)
    {
        lock (Gate)
        {
            // Debounce is per exact text: the same region and app within 10 s is dropped, while a
            // different text always passes and resets the timer.
            if (text == _lastText && DateTime.UtcNow - _lastUtc < TimeSpan.FromSeconds(EntprellSekunden))
                return;
            _lastText = text;
            // The timestamp is taken when the message is accepted, not when the box closes, so a
            // box left open longer than 10 s does not hold back a repeat.
            _lastUtc = DateTime.UtcNow;
        }

        DebugLog.Write("[SharedOffline] " + text);

        // Post is fire-and-forget, so exceptions inside must be caught here or they would escape
        // on the UI thread.
        Dispatcher.UIThread.Post(async () =>
        {
            try
            {
                // Owner is resolved at display time, not at Attach, so the current window is used;
                // with no window the message only reaches the debug log.
                var win = owner();
                if (win != null)
                    await MessageBox.ShowAsync(win, text, Loc.Instance["SharedOffline_Title"],
                        MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                DebugLog.Write("[SharedOffline] Meldung nicht anzeigbar: " + ex.Message);
            }
        });
    }
}
