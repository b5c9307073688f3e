using System;
using System.Collections.Specialized;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Der Dialog "Versionen" (Routen-/Track-Versionsmanager): zeigt den
/// sortierten Verlauf (neueste zuerst) und bietet je Eintrag Ansehen,
/// Wiederherstellen und Loeschen — plus „Alle löschen". Operationen
/// delegieren an den <see cref="VersionsManager"/>.
/// </summary>
public sealed partial class VersionsViewModel : ViewModelBase
{
    /// <summary>
    /// Live collection from VersionsManager for this kind; Versions is a newest-first copy of it,
    /// kept in step by OnSourceChanged until Detach.
    /// </summary>
    private readonly System.Collections.ObjectModel.ObservableCollection<VersionItemViewModel> _source;

    public System.Collections.ObjectModel.ObservableCollection<VersionItemViewModel> Versions { get; } = new();

    public VersionsViewModel(VersionKind kind)
    {
        Kind = kind;
        _source = VersionsManager.Current.For(kind);
        // Rebuild runs before subscribing, so the initial fill cannot interleave with change
        // events.
        Rebuild();
        // This subscription keeps the dialog reachable from the shared collection; Detach must be
        // called when the dialog closes.
        _source.CollectionChanged += OnSourceChanged;
    }

    public VersionKind Kind { get; }

    public string Title => Kind == VersionKind.Route
        ? Loc.Instance["Tr_Title_RouteVersions"]
        : Loc.Instance["Tr_Title_TrackVersions"];

    public string Subtitle => Kind == VersionKind.Route
        ? Loc.Instance["Tr_Subtitle_RouteVersions"]
        : Loc.Instance["Tr_Subtitle_TrackVersions"];

    [ObservableProperty]
    private VersionItemViewModel? _selectedVersion;

    /// <summary>
    /// Markiert sich eine Zeile, wird sie sofort als Vorschau angefordert.
    /// </summary>
    partial void OnSelectedVersionChanged(VersionItemViewModel? value)
    {
        OnPropertyChanged(nameof(HasSelectedVersion));
        // Selecting a row also previews it, so ViewVersion on an unselected row needs no explicit
        // preview.
        if (value is not null) PreviewRequested?.Invoke(value);
    }

    /// <summary>Ob im Raster eine Version ausgewaehlt ist.</summary>
    public bool HasSelectedVersion => SelectedVersion is not null;

    /// <summary>
    /// Die Zeile soll als Vorschau auf der Karte angezeigt werden. Der Dialog bleibt offen.
    /// </summary>
    public Action<VersionItemViewModel>? PreviewRequested { get; set; }

    /// <summary>
    /// Die Zeile soll wiederhergestellt werden.
    /// </summary>
    public Func<VersionItemViewModel, bool>? RestoreRequested { get; set; }

    [RelayCommand]
    private void ViewVersion(VersionItemViewModel? version)
    {
        if (version is null) return;

        // Eintrag anklicken/auswaehlen: er wird zur Selektion; erst bei bereits
        // Gewaehltem wird er erneut angesehen.
        if (SelectedVersion != version) { SelectedVersion = version; return; }

        PreviewRequested?.Invoke(version);
    }

    [RelayCommand]
    private void RestoreVersion(VersionItemViewModel? version)
    {
        if (version is null) return;
        // Restoring selects the row first, which also triggers a preview before RestoreRequested
        // runs.
        SelectedVersion = version;
        RestoreRequested?.Invoke(version);
    }

    [RelayCommand]
    private void RemoveVersion(VersionItemViewModel? version)
    {
        if (version is null) return;
        // Entfernt den Eintrag aus der Sammlung; der OnSourceChanged-Handler
        // nimmt ihn dann aus der angezeigten Liste.
        if (SelectedVersion == version) SelectedVersion = null;
        // The displayed list is not touched here; it shrinks when the source raises Remove.
        VersionsManager.Current.Remove(version);
    }

    [RelayCommand]
    private void ClearAll()
    {
        // Cleared before Clear(Kind), which usually raises a Reset and ends in Rebuild.
        SelectedVersion = null;
        VersionsManager.Current.Clear(Kind);
    }

    [RelayCommand]
    private void Close()
    {
        CloseRequested?.Invoke();
    }

    public Action? CloseRequested { get; set; }

    /// <summary>Haengt den Dialog von der Versionssammlung ab (Dialog schliesst).</summary>
    public void Detach()
    {
        _source.CollectionChanged -= OnSourceChanged;
    }

    private void OnSourceChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // NewItems can be null for an Add; then a full rebuild keeps the list consistent.
                if (e.NewItems is not null)
                {
                    foreach (VersionItemViewModel item in e.NewItems)
                        InsertSorted(item);
                    break;
                }
                Rebuild();
                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems is not null)
                {
                    foreach (VersionItemViewModel item in e.OldItems)
                    {
                        // A removed row must not stay selected, or HasSelectedVersion would stay
                        // true for a row that is gone.
                        if (SelectedVersion == item) SelectedVersion = null;
                        Versions.Remove(item);
                    }
                    break;
                }
                Rebuild();
                break;
            default:
                // Reset, Replace and Move are not merged in place; re-sorting the whole source
                // covers them all.
                Rebuild();
                break;
        }
    }

    private void Rebuild()
    {
        // Drop a selection that is no longer in the source before the list is refilled.
        if (SelectedVersion is not null && !_source.Contains(SelectedVersion))
            SelectedVersion = null;
        Versions.Clear();
        foreach (var item in _source.OrderByDescending(v => v.TimeStamp))
            Versions.Add(item);
    }

    /// <summary>
    /// Setzt einen hinzugefuegten Eintrag an die ihm gebuehrende Stelle (neueste
    /// zuerst), ohne die ganze Liste neu aufzubauen.
    /// </summary>
    private void InsertSorted(VersionItemViewModel item)
    {
        int i = 0;
        while (i < Versions.Count && Versions[i].TimeStamp >= item.TimeStamp) i++;
        Versions.Insert(i, item);
    }
}
