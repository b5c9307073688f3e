/*
 * Holds one editable lookup row and keeps the name and thumbnail it was created with, so edits can
 * be compared against them. The toolkit generates the Name and ThumbnailName properties from the
 * backing fields, and a ThumbnailName change also notifies IconPath and ThumbnailDisplay.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.ViewModels.Database;

public partial class PoiLookupItem : ViewModelBase
{
    public PoiLookupItem(int id, string name, string thumbnailName, int usageCount)
    {
        Id = id;
        // A null name becomes empty in both copies, so IsDirty stays false until Name is actually
        // edited.
        OriginalName = name ?? string.Empty;
        OriginalThumbnailName = thumbnailName;
        _name = name ?? string.Empty;
        _thumbnailName = thumbnailName;
        UsageCount = usageCount;
    }

    public int Id { get; internal set; }

    public string OriginalName { get; }

    public string OriginalThumbnailName { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IconPath), nameof(ThumbnailDisplay))]
    private string _thumbnailName;

    public string IconPath => PoiIcons.ResolveIconPath(ThumbnailName);

    public string ThumbnailDisplay => ThumbnailName ?? string.Empty;

    public int UsageCount { get; internal set; }

    /// <summary>
    /// No attribute here raises change notification for IsDirty, so bindings must re-read it.
    /// </summary>
    public bool IsDirty => Name != OriginalName || ThumbnailName != OriginalThumbnailName;

    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>
    /// Re-raises both derived notifications without changing ThumbnailName, so bindings re-evaluate
    /// the icon path for the current value.
    /// </summary>
    public void RefreshIcon()
    {
        OnPropertyChanged(nameof(IconPath));
        OnPropertyChanged(nameof(ThumbnailDisplay));
    }

    internal void SetUsageCount(int value)
    {
        // An unchanged count returns early and fires no event.
        if (UsageCount == value) return;
        UsageCount = value;
        OnPropertyChanged(nameof(UsageCount));
    }
}
