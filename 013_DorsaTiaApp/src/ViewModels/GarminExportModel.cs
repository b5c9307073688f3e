/*
 * Supplies display helpers for a Garmin export screen. GarminExportTexts removes a Windows-only
 * phrase from localized strings on other systems, and GarminTargetChoice labels a device storage
 * target. GarminRegionItem is a selectable region that reports selection changes to its owning
 * GarminExportViewModel and formats its size estimate. GarminDeviceMapItem wraps a map file on the
 * device with a remove command supplied by the caller, and localized strings are looked up through
 * Loc.Instance on each read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DorsaTia.App.Services.Garmin;
using DorsaTia.GarminExport;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Oberflächentexte, die auf einem anderen Betriebssystem falsch wären.
/// Außerhalb von Windows fällt das "in Windows"-Stück weg.
/// </summary>
public static class GarminExportTexts
{
    /// <summary>
    /// This matches one whitespace character, one of the listed words and the whole word "Windows",
    /// so "Open the folder in Windows." becomes "Open the folder.".
    /// </summary>
    private static readonly Regex InWindows = new(@"\s(in|en|dans|no|im) Windows\b", RegexOptions.CultureInvariant);

    /// <summary>
    /// On Windows, or for null or empty text, the input is returned unchanged, null included.
    /// </summary>
    public static string ForPlatform(string? text, bool windows)
        => !windows && !string.IsNullOrEmpty(text) ? InWindows.Replace(text, "") : text!;

    /// <summary>
    /// Der aktuelle Text unter <paramref name="key"/>, ohne die Plattform-Falschaussage.
    /// </summary>
    public static string L(string key)
        => ForPlatform(Localization.Loc.Instance[key], OperatingSystem.IsWindows());
}

/// <summary>
/// Eine wählbare Garmin-Ziel-Zeile: Gerät + Speicherort (Gerätespeicher oder
/// Karte).
/// </summary>
public sealed class GarminTargetChoice
{
    public GarminTargetChoice(GarminDevice device, IGarminStorage storage, long? freeBytes)
    {
        Device = device;
        Storage = storage;
        FreeBytes = freeBytes;
    }

    public GarminDevice Device { get; }
    public IGarminStorage Storage { get; }
    public long? FreeBytes { get; }

    /// <summary>Zeilentext, z.B. "fēnix 8 – Internal Storage · 12.3 GB frei".</summary>
    public string DisplayText
    {
        get
        {
            var l = Localization.Loc.Instance;
            // Model and storage name are joined by an en dash. Memory cards get an extra localized
            // suffix, and free space is appended only when FreeBytes has a value.
            var name = Device.Model + " – " + Storage.StorageName;
            if (Storage.IsMemoryCard) name += " " + l["GarminExport_MemoryCardRecommended"];
            if (FreeBytes is { } f)
                name += " · " + string.Format(l["GarminExport_FreeSpace"], OfflineMapsViewModel.FormatSize(f));
            return name;
        }
    }

    public override string ToString() => DisplayText;
}

/// <summary>
/// Eine auswählbare Region der Garmin-Liste mit dem hinterlegten Größen-Überschlag.
/// </summary>
public sealed class GarminRegionItem : ObservableObject
{
    private readonly GarminExportViewModel owner;
    private bool isSelected;
    private bool isOnDevice;
    private string? dataText;
    private GarminSizeEstimate size = GarminSizeEstimate.Unknown;

    public GarminRegionItem(GarminExportViewModel owner, GarminRegionCandidate candidate)
    {
        this.owner = owner;
        Candidate = candidate;
    }

    public GarminRegionCandidate Candidate { get; }
    public string Key => Candidate.Key;
    public string Name => Candidate.DisplayName;

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            // SetProperty returns false for an unchanged value, so the owner is told only about
            // real changes. WillReplace is raised because it depends on this flag.
            if (SetProperty(ref isSelected, value))
            {
                OnPropertyChanged(nameof(WillReplace));
                owner.OnSelectionChanged();
            }
        }
    }

    public bool IsOnDevice
    {
        get => isOnDevice;
        set { if (SetProperty(ref isOnDevice, value)) OnPropertyChanged(nameof(WillReplace)); }
    }

    /// <summary>
    /// True for a region that is already on the device and selected again.
    /// </summary>
    public bool WillReplace => IsOnDevice && IsSelected;

    public string? DataText
    {
        get => dataText;
        set { if (SetProperty(ref dataText, value)) OnPropertyChanged(nameof(HasDataText)); }
    }

    public bool HasDataText => !string.IsNullOrEmpty(DataText);

    /// <summary>Größenschätzung der Region.</summary>
    public GarminSizeEstimate Size
    {
        get => size;
        // A null assignment is stored as Unknown, so FormatEstimate never receives null through
        // this property.
        set { if (SetProperty(ref size, value ?? GarminSizeEstimate.Unknown)) OnPropertyChanged(nameof(SizeText)); }
    }

    public string SizeText => FormatEstimate(Size);

    /// <summary>"ca. 280 MB" – bei einer exakten Schätzung als exakt.</summary>
    internal static string FormatEstimate(GarminSizeEstimate e)
    {
        var l = Localization.Loc.Instance;
        // A missing estimate or byte count shows the localized unknown text.
        if (e == null || e.Bytes is null) return l["GarminExport_SizeUnknown"];
        // Anything under 1 MiB is raised to 1048576 bytes, so a 200 KB estimate is shown as that
        // minimum.
        var text = OfflineMapsViewModel.FormatSize(Math.Max(e.Bytes.Value, 1048576L));
        return e.IsExact
            ? string.Format(l["GarminExport_SizeExact"], text)
            : string.Format(l["GarminExport_SizeApprox"], text);
    }
}

/// <summary>
/// Eine Karten-Datei auf dem Garmin-Gerät.
/// </summary>
public sealed class GarminDeviceMapItem
{
    public GarminDeviceMapItem(GarminFileEntry entry, string regionName,
        CommunityToolkit.Mvvm.Input.IRelayCommand removeCommand)
    {
        Entry = entry;
        RegionName = regionName;
        RemoveCommand = removeCommand;
    }

    public GarminFileEntry Entry { get; }
    public string FileName => Entry.Name;
    public string RegionName { get; }
    /// <summary>
    /// A negative size yields an empty text instead of a formatted value.
    /// </summary>
    public string SizeText => Entry.Size < 0 ? "" : OfflineMapsViewModel.FormatSize(Entry.Size);
    public CommunityToolkit.Mvvm.Input.IRelayCommand RemoveCommand { get; }
}
