using System.ComponentModel;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.ViewModels;
using Avalonia;
using DorsaTia.App.Helpers;
using DorsaTia.App.Services;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// ViewModel für Listen mit Routen und Tracks.
/// Verwaltet Sortierung, Auswahl und Bearbeitungsoperationen.
/// </summary>
public partial class ItemListViewModel<T> : ViewModelBase where T : RouteItemViewModel
{
    /// <summary>
    /// Verfügbare Sortierungskriterien.
    /// </summary>
    public string[] SortCriteria { get; }

    /// <summary>
    /// Ausgewähltes Sortierungskriterium.
    /// </summary>
    [ObservableProperty]
    private string _selectedSortCriteria = "Name";

    /// <summary>
    /// Sortierrichtung: aufsteigend oder absteigend.
    /// </summary>
    [ObservableProperty]
    private bool _isSortAscending = true;

    /// <summary>
    /// Alle Elemente in der Liste.
    /// </summary>
    public ObservableCollection<T> Items { get; } = [];

    /// <summary>
    /// Initialisiert eine neue Instanz der ItemListViewModel-Klasse.
    /// </summary>
    /// <param name="sortCriteria">Verfügbare Sortierungskriterien</param>
    public ItemListViewModel(params string[] sortCriteria)
    {
        SortCriteria = sortCriteria;

        // Command-Zustände neu bewerten, wenn Einträge hinzukommen, weggehen
        // oder ihr Auswahl-Status wechselt.
        Items.CollectionChanged += (_, args) =>
        {
            // Unhook removed entries so a dropped item's selection change no longer re-evaluates
            // this list's commands; after Clear() OldItems is null, so entries cleared by Sort
            // keep their handler and get a second one when re-added.
            if (args.OldItems != null)
            {
                foreach (T item in args.OldItems.OfType<T>())
                    item.PropertyChanged -= AufEintragsAenderung;
            }
            if (args.NewItems != null)
            {
                foreach (T item in args.NewItems.OfType<T>())
                    item.PropertyChanged += AufEintragsAenderung;
            }
            // Runs for every single add or remove, so Sort re-evaluates all five commands once per
            // entry.
            MeldeKommandos();
        };

        // Fortgeschrittene Aktionen erscheinen und verschwinden mit dem
        // Profil, also den CanExecute neu bewerten.
        UserProfileService.Instance.PropertyChanged += (_, _) => MeldeKommandos();
    }

    /// <summary>
    /// Eine Eigenschaft eines Eintrags hat sich geändert - für die Befehle
    /// zählt nur die Auswahl.
    /// </summary>
    private void AufEintragsAenderung(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsSelected feeds the CanExecute checks; other property changes would just cause
        // needless re-evaluation.
        if (e.PropertyName == nameof(RouteItemViewModel.IsSelected))
            MeldeKommandos();
    }

    /// <summary>
    /// Ob die Profileinstellungen die fortgeschrittenen Aktionen zeigen.
    /// </summary>
    private static bool Fortgeschritten
        => UserProfileService.Instance.IsEnabled(UserProfileMode.Advanced);

    /// <summary>
    /// Ob "Alle auswählen" etwas ändern würde.
    /// </summary>
    private bool KannAlleWaehlen
        => Fortgeschritten && Items.Count > 0 && Items.Any(i => !i.IsSelected);

    /// <summary>
    /// Ob "Alle abwählen" etwas ändern würde.
    /// </summary>
    private bool KannAlleAbwaehlen
        => Fortgeschritten && Items.Count(i => i.IsSelected) > 1;

    /// <summary>
    /// Ob "Alle außer diesem entfernen" etwas ändern würde - basiert auf der Auswahl.
    /// </summary>
    private bool KannAllesAusserDiesemEntfernen(T? item)
        => Fortgeschritten && Items.Count > 1 && Items.Any(i => i.IsSelected);

    /// <summary>
    /// Ob der ausgewählte Eintrag umgekehrt werden kann.
    /// </summary>
    private bool KannUmkehren => Fortgeschritten && SelectedItem is { Points.Count: > 1 };

    /// <summary>
    /// Ob es überhaupt etwas zum Duplizieren gibt.
    /// </summary>
    private bool KannDuplizieren => Fortgeschritten && SelectedItem != null;

    /// <summary>
    /// Die Befehle neu bewerten - nach einer Änderung der Liste, einer
    /// Auswahl oder des Profils.
    /// </summary>
    private void MeldeKommandos()
    {
        // Every command with a CanExecute is listed here; a new one must be added or its button
        // keeps a stale enabled state.
        SelectAllCommand.NotifyCanExecuteChanged();
        UnselectAllCommand.NotifyCanExecuteChanged();
        RemoveAllExceptThisCommand.NotifyCanExecuteChanged();
        ReverseSelectedCommand.NotifyCanExecuteChanged();
        DuplicateSelectedCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Ausgewähltes Element.
    /// </summary>
    [ObservableProperty]
    private T? _selectedItem;

    /// <summary>
    /// Sortiert die Liste nach dem ausgewählten Kriterium.
    /// </summary>
    [RelayCommand]
    private void Sort()
    {
        // Any unknown criterion, including "Name", falls back to sorting by name.
        List<T> sorted = SelectedSortCriteria switch
        {
            "Distance" => IsSortAscending
                ? [.. Items.OrderBy(i => i.DistanceKm)]
                : [.. Items.OrderByDescending(i => i.DistanceKm)],
            "Elevation" => IsSortAscending
                ? [.. Items.OrderBy(i => i.ElevationGainM)]
                : [.. Items.OrderByDescending(i => i.ElevationGainM)],
            "Points" => IsSortAscending
                ? [.. Items.OrderBy(i => i.PointCount)]
                : [.. Items.OrderByDescending(i => i.PointCount)],
            _ => IsSortAscending
                ? [.. Items.OrderBy(i => i.Name)]
                : [.. Items.OrderByDescending(i => i.Name)],
        };

        // Clear() and the re-adds can change SelectedItem through the bound list, so it is kept
        // and restored afterwards.
        T? current = SelectedItem;
        Items.Clear();
        foreach (T item in sorted)
            Items.Add(item);
        SelectedItem = current;
    }

    /// <summary>
    /// Wenn sich ausgewähltes Element ändert, Auslöser aktualisieren.
    /// </summary>
    partial void OnSelectedItemChanged(T? value)
    {
        MeldeKommandos();
        SelectionChanged?.Invoke();
    }

    /// <summary>
    /// Wenn sich das Sortierungskriterium ändert, neu sortieren.
    /// </summary>
    partial void OnSelectedSortCriteriaChanged(string value)
    {
        // The criterion is already set here, so Sort reads the new value.
        SortCommand.Execute(null);
    }

    /// <summary>
    /// Event ausgelöst wenn sich die Auswahl ändert.
    /// </summary>
    public event Action? SelectionChanged;

    /// <summary>
    /// Kehrt die Sortierrichtung um.
    /// </summary>
    [RelayCommand]
    private void ToggleSortOrder()
    {
        // The direction flips before sorting so Sort sees the new value.
        IsSortAscending = !IsSortAscending;
        SortCommand.Execute(null);
    }

    /// <summary>
    /// Ausgewählte Route entfernen.
    /// </summary>
    [RelayCommand]
    private void RemoveSelected()
    {
        if (SelectedItem != null)
        {
            Items.Remove(SelectedItem);
            // After removal the first remaining entry is selected, or null when the list is empty.
            SelectedItem = Items.FirstOrDefault();
        }
    }

    /// <summary>
    /// Entfernt einen Eintrag aus der Liste.
    /// </summary>
    /// <param name="item">Der Eintrag</param>
    [RelayCommand]
    private void RemoveItem(T item)
    {
        Items.Remove(item);
        // Removing an entry that is not selected leaves the selection unchanged.
        if (SelectedItem == item)
            SelectedItem = Items.FirstOrDefault();
    }

    /// <summary>
    /// Alle Elemente auswählen.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannAlleWaehlen))]
    private void SelectAll()
    {
        foreach (T item in Items)
            item.IsSelected = true;
    }

    /// <summary>
    /// Alle Elemente abwählen.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannAlleAbwaehlen))]
    private void UnselectAll()
    {
        foreach (T item in Items)
            item.IsSelected = false;
    }

    /// <summary>
    /// Entfernt alle nicht ausgewählten Elemente.
    /// </summary>
    /// <param name="item">Das Element, an dem der Befehl ausgelöst wurde</param>
    [RelayCommand(CanExecute = nameof(KannAllesAusserDiesemEntfernen))]
    private void RemoveAllExceptThis(T? item)
    {
        // The clicked item parameter is ignored; only the IsSelected flags decide what is kept.
        List<T> toRemove = Items.Where(i => !i.IsSelected).ToList();
        // Nichts zu entfernen oder es bliebe nichts übrig - dann nichts tun.
        if (toRemove.Count == 0 || toRemove.Count == Items.Count) return;
        foreach (T i in toRemove)
            Items.Remove(i);

        // Keeps the selection if it survived, otherwise moves it to the first remaining entry.
        if (SelectedItem == null || !Items.Contains(SelectedItem))
            SelectedItem = Items.FirstOrDefault();
    }

    /// <summary>
    /// Kehrt die Richtung des ausgewählten Eintrags um.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannUmkehren))]
    private void ReverseSelected()
    {
        // Guard for direct calls; CanExecute already requires a selection with at least two
        // points.
        if (SelectedItem == null) return;
        T item = SelectedItem;
        item.Reverse();

        // Eintrag an gleicher Stelle neu einfügen, damit Liste und Anzeige
        // den umgekehrten Eintrag übernehmen.
        int index = Items.IndexOf(item);
        Items.Remove(item);
        Items.Insert(index, item);
        SelectedItem = item;
    }

    /// <summary>
    /// Dupliziert das markierte Element: ein unabhängiger Eintrag mit eigenen
    /// Punkten, im nächsten freien Farbton der Liste und unter dem Namen des Originals.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannDuplizieren))]
    private void DuplicateSelected()
    {
        if (SelectedItem == null) return;
        T item = SelectedItem;

        // Computed before the copy is added, so the copy's own colour is not among the colours in
        // use.
        string colorHex = RouteColorPalette.GetNextColorHex(Items.Select(i => i.ColorHex));
        RouteItemViewModel? copy = null;
        if (item.SourceRoute != null)
        {
            GpxRoute route = new() { Name = item.Name };
            foreach (GpxRoutePoint p in item.SourceRoute.RoutePoints)
                route.RoutePoints.Add(p.Clone());
            copy = new RouteItemViewModel(route) { ColorHex = colorHex };
        }
        else if (item.SourceTrack != null)
        {
            GpxTrack track = new() { Name = item.Name };
            foreach (GpxTrackSegment segment in item.SourceTrack.Segments)
            {
                GpxTrackSegment seg = new();
                foreach (GpxTrackPoint p in segment.TrackPoints)
                    seg.TrackPoints.Add(new GpxTrackPoint { Latitude = p.Latitude, Longitude = p.Longitude, Elevation = p.Elevation, Time = p.Time });
                track.Segments.Add(seg);
            }
            copy = new RouteItemViewModel(track) { ColorHex = colorHex };
        }

        // The copy is always a RouteItemViewModel; for a more derived T the pattern fails and
        // nothing is added.
        if (copy is T vm)
        {
            copy.SourceFileName = item.SourceFileName;
            // An empty path marks the copy as not yet saved to any file.
            copy.SourceFilePath = "";
            copy.GpxCreator = item.GpxCreator;
            copy.Description = item.Description;
            copy.HashTags = item.HashTags;
            Items.Add(vm);
            SelectedItem = vm;
        }
    }
    // ── Filterung ──────────────────────────────────────────────────

    private ObservableCollection<T>? _visibleItems;
    private Func<T, bool>? _filter;

    /// <summary>
    /// Gefilterte/sichtbare Items.
    /// <see cref="Items"/> bleibt vollständig (Business-Logic, Sortierung, Kommandos).
    /// Wird erst beim ersten Zugriff aufgebaut.
    /// </summary>
    public ObservableCollection<T> VisibleItems
    {
        get
        {
            // Built lazily and subscribed to Items only once, on first access.
            if (_visibleItems == null)
            {
                _visibleItems = [];
                foreach (T item in Items)
                    _visibleItems.Add(item);
                Items.CollectionChanged += OnQuelleGeaendert;
            }
            return _visibleItems;
        }
    }

    /// <summary>
    /// Filter — synchronisiert <see cref="VisibleItems"/> mit <see cref="Items"/>.
    /// </summary>
    public Func<T, bool>? Filter
    {
        get => _filter;
        set { _filter = value; RefreshFilter(); }
    }

    /// <summary>
    /// Ob der Filter überhaupt etwas ausblendet.
    /// </summary>
    public bool IsFiltered => VisibleItems.Count != Items.Count;

    private void OnQuelleGeaendert(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Quelle geändert - gefilterte Liste nachziehen.
        RefreshFilter();
    }

    /// <summary>
    /// Synchronisiert die gefilterte Liste mit der Quelle.
    /// Bleibt wiederholungsfrei: alle Mutationen auf <c>VisibleItems</c>
    /// passieren ausschließlich hier.
    /// </summary>
    public void RefreshFilter()
    {
        // Returns early when the work is handed to the UI thread; it then runs there again.
        if (!ListenFilterFaden.Sicher(RefreshFilter)) return;
        // Re-entrant calls raised by the edits below are dropped while a refresh is running.
        if (_refreshLaeuft) return;
        _refreshLaeuft = true;
        try
        {
        ObservableCollection<T> sichtbar = VisibleItems;

        // With no filter the target is all items, in the same order as Items.
        List<T> soll = _filter == null
            ? [.. Items]
            : [.. Items.Where(_filter)];

        // Entfernen
        for (int i = sichtbar.Count - 1; i >= 0; i--)
        {
            // Backwards loop so RemoveAt does not shift indices still to be visited.
            if (!soll.Contains(sichtbar[i]))
                sichtbar.RemoveAt(i);
        }
        // Einfügen / Sortieren
        for (int i = 0; i < soll.Count; i++)
        {
            // Moves existing entries instead of rebuilding, so the view keeps its item containers;
            // afterwards the visible order matches Items.
            if (i >= sichtbar.Count || !ReferenceEquals(sichtbar[i], soll[i]))
            {
                int alt = sichtbar.IndexOf(soll[i]);
                if (alt >= 0) sichtbar.Move(alt, i);
                else sichtbar.Insert(i, soll[i]);
            }
        }

        // Raised after every refresh, because item counts may change without the filter changing.
        OnPropertyChanged(nameof(IsFiltered));
        }
        finally
        {
            // Reset in finally so an exception does not block every later refresh.
            _refreshLaeuft = false;
        }
    }

    /// <summary>
    /// Verhindert eine Refresh-Kaskade: Änderungen an den Listen können
    /// rekursiv weitere Aufrufe auslösen.
    /// </summary>
    private bool _refreshLaeuft = false;
}

/// <summary>
/// Führt den Filter-Refresh auf dem UI-Faden aus. Ohne laufende Anwendung
/// wird direkt weitergemacht.
/// </summary>
internal static class ListenFilterFaden
{
    /// <summary>
    /// Without a running Application, as in tests, the work goes ahead on the calling thread.
    /// </summary>
    public static bool Sicher(System.Action arbeit)
        => Application.Current == null || AufDemUiFaden.Sicher(arbeit);
}
