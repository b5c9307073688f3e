using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.ViewModels.Pois;
using PoiLookupItem = DorsaTia.App.ViewModels.Pois.PoiLookupItem;
using DorsaTia.Core.Services;
using DorsaTia.Data;

namespace DorsaTia.App.ViewModels.Contacts;

/// <summary>
/// ViewModel des Kontakte-Import-Dialogs. Der Import legt POIs an – denen wird KEINE Gruppe zugeordnet,
/// daher kann der Nutzer hier stattdessen/zusätzlich eine beliebige Typ- und/oder Kategorie wählen.
/// Die Auswahl (inkl. "kein Typ"/"keine Kategorie") wird zwischen den Importen gemerkt.
/// </summary>
public partial class ContactImportDialogViewModel : ViewModelBase
{
    public const string SettingTypeName = "ContactDefaultPOITypeName";
    public const string SettingCategoryName = "ContactDefaultPOICategoryName";

    private readonly TdDatabase? _db;
    private readonly ISettingsService? _settings;

    [ObservableProperty] private PoiLookupItem? _selectedType;
    [ObservableProperty] private PoiLookupItem? _selectedCategory;

    public ObservableCollection<PoiLookupItem> Types { get; } = [];
    public ObservableCollection<PoiLookupItem> Categories { get; } = [];

    public ContactImportDialogViewModel(TdDatabase db, ISettingsService settings)
    {
        _db = db;
        _settings = settings;

        LadeTypen();
        LadeKategorien();

        // A null settings service yields null here, so both selections start empty.
        var letzterTyp = settings?.Get<string?>(SettingTypeName, null);
        var letzteKategorie = settings?.Get<string?>(SettingCategoryName, null);

        // Restore the last choice by name, assigning the backing fields so no change notification
        // fires during construction. A name with no matching item leaves the selection empty.
        _selectedType = Types.FirstOrDefault(t => t.Name == letzterTyp);
        _selectedCategory = Categories.FirstOrDefault(c => c.Name == letzteKategorie);
    }

    public string Title => Loc.Instance["Ct_Title_ImportContacts"];
    public string Subtitle => Loc.Instance["Ct_Subtitle_ImportContacts"];

    [RelayCommand]
    private void ClearType() => SelectedType = null;

    [RelayCommand]
    private void ClearCategory() => SelectedCategory = null;

    /// <summary>Zugriff auf die Datenbank für den Übergang in die Typ-/Kategorie-Verwaltung (ViewLocator).</summary>
    public TdDatabase? Db => _db;

    /// <summary>Öffnet die Verwaltungsansicht (wird vom Dialog gesetzt); die Befehle laden danach die Liste neu.</summary>
    public Func<PoiLookupKind, Task>? EditLookupsAsync { get; set; }

    [RelayCommand]
    private async Task EditTypeAsync()
    {
        // Without a callback nothing opens and the list is not reloaded.
        if (EditLookupsAsync is null) return;
        await EditLookupsAsync(PoiLookupKind.Type);
        // Reload after the editor closes so added, renamed or deleted types show up.
        LadeTypen();
    }

    [RelayCommand]
    private async Task EditCategoryAsync()
    {
        if (EditLookupsAsync is null) return;
        await EditLookupsAsync(PoiLookupKind.Category);
        LadeKategorien();
    }

    public void LadeTypen()
    {
        // Keep the selected name before clearing, because the list is rebuilt with new item
        // instances and the selection can only be matched again by name.
        var gewaehlt = SelectedType?.Name;
        Types.Clear();
        if (_db is not null)
        {
            // Sorted case-insensitively by the current culture, so the list order follows the UI
            // language.
            foreach (var t in _db.PoiTypes.GetAll().OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase))
                Types.Add(new PoiLookupItem(t.Id, t.Name ?? string.Empty, PoiIcons.GetIconPath(null, t)));
        }
        // Reselect by name, so a type that was renamed or deleted in the editor leaves nothing
        // selected.
        SelectedType = gewaehlt is null ? null : Types.FirstOrDefault(t => t.Name == gewaehlt);
    }

    public void LadeKategorien()
    {
        // Same name-based reselection as for types, for the same reason.
        var gewaehlt = SelectedCategory?.Name;
        Categories.Clear();
        if (_db is not null)
        {
            foreach (var c in _db.PoiCategories.GetAll().OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase))
                Categories.Add(new PoiLookupItem(c.Id, c.Name ?? string.Empty, PoiIcons.GetIconPath(c, null)));
        }
        SelectedCategory = gewaehlt is null ? null : Categories.FirstOrDefault(c => c.Name == gewaehlt);
    }

    /// <summary>
    /// Löst Typ und Kategorie auf – legt sie bei Bedarf an – und merkt die Auswahl für den nächsten Import.
    /// Ist jeweils nichts gewählt, fällt der fehlende auf seinen Standardwert («Kontakt») zurück.
    /// </summary>
    public (int TypeId, int CategoryId) Aufloesen()
    {
        var kontaktName = Loc.Instance["Ct_Text_Contact"];
        var typName = SelectedType?.Name;
        var kategorieName = SelectedCategory?.Name;

        // Saved before the database check, so the choice is remembered even when nothing is
        // resolved. "None" is stored as an empty string.
        _settings?.Set(SettingTypeName, typName ?? string.Empty);
        _settings?.Set(SettingCategoryName, kategorieName ?? string.Empty);
        _settings?.Save();

        // Without a database there are no ids to return, so both come back as zero.
        if (_db is null) return (0, 0);

        // A missing or whitespace-only name falls back to the localized contact name. GetOrAdd
        // creates the entry if it does not exist yet.
        var type = string.IsNullOrWhiteSpace(typName)
            ? _db.PoiTypes.GetOrAdd(kontaktName)
            : _db.PoiTypes.GetOrAdd(typName!);
        var kategorie = string.IsNullOrWhiteSpace(kategorieName)
            ? _db.PoiCategories.GetOrAdd(kontaktName!)
            : _db.PoiCategories.GetOrAdd(kategorieName!);
        return (type.Id, kategorie.Id);
    }
}
