/*
 * Shows a question in a window, sends it to the AI service in the background and fills in the
 * returned HTML when it arrives. Fragen builds the question from a localized format string with
 * the name and address, and FragenFreitext opens the window before starting the request without
 * awaiting it. HolenAsync takes the routing service from the app's service container or builds
 * one, and passes the license hash, the UI language and a token tied to the window's lifetime.
 * Closing the window cancels that token, and HolenAsync then returns without touching any control.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App;
using DorsaTia.App.Controls;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views.Pois;

/// <summary>
/// Fenster, das die Antwort der Ki auf eine Frage zu einem Poi laedt und in einem
/// <see cref="HtmlPanel"/> darstellt. Schliesst das Fenster vorzeitig, wird die Anfrage abgebrochen.
/// </summary>
public partial class PoiAiInfoWindow : Window
{
    private const int Tokengrenze = 2048;
    private const double Temperatur = 1.0;

    private readonly CancellationTokenSource _abbruch = new();

    public PoiAiInfoWindow()
    {
        InitializeComponent();
    }

    public static void Fragen(Window? besitzer, string name, string adresse)
        => FragenFreitext(besitzer, string.Format(Loc.Instance["Poi_Ai_Question"], name, adresse));

    /// <summary>
    /// Startet die Anfrage mit einer beliebigen Frage und oeffnet das Fenster.
    /// </summary>
    public static void FragenFreitext(Window? besitzer, string frage)
    {
        var fenster = new PoiAiInfoWindow();
        fenster.Frage.Text = frage;
        fenster.Hinweis.Text = Loc.Instance["Poi_Ai_Working"];
        fenster.Antwort.IsVisible = false;
        fenster.Show(besitzer);
        // The task is discarded rather than awaited, and request failures are caught inside
        // HolenAsync, so the window appears at once while the answer loads.
        _ = fenster.HolenAsync(frage);
    }

    private async Task HolenAsync(string frage)
    {
        string? antwort = null;
        try
        {
            // With no service container or no registered service, a new service constructed with
            // null is used instead.
            var ki = App.Services?.GetService(typeof(AiRoutingService)) as AiRoutingService
                     ?? new AiRoutingService(null);
            antwort = await ki.RequestRouteHtmlAsync(frage, Tokengrenze, Temperatur,
                LizenzSha1(), null, Loc.Instance.Culture.TwoLetterISOLanguageName, _abbruch.Token);
        }
        catch (Exception fehler)
        {
            DebugLog.Write($"PoiAiInfoWindow.HolenAsync failed: {fehler.Message}");
        }

        // Once the window has closed, the token is cancelled and the controls are left alone. A
        // cancellation exception caught above only leaves antwort null.
        if (_abbruch.IsCancellationRequested) return;
        Balken.IsIndeterminate = false;
        Balken.Value = 100;
        // A null, empty or whitespace answer, including one left by a caught failure, shows the
        // failure text and keeps the answer panel hidden.
        if (string.IsNullOrWhiteSpace(antwort))
        {
            Hinweis.Text = Loc.Instance["Poi_Ai_Failed"];
            return;
        }
        Hinweis.IsVisible = false;
        Antwort.IsVisible = true;
        Antwort.Text = antwort;
    }

    private static string? LizenzSha1()
    {
        var manager = LicenseGate.Current;
        // With no license manager or an empty key, null is sent in place of the hash.
        return manager is not null && !string.IsNullOrEmpty(manager.LicenseKey)
            ? LicenseHelper.GetSha1(manager.LicenseKey)
            : null;
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();

    protected override void OnClosed(EventArgs e)
    {
        // Cancels a pending request so HolenAsync stops at its cancellation check instead of
        // updating a closed window.
        _abbruch.Cancel();
        base.OnClosed(e);
    }
}
