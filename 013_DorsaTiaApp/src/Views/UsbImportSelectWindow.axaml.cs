/*
 * Lets the user pick which device files to import. Every file starts checked, and each row's
 * IsChecked change re-runs SyncSelectAll, which sets the master checkbox and the Import button.
 * Toggling the master checkbox writes back to every row. Import stores the checked files and
 * closes with true, while Cancel closes with false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class UsbImportSelectWindow : Window
{
    private readonly List<UsbImportFileItem> _items;
    /// <summary>
    /// Set only while SyncSelectAll writes the master checkbox, so OnSelectAllChanged ignores that
    /// change made from code.
    /// </summary>
    private bool _suppressSelectAllSync;

    /// <summary>
    /// Assigned only on Import, otherwise it keeps its default.
    /// </summary>
    public IReadOnlyList<DeviceFile> SelectedFiles { get; private set; }

    public UsbImportSelectWindow() : this(new List<DeviceFile>()) { }

    public UsbImportSelectWindow(IReadOnlyList<DeviceFile> files)
    {
        InitializeComponent();

        Title = Loc.Instance["UsbImport_Title"];

        _items = files.Select(f => new UsbImportFileItem(f, true)).ToList();
        foreach (var item in _items)
            item.PropertyChanged += OnItemChanged;

        FilesList.ItemsSource = _items;
        CountText.Text = string.Format(Loc.Instance["UsbImport_Count"], _items.Count);

        SyncSelectAll();
    }

    private void OnItemChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(UsbImportFileItem.IsChecked))
            SyncSelectAll();
    }

    /// <summary>
    /// Keeps the master checkbox in sync with the per-row state and enables the
    /// Import button only when at least one file is selected.
    /// </summary>
    private void SyncSelectAll()
    {
        var checkedCount = _items.Count(i => i.IsChecked);
        _suppressSelectAllSync = true;
        // For example, 3 rows with 1 checked gives null (indeterminate), all checked gives true,
        // and none checked or an empty list gives false.
        SelectAllCheck.IsChecked = _items.Count == 0
            ? false
            : checkedCount == _items.Count ? true : checkedCount == 0 ? false : (bool?)null;
        _suppressSelectAllSync = false;
        ImportButton.IsEnabled = checkedCount > 0;
    }

    private void OnSelectAllChanged(object? sender, RoutedEventArgs e)
    {
        if (_suppressSelectAllSync) return;

        // A null value counts as checked, so all rows get selected, and each row change re-runs
        // SyncSelectAll.
        var check = SelectAllCheck.IsChecked ?? true;
        foreach (var item in _items)
            item.IsChecked = check;
    }

    private void OnImportClick(object? sender, RoutedEventArgs e)
    {
        SelectedFiles = _items.Where(i => i.IsChecked).Select(i => i.File).ToList();
        Close(true);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e)
    {
        Close(false);
    }
}
