/*
 * Manages the map window's temporary video state, captures video frames, and runs the weather
 * windows and the clipboard watcher. For a video, the control bars are faded out and recorded in
 * _videoVerborgen, and a cockpit host is added to MapAreaGrid. ZieheBildAb then builds each frame
 * from the map image, the overlays and the cockpit drawn on top, and SchreibePng writes the frame
 * to disk. The weather window is created once, hidden instead of closed, and follows the map
 * through a 400 ms debounce timer. The clipboard watcher first remembers the current text and then
 * polls once per second while the view model has it enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorsaTia.App.Controls;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Extensions;
using Mapsui.Nts;
using Mapsui.Nts.Extensions;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Tiling;
using Mapsui.Tiling.Layers;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
  /// <summary>
  /// Stellt ein gemerktes Layout wieder her: Kartenmodus, Info-Anzeige,
  /// Seitenleiste und Titelzeile.
  /// </summary>
  private void StelleLayoutWiederHer(Layout l)
  {
    // Without a view model there is nothing to restore, so the window chrome is left unchanged as
    // well.
    if (_vm is null)
      return;
    // The mode is switched only when the layout stores one and it differs from the current one, so
    // an unchanged mode is not selected again.
    if (l.Kartenmodus is not null)
      if (_vm.Map.SelectedMode?.Mode != l.Kartenmodus.Mode)
        _vm.Map.TrySelectMode(l.Kartenmodus);
    _vm.IsTrackOrRouteInfoVisible = l.InfoSichtbar;
    // The sidebar and title bar setters are called only when the stored state differs from the
    // current field.
    if (_sidebarVisible != l.SeitenleisteSichtbar)
      SetSidebarVisible(l.SeitenleisteSichtbar);
    if (_titleBarHidden != l.TitelzeileVerborgen)
      SetTitleBarHidden(l.TitelzeileVerborgen);
  }


  private void ZeigeUeberlagerungenWieder()
  {
    // Routen-, Segment-, Wegpunkt-, Start/Ziel-, Pausen- und POI-Ebenen
    // nach dem Video wieder einschalten.
    foreach (ILayer layer in MapControl.Map.Layers.ToList())
    {
      string? name = layer.Name;
      // Unnamed layers cannot match any of the name rules below.
      if (name is null)
        continue;
      // The Route_ and Seg_ prefixes catch any number of per-route and per-segment layers; the
      // other four layers are matched by their exact names.
      if (name.StartsWith("Route_", StringComparison.Ordinal) ||
          name.StartsWith("Seg_", StringComparison.Ordinal) ||
          name is "Waypoints" or "StartEnd" or "Breaks" or "Pois")
        layer.Enabled = true;
    }

    // Die POI-Symbole neu anfordern.
    RequestPoiRefreshNachVideo();
  }


  /// Fordert nach dem Video die POI-Symbolebene neu an.
  private void RequestPoiRefreshNachVideo()
  {
    // A failure is only logged, so the caller continues after the video with the layers already
    // switched back on.
    try { _vm?.RequestPoiLayerRefresh(); }
    catch (System.Exception e) { DebugLog.Write($"[Video] POI-Ebene: {e.Message}"); }
  }


  /// Frischt die Karte auf und wartet, bis ihre Kacheln geladen sind.
  private async Task WarteAufKarte(System.Threading.CancellationToken abbruch)
  {
    // The map is refreshed first, then there is a fixed two-second pause before waiting for tiles;
    // if the token is cancelled, Task.Delay throws and the tile wait never runs.
    MapControl.Refresh(ChangeType.Continuous);
    await Task.Delay(2000, abbruch);
    await WarteAufKacheln(abbruch, datenNeuAnfordern: true);
  }


  /// <summary>
  /// Adds the cockpit only when the option is on and MapAreaGrid exists; in every other case
  /// _videoCockpitHost stays null and frame capture draws no cockpit.
  /// </summary>
  private void ZeigeVideoUeberlagerungen(
      DorsaTia.Core.Video.CockpitBreitenOption option, bool meilen,
      DorsaTia.Core.Video.VideoAblauf ablauf)
  {
    var grid = this.FindControl<Grid>("MapAreaGrid");
    if (grid is null)
      return;

    if (option.IstAn)
    {
      // A fresh cockpit view model is created per video and kept in the field so
      // EntferneVideoUeberlagerungen can call Aufraeumen on it.
      _videoCockpit = new DorsaTia.App.ViewModels.Video.CockpitViewModel();
      _videoCockpit.Initialize(option, meilen,
          DorsaTia.App.Helpers.AnimationSymbols.DateiPfad(_vm?.AnimationSymbol),
          ablauf.TempoMax, ablauf.HoeheMax);
      _videoCockpit.IsVisible = true;

      // Uniform stretch in both directions scales the cockpit up or down to fit, but it never
      // grows wider than option.Breite.
      var viewbox = new Viewbox
      {
        Stretch = Avalonia.Media.Stretch.Uniform,
        StretchDirection = Avalonia.Media.StretchDirection.Both,
        MaxWidth = option.Breite,
        Child = new DorsaTia.App.Views.Video.CockpitView { DataContext = _videoCockpit }
      };

      // The 1*,8*,1* columns give the middle column 80% of the width. For example, 1000 px minus
      // the 20 px left margin leaves 980, split as 98/784/98. The host ignores hit testing, so the
      // map still gets input, and ZIndex 20 keeps it above the map.
      var host = new Grid
      {
        Name = "VideoCockpitHost",
        ColumnDefinitions = new ColumnDefinitions("1*,8*,1*"),
        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Bottom,
        Margin = new Avalonia.Thickness(20, 0, 0, 50),
        IsHitTestVisible = false,
        ZIndex = 20,
      };
      Grid.SetColumn(viewbox, 1);
      host.Children.Add(viewbox);
      Grid.SetRow(host, 0);
      grid.Children.Add(host);
      // Kept so frame capture can find the cockpit's Viewbox and removal can take the host out
      // again.
      _videoCockpitHost = host;
    }
  }


  private void VerbergeBedienleisten()
  {
    // Controls that are not found are skipped, so only the bars that exist are faded and
    // remembered.
    string[] ids =
    {
      "MapControlsLeftBar", "MapControlsRightBar", "MapOverlayRoutingInfoBar",
      "MapOverlayToolbarBar", "CollapseMainMenu", "CollapseTitleBar",
    };
    foreach (string id in ids)
    {
      var c = this.FindControl<Control>(id);
      if (c is null)
        continue;
      c.Opacity = 0; // Layout-Platz bleibt
      // Invisible bars must not take clicks. Each affected control is listed so
      // ZeigeBedienleistenWieder can undo exactly these.
      c.IsHitTestVisible = false;
      _videoVerborgen.Add(c);
    }
  }


  private void ZeigeBedienleistenWieder()
  {
    foreach (Control c in _videoVerborgen)
    {
      // ClearValue removes the local value instead of writing 1 or true, so any style or binding
      // value applies again.
      c.ClearValue(Visual.OpacityProperty);
      c.ClearValue(InputElement.IsHitTestVisibleProperty);
    }
    // Emptying the list keeps a second call, or the next video, from touching these controls
    // again.
    _videoVerborgen.Clear();
  }


  private void EntferneVideoUeberlagerungen()
  {
    // Removal tolerates a missing grid or host. Nulling both fields tells ZieheBildAb and
    // Ueberlagerungen that no cockpit exists.
    var grid = this.FindControl<Grid>("MapAreaGrid");
    if (grid is not null && _videoCockpitHost is not null)
      grid.Children.Remove(_videoCockpitHost);
    _videoCockpitHost = null;
    _videoCockpit?.Aufraeumen();
    _videoCockpit = null;
  }


  /// <summary>
  /// Zieht ein Bild der Karte samt Ueberlagerungen in der Groesse
  /// <paramref name="breite"/> x <paramref name="hoehe"/> ab; das Cockpit
  /// wird zuletzt darueber gezeichnet.
  /// </summary>
  private SkiaSharp.SKBitmap? ZieheBildAb(int breite, int hoehe)
  {
    // Any failure during capture is logged and yields null instead of an exception.
    try
    {
      var grid = this.FindControl<Grid>("MapAreaGrid");
      // Without MapAreaGrid, only the map control itself is rendered at the requested size.
      if (grid is null)
        return InSkia(MapControl, breite, hoehe);

      // Wo das MapControl im MapAreaGrid liegt, Koordinaten im Grid.
      var ecke = MapControl.TranslatePoint(new Avalonia.Point(0, 0), grid) ?? new Avalonia.Point(0, 0);
      // The offset is rounded to whole pixels; for example, a map at 0.4/40.6 in the grid gives x
      // 0, y 41.
      int x = (int)Math.Round(ecke.X),
          y = (int)Math.Round(ecke.Y);

      var cockpit = _videoCockpitHost?.Children.FirstOrDefault() as Viewbox;
      // MapControl selbst
      var karte = KarteDirekt(breite, hoehe);
      // While the grid is rendered, the cockpit is made transparent because it is drawn separately
      // at the end. The map is hidden only when a direct map image exists; otherwise the grid
      // render has to contain the map itself.
      if (_videoCockpitHost is not null)
        _videoCockpitHost.Opacity = 0;
      if (karte is not null)
        MapControl.Opacity = 0;
      SkiaSharp.SKBitmap? gesamt;
      // The grid is rendered large enough to hold the map area starting at x,y; for example, a
      // 1920x1080 frame at y 40 needs 1920x1120. The finally block restores both opacities even
      // when rendering throws.
      try { gesamt = UeberlagerungInSkia(grid, x + breite, y + hoehe); }
      finally
      {
        if (_videoCockpitHost is not null)
          _videoCockpitHost.Opacity = 1;
        MapControl.ClearValue(Visual.OpacityProperty);
      }
      if (gesamt is null)
      {
        karte?.Dispose();
        return null;
      }
      SkiaSharp.SKBitmap bild;
      using (gesamt)
      {
        // The width and height are clamped to what the grid image actually holds, so the crop
        // cannot run past its edge.
        var ausschnitt = Ausschnitt(gesamt, x, y,
            Math.Min(breite, gesamt.Width - x),
            Math.Min(hoehe, gesamt.Height - y));
        // With no direct map image, the crop is the whole frame. Otherwise the crop, whose map
        // area is transparent, is painted over the map image at 0,0 so the overlays sit on top.
        if (karte is null)
          bild = ausschnitt;
        else
        {
          using (ausschnitt)
          using (var zeichner = new SkiaSharp.SKCanvas(karte))
            zeichner.DrawBitmap(ausschnitt, 0, 0);
          bild = karte;
        }
      }

      // Das Cockpit scharf an seiner sichtbaren Stelle ueber die Karte legen.
      if (cockpit?.Child is DorsaTia.App.Views.Video.CockpitView sicht
          && cockpit.Bounds.Width > 0
          && cockpit.TranslatePoint(new Avalonia.Point(0, 0), MapControl) is { } ecke2)
      {
        // The view is rendered at its own unscaled Width and Height and then drawn into the
        // Viewbox's on-screen rectangle with high-quality filtering, which scales it to its
        // visible size. A non-positive size makes InSkia return null, and the cockpit is then
        // skipped.
        using var cockpitBild = InSkia(sicht, (int)sicht.Width, (int)sicht.Height);
        if (cockpitBild is not null)
        {
          using var z = new SkiaSharp.SKCanvas(bild);
          using var pinsel = new SkiaSharp.SKPaint
            { FilterQuality = SkiaSharp.SKFilterQuality.High, IsAntialias = true };
          z.DrawBitmap(cockpitBild, SkiaSharp.SKRect.Create(
              (float)ecke2.X, (float)ecke2.Y, (float)cockpit.Bounds.Width, (float)cockpit.Bounds.Height), pinsel);
        }
      }
      // The caller owns the returned bitmap.
      return bild;
    }
    catch (System.Exception e)
    {
      DebugLog.Write($"[Video] Bildabzug fehlgeschlagen: {e.Message}");
      return null;
    }
  }

  /// <summary>Teile, die gerade ueber der Karte sitzen.</summary>
  private System.Collections.Generic.IEnumerable<Avalonia.Controls.Control> Ueberlagerungen()
  {
    // Yields zero, one or two controls: the info view's parent when the view model shows it and it
    // has a size, and the cockpit host when it is visible and has width.
    if (_vm?.IsInfoViewVisible == true && InfoView?.Parent is Avalonia.Controls.Control info
        && info.IsVisible && info.Bounds.Width > 0 && info.Bounds.Height > 0)
      yield return info;
    if (_videoCockpitHost is { IsVisible: true } box && box.Bounds.Width > 0)
      yield return box;
  }


  /// <summary>
  /// Ein TEIL, wie es auf dem Schirm sitzt (Rahmen, Schatten …) — genau
  /// so, wie der Abzieher ueber das MapControl-Bild ziehen wird.
  /// </summary>
  private static SkiaSharp.SKBitmap? UeberlagerungInSkia(Avalonia.Controls.Control ueber, int w, int h)
  {
    // The control's offset inside its parent is clamped to non-negative values. The render covers
    // offset plus requested size, and the crop is taken at that offset.
    if (w <= 0 || h <= 0)
      return null;
    int x = Math.Max(0, (int)Math.Round(ueber.Bounds.X));
    int y = Math.Max(0, (int)Math.Round(ueber.Bounds.Y));
    var voll = InSkia(ueber, x + w, y + h);
    if (voll is null)
      return null;
    using (voll)
    {
      // When the offset is 0,0, the fallback below is skipped. Whichever of the two crops is not
      // returned gets disposed, and the full render is disposed by the using block.
      var versetzt = Ausschnitt(voll, x, y, w, h);
      // Ist der versetzte Ausschnitt leer, liegt der Inhalt am Ursprung.
      if ((x > 0 || y > 0) && IstLeer(versetzt))
      {
        var amUrsprung = Ausschnitt(voll, 0, 0, w, h);
        if (!IstLeer(amUrsprung))
        {
          versetzt.Dispose();
          return amUrsprung;
        }
        amUrsprung.Dispose();
      }
      return versetzt;
    }
  }


  /// <summary>
  /// ExtractSubset makes sub share the source's pixels, so Copy produces an independent bitmap that
  /// stays valid after the source (voll or gesamt) is disposed.
  /// </summary>
  private static SkiaSharp.SKBitmap Ausschnitt(SkiaSharp.SKBitmap quelle, int x, int y, int w, int h)
  {
    using var sub = new SkiaSharp.SKBitmap();
    quelle.ExtractSubset(sub, new SkiaSharp.SKRectI(x, y, x + w, y + h));
    return sub.Copy();
  }


  /// <summary>
  /// Prueft stichprobenartig, ob ein Bild voellig durchsichtig ist.
  /// </summary>
  internal static bool IstLeer(SkiaSharp.SKBitmap b)
  {
    // The step is the size divided by 64, at least 1. For example, a width of 1920 gives a step of
    // 30, or 64 sampled columns, while a width of 50 samples every pixel. A bitmap with no pixels
    // counts as empty.
    int schrittX = Math.Max(1, b.Width / 64), schrittY = Math.Max(1, b.Height / 64);
    for (int y = 0; y < b.Height; y += schrittY)
      for (int x = 0; x < b.Width; x += schrittX)
        if (b.GetPixel(x, y).Alpha != 0)
          return false;
    return true;
  }


  /// <summary>Rendert ein Visual in ein SKBitmap der angegebenen Groesse.</summary>
  private static SkiaSharp.SKBitmap? InSkia(Avalonia.Visual quelle, int breite, int hoehe)
  {
    // A non-positive size yields null. Callers use this to skip drawing.
    if (breite <= 0 || hoehe <= 0)
      return null;
    // The render target is disposed when the method returns, after its pixels are copied into a
    // new premultiplied bitmap whose color type matches the target's format. The caller owns the
    // result.
    using var ziel = new Avalonia.Media.Imaging.RenderTargetBitmap(new Avalonia.PixelSize(breite, hoehe));
    ziel.Render(quelle);
    var farbtyp = ziel.Format == Avalonia.Platform.PixelFormat.Rgba8888
        ? SkiaSharp.SKColorType.Rgba8888 : SkiaSharp.SKColorType.Bgra8888;
    var bild = new SkiaSharp.SKBitmap(new SkiaSharp.SKImageInfo(
        breite, hoehe, farbtyp, SkiaSharp.SKAlphaType.Premul));
    ziel.CopyPixels(new Avalonia.PixelRect(0, 0, breite, hoehe),
        bild.GetPixels(), bild.ByteCount, bild.RowBytes);
    return bild;
  }


  /// <summary>
  /// Encodiert ein gezogenes Bild als PNG und schreibt es als Folge hin;
  /// weitere Bildnummern werden byte-identisch kopiert.
  /// </summary>
  private static void SchreibePng(SkiaSharp.SKBitmap bild, string ordner, int ersteNummer, int anzahl)
  {
    // The finally block disposes bild in every case, including anzahl of zero or less and
    // failures, so ownership passes to this method.
    try
    {
      if (anzahl <= 0)
        return;

      // Encoding happens once. For example, ersteNummer 10 with anzahl 3 writes frame 10 and then
      // copies it to 11 and 12, overwriting existing files. A failure is logged and not rethrown.
      using var kodiert = bild.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
      string erstes = Path.Combine(ordner, DorsaTia.Core.Video.VideoRegeln.Bildname(ersteNummer));
      using (var datei = File.Create(erstes))
        kodiert.SaveTo(datei);
      for (int i = 1; i < anzahl; i++)
        File.Copy(erstes, Path.Combine(ordner, DorsaTia.Core.Video.VideoRegeln.Bildname(ersteNummer + i)), true);
    }
    catch (System.Exception e)
    {
      DebugLog.Write($"[Video] Bild {ersteNummer} nicht geschrieben: {e.Message}");
    }
    finally
    {
      bild.Dispose();
    }
  }


  internal void OpenWeatherWindow()
  {
    // Without an embedded browser, a URL is built from the current center and zoom and opened
    // externally; no window is created.
    if (!WebViewAvailability.IsAvailable)
    {
      // Ohne eingebetteten Browser die Wetterkarte extern oeffnen.
      var standort = CurrentMapCenter();
      string url = WeatherMapUrl.Fuer(standort.Latitude, standort.Longitude,
          CurrentMapZoom());
      DebugLog.Write($"[Wetter] Eingebetteter Browser nicht verfuegbar — oeffne extern: {url}");
      if (_vm is not null)
        _vm.StatusText = Loc.Instance["Browser_OpenedExternally"];
      OpenUrl(url);
      return;
    }


    // The window is created once. Closing is cancelled and the window hidden so the same instance
    // is reused, and its visibility changes switch map-following on or off.
    if (_weatherWindow is null)
    {
      _weatherWindow = new WeatherWindow();
      _weatherWindow.Closing += (_, e) =>
      {
        e.Cancel = true; // Fenster ausblenden statt schliessen
        StopFollowingMapWithWeather();
        _weatherWindow.Hide();
      };
      _weatherWindow.PropertyChanged += (_, args) =>
      {
        if (args.Property != Visual.IsVisibleProperty)
          return;
        if (_weatherWindow?.IsVisible == true)
          StartFollowingMapWithWeather();
        else
          StopFollowingMapWithWeather();
      };
    }


    // Syncing before Show makes the window open on the current map view; an already visible window
    // is only brought to the front.
    SyncWeatherWindowToMap();
    if (!_weatherWindow.IsVisible)
      _weatherWindow.Show(this);
    else
      _weatherWindow.Activate();
    // StartFollowingMapWithWeather checks _weatherFollowHooked, so this call and the IsVisible
    // handler together still subscribe only once.
    StartFollowingMapWithWeather();
  }


  private double CurrentMapZoom()
  {
    // The viewport resolution is turned into a zoom level, which is passed to both the weather URL
    // and the window's Navigate.
    return ZoomLevelFromResolution(MapControl.Map.Navigator.Viewport.Resolution);
  }

  private void SyncWeatherWindowToMap()
  {
    if (_weatherWindow is null)
      return;
    var standort = CurrentMapCenter();
    _weatherWindow.Navigate(standort.Latitude, standort.Longitude, CurrentMapZoom());
  }


  private void StartFollowingMapWithWeather()
  {
    // The flag prevents a second ViewportChanged subscription. The debounce timer is created on
    // first use and reused afterwards.
    if (_weatherFollowHooked)
      return;
    _weatherFollowHooked = true;
    _weatherDebounce ??= ErzeugeWetterBremse();
    MapControl.Map.Navigator.ViewportChanged += OnWeatherViewportChanged;
  }

  private Avalonia.Threading.DispatcherTimer ErzeugeWetterBremse()
  {
    // Acts as a one-shot debounce because Tick stops the timer first. For example, viewport
    // changes at 0, 100 and 200 ms each restart it, and the sync runs once at about 600 ms. Failed
    // syncs are only logged.
    var timer = new Avalonia.Threading.DispatcherTimer
      { Interval = TimeSpan.FromMilliseconds(400) };
    timer.Tick += (_, _) =>
    {
      timer.Stop();
      try
      {
        SyncWeatherWindowToMap();
      }
      catch (Exception e)
      {
        DorsaTia.App.Services.DebugLog.Write("[Wetter] Nachfuehren fehlgeschlagen: " + e.Message);
      }
    };
    return timer;
  }

  private void StopFollowingMapWithWeather()
  {
    // Unsubscribing and stopping the timer also drops a sync that is still pending.
    if (!_weatherFollowHooked)
      return;
    _weatherFollowHooked = false;
    MapControl.Map.Navigator.ViewportChanged -= OnWeatherViewportChanged;
    _weatherDebounce?.Stop();
  }

  private void OnWeatherViewportChanged(object? sender, EventArgs e)
  {
    // Sicher receives a lambda that calls this handler again with the same arguments; when it
    // returns false, this call stops here.
    if (!AufDemUiFaden.Sicher(() => OnWeatherViewportChanged(sender, e)))
      return;
    if (_weatherWindow?.IsVisible != true)
      return;
    // Stop followed by Start restarts the 400 ms interval, so only the last change in a burst
    // triggers a sync.
    _weatherDebounce?.Stop();
    _weatherDebounce?.Start();
  }


  /// <summary>
  /// Opens the weather-along-route forecast window.
  /// </summary>
  internal async Task OpenWeatherAlongRouteAsync()
  {
    if (_vm is null) return;

    // Offline sowie waehrend Video oder Animation gesperrt.
    if (AzureMapsRoadNameResolver.IsOfflineModeActive
        || _vm.IsRenderVideoActive || _vm.IsAnimationActive)
      return;

    // Without a selected route, the plain weather map window is opened if the weather map is
    // visible; otherwise a message asks the user to pick a route.
    if (_vm.CurrentItem is null)
    {
      if (_vm.IsWeatherMapVisible)
        OpenWeatherWindow(); // Wetterkartenfenster direkt oeffnen
      else
        await MessageBox.ShowAsync(this, Loc.Instance["Wf_PleaseSelectARoute"],
            Loc.Instance["Wf_Title"], MessageBoxIcon.Information);
      return;
    }

    // If the check on the personal Azure key fails, only a premium note is shown and no window
    // opens.
    if (!ProFeatures.IsAllowedWithOwnKey(MapApiKeys.PersonalAzureKey))
    {
      await PremiumHinweis.ZeigeAsync(this,
          Loc.Instance["Wf_Premium_Message"]);
      return;
    }

    try
    {
      // The forecast window and its view model are created on first use and reused afterwards.
      var vm = ErzeugeWettervorhersage();

      if (_weatherForecastWindow is null)
        return; // should not happen

      if (!_weatherForecastWindow.IsVisible)
      {
        _weatherForecastWindow.Show(this);
      }
      else
      {
        _weatherForecastWindow.Activate();
      }

      // The forecast is loaded after the window is shown. Failures from creating, showing or
      // loading are logged in full and reported through the status text.
      await vm.UpdateForecastAsync();
    }
    catch (Exception ex)
    {
      DebugLog.Write($"OpenWeatherAlongRouteAsync failed: {ex}");
      _vm.StatusText = Loc.Instance["Wf_Error_NoData"];
    }
  }


  private WeatherForecastViewModel ErzeugeWettervorhersage()
  {
    // The stored pair is returned only when both the view model and the window exist.
    if (_weatherForecastVm is not null && _weatherForecastWindow is not null)
      return _weatherForecastVm;
    // A missing settings service throws, which the caller's catch turns into the no-data status.
    // The geocoding service is optional and may be null.
    var settingsService = App.Services?.GetService<ISettingsService>()
        ?? throw new InvalidOperationException("ISettingsService fehlt im Dienstbehaelter.");
    var geocodingService = App.Services?.GetService<IGeocodingService>();

    _weatherForecastVm = new WeatherForecastViewModel(
        _vm!,
        settingsService,
        service: null,
        geocoding: geocodingService);

    _weatherForecastWindow = new WeatherForecastWindow
    {
      DataContext = _weatherForecastVm,
    };

    // Closing is cancelled and the view model's CloseCommand runs instead, so the window and view
    // model stay reusable.
    _weatherForecastWindow.Closing += (_, e) =>
    {
      e.Cancel = true; // Hide, not destroy
      _weatherForecastVm.CloseCommand.Execute(null);
    };

    return _weatherForecastVm;
  }


  /// <summary>
  /// Haengt sich an die Aenderungsmeldungen des ViewModels und startet die
  /// Ueberwachung der Zwischenablage, wenn sie eingeschaltet ist.
  /// </summary>
  internal void WireZwischenablageHooks()
  {
    // The flag keeps the handlers from being attached twice. Without a view model the flag stays
    // false, so a later call can still wire them.
    if (_zwischenablageHooksWired || _vm is null)
      return;
    _zwischenablageHooksWired = true;
    _vm.PropertyChanged += OnZwischenablageVmPropertyChanged;
    _vm.QuickRouting.PropertyChanged += OnZwischenablageNebenbedingungChanged;
    // PropertyChanged reports only later changes, so a monitor that is already enabled is started
    // right away.
    if (_vm.IsClipboardMonitorEnabled)
      StarteZwischenablageTakt();
  }

  private void OnZwischenablageVmPropertyChanged(
      object? sender, System.ComponentModel.PropertyChangedEventArgs e)
  {
    // Toggling the monitor starts or stops the timer. Changes to settings, animation or video
    // visibility are passed on to MeldeZwischenablageWaechter.
    switch (e.PropertyName)
    {
      case nameof(MainWindowViewModel.IsClipboardMonitorEnabled):
        if (_vm?.IsClipboardMonitorEnabled == true)
          StarteZwischenablageTakt();
        else
          StoppeZwischenablageTakt();
        break;
      case nameof(MainWindowViewModel.IsSettingsVisible):
      case nameof(MainWindowViewModel.IsAnimationActive):
      case nameof(MainWindowViewModel.IsRenderVideoActive):
        _vm?.MeldeZwischenablageWaechter();
        break;
    }
  }

  private void OnZwischenablageNebenbedingungChanged(
      object? sender, System.ComponentModel.PropertyChangedEventArgs e)
  {
    // Only the QuickRouting IsActive change is passed on; other quick-routing properties are
    // ignored.
    if (e.PropertyName == nameof(QuickRoutingViewModel.IsActive))
      _vm?.MeldeZwischenablageWaechter();
  }


  private async void StarteZwischenablageTakt()
  {
    // _zwischenablageStartet covers the await below, so a second call while the current content is
    // being read returns immediately instead of creating a second timer.
    if (_zwischenablageTakt is not null || _zwischenablageStartet)
      return;
    _zwischenablageStartet = true;
    try
    {
      await MerkeAktuellenInhaltAsync();
      // If the monitor was switched off during the await, no timer is created;
      // StoppeZwischenablageTakt found no timer at that point and did nothing.
      if (_vm?.IsClipboardMonitorEnabled != true)
        return;
      // Polls every 1000 ms through PruefeZwischenablageAsync until StoppeZwischenablageTakt stops
      // and drops the timer.
      _zwischenablageTakt = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
      _zwischenablageTakt.Tick += async (_, _) => await PruefeZwischenablageAsync();
      _zwischenablageTakt.Start();
      if (_vm is not null)
        _vm.StatusText = Loc.Instance["Lk_Clipboard_Watching"];
    }
    finally
    {
      // The flag is reset even after the early return or an exception, so later starts are not
      // blocked.
      _zwischenablageStartet = false;
    }
  }


  private void StoppeZwischenablageTakt()
  {
    // Without a running timer, the stop does nothing, including leaving the status text alone.
    if (_zwischenablageTakt is null)
      return;
    _zwischenablageTakt.Stop();
    _zwischenablageTakt = null;
    // Zuletzt gesehenen Inhalt vergessen, ein Neustart merkt ihn neu.
    _zwischenablageZuletztGesehen = null;
    if (_vm is not null)
      _vm.StatusText = Loc.Instance["Lk_Clipboard_Stopped"];
  }


  /// <summary>
  /// Merkt sich den aktuellen Inhalt der Zwischenablage, damit er beim
  /// Start nicht als neu gilt.
  /// </summary>
  private async Task MerkeAktuellenInhaltAsync()
  {
    try
    {
      // Without a clipboard, or when reading fails, the last seen text keeps its previous value,
      // and a failure is only logged.
      if (Clipboard is not null)
        _zwischenablageZuletztGesehen = await Clipboard.GetTextAsync();
    }
    catch (System.Exception e)
    {
      DebugLog.Write($"[Zwischenablage] Startinhalt nicht lesbar: {e.Message}");
    }
  }
}
