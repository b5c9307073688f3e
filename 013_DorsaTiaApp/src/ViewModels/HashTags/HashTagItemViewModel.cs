using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels.HashTags;

/// <summary>Ein ankreuzbarer Hashtag.</summary>
public partial class HashTagItemViewModel : ViewModelBase, IComparable<HashTagItemViewModel>
{
    [ObservableProperty]
    private string _hashTag;

    [ObservableProperty]
    private bool _isChecked;

    public HashTagItemViewModel(string hashTag, bool isChecked = false)
    {
        _hashTag = hashTag;
        // Writing the fields directly skips the change hooks, so CheckedChanged is not raised
        // during construction.
        _isChecked = isChecked;
    }

    /// <summary>Wird aufgerufen, wenn sich <see cref="IsChecked"/> ändert.</summary>
    public Action<HashTagItemViewModel> CheckedChanged { get; set; }

    /// <summary>Liefert eine stringbasierte Darstellung des Objekts.</summary>
    public override string ToString()
    {
        return $"{HashTag}-{IsChecked}";
    }

    /// <summary>Vergleicht die Hashtags ohne Beachtung der Groß-/Kleinschreibung.</summary>
    public int CompareTo(HashTagItemViewModel other)
    {
        // With a null other, the ordinal comparer places the null after this item, giving a
        // positive result, so the call does not throw.
        return StringComparer.OrdinalIgnoreCase.Compare(HashTag, other?.HashTag);
    }

    /// <summary>Meldet die Änderung von IsChecked weiter.</summary>
    partial void OnIsCheckedChanged(bool value)
    {
        // Runs only after the new value is stored and only when it actually changed, so listeners
        // read the updated IsChecked.
        CheckedChanged?.Invoke(this);
    }
}
