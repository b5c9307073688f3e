using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Api.Valhalla;
using DorsaTia.App.Localization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Allanex;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;

namespace DorsaTia.App.Views;

public partial class MainWindow
{
    /// <summary>
    /// Allanex will laufen: der aktive GPX-Track wird als neue Route
    /// berechnet; sonst wird die aktive Route neu berechnet, und ohne
    /// beides öffnen sich Allanexs Optionen.
    /// </summary>
    private async Task AllanexLaufenLassenAsync()
    {
        if (_vm is null)
        {
            return;
        }
        // The track path wins over the route path: with a source track present, a fresh route is
        // always built and the selected route is never rerun.
        var item = _vm.CurrentItem;
        var track = item?.SourceTrack;
        if (track is not null)
        {
            if (_allanexLaeuft || !await AllanexFreiOderHinweisAsync())
            {
                return;
            }
            // All segments are flattened into one point list, so gaps between segments become
            // straight joins in the new route.
            var coords = track.Segments
                .SelectMany(s => s.TrackPoints)
                .Select(p => new GeoLocation(p.Latitude, p.Longitude, p.Elevation))
                .ToList();
            var route = RoutingOverlayZuRoute.Baue(
                coords,
                track.Name,
                6,
                false);
            // Null from the builder means no usable route came out of the track; nothing is added
            // to the list then.
            if (route is null)
            {
                return;
            }
            // Vorhandene Strecken bleiben (inkl. ihrer Einstellungen) erhalten;
            // die neue bekommt die nächste freie Palettenfarbe.
            var neu = new RouteItemViewModel(route)
            {
                ColorHex = RouteColorPalette.GetNextColorHex(
                    _vm.RoutesList.Items.Select(i => i.ColorHex)),
            };
            // Selecting the new item before computing makes it the active route while the
            // calculation runs.
            _vm.RoutesList.Items.Add(neu);
            _vm.RoutesList.SelectedItem = neu;
            await AllanexRechnenAsync(neu);
            return;
        }
        // Rerun: die aktive Route neu berechnen.
        var aktive = _vm.RoutesList.SelectedItem;
        if (aktive?.SourceRoute is not null)
        {
            // The rerun path checks KannAllanexRoute here; AllanexRechnenAsync then runs the
            // lock check again and may show the notice.
            if (!KannAllanexRoute())
            {
                return;
            }
            await AllanexRechnenAsync(aktive);
            return;
        }
        AllanexOptionenOeffnen();
    }

    /// <summary>
    /// Sperr-Check vor einer Allanex-Rechnung: frei bleibt frei, sonst ein
    /// knapper Hinweis (MessageBox) und false.
    /// </summary>
    private async Task<bool> AllanexFreiOderHinweisAsync()
    {
        if (_vm is null)
        {
            return false;
        }
        // The lock reason is read before the menu refresh so the figure and the message show the
        // same state.
        var sperre = _vm.AllanexSperrgrund();
        UpdateAllanexMenuState();
        if (sperre == AllanexSperre.Frei)
        {
            return true;
        }
        await DorsaTia.App.Helpers.MessageBox.ShowAsync(
            this,
            MainWindowViewModel.AllanexSperrText(sperre),
            "",
            DorsaTia.App.Helpers.MessageBoxIcon.Information);
        return false;
    }

    /// <summary>
    /// Allanexs Aktion "Erneut berechnen": Route neu rechnen und, wenn das
    /// Offline-Routing ausfällt oder keine Route findet, den Offline-Hinweis zeigen.
    /// </summary>
    private async Task AllanexRechnenAsync(RouteItemViewModel item)
    {
        // The flag guards against a second calculation starting from the key or a click while one
        // is still awaited.
        if (_vm is null || _allanexLaeuft)
        {
            return;
        }
        if (!await AllanexFreiOderHinweisAsync())
        {
            return;
        }
        _allanexLaeuft = true;
        Exception? fehler;
        try
        {
            // Auto-zoom is turned off so redrawing the recalculated route does not move the map
            // away from where the user is looking.
            _suppressAutoZoom = true;
            fehler = await _vm.AllanexNeuBerechnenAsync(item);
            UpdateMapRoutes();
        }
        finally
        {
            // Reset in finally so an exception from the calculation cannot leave Allanex blocked
            // for good.
            _allanexLaeuft = false;
        }
        // Only these two routing failures lead to the offline notice; any other error is dropped
        // here without a message.
        if (fehler is (ValhallaEngineUnavailableException or ValhallaNoRouteException) &&
            item.SourceRoute is { } route)
        {
            // The first waypoint is passed as a location hint; with no waypoints the notice gets
            // null.
            var erster = AllanexRoute.Wegpunkte(route).FirstOrDefault();
            await _vm.ShowOfflineRoutingNoticeAsync(
                fehler,
                erster is null
                    ? null
                    : new GeoLocation(erster.Latitude, erster.Longitude));
        }
    }

    /// <summary>
    /// Allanex im Menü zeigen (nur im Expertenmodus, wenn noch nicht wach)
    /// und der Figur ihren Sperrgrund mitteilen.
    /// </summary>
    private void UpdateAllanexMenuState()
    {
        var zeigen = !_allanexWach &&
                     UserProfileService.Instance.Mode == UserProfileMode.Expert;
        if (MenuWakeUpAllanex is not null)
        {
            MenuWakeUpAllanex.IsVisible = zeigen;
        }
        if (CtxWakeUpAllanex is not null)
        {
            CtxWakeUpAllanex.IsVisible = zeigen;
        }
        // Während des Video-Renderings wird die Figur ausgeblendet.
        if (this.FindControl<AllanexView>("AllanexFigur") is { } figur)
        {
            // The figure is shown only while awake; the != true comparison also hides it while the
            // view model is null.
            figur.IsVisible = _allanexWach && _vm?.IsRenderVideoActive != true;
            var sperre = _vm?.AllanexSperrgrund() ?? AllanexSperre.Frei;
            figur.Gesperrt(sperre == AllanexSperre.Frei
                ? null
                : MainWindowViewModel.AllanexSperrText(sperre));
        }
    }

    /// <summary>
    /// Wach aus den Einstellungen; Profilwechsel-, Kurven-Overlay- und
    /// Routingprofil-Handler einmalig verdrahten; Taste (Strg+K) einmalig einhängen.
    /// </summary>
    internal void AllanexFigurInitialisieren()
    {
        _allanexWach = Settings.Get("IsAllanexEnabled", false);
        // The flag keeps handlers and the Ctrl+K binding from being attached again when
        // initialisation runs more than once, which would fire each update repeatedly.
        if (!_allanexProfilVerdrahtet)
        {
            _allanexProfilVerdrahtet = true;
            UserProfileService.Instance.PropertyChanged += (_, _) => UpdateAllanexMenuState();
            // With no view model at this point the map and profile handlers are never attached,
            // because the flag is already set.
            if (_vm is not null)
            {
                _vm.Map.CurvyOverlayToggled += UpdateAllanexMenuState;
                _vm.Routing.Profiles.CollectionChanged += (_, _) => UpdateAllanexMenuState();
            }
            KeyBindings.Add(new KeyBinding
            {
                Gesture = new KeyGesture(Key.K, KeyModifiers.Control),
                Command = new RelayCommand(AllanexTaste),
            });
        }
        UpdateAllanexMenuState();
    }

    /// <summary>
    /// Strg+K: Figur noch nicht wach → aufwecken; wach → Allanex
    /// will laufen.
    /// </summary>
    private async void AllanexTaste()
    {
        if (!_allanexWach)
        {
            AllanexAufwecken();
        }
        else
        {
            await AllanexLaufenLassenAsync();
        }
    }

    /// <summary>Klick auf die geweckte Figur: Allanex will laufen.</summary>
    internal async void AllanexFigurGeklickt()
    {
        await AllanexLaufenLassenAsync();
    }

    /// <summary>Öffnet Allanexs Optionen.</summary>
    internal void AllanexOptionenOeffnen()
    {
        AllanexOptionsWindow.Oeffnen(this);
    }

    /// <summary>Allanexs Rückzug: die Figur schläft wieder ein.</summary>
    internal void AllanexSchlafenLegen()
    {
        _allanexWach = false;
        // The sleep state is saved at once, so the figure stays asleep after a restart.
        Settings.Set("IsAllanexEnabled", false);
        Settings.Save();
        UpdateAllanexMenuState();
    }
}
