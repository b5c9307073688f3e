using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// An ObservableCollection that can swap its whole content in one step: ReplaceAll raises a
/// single Reset instead of one notification per item, so a bound map layer redraws once.
/// </summary>
public class RangeObservableCollection<T> : ObservableCollection<T>
{
    public RangeObservableCollection()
    {
    }

    public RangeObservableCollection(IEnumerable<T> items) : base(items)
    {
    }

    /// <summary>Replaces every item with <paramref name="items"/> and raises one Reset.</summary>
    public void ReplaceAll(IEnumerable<T> items)
    {
        CheckReentrancy();
        // The source is copied first, so passing this collection itself (or a query over it)
        // does not read from a list that is being emptied.
        var neu = items.ToList();
        Items.Clear();
        foreach (var item in neu)
            Items.Add(item);
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
