using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using DorsaTia.App.Cloud;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Cloud;
using DorsaTia.Core.Maps.Styles;

namespace DorsaTia.App.Views;

/// <summary>
/// Shown once before an upload that would overwrite a newer copy elsewhere (or a download that
/// would replace a newer local copy): the server version's details and its day and night previews,
/// with the three ways out. The preview images are fetched in the background - the window opens with the
/// metadata alone the moment the question arrives.
/// </summary>
public partial class OfflineStyleConflictWindow : Window
{
    /// <summary>
    /// Cancel is the default, so closing the window any way other than the two choice buttons
    /// (Escape, the chrome's close button) returns Cancel.
    /// </summary>
    MapStyleConflictChoice _choice = MapStyleConflictChoice.Cancel;

    public OfflineStyleConflictWindow()
    {
        InitializeComponent();
        KeyDown += OnKeyDown;
    }

    /// <summary>Fills the message: the style's name (the local one when there is a local copy),
    /// the server version's date, device and version number, worded for an upload or a download.</summary>
    internal void Fill(OfflineMapStyle? local, CloudMapStyleInfo info, bool uploading)
    {
        Message.Text = string.Format(System.Globalization.CultureInfo.CurrentUICulture, OfflineStyleEditorViewModel.CloudText(uploading ? "MapStyle_CloudConflictText" : "MapStyle_CloudConflictDownloadText"),
            local != null ? local.Name : info.Name,
            info.UpdatedUtc.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture),
            string.IsNullOrEmpty(info.Device) ? "–" : info.Device,
            info.Version);
    }

    /// <summary>Shows the dialog and returns what was chosen. Previews are fetched after it opens,
    /// in the background - the dialog works fine without them.</summary>
    public static async Task<MapStyleConflictChoice> AskAsync(Window owner, OfflineMapStyle? local, CloudMapStyle server, bool uploading, MapStyleCloudClient? client)
    {
        var window = new OfflineStyleConflictWindow();
        var info = server.Info;
        window.Fill(local, info, uploading);
        // Previews load from Opened rather than before ShowDialog so the question appears at once
        // with the metadata alone.
        window.Opened += async (_, _) =>
        {
            // Without a client both previews keep their "no preview" placeholder.
            if (client == null)
                return;

            if (info.HasDayPreview)
            {
                var day = await client.GetPreviewAsync(info.Id, false);
                // The await can finish after the user has already answered; the IsVisible check
                // keeps a late result from touching a closed window. A failed fetch leaves the "no
                // preview" text showing.
                if (day is { Success: true } && window.IsVisible)
                {
                    window.DayImage.Source = OfflineStyleEditorViewModel.ToImage(day.Value);
                    // ToImage can yield null for unreadable bytes, in which case the "no preview"
                    // text stays visible behind the empty image.
                    window.DayMissing.IsVisible = window.DayImage.Source == null;
                }
            }
            // The night preview is fetched only after the day one completes, so a slow day request
            // delays the night image as well.
            if (info.HasNightPreview)
            {
                var night = await client.GetPreviewAsync(info.Id, true);
                if (night is { Success: true } && window.IsVisible)
                {
                    window.NightImage.Source = OfflineStyleEditorViewModel.ToImage(night.Value);
                    window.NightMissing.IsVisible = window.NightImage.Source == null;
                }
            }
        };

        await window.ShowDialog(owner);
        // Read after ShowDialog returns, when a button or Escape has already set it.
        return window._choice;
    }

    void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            OnCancel(this, e);
            // Marked handled so Escape is not processed further once the dialog is closing.
            e.Handled = true;
        }
    }

    void OnKeepMine(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _choice = MapStyleConflictChoice.KeepMine;
        Close();
    }

    void OnTakeServer(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _choice = MapStyleConflictChoice.TakeServer;
        Close();
    }

    void OnCancel(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _choice = MapStyleConflictChoice.Cancel;
        Close();
    }
}
