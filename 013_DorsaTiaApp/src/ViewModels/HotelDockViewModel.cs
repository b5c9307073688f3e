namespace DorsaTia.App.ViewModels;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Hotels;

/// <summary>
/// Zustand und Verhalten des eingebetteten Hotelportals strikt MVVM,
/// OS-frei: die Navigation und das Merken bindet die Oberfläche über Aktionen
/// ein, der Takt eine Option (<see cref="HotelDockOptions"/>).
/// </summary>
public sealed partial class HotelDockViewModel : ObservableObject
{
    /// <summary>Die Adresse des eingebetteten Hotelportals (Startseite = Standard).</summary>
    public const string SchluesselAdresse = "HotelSearchUrl";

    /// <summary>Ob das Hotelportal eingebettet geführt wird, oder extern im Terminal.</summary>
    public const string SchluesselAktiv = "HotelDockActive";

    /// <summary>Die Höhe des Hotelfensters (Option; im Fenster per Schieber einstellbar).</summary>
    public const string SchluesselHoehe = "HotelDockHeight";

    /// <summary>Die gewählte Unterkunft je Liste &amp; Land (aus der Liste).</summary>
    [ObservableProperty]
    private HotelFavorit? _gewaehlterFavorit;

    /// <summary>Die Adresse der Liste, die gerade im Hotelfenster steht.</summary>
    [ObservableProperty]
    private string _aktuelleAdresse = "";

    /// <summary>Der Fund der aktuellen Hotelseite, null sofern keine Unterkunft gefunden.</summary>
    [ObservableProperty]
    private HotelFund? _fund;

    /// <summary>Ob die aktuelle Unterkunft einen Ort trägt, die Karte zeigt.</summary>
    public bool HatFund => this.Fund is { HatOrt: true };

    /// <summary>Zeigt die hinterlegten Unterkünft (aus der Liste).</summary>
    public ObservableCollection<HotelFavorit> Favoriten { get; } = new();

    /// <summary>
    /// Navigiert das Portal zu einer Adresse, Plattform und Terminal binden an ihre
    /// Ansicht (das Eingabefeld folgt über das Binden der aktuellen Adresse).
    /// </summary>
    public Action<string>? Navigiere { get; set; } = null!;

    /// <summary>
    /// Merkt sich die aktuell geöffnete Adresse, die Adressleiste steht unten, beim
    /// Öffnen des Fensters schlägt sie die zuletzt geöffnete Liste wieder auf.
    /// </summary>
    public Action<string>? MerkeAdresse { get; set; } = null!;

    /// <summary>Zeigt einen gefundenen Ort auf der Karte.</summary>
    public Action<double, double>? ZeigeAufKarte { get; set; } = null!;

    /// <summary>
    /// Builds the favourites list for the given language and preselects the entry whose address
    /// matches the page that will open, so the dock starts on the list the user last saw.
    /// </summary>
    public HotelDockViewModel(string sprache, string gemerkteAdresse)
    {
        foreach (var f in HotelFavoriten.Fuer(sprache))
        {
            this.Favoriten.Add(f);
        }

        // Die zur Sprache passende Liste öffnen,
        // nie die der anderen Sprache.
        var adresse = HotelFavoriten.ZuOeffnendeAdresse(gemerkteAdresse, sprache);
        // Assigned to the backing fields, not the properties, so OnGewaehlterFavoritChanged does
        // not fire here: nothing is remembered or navigated while the view is still being built.
        this._aktuelleAdresse = adresse;
        // The comparison ignores case; if no favourite matches the address, no entry is selected
        // and the address still stands.
        this._gewaehlterFavorit = this.Favoriten.FirstOrDefault(f => string.Equals(f.Adresse, adresse, StringComparison.OrdinalIgnoreCase));
    }

    partial void OnGewaehlterFavoritChanged(HotelFavorit? value)
    {
        // A cleared selection keeps the current page and the current find as they are.
        if (value is null)
        {
            return;
        }

        // Verbindliche Reihenfolge: zuerst die Adresse der
        // Liste merken, dann die Navigation,
        // den Fund verwerfen (der Folgewert liefert er nach dem Laden).
        this.AktuelleAdresse = value.Adresse;
        // The old find is dropped before navigating, so the map and display never show the
        // previous lodging while the new page loads; WerteSeiteAus sets the new one.
        this.Fund = null;
        // Remembering comes before navigating, so the address is already stored if the window
        // closes during the load.
        this.MerkeAdresse?.Invoke(value.Adresse);
        this.Navigiere?.Invoke(value.Adresse);
    }

    /// <summary>
    /// Der Fund ändert Wörter und Ort: Anzeige und Karte folgen ihm
    /// – hier einmal, gleich ob die Seite die Zeichenfolge
    /// oder den Takt liefert.
    /// </summary>
    partial void OnFundChanged(HotelFund? value)
    {
        // HatFund is computed from Fund, so bindings must be told explicitly that it changed.
        this.OnPropertyChanged(nameof(this.HatFund));

        // The map only moves when the find carries a location; a null find or one without a
        // location leaves the map where it is.
        if (value is { HatOrt: true })
        {
            // HatOrt is taken to mean both coordinates have values, so the null-forgiving reads
            // are relied on here.
            this.ZeigeAufKarte?.Invoke(value.Breite!.Value, value.Laenge!.Value);
        }
    }

    /// <summary>
    /// Liest, nach dem Laden einer Hotelseite, die Unterkunft aus:
    /// außerhalb der Hotelseiten kein Fund.
    /// </summary>
    public void WerteSeiteAus(string adresse, string quelltext)
        => this.Fund = HotelSeitenLeser.IstHotelseite(adresse) ? HotelSeitenLeser.Lies(quelltext) : null;
}
