/*
 * Shows a collapsible list of checkboxes, one for each distinct warning type among the current
 * warnings, with the checked state held in a WarningFilterStore. Refresh rebuilds the items and
 * supplies the store; until it runs, SetAll does nothing. Single-item and bulk changes update a
 * checked/total count and raise FilterChanged, while a suppress flag stops rebuilds and bulk
 * updates from reacting to each item's callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Services;
using DorsaTia.App.Controls;

namespace DorsaTia.App.Views;

public partial class WarningsFilterView : UserControl
{
	public event Action? FilterChanged;

	private readonly ObservableCollection<WarningFilterItem> _items = [];
	private IReadOnlyList<GpxWarning> _warnings = Array.Empty<GpxWarning>();
	private WarningFilterStore? _store;
	private bool _isExpanded = false;
	/// <summary>
	/// Set during rebuilds and bulk updates so that OnItemChanged ignores the item callbacks they
	/// cause.
	/// </summary>
	private bool _suppressChange = false;

	public WarningsFilterView()
	{
		InitializeComponent();
		FilterItems.ItemsSource = _items;
		UpdateExpandState();
	}

	public void Refresh(IReadOnlyList<GpxWarning> warnings, WarningFilterStore store)
	{
		_warnings = warnings;
		_store    = store;

		_suppressChange = true;
		try
		{
			_items.Clear();
			// Distinct gives one checkbox per type, even when many warnings share that type.
			foreach (var type in warnings.Select(w => w.WarningType).Distinct())
				_items.Add(new WarningFilterItem(type, store, OnItemChanged));
		}
		finally
		{
			_suppressChange = false;
		}

		UpdateCount();
	}

	private void OnItemChanged()
	{
		if (_suppressChange) return;
		UpdateCount();
		FilterChanged?.Invoke();
	}

	private void UpdateCount()
	{
		if (_store == null || _warnings.Count == 0)
		{
			CountText.Text      = string.Empty;
			TitleText.IsVisible = false;
			return;
		}

		// This counts warnings, not types, so three warnings with two of a checked type read 2/3.
		var enabled         = _warnings.Count(w => _store.GetIsChecked(w.WarningType));
		CountText.Text      = $"{enabled}/{_warnings.Count}";
		TitleText.IsVisible = true;		
	}

	private void SetAll(bool isChecked)
	{
		if (_store == null) return;
		// The store is written in one call, and the item updates below run suppressed so
		// FilterChanged fires only once.
		_store.SetAll(_items.Select(i => i.WarningType), isChecked);

		_suppressChange = true;
		try
		{
			foreach (var item in _items)
				item.IsChecked = isChecked;
		}
		finally
		{
			_suppressChange = false;
		}

		UpdateCount();
		FilterChanged?.Invoke();
	}

	private void OnSelectAllClick(object? sender, RoutedEventArgs e) => SetAll(true);
	private void OnDeselectAllClick(object? sender, RoutedEventArgs e) => SetAll(false);

	private void OnToggleExpandClick(object? sender, RoutedEventArgs e)
	{
		_isExpanded = !_isExpanded;
		UpdateExpandState();
	}

	private void UpdateExpandState()
	{
		ContentArea.IsVisible = _isExpanded;
		// A null transform restores the button's default orientation when the list is collapsed.
		ExpandButton.RenderTransform = _isExpanded ? new RotateTransform(-90) : null;
	}
}
