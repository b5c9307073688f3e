using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.Core.Karte3D;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Services;
using DorsaTia.Core.Maps;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Helpers;
using Loc = DorsaTia.App.Localization.Loc;

namespace DorsaTia.App.Views;

/// <summary>3D-Kartenansicht: Lädt eine MapLibre-Seite aus Ressourcen.</summary>
public partial class Map3DWindow : DockableWindow
{
    public override string PersistanceName => "Map3DView";

    /// <summary>Einstellungsschlüssel für die 3D-Beschriftung.</summary>
    public const string SchluesselBeschriftung = "Is3DMapLabelsVisible";

    /// <summary>Neigung der 3D-Kamera in Grad.</summary>
    const double Neigung = 62.0;

    /// <summary>Überhöhung des Geländes.</summary>
    const double Ueberhoehung = 1.4;

    /// <summary>Die Kachelvorlagen. Der Schlüssel steht nie in einer Vorlage,
    /// sondern wird erst beim Initialisieren angehängt.</summary>
    const string LuftbildVorlage =
        "https://atlas.microsoft.com/map/tile?api-version=2024-04-01" +
        "&tilesetId=microsoft.imagery&zoom={z}&x={x}&y={y}";
    const string BeschriftungVorlage =
        "https://atlas.microsoft.com/map/tile?api-version=2024-04-01" +
        "&tilesetId=microsoft.base.labels&zoom={z}&x={x}&y={y}&view=Unified";
    const string GelaendeVorlage =
        "https://s3.amazonaws.com/elevation-tiles-prod/terrarium/{z}/{x}/{y}.png";

    bool _bereit;
    string? _letzterRoutenaufruf;
    double _startBreite;
    double _startLaenge;
    double _startZoom;
    IReadOnlyList<(double Bs, double Ls)>? _route;
    string? _routenfarbe;

    /// <summary>Einstellungsdienst, in dem die Sichtbarkeit der Beschriftung gespeichert wird.</summary>
    public ISettingsService? Einstellungen { get; set; }

    /// <summary>Konstruktor: Initialisiert die Komponenten und legt die Standardwerte fest.</summary>
    public Map3DWindow()
    {
        // Fallback start position and zoom for the case that SetzeStart is never called before the
        // window opens.
        _startBreite = 47.0;
        _startLaenge = 11.0;
        _startZoom = 10.0;
        InitializeComponent();
        RegisterTitleBar(TitleBar);
        // The page is loaded only once the window is open, because the web view has to exist
        // before it can take a source.
        Opened += async (_, _) => await LadeSeiteAsync();
    }

    /// <summary>Öffnet die Seite und wartet, bis sie sich meldet.
    /// Erst dann nimmt sie Aufrufe an - vorher ist das Element leer.</summary>
    async Task LadeSeiteAsync()
    {
        var adresse = Karte3DSeite.Adresse();
        if (adresse == null) { DebugLog.Write("Map3DWindow: Die Seite liess sich nicht auspacken."); return; }

        try { Browser.Source = new Uri(adresse); }
        catch (Exception e) { DebugLog.Write($"Map3DWindow: Die Seite liess sich nicht laden: {e}"); return; }

        // Die Seite meldet sich, sobald ihr Skript steht.
        for (int versuch = 0; versuch < 40 && !_bereit; versuch++)
        {
            // Polls at most 40 times at 250 ms, about ten seconds in total, before giving up on
            // the page.
            await Task.Delay(250);
            try
            {
                // The result comes back as text, so the check looks for "true" in it instead of
                // parsing a boolean.
                var eintrag = await Browser.InvokeScript("typeof window.tdInit === 'function'");
                _bereit = eintrag != null && eintrag.Contains("true", StringComparison.OrdinalIgnoreCase);
            }
            catch { }
        }

        // Without a reported page every later script call is dropped by the guards in RufeAsync
        // and RufeOhneProtokollAsync.
        if (!_bereit)
        {
            DebugLog.Write("Map3DWindow: Die Seite hat sich nicht gemeldet.");
            return;
        }
        await InitialisiereAsync();
    }

    /// <summary>Kacheln und Anfangszustand an die Seite übergeben.
    /// Das Luftbild ist ein Azure-Produkt: Ohne Pro-Lizenz wird die Seite nicht aufgebaut.</summary>
    async Task InitialisiereAsync()
    {
        // Without a valid licence tdInit is never sent, so the page stays empty even though
        // _bereit is true.
        if (!ProFeatures.IsProValid)
        {
            DebugLog.Write("Map3DWindow: Ohne Pro-Lizenz keine Azure-Kacheln - Seite nicht aufgebaut.");
            return;
        }

        string schluessel = MapApiKeys.Fuer(MapApiKeys.Dienst.AzureMaps);
        var sprache = Loc.Instance.Culture.Name;
        var daten = new Dictionary<string, object>
        {
            ["luftbildUrl"] = LuftbildVorlage + "&subscription-key=" + schluessel,
            ["beschriftungUrl"] = BeschriftungVorlage + "&language=" + sprache + "&subscription-key=" + schluessel,
            ["gelaendeUrl"] = GelaendeVorlage,
            ["lat"] = _startBreite,
            ["lon"] = _startLaenge,
            ["zoom"] = Karte3DRegeln.KameraZoom(_startZoom),
            ["neigung"] = Neigung,
            ["drehung"] = 0.0,
            ["ueberhoehung"] = Ueberhoehung,
            ["hinweisLuftbild"] = "© Microsoft, © TomTom",
        };
        // This call goes through the unlogged path because the tile addresses carry the
        // subscription key.
        await RufeOhneProtokollAsync("tdInit(" + JsonSerializer.Serialize(daten) + ");");

        // Labels default to visible when no settings service is set or no value is stored yet.
        bool mitBeschriftung = Einstellungen?.Get<bool>(SchluesselBeschriftung, true) ?? true;
        // Setting IsChecked raises OnLabelsToggled, which saves the same value again and sends a
        // second label call.
        if (LabelsButton != null) LabelsButton.IsChecked = mitBeschriftung;
        await RufeAsync(Karte3DRegeln.BaueSetLabels(mitBeschriftung));

        // Eine Strecke, die schon vor dem Laden der Seite gesetzt wurde, jetzt zeichnen.
        if (_route != null) await SetzeRouteAsync(_route, _routenfarbe);
    }

    /// <summary>Strecke und Routenfarbe festhalten.
    /// Steht die Seite schon, wird die Strecke auch gezeichnet.</summary>
    public async Task SetzeRouteAsync(IReadOnlyList<(double Bs, double Ls)> punkte, string? farbeHex)
    {
        // The route is kept even before the page is ready so that InitialisiereAsync can draw it
        // later.
        _route = punkte;
        _routenfarbe = farbeHex;
        if (!_bereit || punkte == null) return;

        string aufruf = Karte3DRegeln.BaueSetRoute(punkte, farbeHex);

        // Eine unveränderte Strecke wird nicht neu gezeichnet.
        if (!Karte3DRegeln.HatSichGeaendert(_letzterRoutenaufruf, aufruf)) return;
        // Remembered before the call is sent, so a failed call is not repeated for the same route.
        _letzterRoutenaufruf = aufruf;

        await RufeAsync(aufruf);
        // Den Zoom anpassen, damit die gesamte Route in einer 3D-Kameraansicht sichtbar ist.
        await RufeAsync(Karte3DRegeln.BaueFitRoute(Neigung));
    }

    /// <summary>Die 3D-Kamera folgt der Hauptkarte.</summary>
    public Task FolgeKarteAsync(double breite, double laenge, double hauptkartenZoom)
        => RufeAsync(Karte3DRegeln.BaueSetCamera(breite, laenge, hauptkartenZoom));

    /// <summary>Die gesamte Strecke in der 3D-Kameraansicht anzeigen.</summary>
    void OnFitRouteClick(object? sender, RoutedEventArgs e) => _ = RufeAsync(Karte3DRegeln.BaueFitRoute(Neigung));

    /// <summary>Ob der Kameraflug gerade läuft.</summary>
    bool _flugLaeuft;

    /// <summary>Den Kameraflug starten oder anhalten.</summary>
    async void OnFlightClick(object? sender, RoutedEventArgs e)
    {
        if (_flugLaeuft)
        {
            // The flag flips only after the call returns, so it changes even if the script fails.
            await RufeAsync("tdStopFlight();");
            _flugLaeuft = false;
        }
        else
        {
            await RufeAsync("tdStartFlight({zoom:13,neigung:58});");
            _flugLaeuft = true;
        }
        if (FlightButton != null)
            FlightButton.Content = _flugLaeuft ? "\uE769" : "\uE768";
    }

    /// <summary>Straßen- und Ortsnamen im 3D-Kartenbild anzeigen. Wird gespeichert.</summary>
    async void OnLabelsToggled(object? sender, RoutedEventArgs e)
    {
        // Toggles before the page is ready are neither saved nor sent.
        if (!_bereit || LabelsButton == null) return;
        bool an = LabelsButton.IsChecked == true;
        Einstellungen?.Set(SchluesselBeschriftung, an);
        Einstellungen?.Save();
        await RufeAsync(Karte3DRegeln.BaueSetLabels(an));
    }

    /// <summary>Das 3D-Fenster schließen.</summary>
    void OnCloseClick(object? sender, RoutedEventArgs e) => Close();

    /// <summary>Führt ein Skript in der Seite aus. Fehler werden protokolliert.</summary>
    async Task RufeAsync(string skript)
    {
        // Calls made before the page reports readiness are discarded, not queued.
        if (!_bereit) return;
        try { await Browser.InvokeScript(skript); }
        catch (Exception e) { DebugLog.Write($"Map3DWindow: '{Kurz(skript)}' fehlgeschlagen: {e.Message}"); }
    }

    /// <summary>Die erste Initialisierung enthält Schlüssel in den Azure-Kachel-Adressen
    /// und darf deshalb nicht protokolliert werden.</summary>
    async Task RufeOhneProtokollAsync(string skript)
    {
        if (!_bereit) return;
        try { await Browser.InvokeScript(skript); }
        catch (Exception e) { DebugLog.Write("Map3DWindow: tdInit fehlgeschlagen: " + e.GetType().Name); }
    }

    /// <summary>Das Skript für das Protokoll kürzen.</summary>
    static string Kurz(string s) => s.Length > 60 ? s[..60] + "…" : s;
}
