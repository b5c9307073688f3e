/*
 * Presents one chosen pass in a dialog. The constructor fixes the pass, the country text and which
 * of four route actions are allowed. The display properties turn the pass's raw data values into
 * localized text each time they are read. Every command ends in Finish, which stores the chosen
 * action in Result and then passes it to CloseRequested, so the view decides how to close. The
 * availability flags are read-only, so each command's enabled state is settled at construction.
 * Cancel has no condition and reports None.
 */
namespace DorsaTia.App.ViewModels;

using System;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Passes;

/// <summary>
///     Dialog zu einem auf der Karte gewählten Pass: zeigt seine Eigenschaften (Name, Höhe,
///     Steigung, Art, Oberfläche, Autoverkehr, Kurvigkeit, Winterschließung, Land) und bietet
///     Routenaktionen an (neue Route starten, in die aktuelle Route einfügen, Route hier beenden,
///     Straßenansicht öffnen). Welche Aktionen möglich sind, legt der Aufrufer fest.
/// </summary>
public sealed partial class PassDialogViewModel : ObservableObject
{
    public PassDialogViewModel(Pass pass, string countryDisplayName, bool canStartNewRoute = true, bool canIntegrate = false, bool canEndHere = true, bool canOpenStreetView = true)
    {
        this.Pass = pass;
        // A null or empty display name falls back to the country name stored on the pass, so a
        // caller without a localized name still gets text.
        this.CountryDisplay = string.IsNullOrEmpty(countryDisplayName) ? pass.CountryName : countryDisplayName;
        this.CanStartNewRoute = canStartNewRoute;
        this.CanIntegrate = canIntegrate;
        this.CanEndHere = canEndHere;
        this.CanOpenStreetView = canOpenStreetView;
    }

    public Pass Pass { get; }

    public string Name => this.Pass.Name;

    public string CountryDisplay { get; }

    public string CountryColor => this.Pass.CountryColor;

    public string ElevationDisplay => Einheiten.Hoehe(this.Pass.Elevation, 0);

    // Steigung gerundet als Prozent; ohne Wert ein Gedankenstrich.
    public string GradientDisplay => !(this.Pass.Gradient <= 0)
        ? string.Format(CultureInfo.CurrentCulture, Loc.Instance["Pass_GradientAbout"], (int)Math.Round(this.Pass.Gradient, MidpointRounding.AwayFromZero))
        : "–";

    public string TypeDisplay => TranslateType(this.Pass.Type);

    // Oberfläche der Straße am Pass (Datenform: "asphalt"/"gravel"/"unpaved").
    public string SurfaceDisplay => TranslateSurface(this.Pass.Surface);

    // Autoverkehr entlang der Passstraße (Datenform: "off_road"/"very_low"/"low"/"medium"/
    // "high"/"very_high"). Werte außerhalb der Tabelle werden unverändert angezeigt.
    public string TrafficDisplay => TranslateTraffic(this.Pass.Traffic);

    // Kurvigkeit der Passstraße ("low"/"medium"/"high").
    public string CurvinessDisplay => TranslateCurviness(this.Pass.Curviness);

    // Winterschließung symbolisch: Schneeflocke, wenn der Pass im Winter gesperrt ist, sonst Sonne.
    public string WinterDisplay => this.Pass.WinterClosed ? "\u2744" : "\u2600";

    public string LabelCountry => Loc.Instance["Pass_Country"];

    public string LabelElevation => Loc.Instance["Pass_Elevation"];

    public string LabelType => Loc.Instance["Pass_Type"];

    public string LabelGradient => Loc.Instance["Pass_Gradient"];

    public string LabelSurface => Loc.Instance["Pass_Surface"];

    public string LabelTraffic => Loc.Instance["Pass_Traffic"];

    public string LabelCurviness => Loc.Instance["Pass_Curviness"];

    public string LabelWinter => Loc.Instance["Pass_Winter"];

    /// <summary>
    /// Holds the enum's default value until a command runs.
    /// </summary>
    public PassDialogAction Result { get; private set; }

    /// <summary>
    /// These four flags are get-only and feed the CanExecute of the matching commands. Availability
    /// therefore cannot change while the dialog is open, and no re-query of the commands is ever
    /// raised.
    /// </summary>
    public bool CanStartNewRoute { get; }

    public bool CanIntegrate { get; }

    public bool CanEndHere { get; }

    public bool CanOpenStreetView { get; }

    /// <summary>
    /// If nothing is attached, Finish still records Result but nothing closes the dialog.
    /// </summary>
    public Action<PassDialogAction>? CloseRequested { get; set; }

    [RelayCommand(CanExecute = nameof(CanStartNewRoute))]
    private void StartNewRoute()
    {
        this.Finish(PassDialogAction.StartNewRoute);
    }

    [RelayCommand(CanExecute = nameof(CanIntegrate))]
    private void IntegrateIntoRoute()
    {
        this.Finish(PassDialogAction.IntegrateIntoRoute);
    }

    [RelayCommand(CanExecute = nameof(CanEndHere))]
    private void EndRouteHere()
    {
        this.Finish(PassDialogAction.EndRouteHere);
    }

    [RelayCommand(CanExecute = nameof(CanOpenStreetView))]
    private void OpenStreetView()
    {
        this.Finish(PassDialogAction.OpenStreetView);
    }

    [RelayCommand]
    private void Cancel()
    {
        this.Finish(PassDialogAction.None);
    }

    private void Finish(PassDialogAction action)
    {
        // Result is assigned first, so a CloseRequested handler that reads Result instead of its
        // argument sees the same action.
        this.Result = action;
        this.CloseRequested?.Invoke(action);
    }

    // Übersetzt die Oberfläche über Loc.
    private static string TranslateSurface(string? value)
    {
        // A null or empty surface shows as empty text rather than the dash used for a missing
        // gradient.
        if (string.IsNullOrEmpty(value)) {
            return string.Empty;
        }

        // The comparisons ignore case, so "Asphalt" and "ASPHALT" map to the same key. Any other
        // value, for example "sand", is returned exactly as it came.
        if (string.Equals(value, "asphalt", StringComparison.OrdinalIgnoreCase)) {
            return Loc.Instance["Pass_Surface_Asphalt"];
        }

        if (string.Equals(value, "gravel", StringComparison.OrdinalIgnoreCase)) {
            return Loc.Instance["Pass_Surface_Gravel"];
        }

        if (string.Equals(value, "unpaved", StringComparison.OrdinalIgnoreCase)) {
            return Loc.Instance["Pass_Surface_Unpaved"];
        }

        return value;
    }

    // Autoverkehr entlang der Passstraße. Deckt die sprachneutralen Datenschlüssel
    // ab (off_road/very_low/low/medium/high/very_high); andere Werte sind durchgereicht.
    private static string TranslateTraffic(string? value)
    {
        // Each value is compared as a whole string, so "low" never matches "very_low" and the
        // order of these checks does not matter.
        if (string.IsNullOrEmpty(value)) {
            return string.Empty;
        }

        if (string.Equals(value, "off_road", StringComparison.OrdinalIgnoreCase)) {
            return Loc.Instance["Pass_Traffic_OffRoad"];
        }

        if (string.Equals(value, "very_low", StringComparison.OrdinalIgnoreCase)) {
            return Loc.Instance["Pass_Traffic_VeryLow"];
        }

        if (string.Equals(value, "low", StringComparison.OrdinalIgnoreCase)) {
            return Loc.Instance["Pass_Traffic_Low"];
        }

        if (string.Equals(value, "medium", StringComparison.OrdinalIgnoreCase)) {
            return Loc.Instance["Pass_Traffic_Medium"];
        }

        if (string.Equals(value, "high", StringComparison.OrdinalIgnoreCase)) {
            return Loc.Instance["Pass_Traffic_High"];
        }

        if (string.Equals(value, "very_high", StringComparison.OrdinalIgnoreCase)) {
            return Loc.Instance["Pass_Traffic_VeryHigh"];
        }

        // Unlisted traffic levels appear raw in the dialog.
        return value;
    }

    // Kurvigkeit der Passstraße ("low"/"medium"/"high").
    private static string TranslateCurviness(string? value)
    {
        // This follows the same pattern as surface and traffic: empty in gives empty out, the
        // three known levels are looked up, and anything else passes through unchanged.
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        if (string.Equals(value, "low", StringComparison.OrdinalIgnoreCase))
        {
            return Loc.Instance["Pass_Curviness_Low"];
        }

        if (string.Equals(value, "medium", StringComparison.OrdinalIgnoreCase))
        {
            return Loc.Instance["Pass_Curviness_Medium"];
        }

        if (string.Equals(value, "high", StringComparison.OrdinalIgnoreCase))
        {
            return Loc.Instance["Pass_Curviness_High"];
        }

        return value;
    }

    /// <summary>
    /// Maps the type values Pass, Wasserscheide and Knackpunkt, matched without regard to case, to
    /// their localization keys. Null or empty yields empty text, and any other value is shown
    /// unchanged.
    /// </summary>
    private static string TranslateType(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        if (string.Equals(value, "Pass", StringComparison.OrdinalIgnoreCase))
        {
            return Loc.Instance["Pass_Type_Pass"];
        }

        if (string.Equals(value, "Wasserscheide", StringComparison.OrdinalIgnoreCase))
        {
            return Loc.Instance["Pass_Type_Watershed"];
        }

        if (string.Equals(value, "Knackpunkt", StringComparison.OrdinalIgnoreCase))
        {
            return Loc.Instance["Pass_Type_Crux"];
        }

        return value;
    }
}
