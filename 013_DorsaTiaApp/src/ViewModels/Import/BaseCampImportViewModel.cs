/*
 * Builds the state of a selection dialog for the entries of a GDB stock. Each entry from
 * BaseCampInhalt.Lies becomes a BaseCampZeile, and readable ones start out chosen. Every change to
 * a row's Gewaehlt runs MeldeAuswahl, which recounts the chosen routes and waypoints into
 * AuswahlText and raises change notices for the selection. Quick-pick commands go through Setze,
 * which never chooses a row that is not selectable. Importieren and Abbrechen both set Bestaetigt
 * before invoking Schliessen, so the caller can read Bestaetigt and GewaehlterBestand after
 * closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.Core.Import;

namespace DorsaTia.App.ViewModels.Import;

/// <summary>
/// Eine auswählbare Zeile des BaseCamp-Dialogs. Unlesbare Einträge bleiben sichtbar,
/// sind aber nicht wählbar.
/// </summary>
public sealed partial class BaseCampZeile : ObservableObject
{
    public BaseCampZeile(BaseCampEintrag eintrag)
    {
        Eintrag = eintrag;
    }

    public BaseCampEintrag Eintrag { get; }

    public BaseCampArt Art => Eintrag.Art;

    public string Name => Eintrag.Name;

    public bool IstWaehlbar => Eintrag.Lesbar;

    [ObservableProperty]
    private bool _gewaehlt;

    public string Beschreibung
    {
        get
        {
            // Any kind other than Route or Track, Wegpunkt included, gets the waypoint label.
            var art = Art switch
            {
                BaseCampArt.Route => Loc.Instance["Bc_Sel_Route"],
                BaseCampArt.Track => Loc.Instance["Bc_Sel_Track"],
                _ => Loc.Instance["Bc_Sel_Waypoint"],
            };

            // This check comes first, so an unreadable route shows the not-readable note instead
            // of its point count.
            if (!Eintrag.Lesbar)
                return $"{art} · {Loc.Instance["Bc_Sel_NotReadable"]}";
            if (Art == BaseCampArt.Route)
                return $"{art} · {string.Format(Loc.Instance["Bc_Sel_Points"], Eintrag.Punkte)}";
            return art;
        }
    }
}

/// <summary>
/// Eigener Dialog für das BaseCamp (.gdb): Routen, Wegpunkte und Tracks erscheinen als
/// einzelne Zeilen, mit Schnellwahl "alle Routen", "alle Wegpunkte" und "alle Tracks".
/// Unlesbare Einträge bleiben sichtbar, aber ausgegraut.
/// </summary>
public sealed partial class BaseCampImportViewModel : ObservableObject
{
    public BaseCampImportViewModel(GdbBestand bestand, string herkunft)
    {
        Bestand = bestand ?? throw new ArgumentNullException(nameof(bestand));
        Herkunft = herkunft ?? string.Empty;
        foreach (var eintrag in BaseCampInhalt.Lies(bestand))
        {
            // Gewaehlt is set in the initializer, before the handler below is attached, so
            // building the rows triggers no MeldeAuswahl calls.
            var zeile = new BaseCampZeile(eintrag)
            {
                // Lesbare Einträge sind vorgewählt, unlesbare nicht.
                Gewaehlt = eintrag.Lesbar,
            };
            zeile.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(BaseCampZeile.Gewaehlt))
                    MeldeAuswahl();
            };
            Zeilen.Add(zeile);
        }
        // Needed because the preselection above raised no handler; this fills AuswahlText for the
        // initial state.
        MeldeAuswahl();
    }

    public GdbBestand Bestand { get; }

    /// <summary>Herkunft des Bestands.</summary>
    public string Herkunft { get; }

    public ObservableCollection<BaseCampZeile> Zeilen { get; } = new();

    /// <summary>Ob der Nutzer bestätigt hat; sonst soll nichts passieren.</summary>
    public bool Bestaetigt { get; private set; }

    public Action? Schliessen { get; set; }

    public int AnzahlRouten => BaseCampInhalt.Zaehle(Zeilen.Select(z => z.Eintrag), BaseCampArt.Route);

    public int AnzahlWegpunkte => BaseCampInhalt.Zaehle(Zeilen.Select(z => z.Eintrag), BaseCampArt.Wegpunkt);

    /// <summary>
    /// Counts every track, readable or not, directly over the rows, while routes and waypoints are
    /// counted through BaseCampInhalt.Zaehle.
    /// </summary>
    public int AnzahlTracks => Zeilen.Count(z => z.Art == BaseCampArt.Track);

    public bool HatRouten => AnzahlRouten > 0;

    public bool HatWegpunkte => AnzahlWegpunkte > 0;

    public bool HatUnlesbareTracks => Zeilen.Any(z => z.Art == BaseCampArt.Track && !z.IstWaehlbar);

    public bool HatLesbareTracks => Zeilen.Any(z => z.Art == BaseCampArt.Track && z.IstWaehlbar);

    /// <summary>Hinweis am Knopf "alle Tracks".</summary>
    public string TrackKnopfHinweis =>
        AnzahlTracks > 0 ? TrackHinweis : Loc.Instance["Bc_Sel_NoTracks"];

    /// <summary>
    /// With 3 tracks, the count 3 is formatted into the unreadable-tracks text. With none, the
    /// result is empty and TrackKnopfHinweis falls back to the no-tracks text.
    /// </summary>
    public string TrackHinweis => AnzahlTracks > 0
        ? string.Format(Loc.Instance["Bc_Sel_TracksUnreadable"], AnzahlTracks)
        : string.Empty;

    public bool HatAuswahl => Zeilen.Any(z => z.Gewaehlt);

    [ObservableProperty]
    private string _auswahlText = string.Empty;

    /// <summary>Die gewählten Einträge.</summary>
    public IReadOnlyList<BaseCampEintrag> Auswahl =>
        Zeilen.Where(z => z.Gewaehlt).Select(z => z.Eintrag).ToList();

    /// <summary>
    /// Auswahl builds a new list on each read, so this filters the current selection at the moment
    /// it is read.
    /// </summary>
    public GdbBestand GewaehlterBestand => BaseCampInhalt.Filtere(Bestand, Auswahl);

    [RelayCommand]
    private void AlleWaehlen() => Setze(_ => true);

    [RelayCommand]
    private void KeineWaehlen() => Setze(_ => false);

    [RelayCommand]
    private void AlleRouten() => Ergaenze(BaseCampArt.Route);

    [RelayCommand]
    private void AlleWegpunkte() => Ergaenze(BaseCampArt.Wegpunkt);

    [RelayCommand]
    private void AlleTracks() => Ergaenze(BaseCampArt.Track);

    [RelayCommand]
    private void Importieren()
    {
        // With nothing chosen, the dialog stays open and Bestaetigt keeps its value.
        if (!HatAuswahl)
            return;
        Bestaetigt = true;
        Schliessen?.Invoke();
    }

    [RelayCommand]
    private void Abbrechen()
    {
        Bestaetigt = false;
        Schliessen?.Invoke();
    }

    /// <summary>
    /// Schnellwahl: wählt alle Einträge der Art <paramref name="art"/> zusätzlich zu dem,
    /// was schon gewählt ist – Bestandsauswahl bleibt erhalten.
    /// </summary>
    private void Ergaenze(BaseCampArt art)
    {
        // Example: a chosen waypoint stays chosen while AlleRouten adds every selectable route. A
        // chosen row that is not selectable is cleared, because Setze requires IstWaehlbar.
        Setze(z => z.Art == art || z.Gewaehlt);
    }

    private void Setze(Func<BaseCampZeile, bool> regel)
    {
        foreach (var zeile in Zeilen)
            zeile.Gewaehlt = zeile.IstWaehlbar && regel(zeile);
        MeldeAuswahl();
    }

    private void MeldeAuswahl()
    {
        var routen = Zeilen.Count(z => z.Gewaehlt && z.Art == BaseCampArt.Route);
        var wegpunkte = Zeilen.Count(z => z.Gewaehlt && z.Art == BaseCampArt.Wegpunkt);
        // Only routes and waypoints go into the text; chosen tracks are not counted here.
        AuswahlText = string.Format(Loc.Instance["Bc_Sel_Chosen"], routen, wegpunkte);
        OnPropertyChanged(nameof(HatAuswahl));
        OnPropertyChanged(nameof(Auswahl));
        ImportierenCommand.NotifyCanExecuteChanged();
    }
}
