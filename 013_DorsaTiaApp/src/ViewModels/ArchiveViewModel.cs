/*
 * Holds the state behind the archive panel: a tree of folder and GPX-file nodes built from a root
 * directory, the panel's place in the window, and the saved selection and expanded folders. The
 * constructor reads the root and the placement from settings. InitializeAsync seeds the default
 * archive when it is the root, loads the tree and restores the selection that SaveSelection
 * stored. LoadAsync counts and builds the tree on a worker thread and then swaps it into RootItems
 * on the UI thread. Placement changes go through Platz, are saved at once and announced by
 * PlatzGewechselt, while dialogs and the Explorer are left to the window through the ...Requested
 * events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public partial class ArchiveViewModel : ViewModelBase
{
    private readonly ISettingsService _settings;
    /// <summary>
    /// Archive root directory. It starts as the saved ArchiveRoot or the default archive directory
    /// and is replaced only by SetRootFolderAsync.
    /// </summary>
    private string _rootPath;

    public string RootPath => _rootPath;

    /// <summary>
    /// After a successful load this holds exactly one element, the root folder node; it is empty
    /// when the root directory is missing.
    /// </summary>
    public ObservableCollection<ArchiveItemViewModel> RootItems { get; } = new();

    [ObservableProperty] private ArchiveItemViewModel? _selectedItem;
    [ObservableProperty] private bool _isLoading;

    [ObservableProperty] private string _searchFilter = string.Empty;

    /// <summary>
    /// Wo der Reiter „Archiv" im Fenster steht: in der linken Spalte neben
    /// der Karte, unter der Karte, in einem eigenen Fenster oder ganz versteckt.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstInDerLinkenSpalte))]
    [NotifyPropertyChangedFor(nameof(IstUnterDerKarte))]
    [NotifyPropertyChangedFor(nameof(IstAbgedockt))]
    [NotifyPropertyChangedFor(nameof(IstVersteckt))]
    [NotifyPropertyChangedFor(nameof(HoeheInDerLinkenSpalte))]
    private ArchivPlatz _platz;

    /// <summary>Wohin das Archiv zum Wiederandocken zurückkehrt.</summary>
    private ArchivPlatz _platzVorDemAbdocken;

    /// <summary>Wohin das Archiv zum Einblenden zurückkehrt.</summary>
    private ArchivPlatz _platzVorDemAusblenden;

    /// <summary>
    /// Remembered height of the archive row in the left column, kept while the archive is
    /// elsewhere; starts as 2*.
    /// </summary>
    private GridLength _gezogeneHoehe = new(2, GridUnitType.Star);

    /// <summary>Meldet jeden Wechsel des Platzes.</summary>
    public event Action<ArchivPlatz>? PlatzGewechselt;

    public bool IstInDerLinkenSpalte => ArchivPlatzRegel.ZeigtDieLinkeSpalteDasArchiv(Platz);
    public bool IstUnterDerKarte => ArchivPlatzRegel.BelegtDenBereichUnterDerKarte(Platz);
    public bool IstAbgedockt => ArchivPlatzRegel.BrauchtEinEigenesFenster(Platz);
    public bool IstVersteckt => ArchivPlatzRegel.IstVersteckt(Platz);

    /// <summary>
    /// Höhe in der linken Spalte; liegt das Archiv woanders, ist sie 0 und
    /// lässt sich nicht setzen.
    /// </summary>
    public GridLength HoeheInDerLinkenSpalte
    {
        // Reports 0 outside the left column, so the grid collapses the row while the stored height
        // survives.
        get => IstInDerLinkenSpalte ? _gezogeneHoehe : new GridLength(0);
        set
        {
            // Writes made while the archive is elsewhere are dropped, so the stored height only
            // changes from the left column.
            if (!IstInDerLinkenSpalte) return;
            if (_gezogeneHoehe.Equals(value)) return;
            _gezogeneHoehe = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Links neben die Karte holen.</summary>
    [RelayCommand]
    private void InDieLinkeSpalte() => Platz = ArchivPlatz.LinkeSpalte;

    /// <summary>Unter die Karte holen.</summary>
    [RelayCommand]
    private void UnterDieKarte() => Platz = ArchivPlatz.UnterDerKarte;

    [RelayCommand]
    private void Abdocken()
    {
        // Only a docked archive records its place; repeating the command while undocked would
        // otherwise store EigenesFenster as the place to return to.
        if (IstAbgedockt) return;
        _platzVorDemAbdocken = Platz;
        Platz = ArchivPlatz.EigenesFenster;
    }

    [RelayCommand]
    private void Ausblenden()
    {
        // As with undocking, a second hide must not overwrite the remembered place with Versteckt.
        if (IstVersteckt) return;
        _platzVorDemAusblenden = Platz;
        Platz = ArchivPlatz.Versteckt;
    }

    [RelayCommand]
    private void Einblenden()
    {
        // Acts only when hidden; the target is the place saved by Ausblenden, passed through
        // ArchivPlatzRegel.NachDemEinblenden.
        if (!IstVersteckt) return;
        Platz = ArchivPlatzRegel.NachDemEinblenden(_platzVorDemAusblenden);
    }

    /// <summary>Vom »Schließen«-Knopf im abgedockten Fenster aufgerufen.</summary>
    public void WiederAndocken()
    {
        if (!IstAbgedockt) return;
        // Acts only when undocked; the target comes from the place saved by Abdocken or by the
        // constructor.
        Platz = ArchivPlatzRegel.NachDemSchliessen(_platzVorDemAbdocken);
    }

    // Dialoge und der Explorer gehören dem Fenster; hier wird nur darum gebeten.
    public event Action? BrowseRootRequested;
    public event Action? OpenInExplorerRequested;
    public event Action? CreateFolderRequested;
    public event Action? RenameFolderRequested;
    public event Action? ImportRequested;
    public event Action? DeleteSelectedRequested;


    public ArchiveViewModel(ISettingsService settings)
    {
        _settings = settings;
        // A missing key gives an empty string, and both that and a path that no longer exists fall
        // back to the default archive directory.
        _rootPath = settings.Get<string>("ArchiveRoot", "") ?? "";
        if (string.IsNullOrEmpty(_rootPath) || !Directory.Exists(_rootPath))
            _rootPath = Helpers.ArchiveSeeder.GetDefaultArchiveDirectory();

        _platz = ArchivPlatzRegel.Lesen(settings.Get<string>("ArchivePlacement", ""));
        // Gives the undocked window a place to return to even when the app starts undocked, before
        // Abdocken has ever run.
        _platzVorDemAbdocken = ArchivPlatzRegel.NachDemSchliessen(_platz);
    }

    /// <summary>Baut den Archiv-Index auf und stellt die zuletzt markierte Stelle wieder her.</summary>
    public async Task InitializeAsync()
    {
        // Die mitgelieferte Sammlung kommt nur ins Standardarchiv, nie in ein
        // Archiv, das woanders liegt.
        string startArchiv = _rootPath;
        // Compared after normalizing, so a trailing separator or, outside Linux, different casing
        // still counts as the default archive; seeding runs on a worker thread.
        if (PathsEqual(startArchiv, Helpers.ArchiveSeeder.GetDefaultArchiveDirectory()))
            await Task.Run(() => Helpers.ArchiveSeeder.EnsureDefaultArchive(startArchiv));

        await LoadAsync(_rootPath);

        // The three saved values together identify the node; an empty kind or name loosens the
        // match in Matches.
        string selectedPath = _settings.Get<string>("ArchiveSelectedPath", null) ?? "";
        string targetKind = _settings.Get<string>("ArchiveSelectedKind", null) ?? "";
        string targetName = _settings.Get<string>("ArchiveSelectedName", null) ?? "";
        // Restoring starts at the single root node and is skipped when the load left RootItems
        // empty.
        if (!string.IsNullOrEmpty(selectedPath) && RootItems.Count > 0)
            SelectAndExpand(RootItems[0], selectedPath, targetKind, targetName);
    }

    public void SaveSelection()
    {
        _settings.Set("ArchiveSelectedPath", SelectedItem?.FullPath ?? "");
        _settings.Set("ArchiveSelectedKind", SelectedItem?.Kind.ToString() ?? "");
        _settings.Set("ArchiveSelectedName", SelectedItem?.Name ?? "");
        // Stores the full path of every expanded folder whose ancestors are all expanded too, for
        // SelectAndExpand to read back.
        _settings.Set("ArchiveExpandedPaths", GetExpandedPaths(RootItems).ToList());
    }

    private static IEnumerable<string> GetExpandedPaths(IEnumerable<ArchiveItemViewModel> nodes)
    {
        foreach (var node in nodes)
        {
            // The subtree of a collapsed folder is skipped, so expanded folders inside it are not
            // recorded.
            if (node.IsFolder && node.IsExpanded)
            {
                yield return node.FullPath;
                foreach (var childPath in GetExpandedPaths(node.Children))
                    yield return childPath;
            }
        }
    }

    private bool SelectAndExpand(ArchiveItemViewModel node, string targetPath, string targetKind, string targetName)
    {
        // Saved expanded paths are compared ignoring case, like the path check in Matches.
        var expandedSet = (_settings.Get<List<string>>("ArchiveExpandedPaths", new List<string>())
                           ?? new List<string>()).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Depth-first search; a match stops the walk and selects the node without expanding it.
        if (Matches(node, targetPath, targetKind, targetName))
        {
            SelectedItem = node;
            return true;
        }

        // Only expand branches that were expanded when the position was saved.
        if (expandedSet.Contains(node.FullPath))
            node.IsExpanded = true;

        foreach (var child in node.Children)
        {
            // When a descendant matches, each ancestor on the way back up is expanded so the
            // selection is visible, even if it was not expanded when saved.
            if (SelectAndExpand(child, targetPath, targetKind, targetName))
            {
                node.IsExpanded = true;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The path must match ignoring case; kind and name are checked only when given, the kind
    /// ignoring case and the name exactly. Example: kind "Folder" with an empty name accepts any
    /// folder node at that path.
    /// </summary>
    private static bool Matches(ArchiveItemViewModel node, string targetPath, string targetKind, string targetName)
    {
        if (!string.Equals(node.FullPath, targetPath, StringComparison.OrdinalIgnoreCase))
            return false;
        if (string.IsNullOrEmpty(targetKind))
            return true;

        if (!string.Equals(node.Kind.ToString(), targetKind, StringComparison.OrdinalIgnoreCase))
            return false;
        if (string.IsNullOrEmpty(targetName))
            return true;

        return string.Equals(node.Name, targetName, StringComparison.Ordinal);
    }

    /// <summary>
    /// Each filter change reloads the whole tree; the task is discarded, and a change arriving
    /// during a load returns at the IsLoading check in LoadAsync.
    /// </summary>
    partial void OnSearchFilterChanged(string value) => _ = LoadAsync(_rootPath);

    partial void OnPlatzChanged(ArchivPlatz value)
    {
        // Saved and written at once rather than with SaveSelection, then the window is told so it
        // can move the panel.
        _settings.Set("ArchivePlacement", ArchivPlatzRegel.Schreiben(value));
        _settings.Save();
        PlatzGewechselt?.Invoke(value);
    }

    [RelayCommand]
    private void SelectRoot() => BrowseRootRequested?.Invoke();

    [RelayCommand]
    private void BrowseArchive() => OpenInExplorerRequested?.Invoke();

    [RelayCommand]
    private void CreateFolder() => CreateFolderRequested?.Invoke();

    [RelayCommand]
    private void RenameFolder() => RenameFolderRequested?.Invoke();

    [RelayCommand]
    private void ImportTrackOrRoute() => ImportRequested?.Invoke();

    [RelayCommand]
    private void DeleteSelectedItem() => DeleteSelectedRequested?.Invoke();

    [RelayCommand]
    private Task RefreshAsync() => LoadAsync(_rootPath);

    [RelayCommand]
    private async Task SetRootFolderAsync(string path)
    {
        // A nonexistent path leaves the root and the settings unchanged.
        if (!Directory.Exists(path)) return;
        _rootPath = path;
        _settings.Set("ArchiveRoot", path);
        await LoadAsync(path);
    }

    [RelayCommand]
    private void ClearSearch() => SearchFilter = string.Empty;

    [RelayCommand]
    private void ExpandAllFolders() => SetExpandedState(RootItems, true);

    [RelayCommand]
    private void CloseAllFolders() => SetExpandedState(RootItems, false);

    private static void SetExpandedState(IEnumerable<ArchiveItemViewModel> nodes, bool expanded)
    {
        foreach (var node in nodes)
        {
            if (node.IsFolder) node.IsExpanded = expanded;
            if (node.Children.Count > 0) SetExpandedState(node.Children, expanded);
        }
    }

    private async Task LoadAsync(string rootPath)
    {
        // Only one load runs at a time; a call during a load returns at once without reloading.
        if (IsLoading) return;
        if (!Directory.Exists(rootPath))
        {
            // A vanished root empties the tree instead of leaving old contents shown.
            RootItems.Clear();
            return;
        }

        IsLoading = true;
        var progress = Services.ProgressInfoManager.Current;
        string token = progress.Open(Localization.Loc.Instance["Suite_ArchiveLoading"], 0, 100, 0, "LoadAsync");
        try
        {
            // The filter is read once on the UI thread so the worker uses one consistent value.
            var filter = SearchFilter;
            var root = await Task.Run(() =>
            {
                int total = 0;
                // The first pass counts subfolders and all .gpx files to give progress a total;
                // with a filter set, fewer files are visited, so seen can end below total.
                CountEntries(rootPath, ref total);
                progress.Report(Localization.Loc.Instance.Format("Suite_ArchiveReading", total), 0, total, token);
                int seen = 0;
                var node = BuildNode(rootPath, filter, ref seen, total, progress, token);
                // The root node shows its full path as its name and is marked as root.
                if (node != null) { node.Name = rootPath; node.IsRoot = true; }
                return node;
            });
            // Modify the UI collection only on the UI thread.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                RootItems.Clear();
                if (root != null) RootItems.Add(root);
            });
        }
        catch (Exception ex)
        {
            // After an error the previous tree stays in RootItems and only the message is shown in
            // the progress display.
            progress.SetText(Localization.Loc.Instance["Suite_ArchiveError"] + ": " + ex.Message, token);
        }
        finally
        {
            // Closing the progress entry and resetting IsLoading happen on every path, so a failed
            // load does not block later loads.
            await progress.CloseAsync(token);
            IsLoading = false;
        }
    }

    private static void CountEntries(string path, ref int total)
    {
        try
        {
            // An unreadable directory stops the count for that branch without failing the load.
            var dirs = Directory.GetDirectories(path);
            total += dirs.Length;
            total += Directory.GetFiles(path, "*.gpx").Length;
            foreach (var d in dirs) CountEntries(d, ref total);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds the folder node, then its subfolders recursively, then its matching .gpx files, each
    /// group sorted ignoring case; returns null only when the folder node itself cannot be created.
    /// </summary>
    private static ArchiveItemViewModel? BuildNode(string path, string filter, ref int seen, int total,
        Services.ProgressInfoManager progress, string token)
    {
        ArchiveItemViewModel node;
        try
        {
            node = new ArchiveItemViewModel(path, ArchiveItemKind.Folder);
        }
        catch
        {
            return null;
        }

        // A failing listing keeps the children gathered so far and still returns the node.
        try
        {
            foreach (var dir in Directory.GetDirectories(path).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                // Progress is reported on every 25th entry, or on every entry when the total is
                // below 50. Example: with total 200, reports fire at seen 25, 50, … 200.
                if (++seen % 25 == 0 || total < 50)
                    progress.Report(Path.GetFileName(dir) ?? "", seen, total, token);
                var child = BuildNode(dir, filter, ref seen, total, progress, token);
                if (child != null) node.Children.Add(child);
            }

            // The filter is matched as a substring of the file name through the file-system
            // wildcard; folders are kept either way, even when nothing inside them matches.
            var pattern = string.IsNullOrEmpty(filter) ? "*.gpx" : "*" + filter + "*.gpx";
            foreach (var file in Directory.GetFiles(path, pattern).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                if (++seen % 25 == 0 || total < 50)
                    progress.Report(Path.GetFileName(file) ?? "", seen, total, token);
                var item = new ArchiveItemViewModel(file, ArchiveItemKind.GpxFile);
                // Each file node loads its children here, on the worker thread.
                item.EnsureChildrenLoaded();
                node.Children.Add(item);
            }
        }
        catch
        {
        }

        return node;
    }

    /// <summary>
    /// Ob zwei Pfade dasselbe Verzeichnis meinen: auf Linux ist Groß- und
    /// Kleinschreibung verschieden, sonst nicht, und mit und ohne Schrägstrich
    /// am Ende ist es dasselbe.
    /// </summary>
    internal static bool PathsEqual(string? a, string? b)
    {
        // Null or empty paths never count as equal, not even to each other.
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
        static string Norm(string p) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(p));
        var cmp = OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        // GetFullPath resolves relative parts before comparing, and any exception counts as not
        // equal. Example outside Linux: C:\Data\ and c:\data match.
        try { return string.Equals(Norm(a), Norm(b), cmp); } catch { return false; }
    }
}
