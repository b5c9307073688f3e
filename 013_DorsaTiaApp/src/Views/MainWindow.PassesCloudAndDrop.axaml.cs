/*
 * Handles three window actions: editing a pass picked on the map, uploading a listed route or
 * track to the cloud, and importing data dropped onto the window. The pass dialog returns an
 * action. That action either opens a street view at the pass's coordinates or changes routes
 * through the view model, and automatic zoom is suppressed before any route change. The cloud
 * upload wraps the service call in a progress entry keyed "UploadToCloudAsync". Afterwards it
 * either refreshes an open cloud window or reports the diagnostics log path. Dropped data is read
 * into a typed payload and sent to the BaseCamp byte import or to the GPX stream loader.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Passes;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.Core.Services;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Import;
using DorsaTia.App.Localization;
using DorsaTia.Core.Import;
using DorsaTia.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    private async Task BeginEditPassAsync(Pass pass)
    {
        if (_vm == null) return;

        // The name from the Passes.Countries table takes precedence, and the pass's own
        // CountryName is used only when its country code is not in the table.
        string countryName = Passes.Countries.TryGetValue(pass.Country, out var countryDef)
            ? countryDef.Name
            : pass.CountryName;

        // Ending the route here is offered only when the selected route already has at least two
        // points; a null anywhere in the chain makes the comparison false, so the option is off.
        var canEndRouteHere =
            _vm.RoutesList?.SelectedItem?.SourceRoute?.RoutePoints.Count >= 2;

        var vm = new PassDialogViewModel(
            pass,
            countryName,
            true,
            canEndRouteHere,
            canOpenStreetView: true);

        var win = new PassDialogWindow(vm);
        var action = await win.ShowDialog<PassDialogAction>(this);

        // None means the dialog closed without a choice, so nothing changes.
        if (action == PassDialogAction.None) return;

        // Every later action uses the pass's latitude, longitude and elevation, and the route
        // actions use the pass name as the point name.
        var clickedPoint = new GeoLocation(pass.Latitude, pass.Longitude, pass.Elevation);

        if (action == PassDialogAction.OpenStreetView)
        {
            OpenStreetViewWindow(clickedPoint);
            return;
        }

        // This is reached only by route-changing actions, because street view has already returned
        // above.
        _suppressAutoZoom = true;

        switch (action)
        {
            case PassDialogAction.IntegrateIntoRoute:
                await _vm!.InsertViaPointAtNearestSegmentAsync(
                    clickedPoint,
                    pointName: pass.Name);
                break;

            case PassDialogAction.StartNewRoute:
                _vm!.StartNewRouteAt(
                    clickedPoint,
                    pointName: pass.Name);
                break;

            case PassDialogAction.EndRouteHere:
                await _vm!.AppendPointToCurrentRouteAsync(
                    clickedPoint,
                    pointName: pass.Name);
                break;
        }
    }

    /// <summary>
    /// Lazily yields the hosts of the cockpit displays that are shown right now, in this order. The
    /// info view's parent is yielded when the info view is visible and its host has non-zero width
    /// and height. The video cockpit host follows, with only its width checked. The result can hold
    /// neither, one or both.
    /// </summary>
    private IEnumerable<Control> EnumerateVisibleCockpitHosts()
    {
        if (_vm?.IsInfoViewVisible ?? false)
        {
            var infoHost = InfoView?.Parent as Control;
            if (infoHost != null && infoHost.IsVisible
                && infoHost.Bounds.Width > 0 && infoHost.Bounds.Height > 0)
            {
                yield return infoHost;
            }
        }

        var videoHost = _videoCockpitHost;
        if (videoHost != null && videoHost.IsVisible && videoHost.Bounds.Width > 0)
        {
            yield return videoHost;
        }
    }

    private async Task UploadToCloudAsync(RouteItemViewModel? item, bool isTrack)
    {
        if (_vm == null) return;

        // The free edition shows the upgrade prompt instead, even when no item is selected.
        if (DorsaTia.App.ViewModels.MainWindowViewModel.IsFreeEdition)
        {
            await ShowTdCloudGoProAsync();
            return;
        }

        if (item == null) return;

        var name = item.Name ?? string.Empty;
        // The upload's start position is the first listed point; a list with no points sends 0, 0.
        var firstPoint = item.Points.Count > 0 ? item.Points[0] : null;
        double startLat = firstPoint?.Latitude ?? 0;
        double startLon = firstPoint?.Longitude ?? 0;

        var cloud = App.Services.GetRequiredService<CloudGpxService>();

        bool ok = false;
        // The same key closes this entry. The missing-source branches close it before their
        // warning, and the finally block closes it again on every exit.
        DorsaTia.App.Services.ProgressInfoManager.Current.Open(
            DorsaTia.App.Localization.Loc.Instance["TdCloud_Uploading"],
            0, 0, 0, "UploadToCloudAsync");
        try
        {
            if (isTrack)
            {
                var track = item.SourceTrack;
                if (track == null)
                {
                    DorsaTia.App.Services.ProgressInfoManager.Current.Close("UploadToCloudAsync");
                    await Helpers.MessageBox.ShowAsync(this,
                        DorsaTia.App.Localization.Loc.Instance["TdCloud_UploadNoSource"],
                        DorsaTia.App.Localization.Loc.Instance["TdCloud_Title"],
                        Helpers.MessageBoxIcon.Warning);
                    return;
                }
                ok = await cloud.UploadTrackAsync(
                        track,
                        name: name, description: string.Empty, hashTags: string.Empty,
                        isPrivate: false,
                        startLat: startLat, startLon: startLon,
                        metriken: DorsaTia.App.Helpers.CloudUploadMetriken.AusListeneintrag(item));
            }
            else
            {
                var route = item.SourceRoute;
                if (route == null)
                {
                    DorsaTia.App.Services.ProgressInfoManager.Current.Close("UploadToCloudAsync");
                    await Helpers.MessageBox.ShowAsync(this,
                        DorsaTia.App.Localization.Loc.Instance["TdCloud_UploadNoSource"],
                        DorsaTia.App.Localization.Loc.Instance["TdCloud_Title"],
                        Helpers.MessageBoxIcon.Warning);
                    return;
                }
                ok = await cloud.UploadRouteAsync(
                        route,
                        name: name, description: string.Empty, hashTags: string.Empty,
                        isPrivate: false,
                        startLat: startLat, startLon: startLon,
                        metriken: DorsaTia.App.Helpers.CloudUploadMetriken.AusListeneintrag(item));
            }
        }
        catch (Exception ex)
        {
            // Any exception counts as a failed upload: the short message goes to the trace, the
            // full exception goes to the cloud diagnostics log, and the warning below is shown.
            Trace.WriteLine($"MainWindow.UploadToCloud failed: {ex.Message}");
            DorsaTia.Core.Services.CloudDiagnostics.Log($"MainWindow.UploadToCloud caught: {ex}");
            ok = false;
        }
        finally
        {
            // Garantiert schließen, falls der try-Block vorher returnt oder wirft.
            DorsaTia.App.Services.ProgressInfoManager.Current.Close("UploadToCloudAsync");
        }

        if (ok)
        {
            // On success the list is refreshed only if the cloud window is open, visible and bound
            // to a TdCloudViewModel; otherwise nothing is shown.
            if (_tdCloudWindow is { IsVisible: true }
                && _tdCloudWindow.DataContext is TdCloudViewModel cloudVm)
            {
                await Dispatcher.UIThread.InvokeAsync(cloudVm.RefreshAllMineAsync);
            }
        }
        else
        {
            var logPath = DorsaTia.Core.Services.CloudGpxService.DiagnosticsLogPath;
            // The log path is inserted into the localized text so the user can find the details of
            // the failure.
            var msg = string.Format(
                DorsaTia.App.Localization.Loc.Instance["TdCloud_UploadFailedWithLog"], logPath);
            await Helpers.MessageBox.ShowAsync(this,
                msg,
                DorsaTia.App.Localization.Loc.Instance["TdCloud_Title"],
                Helpers.MessageBoxIcon.Warning);
        }
    }

    private async Task VerarbeiteZiehgabeAsync(IDataObject gabe)
    {
        // A null result means no readable payload was found, so only the offered formats are
        // examined below.
        var ziehgabe = ZiehgabenLeser.Lies(gabe);
        if (ziehgabe == null)
        {
            DebugLog.Write("MainWindow: In der Ziehgabe war nichts Lesbares.");

            IEnumerable<string> formate;
            // A null data object and a failing format query both give an empty list, which the
            // BaseCamp check treats as a drop it does not recognize.
            try
            {
                formate = gabe?.GetDataFormats() ?? Enumerable.Empty<string>();
            }
            catch
            {
                formate = Enumerable.Empty<string>();
            }

            // A drag recognized as coming from BaseCamp by its formats alone leads to an import
            // offer; any other unreadable drop is silently ignored.
            if (ZiehgabenDeutung.IstBaseCampZug(formate))
            {
                await BieteBaseCampImportAn();
            }
            return;
        }

        DebugLog.Write($"MainWindow: Ziehgabe erkannt als {ziehgabe.Art} " +
            $"(Format '{ziehgabe.Format}', {ziehgabe.Daten.Length} Bytes).");

        // Gdb bytes go to the BaseCamp import together with their format name. Gpx bytes are
        // loaded under the fixed name "BaseCamp.gpx". Other kinds do nothing.
        switch (ziehgabe.Art)
        {
            case ZiehgabenArt.Gdb:
                await ImportiereBaseCampBytesAsync(ziehgabe.Daten, ziehgabe.Format);
                break;

            case ZiehgabenArt.Gpx:
                // The memory stream is disposed as soon as LoadGpxFromStream returns, and nothing
                // is loaded when the view model is null.
                using (var stream = new MemoryStream(ziehgabe.Daten))
                {
                    _vm?.LoadGpxFromStream(stream, "BaseCamp.gpx", null);
                }
                break;
        }
    }
}
