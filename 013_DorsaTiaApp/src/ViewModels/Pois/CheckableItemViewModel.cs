/*
 * A checkable list entry with a fixed name, optional icon and id, whose checked state and count
 * are observable.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels.Pois;

public partial class CheckableItemViewModel : ViewModelBase
{
    [ObservableProperty] private bool _isChecked;
    [ObservableProperty] private int _count;

    public CheckableItemViewModel(string name, bool isChecked = false, string? iconPath = null, int id = 0)
    {
        Name = name;
        _isChecked = isChecked;
        IconPath = iconPath;
        Id = id;
    }

    public string Name { get; }
    public string? IconPath { get; }
    public int Id { get; }
    public bool HasIcon => !string.IsNullOrEmpty(IconPath);

    /// <summary>
    /// A positive count is appended in brackets, so Name "Cafe" with Count 3 shows "Cafe (3)". A
    /// count of zero or less shows just the name.
    /// </summary>
    public string DisplayText
        => Count > 0 ? $"{Name} ({Count})" : Name;

    public override string ToString() => Name;
}
