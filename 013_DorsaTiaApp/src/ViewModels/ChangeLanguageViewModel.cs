/*
 * Lets the user pick the interface language from a fixed list and stores the choice. The
 * constructor picks the starting entry from the given or stored code, then the current UI culture,
 * and then the first list entry. Finde resolves each of these codes. Ok stores the chosen code
 * under "Language", saves it and calls Schliessen with true, while Cancel calls it with false.
 * IstAenderung compares the chosen code with the stored one.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public sealed partial class ChangeLanguageViewModel : ObservableObject
{
    public static readonly IReadOnlyList<Oberflaechensprache> AlleSprachen =
    [
        new("en-US", "English (United States)"),
        new("de-DE", "Deutsch (Deutschland)"),
        new("fr-FR", "Français (France)"),
        new("es-ES", "Español (España)"),
        new("it-IT", "Italiano (Italia)"),
        new("pt-PT", "Português (Portugal)"),
        new("nl-NL", "Nederlands (Nederland)"),
    ];

    private readonly ISettingsService _settings;

    [ObservableProperty] private Oberflaechensprache _gewaehlt;

    public ChangeLanguageViewModel(ISettingsService settings, string? aktuelleSprache = null)
    {
        _settings = settings;
        // With no argument the stored "Language" value is read, and a null from the settings
        // becomes an empty string, which Finde turns into null.
        string aktuell = aktuelleSprache ?? settings.Get<string>("Language", "")
                         ?? "";
        // A stored "de-AT" has no exact match, so Finde returns "de-DE" through its family.
        _gewaehlt = Finde(aktuell) ?? Finde(CultureInfo.CurrentUICulture.Name) ??
                    AlleSprachen[0];
    }

    /// <summary>Passende Sprache zu einem Code; fällt auf die Sprachfamilie zurück.</summary>
    public static Oberflaechensprache? Finde(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        var exakt = AlleSprachen.FirstOrDefault(s =>
            s.Code.Equals(code, System.StringComparison.OrdinalIgnoreCase));
        if (exakt is not null) return exakt;
        // For "de-AT" the family is "de", and the match needs "de-", so a code such as "den" would
        // not match.
        string familie = code.Split('-')[0];
        return AlleSprachen.FirstOrDefault(s => s.Code.StartsWith(familie + "-",
            System.StringComparison.OrdinalIgnoreCase));
    }

    public IReadOnlyList<Oberflaechensprache> Sprachen => AlleSprachen;

    public bool IstFreieEdition => MainWindowViewModel.IsFreeEdition;

    public System.Action<bool>? Schliessen { get; set; }

    /// <summary>
    /// Case is ignored, so a stored "de-de" counts as no change when "de-DE" is chosen.
    /// </summary>
    public bool IstAenderung => !string.Equals(Gewaehlt.Code, _settings.Get<string>(
        "Language",
        "") ?? "",
        System.StringComparison.OrdinalIgnoreCase);

    [RelayCommand]
    private void Ok()
    {
        // The code is stored and saved before Schliessen reports true, so a handler that reads the
        // settings afterwards finds the new value.
        _settings.Set("Language", Gewaehlt.Code);
        _settings.Save();
        Schliessen?.Invoke(true);
    }

    [RelayCommand]
    private void Cancel() => Schliessen?.Invoke(false);
}
