/*
 * Edits a vehicle through a clone. The constructor clones the given vehicle, wraps the clone in a
 * VehicleItemViewModel, and builds lists of routing profiles, icons, gallery pictures and
 * per-language display names, all of which write to the clone. The original is changed only when
 * Apply copies the picture list onto the clone and then copies the clone onto the original, so
 * dropping this view model discards every edit. VehicleDisplayNameViewModel reads and writes one
 * language's name on the clone and reports each change through a callback. NamedOption and
 * VehicleIconOption are the combo-box entries, and their ToString supplies the visible text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Garage;
using DorsaTia.Core.Models;
using Loc = DorsaTia.App.Localization.Loc;

namespace DorsaTia.App.ViewModels.Garage;

/// <summary>Bezeichnung eines Fahrzeugs in einer Sprache.</summary>
public sealed class VehicleDisplayNameViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    private readonly Vehicle _vehicle;
    private readonly Action? _changed;

    public VehicleDisplayNameViewModel(Vehicle vehicle, string cultureSuffix, Action? changed = null)
    {
        _vehicle = vehicle;
        CultureSuffix = cultureSuffix;
        _changed = changed;
    }

    public string CultureSuffix { get; }

    /// <summary>Kürzel und Landesname, z. B. „en-GB  —  English (United Kingdom)“.</summary>
    public string Label
    {
        get
        {
            // Suffixes use underscores, and turning them into hyphens gives a tag that CultureInfo
            // accepts; for example "en_GB" becomes "en-GB". If CultureInfo rejects the tag, only
            // the code is shown.
            var code = CultureSuffix.Replace('_', '-');
            try { return code + "  —  " + new System.Globalization.CultureInfo(code).NativeName; }
            catch { return code; }
        }
    }

    public string Text
    {
        get => _vehicle.GetDisplayName(CultureSuffix);
        set
        {
            // Writing the same text again is ignored, so re-binding raises no change notification
            // and does not call the callback.
            if (_vehicle.GetDisplayName(CultureSuffix) == value) return;
            _vehicle.SetDisplayName(CultureSuffix, value);
            OnPropertyChanged();
            _changed?.Invoke();
        }
    }

    /// <summary>Anzeigetext aus dem Fahrzeug neu laden.</summary>
    public void Refresh() => OnPropertyChanged(nameof(Text));
}

/// <summary>Arbeitskopie eines Fahrzeugs für den Bearbeiten-Dialog (Abbrechen verwirft sie).</summary>
public class VehicleEditViewModel : ViewModelBase
{
    private readonly Vehicle _original;
    private string? _selectedPicture;
    private ObservableCollection<VehicleIconOption>? _iconOptions;

    public ObservableCollection<NamedOption<string?>> RoutingProfiles { get; } = new();
    public ObservableCollection<string> IconNames { get; } = new();
    public ObservableCollection<string> Pictures { get; } = new();

    /// <summary>Bezeichnungen des Fahrzeugs, eine je Sprache.</summary>
    public ObservableCollection<VehicleDisplayNameViewModel> DisplayNames { get; } = new();

    public System.Collections.Generic.IReadOnlyList<NamedOption<FuelTypeEnum>> FuelTypes { get; } = GarageOptions.FuelTypes;
    public System.Collections.Generic.IReadOnlyList<NamedOption<VehicleTypeEnum>> VehicleTypes { get; } = GarageOptions.VehicleTypes;

    public VehicleEditViewModel(Vehicle vehicle, System.Collections.Generic.IEnumerable<RoutingProfile>? routingProfiles = null)
    {
        _original = vehicle ?? throw new ArgumentNullException(nameof(vehicle));
        var clone = vehicle.Clone();
        Item = new VehicleItemViewModel(clone);
        // The entry with a null value stands for "no routing profile" and is always first.
        // KeinProfilEintrag finds it by that null value.
        RoutingProfiles.Add(new NamedOption<string?>(null, Loc.Instance["Veh_NoRoutingProfile"]));
        foreach (var p in routingProfiles ?? System.Array.Empty<RoutingProfile>())
            RoutingProfiles.Add(new NamedOption<string?>(p.GUID, RoutingProfileItemViewModel.ResolveDisplayName(p)));
        foreach (var n in PoiIcons.ListAvailableIconFiles()) IconNames.Add(n);
        // An icon the vehicle already uses but that is not among the available files is put first,
        // so the combo can still show it.
        if (!string.IsNullOrWhiteSpace(clone.IconName) && !IconNames.Contains(clone.IconName))
            IconNames.Insert(0, clone.IconName);
        // Gallery pictures are edited in this separate list and are written back to the clone only
        // in ApplyTo.
        foreach (var g in clone.GalleryPictures) Pictures.Add(g);

        // Mehrsprachige Bezeichnungen: jede Sprache einzeln.
        foreach (var suffix in Vehicle.DisplayNameCultureSuffixes)
            DisplayNames.Add(new VehicleDisplayNameViewModel(clone, suffix, () =>
            {
                // Changing the name in any language refreshes the whole item view model, so text
                // derived from the name updates too.
                Item.RefreshAll();
            }));
    }

    /// <summary>Bearbeitbarer Datensatz.</summary>
    public VehicleItemViewModel Item { get; }

    public bool HasPictures => Pictures.Count > 0;

    /// <summary>Dialogtitel („Fahrzeug bearbeiten“).</summary>
    public string Subtitle => Loc.Instance["Veh_EditVehicleTitle"];

    /// <summary>Im Dialog gewählter Bildpfad.</summary>
    public string? SelectedPicture { get => _selectedPicture; set { _selectedPicture = value; OnPropertyChanged(); } }

    /// <summary>Standard-Routing-Profil — gekoppelter Combo-Wert.</summary>
    public NamedOption<string?>? SelectedRoutingProfileOption
    {
        get
        {
            var guid = Item.DefaultRoutingProfileGuid;
            // The GUID match ignores case. A stored GUID that is not in the list gets a
            // placeholder entry instead of null, so the combo still shows a value. An empty or
            // whitespace GUID maps to the "no profile" entry.
            var hit = RoutingProfiles.FirstOrDefault(p => string.Equals(p.Value, guid, StringComparison.OrdinalIgnoreCase));
            if (hit != null) return hit;
            if (!string.IsNullOrWhiteSpace(guid)) return UnbekanntesProfil(guid);
            return KeinProfilEintrag();
        }
        set
        {
            // Only entries already in the list are accepted. A null from the combo leaves the
            // stored GUID unchanged.
            if (value == null || !RoutingProfiles.Contains(value)) return;
            Item.DefaultRoutingProfileGuid = value.Value;
            OnPropertyChanged();
        }
    }

    private NamedOption<string?>? KeinProfilEintrag()
        => RoutingProfiles.FirstOrDefault(p => p.Value == null);

    /// <summary>
    /// Gespeicherter, nicht mehr vorhandener Profil-GUID: wird als Platzhalter-Eintrag in die Liste aufgenommen.
    /// </summary>
    private NamedOption<string?>? UnbekanntesProfil(string guid)
    {
        // When the getter is called repeatedly with the same unknown GUID, the first placeholder
        // is reused, so no duplicates are added.
        var existing = RoutingProfiles.FirstOrDefault(p => string.Equals(p.Value, guid, StringComparison.OrdinalIgnoreCase));
        if (existing != null) return existing;
        var opt = new NamedOption<string?>(guid, Loc.Instance["Veh_UnknownRoutingProfile"]);
        RoutingProfiles.Add(opt);
        return opt;
    }

    /// <summary>Galerie-Datei anhängen (ohne Duplikate).</summary>
    public void AddPicture(string? path)
    {
        // The duplicate check compares exact strings, so two paths that differ only in case are
        // both kept.
        if (string.IsNullOrWhiteSpace(path) || Pictures.Contains(path)) return;
        Pictures.Add(path);
        OnPropertyChanged(nameof(HasPictures));
    }

    /// <summary>
    /// Anzeigebezeichnung in alle Sprachen übersetzen und die Anzeige aktualisieren.
    /// </summary>
    public void CopyNameToAllLanguages()
    {
        // Item.Vehicle is the clone, so the translation stays in the working copy. Each name row
        // then re-reads its text.
        Item.Vehicle.TranslateDisplayNames();
        foreach (var dn in DisplayNames) dn.Refresh();
        Item.RefreshAll();
    }

    /// <summary>Galerie-Datei entfernen.</summary>
    public void RemovePicture(string? path)
    {
        Pictures.Remove(path);
        OnPropertyChanged(nameof(HasPictures));
    }

    /// <summary>Alle Galerie-Dateien entfernen.</summary>
    public void RemoveAllPictures()
    {
        Pictures.Clear();
        SelectedPicture = null;
        OnPropertyChanged(nameof(HasPictures));
    }

    /// <summary>Im Dialog gewähltes Bild entfernen (Fallback: letztes).</summary>
    public void RemoveSelectedPicture()
    {
        // With no selection, the last picture is removed. An empty list leaves nothing to remove.
        var sel = SelectedPicture ?? Pictures.LastOrDefault();
        if (sel == null) return;
        RemovePicture(sel);
        SelectedPicture = null;
    }

    /// <summary>Im Datei-Dialog gewähltes Icon übernehmen: nach Garage/Icons kopieren, in die Liste aufnehmen und setzen.</summary>
    public void AddIcon(string? quellPfad)
    {
        if (string.IsNullOrWhiteSpace(quellPfad)) return;
        // Only the file name is kept, because icons are referred to by name and resolved through
        // GarageService.
        var name = System.IO.Path.GetFileName(quellPfad);
        try
        {
            var ziel = System.IO.Path.Combine(GarageService.GarageIconsFolder, name);
            // The copy is skipped when the source already is the target file, and it overwrites an
            // icon with the same name. If the copy fails, the error is only logged, and the name
            // is still added and assigned below.
            if (!string.Equals(quellPfad, ziel, StringComparison.OrdinalIgnoreCase))
                System.IO.File.Copy(quellPfad, ziel, overwrite: true);
        }
        catch (Exception e) { DebugLog.Write("VehicleEditViewModel.AddIcon failed: " + e); }
        if (!IconNames.Contains(name)) IconNames.Insert(0, name);
        Item.IconName = name;
        OnPropertyChanged(nameof(IconNames));
        OnPropertyChanged(nameof(SelectedIconOption));
    }

    public void ApplyTo(Vehicle target)
    {
        // The pictures must be set on the clone before CopyTo, so that the edited gallery reaches
        // the target.
        Item.Vehicle.SetPictures(Pictures);
        Item.Vehicle.CopyTo(target);
    }

    public void Apply() => ApplyTo(_original);

    public ObservableCollection<VehicleIconOption> IconOptions
    {
        get
        {
            // The options are built from IconNames on first access. After that, the handler only
            // inserts names that are missing, at the front, and removals from IconNames are not
            // mirrored.
            if (_iconOptions == null)
            {
                _iconOptions = new ObservableCollection<VehicleIconOption>(IconNames.Select(n => new VehicleIconOption(n)));
                IconNames.CollectionChanged += (_, _) =>
                {
                    foreach (var name in IconNames)
                        if (_iconOptions.All(o => o.Name != name)) _iconOptions.Insert(0, new VehicleIconOption(name));
                    OnPropertyChanged(nameof(SelectedIconOption)); // ggf. nachgeladenes Icon jetzt auflösbar
                };
            }
            return _iconOptions;
        }
    }

    /// <summary>Icon als Objekt – gekoppelter Combo-Wert mit Vorschau.</summary>
    public VehicleIconOption? SelectedIconOption
    {
        // The name match ignores case. The result is null when the item's icon name has no option.
        get => IconOptions.FirstOrDefault(o => string.Equals(o.Name, Item.IconName, StringComparison.OrdinalIgnoreCase));
        set { if (value != null) { Item.IconName = value.Name; OnPropertyChanged(); } }
    }
}

/// <summary>Icon-Eintrag mit aufgelösten Pfad; ToString liefert den Anzeigetext (Dateiname ohne Extension).</summary>
public sealed class VehicleIconOption
{
    /// <summary>
    /// The icon path is resolved once, when the option is created.
    /// </summary>
    public VehicleIconOption(string name) { Name = name; Path = GarageService.ResolveIconPathByName(name); }
    public string Name { get; }
    public string Path { get; }
    public string DisplayText => System.IO.Path.GetFileNameWithoutExtension(Name);
    public override string ToString() => DisplayText;
}

/// <summary>Anzeigetext ↔ Speicherwert für Combo-Boxen.</summary>
public sealed record NamedOption<T>(T Value, string Text)
{
    public override string ToString() => Text;
}
