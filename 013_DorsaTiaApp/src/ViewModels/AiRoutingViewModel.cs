/*
 * Backs the AI route tool. It keeps the start, via and end text, a prompt template and the
 * returned HTML, sends a filled-in prompt to AiRoutingService, and turns the HTML table of stops
 * into a GpxRoute that it hands to MainWindowViewModel.ImportAiRoute. Each editable value is
 * written to ISettingsService as soon as it changes, through the generated OnXChanged hooks, and
 * PersistOnClose writes them again and saves. Named prompts come from AiPromptStore, and choosing
 * one in SelectedPrompt loads its text into Prompt. While a request runs, a background loop eases
 * ProgressValue toward 100 until StopProgress cancels it, and IsRunning gates the Create and
 * Cancel commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// View-model for the "AI routing" tool. Holds the per-tool state
/// (Start/Vias/End/Prompt/Result) and keeps it in the settings.
/// </summary>
public partial class AiRoutingViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _main;
    private readonly ISettingsService _settings;
    private readonly IGeocodingService _geocoding;
    private readonly AiRoutingService _aiService;

    // sustained state
    [ObservableProperty]
    private string _start = "";
    [ObservableProperty]
    private string _vias = "";
    [ObservableProperty]
    private string _end = "";
    [ObservableProperty]
    private string _prompt = DefaultPrompt;

    /// <summary>Saved prompts — the named templates.</summary>
    public ObservableCollection<string> SavedPrompts { get; } = new ObservableCollection<string>();

    /// <summary>
    /// Holds a name from SavedPrompts or null; a null selection leaves Prompt as it is and persists
    /// an empty name.
    /// </summary>
    [ObservableProperty]
    private string? _selectedPrompt;

    /// <summary>
    /// The raw HTML of the last answer, after code fences are stripped; the generated setter also
    /// raises HasResult, which ImportRoute and ClearRoute use as their CanExecute.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasResult))]
    private string _resultHtml = "";

    /// <summary>
    /// Bound to the progress bar; the easing loop keeps it between 0 and 100, and StopProgress puts
    /// it back to 0.
    /// </summary>
    [ObservableProperty]
    private int _progressValue;
    [ObservableProperty]
    private bool _isRunning;
    [ObservableProperty]
    private string _statusText = string.Empty;

    /// <summary>
    /// An empty or whitespace-only result counts as no result, so import and clear stay disabled.
    /// </summary>
    public bool HasResult => !string.IsNullOrWhiteSpace(ResultHtml);

    /// <summary>
    /// Font zoom of the readable result page, controlled by the − / + buttons
    /// in the toolbar.
    /// </summary>
    [ObservableProperty]
    private double _zoomFactor;
    /// <summary>
    /// Computed on every read, so OnResultHtmlChanged and OnZoomFactorChanged must raise its change
    /// by hand.
    /// </summary>
    public string DisplayHtml => AiHtmlFormatter.ToReadableHtml(ResultHtml, ZoomFactor);

    public bool IsFreeEdition => LicenseGate.IsFreeEdition;

    /// <summary>
    /// Rounding to two decimals keeps repeated steps at exact values such as 1.1 and 1.2 instead of
    /// building up float drift, and the upper cap is 3.0.
    /// </summary>
    [RelayCommand]
    private void IncreaseFont() => ZoomFactor = Math.Min(3.0, Math.Round(ZoomFactor + 0.1, 2));
    /// <summary>
    /// Same step downward, floored at 0.5: for example 0.6 goes to 0.5, and a further press stays
    /// at 0.5.
    /// </summary>
    [RelayCommand]
    private void DecreaseFont() => ZoomFactor = Math.Max(0.5, Math.Round(ZoomFactor - 0.1, 2));

    /// <summary>Set by the view: shows the upgrade page for the free edition.</summary>
    public Func<Task>? ShowGoProRequested { get; set; }

    /// <summary>Set by the view: opens the saved-prompt browser dialog and returns
    /// the chosen prompt's text (or null if cancelled).</summary>
    public Func<Task<string?>>? PickPromptToOpen { get; set; }

    /// <summary>Set by the view: asks for a name and returns it (null if cancelled).</summary>
    public Func<Task<string?>>? PickPromptNameToSave { get; set; }

    /// <summary>
    /// The default prompt — the generic scenic-route template.
    /// [START], [END], [VIAS] and [LANGUAGE] are substituted by BuildPrompt.
    /// </summary>
    public static readonly string DefaultPrompt =
        "Create a scenic motorcycle route from [START] to [END] starting this week.\n\n" +
        "ROUTING STRATEGY:\n" +
        " - First calculate a logical primary driving corridor from START to END.\n" +
        " - The route must follow a continuous forward geographic progression.\n" +
        " - Each stop must lie further along the route direction than the previous stop.\n" +
        " - Distance from START must strictly increase with every stop.\n" +
        " - Do NOT include backtracking, detours longer than 15 km, or U-turns.\n" +
        " - All additional stops must be located directly on or within a maximum deviation of 15 km from the calculated main route.\n\n" +
        "Integrate these mandatory stops into the forward progression: [VIAS]\n" +
        "If necessary, reorder them logically to avoid backtracking while still travelling from START to END.\n\n" +
        "Add the following stops with full, standardized addresses and average GPS coordinates:\n" +
        " - Scenic points of interest\n" +
        " - Highlights for taking pictures\n" +
        " - Mid price restaurants for breakfast (placed in the first third of the route)\n" +
        " - Mid price restaurants for lunch (placed around the middle of the route)\n" +
        " - Mid price restaurants for dinner (placed in the final third of the route)\n" +
        " - Mid price hotels with private parking (only if total distance exceeds 300 kilometres, placed between 300–400 km from START)\n" +
        " - Gas stations approximately every 200 kilometres from START (allowed deviation ±30 km, must be directly on or max 5 km off the route)\n\n" +
        "ADDRESS FORMATTING RULES:\n" +
        " - Provide full clean postal address in the format: Street + House number, Postal Code City, Region, Country\n" +
        " - Do not include the name or components like parking area, viewpoint, museum entrance etc.\n" +
        " - Avoid ambiguous or partial addresses (no just 'city center' or 'road LZ-202')\n" +
        " - Ensure the address matches the GPS coordinates given\n" +
        " - Use proper diacritics and correct local spelling\n\n" +
        "ACCESSIBILITY VALIDATION RULES:\n" +
        " - Ensure that all stops can be reached step by step without detours or U-turns.\n" +
        " - Ensure that each coordinate lies directly on a publicly accessible road.\n" +
        " - Do NOT place coordinates on hiking trails, cliffs, water, private property or off-road terrain.\n" +
        " - Coordinates must correspond to a motorbike-accessible paved road or official parking area.\n" +
        " - Ensure that a road vehicle can legally reach each stop.\n" +
        " - Avoid panoramic viewpoint coordinates that are not directly road-accessible.\n\n" +
        "OUTPUT REQUIREMENTS:\n" +
        " - Sort all stops strictly by increasing distance from START.\n" +
        " - Ensure each stop has a unique integer Id.\n" +
        " - Format all results as an HTML table with the columns: Id | Name | Latitude | Longitude | Address.\n" +
        " - Format the result as a complete HTML web page in a dark design.\n\n" +
        "Append additional information on:\n" +
        " - Vignettes\n" +
        " - Tolls\n" +
        " - Seasonal closures\n" +
        " - Best time of year for this route\n\n" +
        "Create the response in language: [LANGUAGE]\n" +
        "Do not ask any questions.";

    /// <summary>
    /// Loads the sustained state straight into the backing fields, which skips the generated change
    /// hooks, so startup does not write the same values back to settings.
    /// </summary>
    public AiRoutingViewModel(MainWindowViewModel main, ISettingsService settings,
        IGeocodingService geocoding, AiRoutingService aiService)
    {
        _main = main;
        _settings = settings;
        _geocoding = geocoding;
        _aiService = aiService;

        // seed the default prompt templates
        AiPromptStore.EnsureDefaults();

        _start = _settings.Get<string>("AiRoutingStart", "") ?? "";
        _vias = _settings.Get<string>("AiRoutingVias", "") ?? "";
        _end = _settings.Get<string>("AiRoutingEnd", "") ?? "";
        _resultHtml = _settings.Get<string>("AiRoutingResultHtml", "") ?? "";
        _zoomFactor = _settings.Get<double>("AiRoutingZoomFactor", 1.0);
        // The stored zoom is accepted between 0.3 and 5.0, which is wider than the 0.5–3.0 the
        // buttons allow; anything outside that range falls back to 1.0.
        if (_zoomFactor < 0.3 || _zoomFactor > 5.0) _zoomFactor = 1.0;

        // The prompt list has to be filled before the saved selection is checked against it.
        RefreshPrompts();
        // last-used named prompt is restored; then its stored text replaces the
        // initial DefaultPrompt so you get back exactly what you saved under it.
        // Falls back to the default template the first time.
        var selectedPrompt = _settings.Get<string>("AiRoutingSelectedPrompt", "Simple-Prompt");
        // An empty or unknown saved name falls back to "Simple-Prompt" if it exists, otherwise to
        // the first listed name, or to null when the store is empty. An empty name saved by
        // ResetPrompt therefore reopens on "Simple-Prompt" and not on DefaultPrompt.
        if (string.IsNullOrEmpty(selectedPrompt) || !SavedPrompts.Contains(selectedPrompt))
            selectedPrompt = SavedPrompts.Contains("Simple-Prompt")
                ? "Simple-Prompt"
                : SavedPrompts.FirstOrDefault();
        // Setting SelectedPrompt fires OnSelectedPromptChanged → populates Prompt
        // from the stored prompt (or keeps the default when nothing is selected).
        SelectedPrompt = selectedPrompt;
    }

    /// <summary>Reloads the saved prompt names, keeping the selection if it still exists.</summary>
    public void RefreshPrompts()
    {
        // The selection is captured before Clear because the name has to be checked against the
        // reloaded list.
        var selected = SelectedPrompt;
        SavedPrompts.Clear();
        foreach (var name in AiPromptStore.List())
            SavedPrompts.Add(name);
        // Reassigning an unchanged name raises no change hook, because the generated setter
        // compares values, so Prompt is not reloaded from the store here.
        if (selected != null && SavedPrompts.Contains(selected))
            SelectedPrompt = selected;
    }

    [RelayCommand]
    private void ResetPrompt()
    {
        // The selection is cleared first; its hook persists an empty name and leaves Prompt alone,
        // and then the default template is put in.
        SelectedPrompt = null;
        Prompt = DefaultPrompt;
    }

    [RelayCommand]
    private async Task OpenPrompt()
    {
        if (PickPromptToOpen == null) return;
        // The picker returns the chosen text, or null when cancelled, in which case the current
        // prompt is kept.
        var text = await PickPromptToOpen();
        if (text != null)
            Prompt = text;
    }

    [RelayCommand]
    private async Task SavePrompt()
    {
        if (PickPromptNameToSave == null) return;
        var name = await PickPromptNameToSave();
        // A blank or cancelled name saves nothing.
        if (string.IsNullOrWhiteSpace(name)) return;

        AiPromptStore.Save(name, Prompt);
        RefreshPrompts();
        // The lookup ignores case, so a name typed in another casing still finds its listed entry.
        // If none matches, the selection becomes null. Selecting a new name reloads Prompt from
        // the store through OnSelectedPromptChanged.
        SelectedPrompt = SavedPrompts.FirstOrDefault(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
        StatusText = string.Format(Loc.Instance["Aivm_PromptSaved"], name);
    }

    private CancellationTokenSource? _progressCts;
    [RelayCommand(CanExecute = nameof(CanCreateRoute))]
    private async Task CreateRoute()
    {
        try
        {
            // Setting IsRunning disables CreateRoute and enables Cancel through
            // OnIsRunningChanged; the finally block clears it again by way of StopProgress.
            IsRunning = true;
            StatusText = Localization.Loc.Instance["Aivm_CreatingRoute"];
            StartProgress();

            var promptText = BuildPrompt();
            // The licence argument is LicenseHelper.GetSha1 of the key, or null when there is no
            // licence or its key is empty.
            var licence = LicenseGate.Current?.LicenseKey is { Length: > 0 } key
                ? LicenseHelper.GetSha1(key)
                : null;
            // A two-letter ISO code, for example "de" for a German UI culture, unlike the display
            // name that BuildPrompt puts into the prompt text.
            var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            var html = await _aiService.RequestRouteHtmlAsync(promptText, 2048, 1.0, licence, null, lang);
            // A blank answer keeps the previous ResultHtml and only reports that no response came
            // back.
            if (!string.IsNullOrWhiteSpace(html))
            {
                ResultHtml = AiRouteParser.StripCodeFences(html);
                StatusText = Localization.Loc.Instance["Aivm_RouteCreated"];
            }
            else
            {
                StatusText = Localization.Loc.Instance["Aivm_NoResponse"];
            }
        }
        catch (Exception ex)
        {
            // Every failure ends up here as a status message; nothing is rethrown to the command.
            StatusText = string.Format(Localization.Loc.Instance["Aivm_Error"], ex.Message);
        }
        finally
        {
            StopProgress();
        }
    }

    /// <summary>
    /// Both Start and End must be non-blank, and Vias is optional. OnStartChanged, OnEndChanged and
    /// OnIsRunningChanged re-query this.
    /// </summary>
    private bool CanCreateRoute() => !IsRunning && !string.IsNullOrWhiteSpace(Start) && !string.IsNullOrWhiteSpace(End);

    private bool CanCancel() => IsRunning;

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel()
    {
        // Stops the progress ramp, resets IsRunning and ProgressValue, and reports cancellation.
        StopProgress();
        StatusText = Loc.Instance["Aivm_Cancelled"];
    }

    /// <summary>
    /// Replaces the [START]/[END]/[LANGUAGE]/[VIAS] placeholders of the prompt
    /// template and appends the units hint.
    /// </summary>
    private string BuildPrompt()
    {
        // The units hint from Core.Teilen.KiDokumentPrompt.EinheitenBitte is appended after the
        // substitutions. [LANGUAGE] becomes the culture's display name, such as "English (United
        // States)".
        var prompt = Prompt
            .Replace("[START]", Start)
            .Replace("[END]", End)
            .Replace("[LANGUAGE]", CultureInfo.CurrentUICulture.DisplayName)
            + Core.Teilen.KiDokumentPrompt.EinheitenBitte;   // Einheiten-Hinweis
        // With Vias "Nice, Monaco", the line ending in ": [VIAS]" becomes ": Nice, Monaco".
        if (!string.IsNullOrWhiteSpace(Vias))
            prompt = prompt.Replace("[VIAS]", Vias);
        else
        {
            // no VIAs: drop the whole mandatory-stops line
            var lines = prompt.Split('\n').ToList();
            // Only the first line containing the placeholder is dropped; the surrounding lines of
            // the template stay as they are.
            var viaLine = lines.FirstOrDefault(l => l.Contains("[VIAS]"));
            if (viaLine != null)
            {
                lines.Remove(viaLine);
                prompt = string.Join("\n", lines);
            }
        }
        return prompt;
    }

    [RelayCommand(CanExecute = nameof(HasResult))]
    private void ClearRoute()
    {
        // Emptying the result also persists the empty string and disables import and clear through
        // OnResultHtmlChanged.
        ResultHtml = string.Empty;
        ProgressValue = 0;
        StatusText = Loc.Instance["Aivm_ResultCleared"];
    }

    /// <summary>
    /// "Import Route": parses the stops (Name/Latitude/Longitude/Address) out of
    /// the AI's HTML table and creates an additive route for the map.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasResult))]
    private async Task ImportRoute()
    {
        // Creating routes is a Pro feature (FREE: show a notice + the upgrade dialog)
        if (LicenseGate.IsFreeEdition)
        {
            // In the free edition nothing is parsed; the upgrade page is shown only if the view
            // has set the callback.
            StatusText = Loc.Instance["Aivm_ImportProOnly"];
            if (ShowGoProRequested != null) await ShowGoProRequested();
            return;
        }

        var waypoints = AiRouteParser.ParseWaypoints(ResultHtml);
        // An HTML answer without a recognisable stop table produces no route at all.
        if (waypoints.Count == 0)
        {
            StatusText = Loc.Instance["Aivm_NoWaypoints"];
            return;
        }

        // Resolve each stop's coordinates and hand one "<start> - <end>" route
        // over. Resolution takes network round-trips per stop — run it on the
        // shared progress dialog.
        ProgressInfoManager.Current.Open(Loc.Instance["Aivm_GatheringInfo"], 0, waypoints.Count, 0, nameof(ImportRoute));
        try
        {
            // The route is named from the start and end text, for example "Munich - Venice".
            var route = new GpxRoute { Name = Start + " - " + End };
            foreach (var wp in waypoints)
            {
                ProgressInfoManager.Current.Increment(nameof(ImportRoute));
                // A cancel is checked before each stop is resolved; returning here hands over no
                // partial route, and finally still closes the dialog.
                if (ProgressInfoManager.Current.IsCancellationRequested)
                {
                    StatusText = Loc.Instance["Aivm_ImportCancelled"];
                    return;
                }
                // Stops are resolved one after another, in the order the parser returned them, so
                // the route keeps the table's order.
                var (lat, lon) = await ResolveLocationAsync(wp);
                route.RoutePoints.Add(new GpxRoutePoint(lat, lon) { Name = wp.Name, Address = wp.Address });
            }

            // MainWindowViewModel receives the complete route only after every stop has been
            // resolved.
            _main.ImportAiRoute(route);
            StatusText = string.Format(Loc.Instance["Aivm_RouteImported"], route.RoutePoints.Count);
        }
        catch (Exception ex)
        {
            StatusText = string.Format(Loc.Instance["Aivm_ImportFailed"], ex.Message);
        }
        finally
        {
            ProgressInfoManager.Current.Close(nameof(ImportRoute));
        }
    }

    /// <summary>
    /// A geocode of the address is only trusted when it lands within 50 km of the
    /// coordinates the AI supplied; otherwise the waypoint keeps its own coordinates.
    /// </summary>
    private async Task<(double Lat, double Lon)> ResolveLocationAsync(AiWaypoint wp)
    {
        // A stop without an address keeps the AI's coordinates and makes no geocoding call.
        if (string.IsNullOrWhiteSpace(wp.Address)) return (wp.Lat, wp.Lon);
        try
        {
            // Only the first geocoding hit is considered.
            var found = (await _geocoding.SearchAsync(wp.Address)).FirstOrDefault();
            if (found != null)
            {
                var local = new GeoLocation(wp.Lat, wp.Lon);
                // DistanceTo is divided by 1000 before it is compared with 50. For example, AI
                // coordinates of 46.0,11.0 and a hit at 46.3,11.0 are about 33 km apart, so the
                // hit is used; a hit at 46.6,11.0 is about 67 km away, so it is rejected.
                if (local.DistanceTo(found.Location) / 1000.0 < 50.0)
                    return (found.Location.Latitude, found.Location.Longitude);
            }
        }
        catch (Exception ex)
        {
            // Geocoding errors are only traced, so one failing stop does not abort the whole
            // import.
            Trace.WriteLine("AiRoutingViewModel.ResolveLocationAsync failed: " + ex.Message);
        }
        // fallback: the AI's own coordinates
        return (wp.Lat, wp.Lon);
    }

    /// <summary>
    /// Resets the bar and ramps it toward 100 with an exponential easing while
    /// the (slow) AI request runs — stopped by StopProgress when the request returns.
    /// </summary>
    private void StartProgress()
    {
        // Cancels any earlier ramp but keeps IsRunning, which CreateRoute has just set to true.
        StopProgress(resetRunning: false);
        _progressCts = new CancellationTokenSource();
        // The loop captures its own token, so a later StartProgress that replaces _progressCts
        // cannot revive or disturb this loop.
        var token = _progressCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                // ProgressValue is bound to the UI, so every write is marshalled to the UI thread
                // from this background task.
                await Dispatcher.UIThread.InvokeAsync(() => ProgressValue = 0);
                for (double increment = 0; !token.IsCancellationRequested; increment++)
                {
                    // Step 0 gives 0, and step 14 gives 100·(1−e^−0.7) ≈ 50; each further step
                    // closes a shrinking share of the gap to 100.
                    var newValue = 100 * (1 - Math.Exp(-0.05 * increment));
                    await Dispatcher.UIThread.InvokeAsync(() => ProgressValue = (int)newValue);
                    // The wait grows with the value: about 100 ms at 0, about 1.2 s near 50 and
                    // about 15 s near 100, so the bar creeps more and more slowly as it nears the
                    // end.
                    await Task.Delay((int)(100 * Math.Exp(0.05 * newValue)), token);
                }
            }
            catch (TaskCanceledException) { /* request returned */ }
            catch (Exception ex)
            {
                Trace.WriteLine("AiRoutingViewModel.StartProgress failed: " + ex.Message);
            }
        });
    }

    private void StopProgress(bool resetRunning = true)
    {
        // Cancel wakes the pending Task.Delay with a TaskCanceledException. Nulling the field
        // makes repeated calls no-ops, and exceptions from Cancel or Dispose are swallowed.
        try { _progressCts?.Cancel(); _progressCts?.Dispose(); _progressCts = null; }
        catch { }
        // Only StartProgress passes false, so the running state survives the restart of the ramp.
        if (resetRunning)
        {
            IsRunning = false;
            ProgressValue = 0;
        }
    }

    /// <summary>Persists sustained state when the window closes.</summary>
    public void PersistOnClose()
    {
        // The edited prompt text is not stored here; on the next start it comes back from
        // AiPromptStore under the selected name. ZoomFactor is already written on every change.
        _settings.Set("AiRoutingStart", Start);
        _settings.Set("AiRoutingVias", Vias);
        _settings.Set("AiRoutingEnd", End);
        _settings.Set("AiRoutingResultHtml", ResultHtml);
        _settings.Set("AiRoutingSelectedPrompt", SelectedPrompt ?? "");
        _settings.Save();
        // Cancels a ramp that may still be running, so it does not keep touching ProgressValue
        // after close.
        StopProgress();
    }

    partial void OnStartChanged(string value)
    {
        _settings.Set("AiRoutingStart", value);
        // Start is one of the two required fields, so the Create button's state is re-evaluated.
        CreateRouteCommand.NotifyCanExecuteChanged();
    }

    partial void OnViasChanged(string value)
    {
        // Vias is optional, so no command state depends on it.
        _settings.Set("AiRoutingVias", value);
    }

    partial void OnEndChanged(string value)
    {
        _settings.Set("AiRoutingEnd", value);
        CreateRouteCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedPromptChanged(string? value)
    {
        // Persists the name on every change, with an empty string when the selection is cleared.
        _settings.Set("AiRoutingSelectedPrompt", value ?? "");
        if (!string.IsNullOrEmpty(value))
        {
            var text = AiPromptStore.Read(value);
            // If the store has no text for the name, the current Prompt is kept.
            if (text != null)
                Prompt = text;
        }
    }

    partial void OnResultHtmlChanged(string value)
    {
        _settings.Set("AiRoutingResultHtml", value);
        OnPropertyChanged(nameof(DisplayHtml));
        // Both commands use HasResult as their CanExecute, and that depends on this value.
        ImportRouteCommand.NotifyCanExecuteChanged();
        ClearRouteCommand.NotifyCanExecuteChanged();
    }

    partial void OnIsRunningChanged(bool value)
    {
        // Create is disabled and Cancel enabled while a request runs, and the reverse once it
        // ends.
        CreateRouteCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
    }

    partial void OnZoomFactorChanged(double value)
    {
        // Each zoom step is saved at once and re-renders DisplayHtml at the new size.
        _settings.Set("AiRoutingZoomFactor", value);
        OnPropertyChanged(nameof(DisplayHtml));
    }
}
