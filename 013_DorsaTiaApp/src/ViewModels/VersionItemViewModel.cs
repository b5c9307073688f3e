using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Gpx;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Ein Eintrag der Versionsliste — eine eingefrorene Fassung einer Route oder eines Tracks.
/// </summary>
public sealed partial class VersionItemViewModel : ViewModelBase
{
    /// <summary>Anzeigename dieser einen Version.</summary>
    [ObservableProperty]
    public partial string Name { get; set; } = string.Empty;

    /// <summary>Zeitstempel der Anlage (lokale Zeit).</summary>
    [ObservableProperty]
    private DateTime _timeStamp;

    /// <summary>Was dazu geführt hat: Add, Remove, Edit, Rename, Reverse, Reset, Comment.</summary>
    [ObservableProperty]
    public partial string Action { get; set; } = string.Empty;

    /// <summary>Anzahl der Wegpunkte (Routenpunkte bzw. Trackpunkte).</summary>
    [ObservableProperty]
    private int _points;

    /// <summary>Anzahl der berechneten Punkte (<c>source="calc"</c>).</summary>
    [ObservableProperty]
    private int _calculatedPoints;

    /// <summary>Versionsnummer innerhalb des Eigentümers.</summary>
    [ObservableProperty]
    private int _versionNumber;

    /// <summary>Route oder Track.</summary>
    public VersionKind Kind { get; }

    /// <summary>Schlüssel, der alle Versionen desselben Objekts verbindet.</summary>
    public string OwnerKey { get; }

    /// <summary>Die Kennung dieser Fassung (<c>GpxDatabaseService.BuildIdentifier</c>).</summary>
    public string Identifier { get; }

    /// <summary>Die eingefrorene Kopie der Route — <c>null</c> bei einem Track.</summary>
    internal GpxRoute? Route { get; }

    /// <summary>Die eingefrorene Kopie des Tracks — <c>null</c> bei einer Route.</summary>
    internal GpxTrack? Track { get; }

    /// <summary>Farbe zur Vorschau in der Versionsliste.</summary>
    public string? ColorHex { get; }

    private readonly string _sourceFileName;
    private readonly string _gpxCreator;
    private readonly string _sourceFilePath;

    /// <summary>
    /// Legt das Element an. Anders als <see cref="VersionsManager.KopieDerRoute"/> übernimmt dieser
    /// Konstruktor das Objekt ungeprüft — der Aufrufer hat es schon kopiert.
    /// </summary>
    internal VersionItemViewModel(
        VersionKind kind,
        string ownerKey,
        string identifier,
        GpxRoute? route,
        GpxTrack? track,
        string name,
        string action,
        int points,
        int calculatedPoints,
        int versionNumber,
        string? colorHex,
        string sourceFileName = "",
        string gpxCreator = "",
        string sourceFilePath = "")
    {
        Kind = kind;
        OwnerKey = ownerKey;
        Identifier = identifier;
        Route = route;
        Track = track;
        Name = name;
        Action = action;
        // The time is taken here, when the version is built, not when the edit happened; a
        // debounced edit is stamped at flush time.
        TimeStamp = DateTime.Now;
        Points = points;
        CalculatedPoints = calculatedPoints;
        VersionNumber = versionNumber;
        ColorHex = colorHex;
        // Null is folded to an empty string so Materialize always hands the restored item non-null
        // file and creator values.
        _sourceFileName = sourceFileName ?? "";
        _gpxCreator = gpxCreator ?? "";
        // Only a track keeps its file path; a route version always restores with an empty path,
        // even if one was passed.
        _sourceFilePath = kind == VersionKind.Track ? sourceFilePath ?? "" : "";
    }

    /// <summary>Der Zeitstempel in lokaler Zeit, in der Sprache des Anwenders.</summary>
    public string TimeStampDisplayText => TimeStamp.ToLocalTime()
        .ToString("G", DorsaTia.App.Localization.Loc.Instance.Culture);

    /// <summary>
    /// Kurzbeschreibung einer Version: Aktion, Zeitpunkt und Versionsnummer.
    /// </summary>
    public string SummaryText =>
        $"{Action} · {TimeStampDisplayText} · {DorsaTia.App.Localization.Loc.Instance["Tr_Label_Version"]} {VersionNumber}";

    /// <summary>Die Wegpunkte zum Zeichnen der Vorschau. Aus einer schon vorhandenen Struktur.</summary>
    public IEnumerable<(double Lat, double Lon)> PreviewPoints
    {
        get
        {
            // A version holds either a route or a track; the route is checked first, and with
            // neither the preview is empty instead of null.
            if (Route != null)
                return Route.RoutePoints.Select(p => (p.Latitude, p.Longitude));
            if (Track != null)
                return Track.Segments.SelectMany(s => s.TrackPoints)
                    .Select(p => (p.Latitude, p.Longitude));
            // Empty sequence so list bindings can enumerate without a null check.
            return System.Linq.Enumerable.Empty<(double, double)>();
        }
    }

    /// <summary>
    /// Macht aus der eingefrorenen Fassung wieder ein bearbeitbares Element mit eigener Kopie.
    /// Liefert <c>null</c>, wenn das nicht gelingt.
    /// </summary>
    public RouteItemViewModel? Materialize()
    {
        try
        {
            RouteItemViewModel? item = null;
            // Kind and the stored object must agree; a route kind without a route, or the reverse,
            // yields null below.
            if (Kind == VersionKind.Route && Route != null)
                item = new RouteItemViewModel(VersionsManager.KopieDerRoute(Route));
            else if (Kind == VersionKind.Track && Track != null)
                item = new RouteItemViewModel(VersionsManager.KopieDesTracks(Track));

            if (item == null)
                return null;

            // Header and file data are copied onto the new item so it looks and saves like the
            // object this version came from.
            item.ColorHex = ColorHex;
            item.SourceFileName = _sourceFileName;
            item.GpxCreator = _gpxCreator;
            item.SourceFilePath = _sourceFilePath;
            // Owner key and number carry over so the restored item keeps its version chain and
            // PreviousOf/NextOf step from here.
            item.VersionOwnerKey = OwnerKey;
            item.VersionNumber = VersionNumber;
            return item;
        }
        catch (Exception exc)
        {
            // Any failure while copying or building is logged and turned into a null result, so
            // callers only need a null check.
            Services.DebugLog.Write($"VersionItemViewModel.Materialize failed: {exc}");
        }

        return null;
    }

    /// <summary>Die eingefrorene Fassung als GPX-Text.</summary>
    internal string ToGpxText()
    {
        // Route wins over track, matching PreviewPoints; with neither the text is empty.
        if (Route != null)
            return VersionsManager.ToGpx(Route, null);
        if (Track != null)
            return VersionsManager.ToGpx(null, Track);
        return string.Empty;
    }
}
