/*
 * Builds the offline map style editor. Reload fills Styles from OfflineMapStyleService and selects
 * one style. Each change of selection or of the day/night switch rebuilds Elements as group
 * headers followed by element view models for that variant. Element edits are expected to call
 * BeforeChange, which snapshots the whole style onto the undo stack, and then AfterChange, which
 * saves it and notifies the map. The undo stack and lastChangeKey hold the edit history of the
 * selected style only, so they are reset whenever the selection changes.
 */
namespace DorsaTia.App.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.App.Services;
using DorsaTia.Core.Cloud;
using DorsaTia.Core.Maps.Styles;
using OfflineMapStyle = DorsaTia.Core.Maps.Styles.OfflineMapStyle;

/// <summary>
///     Kartenstil-Editor der Offline-Karte: Liste der Werks- und eigenen Stile, die
///     Bestandteile des gewählten Stils (Tag- oder Nachtbelegung) nach Gruppen, Kopieren,
///     Löschen, Aktivieren und Rückgängig. Werksstile sind nur lesbar; bearbeitet wird eine
///     eigene Kopie, die bei jeder Änderung gespeichert wird (PRO).
/// </summary>
public partial class OfflineStyleEditorViewModel : ObservableObject
{
    /// <summary>
    /// Each entry pairs a change key with a Clone of the entire style taken before that change, and
    /// Undo copies the clone back. All entries belong to the style that is currently selected.
    /// </summary>
    private readonly Stack<(string Key, OfflineMapStyle Snapshot)> undo = new();

    /// <summary>Schlüssel der letzten Änderung; gleiche Folgeänderungen (Schieberegler) bilden einen Rückgängig-Schritt.</summary>
    private string? lastChangeKey;

    /// <summary>
    ///     Kartenmitte und Zoomstufe, an denen der Editor geöffnet wurde (für die Vorschau).
    /// </summary>
    public OfflineStyleEditorViewModel(double latitude, double longitude, double zoom)
    {
        this.Latitude = latitude;
        this.Longitude = longitude;
        this.Zoom = zoom;
        // Selects the active style at startup, or the first listed style if the active id is not
        // in the list.
        this.Reload(OfflineMapStyleService.ActiveStyleId);
    }

    public double Latitude { get; }

    public double Longitude { get; }

    public double Zoom { get; }

    public ObservableCollection<OfflineStyleListItem> Styles { get; } = new();

    /// <summary>Gruppen-Überschriften (<see cref="OfflineStyleGroupHeader" />) und Bestandteile gemischt.</summary>
    public ObservableCollection<object> Elements { get; } = new();

    /// <summary>
    /// Setting this runs OnSelectedStyleChanged and refreshes the CanExecute state of the delete,
    /// activate and undo commands.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditable), nameof(IsReadOnly), nameof(IsActive))]
    [NotifyCanExecuteChangedFor(nameof(DeleteStyleCommand), nameof(ActivateStyleCommand), nameof(UndoCommand))]
    private OfflineStyleListItem? selectedStyle;

    /// <summary>Nachtbelegung statt Tagbelegung bearbeiten.</summary>
    [ObservableProperty]
    private bool isNight;

    /// <summary>Eigene Stile lassen sich nur mit gültigem PRO bearbeiten; Werksstile nie.</summary>
    public bool IsEditable => this.SelectedStyle is { IsFactory: false } && OfflineMapStyleService.IsProValid;

    public bool IsReadOnly => !this.IsEditable;

    public bool IsActive => this.SelectedStyle is { IsActive: true };

    /// <summary>
    /// Snapshots alone are not enough: a factory style, or a lapsed PRO, disables undo.
    /// </summary>
    public bool CanUndo => this.undo.Count > 0 && this.IsEditable;

    /// <summary>Meldet, dass PRO nötig ist (das Fenster zeigt den Hinweis).</summary>
    public event Action? ProRequired;

    /// <summary>Vor einer Änderung: Zustand für Rückgängig sichern.</summary>
    public void BeforeChange(string key)
    {
        if (this.SelectedStyle == null)
        {
            return;
        }

        // Aufeinanderfolgende Änderungen desselben Werts (z. B. Ziehen am Schieberegler) bilden
        // einen einzigen Rückgängig-Schritt.
        if (key == this.lastChangeKey && this.undo.Count > 0)
        {
            return;
        }

        this.lastChangeKey = key;
        // The clone keeps later edits to Style out of the snapshot. For example, a slider drag
        // that sends three values under the same key pushes one snapshot, the state before the
        // first value, and one Undo restores it.
        this.undo.Push((key, this.SelectedStyle.Style.Clone()));
        this.UndoCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Nach einer Änderung: speichern und die Karte nachziehen lassen.</summary>
    public void AfterChange(bool save)
    {
        // With save false nothing is written, but the snapshot from BeforeChange stays on the
        // stack.
        if (!save || this.SelectedStyle == null)
        {
            return;
        }

        this.Save(this.SelectedStyle.Style);
    }

    partial void OnSelectedStyleChanged(OfflineStyleListItem? value)
    {
        // Snapshots of the previous style must not be copied into the newly selected one.
        this.undo.Clear();
        this.lastChangeKey = null;
        this.BuildElements();
    }

    partial void OnIsNightChanged(bool value)
    {
        // Resetting the key makes the first edit in the other variant a separate undo step, even
        // if its key matches the last one.
        this.lastChangeKey = null;
        this.BuildElements();
    }

    /// <summary>Neue eigene Kopie des gewählten Stils anlegen und auswählen.</summary>
    [RelayCommand]
    private void CopyStyle()
    {
        if (!OfflineMapStyleService.IsProValid)
        {
            this.ProRequired?.Invoke();
            return;
        }

        // With nothing selected, the factory standard style is copied. If it cannot be found,
        // nothing happens.
        var source = this.SelectedStyle?.Style ?? OfflineMapStyleService.FindStyle(OfflineMapStyle.StandardId);
        if (source == null)
        {
            return;
        }

        var copy = source.Clone();
        // The copy gets a fresh 32-digit hex id and IsFactory false, which makes it editable. Both
        // variants are normalized, saved, and then selected through Reload.
        copy.Id = Guid.NewGuid().ToString("N");
        copy.IsFactory = false;
        copy.Name = this.UniqueName(source.Name);
        OfflineStyleCatalog.Normalize(copy.Day, false);
        OfflineStyleCatalog.Normalize(copy.Night, true);
        this.Save(copy);
        this.Reload(copy.Id);
    }

    [RelayCommand(CanExecute = nameof(CanDelete))]
    private void DeleteStyle()
    {
        var item = this.SelectedStyle;
        if (item == null || item.IsFactory)
        {
            return;
        }

        try
        {
            // If deletion throws, the error is logged and the list is left unchanged.
            OfflineMapStyleService.Store.Delete(item.Style.Id);
        }
        catch (Exception ex)
        {
            DebugLog.Write("[Kartenstil] Löschen fehlgeschlagen: " + ex.Message);
            return;
        }

        // Der gelöschte aktive Stil fällt auf den Werksstil zurück.
        if (item.IsActive)
        {
            OfflineMapStyleService.SetActiveStyle(OfflineMapStyle.StandardId);
        }

        this.Reload(OfflineMapStyleService.ActiveStyleId);
    }

    private bool CanDelete() => this.SelectedStyle is { IsFactory: false };

    [RelayCommand(CanExecute = nameof(CanActivate))]
    private void ActivateStyle()
    {
        var item = this.SelectedStyle;
        if (item == null)
        {
            return;
        }

        // Nur der Werksstil ist ohne PRO wählbar.
        if (!item.Style.IsStandard && !OfflineMapStyleService.IsProValid)
        {
            this.ProRequired?.Invoke();
            return;
        }

        OfflineMapStyleService.SetActiveStyle(item.Style.Id);
        foreach (var s in this.Styles)
        {
            // Only the selected item is marked active. Every other item has its flag cleared, so
            // the list shows one active style.
            s.IsActive = ReferenceEquals(s, item);
        }

        this.OnPropertyChanged(nameof(this.IsActive));
    }

    private bool CanActivate() => this.SelectedStyle is { IsActive: false };

    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo()
    {
        var item = this.SelectedStyle;
        if (item == null || this.undo.Count == 0 || !this.IsEditable)
        {
            return;
        }

        // The key is discarded. CopyTo writes into the existing Style object, so the list item
        // keeps its reference. RaiseName is needed because the undone change may have been a
        // rename.
        var (_, snapshot) = this.undo.Pop();
        this.lastChangeKey = null;
        snapshot.CopyTo(item.Style);
        this.Save(item.Style);
        item.RaiseName();
        this.BuildElements();
        this.UndoCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Einen eigenen Stil umbenennen.</summary>
    public void Rename(string name)
    {
        var item = this.SelectedStyle;
        if (item == null || !this.IsEditable || string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        // Renames share the key "Name", so several renames in a row undo as one step.
        this.BeforeChange("Name");
        item.Style.Name = name.Trim();
        this.Save(item.Style);
        item.RaiseName();
    }

    /// <summary>Lokalisierter Text der Cloud-Funktionen (Schlüssel fehlt → Schlüssel).</summary>
    public static string CloudText(string key) => OfflineMapStyleService.Lookup(key);

    /// <summary>Kurzinfo eines Cloud-Stils: Version, letzte Änderung und Gerät.</summary>
    public static string CloudInfoText(CloudMapStyleInfo info)
    {
        // "g" gives the short date and short time in the current culture. An empty device prints
        // as "–", giving for example "v3 · … · –".
        var when = info.UpdatedUtc.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
        var device = string.IsNullOrEmpty(info.Device) ? "–" : info.Device;
        return string.Format(CultureInfo.CurrentCulture, "v{0} · {1} · {2}", info.Version, when, device);
    }

    /// <summary>Vorschaubild aus PNG/JPEG-Bytes; null bei fehlenden oder unlesbaren Daten.</summary>
    public static Bitmap? ToImage(byte[]? bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return null;
        }

        try
        {
            // Any decoding exception is logged and turned into null, so a broken preview does not
            // stop the list.
            using var stream = new MemoryStream(bytes);
            return new Bitmap(stream);
        }
        catch (Exception ex)
        {
            DebugLog.Write("[Kartenstil] Vorschaubild unlesbar: " + ex.Message);
            return null;
        }
    }

    private void Reload(string? selectId)
    {
        // Each new list item is marked active by comparing its id with this id.
        var active = OfflineMapStyleService.ActiveStyleId;
        this.Styles.Clear();
        foreach (var style in OfflineMapStyleService.LoadAll())
        {
            this.Styles.Add(new OfflineStyleListItem(style) { IsActive = style.Id == active });
        }

        // When selectId is null or no longer present, for example after a delete, the first style
        // is selected. The new item instances make the setter run OnSelectedStyleChanged.
        this.SelectedStyle = this.Styles.FirstOrDefault(s => s.Style.Id == selectId) ?? this.Styles.FirstOrDefault();
    }

    private void BuildElements()
    {
        this.Elements.Clear();
        var style = this.SelectedStyle?.Style;
        if (style == null)
        {
            return;
        }

        // The variant is normalized before listing. Catalog definitions that have no matching
        // element in the variant are skipped, but their group header is still added.
        var variant = style.GetVariant(this.IsNight);
        OfflineStyleCatalog.Normalize(variant, this.IsNight);
        foreach (var group in OfflineStyleCatalog.Elements.GroupBy(d => d.Group))
        {
            this.Elements.Add(new OfflineStyleGroupHeader(group.Key, Text("MapStyle_Group_" + group.Key, group.Key.ToString())));
            foreach (var definition in group)
            {
                var element = variant.Find(definition.Id);
                if (element != null)
                {
                    this.Elements.Add(new OfflineStyleElementViewModel(this, definition, element));
                }
            }
        }

        // These values depend on the PRO state and the undo stack as well as the selection, so
        // they are re-announced after every rebuild.
        this.OnPropertyChanged(nameof(this.IsEditable));
        this.OnPropertyChanged(nameof(this.IsReadOnly));
        this.OnPropertyChanged(nameof(this.CanUndo));
    }

    private void Save(OfflineMapStyle style)
    {
        try
        {
            // A failure is only logged. The in-memory style keeps the change and the map is not
            // notified.
            OfflineMapStyleService.Store.Save(style);
            OfflineMapStyleService.NotifyStyleSaved(style.Id);
        }
        catch (Exception ex)
        {
            DebugLog.Write("[Kartenstil] Speichern fehlgeschlagen: " + ex.Message);
        }
    }

    private string UniqueName(string name)
    {
        var result = name;
        // Example: if "Standard" and "Standard 2" already exist, the loop returns "Standard 3".
        // Names are compared case-insensitively in the current culture.
        var n = 2;
        while (this.Styles.Any(s => string.Equals(s.Name, result, StringComparison.CurrentCultureIgnoreCase)))
        {
            result = name + " " + n.ToString(CultureInfo.CurrentCulture);
            n++;
        }

        return result;
    }

    private static string Text(string key, string fallback)
    {
        var s = Loc.Instance[key];
        // Falls back when the lookup is empty or returns the key itself, which is how a missing
        // entry shows up.
        return string.IsNullOrEmpty(s) || s == key ? fallback : s;
    }
}
