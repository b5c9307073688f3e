/*
 * Wraps one warning type as a checkable entry. Its initial state is read from a shared
 * WarningFilterStore, and each later toggle is written back to it before the change callback runs.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Controls;

public partial class WarningFilterItem : ObservableObject
{
    private readonly WarningFilterStore _store;
    private readonly Action _changed;

    public GpxWarningType WarningType { get; }
    public string DisplayText => WarningType.ToString();

    [ObservableProperty]
    private bool _isChecked;

    public WarningFilterItem(GpxWarningType warningType, WarningFilterStore store, Action changed)
    {
        _store = store;
        _changed = changed;
        WarningType = warningType;
        // Setting the field directly skips the store write and the callback.
        _isChecked = store.GetIsChecked(warningType);
    }

    partial void OnIsCheckedChanged(bool value)
    {
        _store.SetIsChecked(WarningType, value);
        _changed();
    }
}
