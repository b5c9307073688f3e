/*
 * Shows a modal dialog that lists cloud map styles as cards and returns the chosen style's info,
 * or null on cancel or Escape. PickAsync creates the window, fills the cards, then loads their
 * previews one at a time once the window opens. The Take button stays enabled only while a card is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Cloud;

namespace DorsaTia.App.Views;

/// <summary>
/// 离线地图页「从云端拉取样式」对话框。卡片呈现两张缩略图（白天 / 夜间），由
/// <see cref="OfflineStyleCloudItem.LoadPreviewsAsync"/> 异步填充。
/// </summary>
public partial class OfflineStyleCloudWindow : Window
{
    /// <summary>
    /// Assigned by Fill. It is null until then, so Fill must run before Items or the Opened handler
    /// read it.
    /// </summary>
    private List<OfflineStyleCloudItem> _items = null!;

    public IReadOnlyList<OfflineStyleCloudItem> Items => _items;

    public OfflineStyleCloudWindow()
    {
        InitializeComponent();
        KeyDown += OnKeyDown;
    }

    /// <summary>弹出对话框并按需异步填充每个卡片的预览图。</summary>
    public static async System.Threading.Tasks.Task<CloudMapStyleInfo?> PickAsync(
        Window? owner, List<CloudMapStyleInfo> styles, MapStyleCloudClient client)
    {
        var win = new OfflineStyleCloudWindow();
        win.Fill(styles);
        // Kick off preview loads after the window opens (network is async).
        win.Opened += async (_, _) =>
        {
            // Previews load one card at a time. The loop stops as soon as the window is no longer
            // visible, so closing the dialog skips the cards not yet loaded.
            foreach (var item in win._items.ToList())
            {
                if (!win.IsVisible) break;
                await item.LoadPreviewsAsync(client);
            }
        };
        return await win.ShowDialog<CloudMapStyleInfo?>(owner);
    }

    internal void Fill(List<CloudMapStyleInfo> styles)
    {
        // A null styles list is treated as empty, which shows EmptyText and leaves TakeButton
        // disabled.
        _items = (styles ?? new List<CloudMapStyleInfo>())
                    .Select(s => new OfflineStyleCloudItem(s))
                    .ToList();
        List.ItemsSource = _items;
        EmptyText.IsVisible = _items.Count == 0;
        if (_items.Count > 0)
        {
            // Preselecting the first card makes Take usable right away.
            List.SelectedIndex = 0;
        }
        TakeButton.IsEnabled = List.SelectedItem is not null;
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        TakeButton.IsEnabled = List.SelectedItem is not null;
    }

    private void OnTake(object? sender, RoutedEventArgs e)
    {
        if (List.SelectedItem is OfflineStyleCloudItem item)
        {
            // The item's Info becomes the ShowDialog result that PickAsync returns.
            Close(item.Info);
        }
    }

    private void OnListDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Reuses OnTake, so a double-tap with no selected item does nothing.
        OnTake(sender, e);
    }

    private void OnCancel(object? sender, RoutedEventArgs e)
    {
        Close(null);
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close(null);
            e.Handled = true;
        }
    }
}
