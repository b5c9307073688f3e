using System;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using static DorsaTia.App.Services.SharedOfflineData;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// One row of the shared-offline picker: a found offline folder of another app, how it would be
/// taken over (<see cref="AdoptionKind"/>) and, while the adoption runs, its own progress bar.
/// The selection is kept exclusive by <see cref="SharedOfflineViewModel"/>.
/// </summary>
public partial class SharedOfflineRowViewModel : ObservableObject
{
    public SharedOfflineRowViewModel(Candidate candidate, AdoptionKind kind, Func<string, string> regionName)
    {
        Candidate = candidate;
        Kind = kind;
        // Region ids are shown by their display names, in alphabetical order.
        RegionsText = string.Join(", ", candidate.RegionIds.Select(regionName)
            .OrderBy(n => n, StringComparer.CurrentCulture));
    }

    public Candidate Candidate { get; }
    public AdoptionKind Kind { get; }

    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private bool _isProgressVisible;
    [ObservableProperty] private int _progressPercent;

    /// <summary>The app (and folder) the data was found in.</summary>
    public string DisplayName => Candidate.DisplayName;
    public string OfflineRoot => Candidate.OfflineRoot;

    /// <summary>The regions this program does not have yet, by name.</summary>
    public string RegionsText { get; }

    /// <summary>Number of regions new for this program (the "new" column).</summary>
    public int NewCount => Candidate.RegionIds.Count;

    /// <summary>Size of the missing files.</summary>
    public string SizeText => OfflineMapsViewModel.FormatSize(Candidate.TotalBytes);

    /// <summary>When the folder was found/announced, as a local date; empty when unknown.</summary>
    public string FoundText => Candidate.FoundUtc is { } t
        ? t.ToLocalTime().ToString("d", CultureInfo.CurrentCulture)
        : "";
}
