/*
 * Shows a 3D terrain page in an embedded browser for a map position. Coordinates come in through
 * SetzeKarte and update the header. When the sync box is checked, they restart a 300 ms timer
 * whose tick calls Neuaufbau. Neuaufbau fills the template from Terrain3DVorlage with position,
 * zoom, the Cesium key, the checkbox options and optional GPX data, writes it to a file and points
 * Browser at that file. Checkbox states are loaded from the settings service on open and saved on
 * each change; nothing is built before the window has opened.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Infoseiten;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class Terrain3DWindow : DockableWindow
{
    public override string PersistanceName => "Terrain3DView";

    /// <summary>Einstellungsschlüssel der Optionshaken.</summary>
    public const string KeySync = "Terrain3DIsSyncEnabled";

    public const string KeyLabels = "Terrain3DIsShowLabelsEnabled";

    public const string KeyBuildings = "Terrain3DIsShowBuildingsEnabled";

    public const string KeyWater = "Terrain3DIsShowWaterEnabled";

    public const string KeyFog = "Terrain3DIsShowFogEnabled";

    public const string KeyLightning = "Terrain3DIsLightningEnabled";

    /// <summary>Der Einstellungs-Dienst der Anwendung.</summary>
    public ISettingsService? Einstellungen { get; set; }

    /// <summary>
    /// Liefert die GPX-Daten, die in der Ansicht mit angezeigt werden. Ist er leer,
    /// wird ohne GPX-Daten gezeichnet.
    /// </summary>
    public Func<string?>? GpxLieferant { get; set; }

    /// <summary>
    /// These defaults stay in use until the first SetzeKarte call. The header shows values only
    /// after that call, since ZeigeKopf is called nowhere else.
    /// </summary>
    private double _breite = 47.0, _laenge = 11.0, _zoom = 10.0;
    /// <summary>
    /// Set only at the end of OnOpened. Before that, SetzeKarte merely stores coordinates and
    /// Neuaufbau returns, so the first build happens in OnOpened with the latest stored position.
    /// </summary>
    private bool _bereit;
    /// <summary>
    /// True while OnOpened assigns the saved states, so the change handlers neither write them back
    /// to settings nor rebuild once per box.
    /// </summary>
    private bool _hakenSetzen;
    /// <summary>
    /// Passed by ref to Terrain3DVorlage.Schreibe on every build, so its value carries over from
    /// one build to the next.
    /// </summary>
    private string? _letzteDatei;

    private readonly DispatcherTimer _timer;

    public Terrain3DWindow()
    {
        InitializeComponent();
        RegisterTitleBar(TitleBar);

        // Gummiband: ein Zoomen loest mehrere Neuaufbauten nacheinander aus
        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        _timer.Tick += (_, _) =>
        {
            // Stopping first makes the timer fire once per burst instead of rebuilding every 300
            // ms.
            _timer.Stop();
            Neuaufbau();
        };

        Opened += OnOpened;
        Closed += (_, _) =>
        {
            _timer.Stop();
            Terrain3DVorlage.Aufraeumen();
        };
    }

    [SuppressMessage("Maintainability", "MA0051",
        Justification = "Öffnen und Schließen werkeln an der Ansicht (Bedienhilfen binden)")]
    private void OnOpened(object? sender, EventArgs e)
    {
        ISettingsService? einstellungen = Einstellungen;

        // The finally block resets the flag even if reading a setting throws, so later clicks are
        // still handled.
        _hakenSetzen = true;
        try
        {
            // Sync defaults to on and all other options to off; without a settings service the
            // same defaults apply.
            SyncBox.IsChecked = einstellungen?.Get(KeySync, defaultValue: true) ?? true;
            LabelsBox.IsChecked = einstellungen?.Get(KeyLabels, defaultValue: false) ?? false;
            BuildingsBox.IsChecked = einstellungen?.Get(KeyBuildings, defaultValue: false) ?? false;
            WaterBox.IsChecked = einstellungen?.Get(KeyWater, defaultValue: false) ?? false;
            FogBox.IsChecked = einstellungen?.Get(KeyFog, defaultValue: false) ?? false;
            LightBox.IsChecked = einstellungen?.Get(KeyLightning, defaultValue: false) ?? false;
        }
        finally
        {
            _hakenSetzen = false;
        }

        // Read before the first Neuaufbau below, so the initial build already sees the stored
        // token or null.
        MapApiKeys.PersonalCesiumKey = einstellungen?.Get<string?>("CesiumAccessToken", null);

        _bereit = true;
        Neuaufbau();
    }

    /// <summary>
    /// Zeigt neue Koordinaten. Mit gesetztem Haken zeichnet die Ansicht neu - nach dem
    /// Gummiband von 300 ms.
    /// </summary>
    public void SetzeKarte(double breite, double laenge, double zoom)
    {
        _breite = breite;
        _laenge = laenge;
        _zoom = zoom;

        ZeigeKopf();

        if (!_bereit || SyncBox.IsChecked != true)
            return;

        // Restarting the interval on each call coalesces bursts: calls at 0, 100 and 200 ms lead
        // to one build at about 500 ms.
        _timer.Stop();
        _timer.Start();
    }

    private void ZeigeKopf()
    {
        // The "#" drops a leading zero, so 0.5 shows as ".50000", and 47.123456 rounds to
        // "47.12346" with the current culture's decimal separator.
        BreiteText.Text = _breite.ToString("#.00000", CultureInfo.CurrentCulture);
        LaengeText.Text = _laenge.ToString("#.00000", CultureInfo.CurrentCulture);
        ZoomText.Text = _zoom.ToString("#.00", CultureInfo.CurrentCulture);
    }

    private Terrain3DOptionen Optionen() => new(
        LabelsBox.IsChecked == true,
        BuildingsBox.IsChecked == true,
        FogBox.IsChecked == true,
        WaterBox.IsChecked == true,
        LightBox.IsChecked == true);

    [SuppressMessage("Maintainability", "MA0051",
        Justification = "schreibt ausschliesslich die Ansicht um")]
    private void Neuaufbau()
    {
        if (!_bereit)
            return;

        try
        {
            string? vorlage = Terrain3DVorlage.Lies();
            if (vorlage is null)
            {
                Melde(Loc.Instance["Is_Text_PageUnavailable"]);
                return;
            }

            string? gpx = null;
            string? quelle = GpxLieferant?.Invoke();
            // A null or empty string from the provider means the page is built without GPX data.
            if (!string.IsNullOrEmpty(quelle))
                gpx = Terrain3DSeite.GpxDataUri(quelle);

            string html = Terrain3DSeite.BaueHtml(
                vorlage, _breite, _laenge, _zoom,
                MapApiKeys.Fuer(MapApiKeys.Dienst.Cesium), Optionen(), gpx);
            // A null result means the page file could not be written; the user gets the same
            // message as for a missing template.
            string? datei = Terrain3DVorlage.Schreibe(html, ref _letzteDatei);
            if (datei is null)
            {
                Melde(Loc.Instance["Is_Text_PageUnavailable"]);
                return;
            }

            Browser.Source = new Uri(datei);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"Terrain3DWindow.Neuaufbau fehlgeschlagen: {ex.GetType().Name}: {ex.Message}");
            Melde(Loc.Instance["Is_Text_PageUnavailable"]);
        }
    }

    private void Melde(string text)
    {
        DebugLog.Write($"Terrain3DWindow: {text}");
        // The message box is not awaited, so Neuaufbau returns at once while the box is still
        // open.
        _ = MessageBox.ShowAsync(this, text, icon: MessageBoxIcon.Information);
    }

    private void OnSyncChanged(object? sender, RoutedEventArgs e)
    {
        if (_hakenSetzen)
            return;

        // Saved immediately. Turning sync off does not rebuild; later SetzeKarte calls then only
        // update the header.
        Einstellungen?.Set(KeySync, SyncBox.IsChecked == true);
        Einstellungen?.Save();

        // Wieder eingeschaltet: dann einmal nachziehen
        if (SyncBox.IsChecked == true)
            Neuaufbau();
    }

    private void OnOptionChanged(object? sender, RoutedEventArgs e)
    {
        if (_hakenSetzen)
            return;

        ISettingsService? einstellungen = Einstellungen;
        if (einstellungen is not null)
        {
            // All five options are written regardless of which box changed, so the stored set
            // always matches the boxes.
            einstellungen.Set(KeyLabels, LabelsBox.IsChecked == true);
            einstellungen.Set(KeyBuildings, BuildingsBox.IsChecked == true);
            einstellungen.Set(KeyWater, WaterBox.IsChecked == true);
            einstellungen.Set(KeyFog, FogBox.IsChecked == true);
            einstellungen.Set(KeyLightning, LightBox.IsChecked == true);
            einstellungen.Save();
        }

        // Rebuilds even without a settings service, so option changes still show up.
        Neuaufbau();
    }

    private void OnGetAccessTokenClick(object? sender, RoutedEventArgs e) =>
        SearchResultViewModel.OpenUrl("https://www.cesium.com");

    private void OnRefreshClick(object? sender, RoutedEventArgs e) => Neuaufbau();

    private void OnFullScreenClick(object? sender, RoutedEventArgs e)
    {
        ToggleFullScreen();
        // The icon is chosen from IsFullScreen after the toggle, so it reflects the state actually
        // reached.
        FullScreenButton.Content = IsFullScreen ? "\uE1D8" : "\uE1D9";
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();
}
