using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Avalonia.Threading;
using DorsaTia.App.Services.Database;
using DorsaTia.Core.Gpx;

namespace DorsaTia.App.ViewModels;

/// <summary>Die beiden Versionslisten (Routen und Tracks).</summary>
public enum VersionKind { Route, Track }

/// <summary>
/// Listet sämtliche im Programm erfassten Versionen von Routen und Tracks. Wer einzelne Punkte
/// verändert, die Route umdreht, umbenennt oder zurücksetzt, hinterlässt hier eine eingefrorene Fassung.
/// </summary>
/// <remarks>
/// Aufeinanderfolgende Bearbeitungen desselben Objekts werden über <see cref="EditDebounce"/>
/// zu einer Version zusammengefasst.
/// </remarks>
public sealed class VersionsManager
{
    /// <summary>
    /// Höchstzahl der Versionen je Liste. Darüber hinaus wird die älteste Fassung verworfen.
    /// </summary>
    public const int MaxVersions = 100;

    /// <summary>Die Wartezeit zum Zusammenfassen von Bearbeitungen — siehe <see cref="Record"/>.</summary>
    public static readonly TimeSpan EditDebounce = TimeSpan.FromMilliseconds(1000);

    /// <summary>Das globale Objekt der Liste; wird beim ersten Zugriff angelegt.</summary>
    public static VersionsManager Current => _current ??= new VersionsManager();
    private static VersionsManager? _current;

    /// <summary>
    /// Setzt das globale Objekt zurück, ohne Zeitgeber. Nur für die Tests.
    /// </summary>
    internal static void ResetForTests()
    {
        // Without a timer, queued edits only reach the list through FlushPendingEdit or a
        // following Record call.
        _current = new VersionsManager { _ohneZeitgeber = true };
    }

    /// <summary>Die Routenversionen.</summary>
    public ObservableCollection<VersionItemViewModel> RouteVersions { get; } = new();

    /// <summary>Die Track-Versionen.</summary>
    public ObservableCollection<VersionItemViewModel> TrackVersions { get; } = new();

    /// <summary>
    /// Abfrage, ob die Anlage der Versionen einer Art erwünscht ist.
    /// </summary>
    public Func<VersionKind, bool> IsEnabledFor { get; set; } = _ => true;

    private VersionsManager()
    {
    }

    /// <summary>Die Liste zu einer Art.</summary>
    public ObservableCollection<VersionItemViewModel> For(VersionKind kind) =>
        kind == VersionKind.Route ? RouteVersions : TrackVersions;

    /// <summary>
    /// Ob die Anlage der Versionen zu einer Art erwünscht ist.
    /// </summary>
    public bool IsEnabled(VersionKind kind) => IsEnabledFor(kind);

    /// <summary>
    /// Meldet, dass sich die Einstellung zur Versionsanlage geändert hat.
    /// </summary>
    public event Action? EnabledChanged;

    /// <summary>Wird aufgerufen, wenn sich die Einstellung ändert.</summary>
    public static void NotifyEnabledChanged() => Current.EnabledChanged?.Invoke();

    /// <summary>
    /// Der Schlüssel, der alle Versionen eines Objekts verbindet: der gemerkte Eigentümer oder die GUID des Elements.
    /// </summary>
    public string OwnerKeyOf(RouteItemViewModel item) => item.VersionOwnerKey ?? item.GUID;

    /// <summary>
    /// Die Versionsnummer, auf der das Element gerade steht.
    /// </summary>
    public int CurrentVersionOf(RouteItemViewModel item) => item.VersionNumber;

    /// <summary>
    /// Die Art eines Elements — <c>null</c>, wenn es weder Route noch Track enthält.
    /// </summary>
    public static VersionKind? KindOf(RouteItemViewModel item)
    {
        if (item?.SourceRoute != null)
            return VersionKind.Route;
        if (item?.SourceTrack != null)
            return VersionKind.Track;
        return null;
    }

    /// <summary>
    /// Die Kennung der aktuellen Fassung eines Elements.
    /// </summary>
    public static string IdentifierOf(RouteItemViewModel item)
    {
        return GpxDatabaseService.BuildIdentifier(item);
    }

    /// <summary>
    /// Legt eine Version des Elements an. Bearbeitungen werden ohne <paramref name="force"/> verzögert
    /// zusammengefasst. Liefert die neue Version oder <c>null</c>, wenn keine angelegt wurde.
    /// </summary>
    public VersionItemViewModel? Record(RouteItemViewModel item, string action, bool force = false)
    {
        if (item == null)
            return null;
        var kind = KindOf(item);
        if (kind == null || !IsEnabled(kind.Value))
            return null;
        if (item.PointCount == 0)
            return null;

        // Edits are only queued and return null at once; the version appears later on flush, timer
        // tick or the next non-edit action.
        if (action == VersionsManager.Actions.Edit && !force)
        {
            QueueEdit(item);
            return null;
        }

        // A non-edit action on the same object drops the waiting edit, because its own version
        // already captures that state; a waiting edit of another object is saved first.
        if (_pendingEdit != null)
        {
            if (OwnerKeyOf(_pendingEdit) == OwnerKeyOf(item))
                DiscardPendingEdit();
            else
                FlushPendingEdit();
        }

        // Force is passed on, so a forced action skips the duplicate-identifier check in AddNow.
        return AddNow(item, kind.Value, action, force);
    }

    /// <summary>Legt die Version sofort an.</summary>
    private VersionItemViewModel? AddNow(RouteItemViewModel item, VersionKind kind,
        string action, bool force)
    {
        // Checked again because the setting may change while an edit waits for the timer.
        if (!IsEnabled(kind) || item.PointCount == 0)
            return null;

        var liste = For(kind);
        var identifier = IdentifierOf(item);
        // Without force, a state whose identifier already exists in the list, for any owner, is
        // not stored twice.
        if (!force && liste.Any(v => v.Identifier == identifier))
            return null;

        var owner = OwnerKeyOf(item);
        // Next number is the owner's highest plus one; with no earlier version this gives 1.
        // Example: versions 3 and 5 give 6.
        var hoechste = liste.Where(v => v.OwnerKey == owner)
            .Select(v => v.VersionNumber).DefaultIfEmpty(0).Max();
        var naechsteVersion = hoechste + 1;
        VersionItemViewModel version;
        switch (kind)
        {
            case VersionKind.Route:
            {
                // Points with source "calc", in any letter case, count as calculated; the rest
                // count as waypoints. Example: 12 points, 4 of them calc, gives 8 and 4.
                var berechnet = item.SourceRoute!.RoutePoints
                    .Count(p => string.Equals(p.Source, "calc",
                        StringComparison.OrdinalIgnoreCase));
                var manuell = item.SourceRoute.RoutePoints.Count - berechnet;
                version = new VersionItemViewModel(kind, owner, identifier,
                    KopieDerRoute(item.SourceRoute), null,
                    item.Name, action, manuell, berechnet, naechsteVersion, item.ColorHex,
                    item.SourceFileName, item.GpxCreator);
                break;
            }
            default:
                // Tracks have no calculated points, so the count is always 0 and all points go to
                // Points.
                version = new VersionItemViewModel(kind, owner, identifier,
                    null, KopieDesTracks(item.SourceTrack!),
                    item.Name, action, item.PointCount, 0, naechsteVersion, item.ColorHex,
                    item.SourceFileName, item.GpxCreator, item.SourceFilePath);
                break;
        }

        // The live item moves to the new number, so PreviousOf then finds the version before this
        // one.
        item.VersionNumber = naechsteVersion;
        liste.Add(version);

        // Oldest entries leave first; the cap counts all owners together, so one busy object can
        // push out the versions of others.
        while (liste.Count > MaxVersions)
            liste.RemoveAt(0);

        return version;
    }

    // --- Zusammenfassen von Bearbeitungen -----------------------------------------------

    private bool _ohneZeitgeber;
    private RouteItemViewModel? _pendingEdit;
    private DispatcherTimer? _timer;

    private DispatcherTimer CreateTimer()
    {
        var timer = new DispatcherTimer { Interval = EditDebounce };
        timer.Tick += (_, _) =>
        {
            // Exceptions are caught inside the tick so a failed flush is only logged.
            try { FlushPendingEdit(); }
            catch (Exception exc)
            {
                Services.DebugLog.Write($"VersionsManager.Tick failed: {exc}");
            }
        };
        return timer;
    }

    /// <summary>
    /// Verwirft die wartende Bearbeitung, ohne eine Version anzulegen.
    /// </summary>
    private void DiscardPendingEdit()
    {
        _timer?.Stop();
        _pendingEdit = null;
    }

    /// <summary>
    /// Ob eine Bearbeitung auf die Anlage ihrer Version wartet.
    /// </summary>
    public bool HasPendingEdit => _pendingEdit != null;

    private void QueueEdit(RouteItemViewModel item)
    {
        // A new edit to the same object, or to another item with the same owner key, just replaces
        // the waiting one; another owner's edit is saved first.
        if (_pendingEdit != null && _pendingEdit != item
            && OwnerKeyOf(_pendingEdit) != OwnerKeyOf(item))
        {
            FlushPendingEdit();
        }

        _pendingEdit = item;
        if (_ohneZeitgeber)
            return;

        if (_timer == null)
            _timer = CreateTimer();

        // Stop then Start restarts the full interval, so the version is made one second after the
        // last edit in a series.
        _timer.Stop();
        _timer.Start();
    }

    /// <summary>
    /// Legt die Version der wartenden Bearbeitung sofort an.
    /// </summary>
    public VersionItemViewModel? FlushPendingEdit()
    {
        // The waiting item is taken and cleared before AddNow runs, so a failure there cannot
        // leave it queued for a second flush.
        _timer?.Stop();
        var item = _pendingEdit;
        _pendingEdit = null;
        if (item == null)
            return null;

        var kind = KindOf(item);
        return kind == null
            ? null
            : AddNow(item, kind.Value, VersionsManager.Actions.Edit, false);
    }

    /// <summary>Die Version vor der aktuellen Versionsnummer des Elements.</summary>
    public VersionItemViewModel? PreviousOf(RouteItemViewModel item)
    {
        var kind = KindOf(item);
        if (kind == null)
            return null;

        var owner = OwnerKeyOf(item);
        var current = CurrentVersionOf(item);
        // Sorted by number and stepping by comparison, so gaps from removed or capped versions are
        // skipped.
        return For(kind.Value).Where(v => v.OwnerKey == owner)
            .OrderBy(v => v.VersionNumber)
            .LastOrDefault(v => v.VersionNumber < current);
    }

    /// <summary>
    /// Die Version nach der aktuellen Versionsnummer des Elements.
    /// </summary>
    public VersionItemViewModel? NextOf(RouteItemViewModel item)
    {
        var kind = KindOf(item);
        if (kind == null)
            return null;

        var owner = OwnerKeyOf(item);
        var current = CurrentVersionOf(item);
        // Returns null when the item already stands on its owner's highest number.
        return For(kind.Value).Where(v => v.OwnerKey == owner)
            .OrderBy(v => v.VersionNumber)
            .FirstOrDefault(v => v.VersionNumber > current);
    }

    /// <summary>
    /// Entfernt eine Version aus ihrer Liste.
    /// </summary>
    public void Remove(VersionItemViewModel version)
    {
        if (version == null)
            return;
        For(version.Kind).Remove(version);
    }

    /// <summary>Leert die Versionsliste einer Art.</summary>
    public void Clear(VersionKind kind) => For(kind).Clear();

    // --- Kopieren ------------------------------------------------------------------

    /// <summary>
    /// Unabhängige Kopie einer Route samt Warnungen und Routenpunkten.
    /// </summary>
    public static GpxRoute KopieDerRoute(GpxRoute source)
    {
        var copy = new GpxRoute();
        KopiereKopf(source, copy);

        foreach (var warning in source.Warnings)
            copy.Warnings.Add(warning.Clone());
        foreach (var point in source.RoutePoints)
            copy.RoutePoints.Add(point.Clone());

        return copy;
    }

    /// <summary>
    /// Unabhängige Kopie eines Tracks samt Segmenten und Trackpunkten.
    /// </summary>
    public static GpxTrack KopieDesTracks(GpxTrack source)
    {
        var copy = new GpxTrack();
        KopiereKopf(source, copy);

        foreach (var segment in source.Segments)
        {
            var copySegment = new GpxTrackSegment();
            foreach (var point in segment.TrackPoints)
                copySegment.TrackPoints.Add(point.Clone());
            copy.Segments.Add(copySegment);
        }

        return copy;
    }

    private static void KopiereKopf(GpxTrackOrRoute source, GpxTrackOrRoute copy)
    {
        copy.Name = source.Name;
        copy.Comment = source.Comment;
        copy.Description = source.Description;
        copy.Source = source.Source;
        copy.Number = source.Number;
        copy.Type = source.Type;
        copy.DisplayColor = source.DisplayColor;
        copy.DisplayColorHex = source.DisplayColorHex;
        copy.VehicleId = source.VehicleId;
        copy.RoutingProfileId = source.RoutingProfileId;
        // HashTags is assigned, not copied item by item, unlike the links below.
        copy.HashTags = source.HashTags;
        copy.VideoId = source.VideoId;
        // Links are rebuilt field by field so the copy does not share link objects with the
        // source.
        foreach (var link in source.Links)
            copy.Links.Add(new GpxLink { Href = link.Href, Text = link.Text, MimeType = link.MimeType });
    }

    /// <summary>Route oder Track eines Elements als GPX-Text.</summary>
    public static string ToGpx(RouteItemViewModel item) => ToGpx(item.SourceRoute, item.SourceTrack);

    /// <summary>Route oder Track als GPX-Text; leer, wenn keines vorliegt oder das Schreiben scheitert.</summary>
    internal static string ToGpx(GpxRoute? route, GpxTrack? track)
    {
        try
        {
            using var stream = new MemoryStream();
            // The writer is disposed before the buffer is read, so its output is complete in the
            // stream.
            using (var writer = new GpxWriter(stream))
            {
                if (route != null)
                    writer.WriteRoute(route);
                else if (track != null)
                    writer.WriteTrack(track);
                else
                    return string.Empty;
            }

            // Read as UTF-8 text; any write failure is logged and gives an empty string.
            return Encoding.UTF8.GetString(stream.ToArray());
        }
        catch (Exception exc)
        {
            Services.DebugLog.Write($"VersionsManager.ToGpx failed: {exc}");
            return string.Empty;
        }
    }

    /// <summary>
    /// Die Aktionen, die zu einer Version führen. In XAML über <c>x:Static</c> einsetzbar.
    /// </summary>
    public static class Actions
    {
        public const string Add = "Add";
        public const string Remove = "Remove";
        public const string Edit = "Edit";
        public const string Rename = "Rename";
        public const string Reverse = "Reverse";
        public const string Reset = "Reset";
        public const string Comment = "Comment";
    }
}
