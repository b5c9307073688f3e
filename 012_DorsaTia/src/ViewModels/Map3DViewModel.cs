/*
 * Drives a WebView2 page that shows the current route as a 3D map. The page is loaded from the
 * local assets folder under a virtual host, and C# calls its td… functions through
 * ExecuteScriptAsync. The page answers with JSON web messages. Until the page reports "bereit",
 * route calls are held back and camera updates are skipped. Route changes and main map moves
 * arrive through the Messenger and are either stored or forwarded. The labels flag is saved in the
 * user settings. A route flight can be toggled, and the page reports its progress back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;

namespace DorsaTia.ViewModels
{
   /// <summary>
   /// Viewmodel für den einblendbaren 3D-Kartenbrowser.
   /// </summary>
   public class Map3DViewModel : ViewModelBase
   {
      /// <summary>
      /// Host name mapped onto the assets folder in OnBrowserReady, so Map3D.html and its files
      /// load from disk under an https origin.
      /// </summary>
      private const string VirtuellerWirt = "td-map3d.example";
      private const string Seite = "https://" + VirtuellerWirt + "/Map3D.html";

      /// <summary>
      /// Only used as the lookup key for ApiKeyManager. The real imagery URL, with the key added,
      /// is built in InitialisiereSeiteAsync.
      /// </summary>
      private const string LuftbildVorlage = "https://atlas.microsoft.com/map/tile" +
         "?api-version=2024-04-01&tilesetId=microsoft.imagery&zoom={z}&x={x}&y={y}";

      /// <summary>Beschriftung, durchsichtig, zum Luftbild darüberzuziehen: Städte, Verkehrsader.</summary>
      private const string BeschriftungVorlage = "https://atlas.microsoft.com/map/tile" +
         "?api-version=2024-04-01&tilesetId=microsoft.base.labels&zoom={z}&x={x}&y={y}" +
         "&view=Unified";

      /// <summary>
      /// Elevation tiles are sent to the page without a key.
      /// </summary>
      private const string GelaendeVorlage = "https://s3.amazonaws.com/elevation-tiles-prod/terrarium/{z}/{x}/{y}.png";

      private readonly MainViewModel mainViewModel;

      public WebView2 Browser { get; set; }

      /// <summary>
      /// Set once navigation has been started, so that later OnBrowserReady calls do not navigate
      /// again or attach the event handlers twice.
      /// </summary>
      private bool istNavigiert;
      /// <summary>
      /// False until the page posts "bereit". It gates every camera, route and flight call.
      /// </summary>
      private bool istSeiteBereit;
      /// <summary>
      /// Last main map centre and, in letzterZoom, its zoom. Stored even before the page is ready,
      /// so tdInit can start at that spot.
      /// </summary>
      private Location letzteMitte;
      /// <summary>
      /// Complete tdSetRoute call held back while the page is not ready. It is replayed and cleared
      /// on "bereit".
      /// </summary>
      private string wartendeRoute;
      /// <summary>
      /// Last tdSetRoute call built, used to skip sending an identical route again.
      /// </summary>
      private string letzterRoutenaufruf;

      public Map3DViewModel(MainViewModel mainViewModel)
      {
         this.mainViewModel = mainViewModel;
         // This assignment runs after the field initializer (= true), so the saved setting always
         // wins over that default.
         this.istBeschriftungSichtbar = Properties.Settings.Default.Is3DMapLabelsVisible;

         Messenger.Default.Register<DisplayRouteFinishedMessage>(this, this.OnRouteChanged);
         Messenger.Default.Register<MainMapViewChangedMessage>(this, this.OnMainMapViewChanged);
      }

      /// <summary>Beschriftung anzeigen oder ausblenden.  Bleibt über Neustarts erhalten.</summary>
      private bool istBeschriftungSichtbar = true;

      public bool IsBeschriftungSichtbar
      {
         get
         {
            return this.istBeschriftungSichtbar;
         }

         set
         {
            // SetProperty returns true only on a real change. Only then is the value persisted and
            // pushed to the page. If no browser exists yet, RufeAsync returns null and the page
            // call is lost. The "bereit" handler re-sends a hidden state later.
            if (this.SetProperty(ref this.istBeschriftungSichtbar, value))
            {
               Properties.Settings.Default.Is3DMapLabelsVisible = value;
               Properties.Settings.Default.Save();

               this.RufeAsync("tdSetLabels(" + (value ? "true" : "false") + ");")
                   .FireAndForgetSafe(ex => Trace.WriteLine($"Map3DViewModel.tdSetLabels failed: {ex}", "Error"));
            }
         }
      }

      private string statusText;

      public string StatusText
      {
         get
         {
            return this.statusText;
         }

         set
         {
            this.SetProperty(ref this.statusText, value);
            // HasStatusText depends on StatusText, so it needs its own notification for the status
            // overlay binding to update.
            OnPropertyChanged(nameof(this.HasStatusText));
         }
      }

      public bool HasStatusText => !string.IsNullOrEmpty(this.StatusText);

      /// <summary>Überhöhung der Berge.</summary>
      public double Ueberhoehung { get; set; } = 1.4;

      /// <summary>Neigung der Ansicht in Grad.</summary>
      public double Neigung { get; set; } = 62;

      /// <summary>
      /// Call once the WebView2 control has its CoreWebView2. It returns quietly if that is still
      /// null, so it can be called again later.
      /// </summary>
      public void OnBrowserReady()
      {
         try
         {
            if (this.istNavigiert || this.Browser?.CoreWebView2 == null)
            {
               return;
            }

            string assets = PathHelper.GetAssetsFolder();
            if (string.IsNullOrEmpty(assets) || !Directory.Exists(assets) || !File.Exists(Path.Combine(assets, "Map3D.html")))
            {
               this.StatusText = "Map3D.html wurde nicht gefunden.";
               Trace.WriteLine("Map3DViewModel: Assets\\Map3D.html fehlt.", "Error");
               return;
            }

            // The folder mapping and both event handlers must be in place before Navigate.
            // Otherwise the first requests and the NavigationCompleted event could be missed.
            this.Browser.CoreWebView2.SetVirtualHostNameToFolderMapping(VirtuellerWirt, assets, CoreWebView2HostResourceAccessKind.Allow);

            this.Browser.CoreWebView2.WebMessageReceived += this.OnWebMessageReceived;
            this.Browser.CoreWebView2.NavigationCompleted += this.OnNavigationCompleted;
            this.istNavigiert = true;
            this.Browser.CoreWebView2.Navigate(Seite);
         }
         catch (Exception ex)
         {
            this.StatusText = "Die 3D-Karte konnte nicht geladen werden.";
            Trace.WriteLine($"Map3DViewModel.OnBrowserReady failed: {ex}", "Error");
         }
      }

      /// <summary>
      /// async void because this is an event handler, so every exception has to be caught here.
      /// </summary>
      private async void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
      {
         try
         {
            if (!e.IsSuccess)
            {
               this.StatusText = "Die 3D-Karte konnte nicht geladen werden.";
               Trace.WriteLine($"Map3DViewModel: Seitenaufbau fehlgeschlagen ({e.WebErrorStatus}).", "Error");
               return;
            }

            // A successful load is followed by tdInit. The page is treated as ready only when it
            // later posts "bereit".
            await this.InitialisiereSeiteAsync().ConfigureAwait(true);
         }
         catch (Exception ex)
         {
            Trace.WriteLine($"Map3DViewModel.OnNavigationCompleted failed: {ex}", "Error");
         }
      }

      /// <summary>
      /// Messages are JSON objects with an "art" field and an optional "text" field. Any other art
      /// value is ignored.
      /// </summary>
      private async void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
      {
         try
         {
            string json = e.TryGetWebMessageAsString();
            if (string.IsNullOrEmpty(json))
            {
               return;
            }

            dynamic nachricht = JsonConvert.DeserializeObject(json);
            string art = nachricht?.art;

            if (art == "bereit")
            {
               this.istSeiteBereit = true;
               this.StatusText = null;
               Trace.WriteLine("Map3DViewModel: Seite ist bereit.", "Info");

               // Only the hidden state is re-sent on ready. A change to the setting made before
               // the page existed is applied this way.
               if (!this.istBeschriftungSichtbar)
               {
                  await this.RufeAsync("tdSetLabels(false);").ConfigureAwait(true);
               }

               // The route is sent first and the view is then fitted to it with the current tilt.
               // Clearing the pending call stops it from being sent twice.
               if (!string.IsNullOrEmpty(this.wartendeRoute))
               {
                  await this.RufeAsync(this.wartendeRoute).ConfigureAwait(true);
                  this.wartendeRoute = null;
                  await this.RufeAsync("tdFitRoute(" + Zahl(this.Neigung) + ");").ConfigureAwait(true);
               }
            }
            else if (art == "taste")
            {
               string taste = nachricht?.text;
               Trace.WriteLine($"Map3DViewModel: Taste aus der Seite: {taste}", "Info");
               // The page forwards these keys so the view can also be closed while the browser has
               // focus.
               if (taste == "schliessen" || taste == "umschalten")
               {
                  this.SchliesseAnsicht();
               }
            }
            else if (art == "flug")
            {
               // The flight status is split on '|' into progress, heading, ground height, raw and
               // actual height. For example, "45|123.5|870|880|875" gives 45 %, heading 123.5 and
               // ground 870. Missing or unparseable fields keep the previous progress, heading and
               // ground values, while raw and actual stay 0. Raw and actual are only written to
               // the trace.
               string[] stand = (((string)nachricht?.text) ?? string.Empty).Split('|');
               if (stand.Length > 0 && int.TryParse(stand[0], out int fortschritt))
               {
                  this.FlugFortschritt = fortschritt;
               }

               double kurs = this.FlugKurs;
               if (stand.Length > 1 && double.TryParse(stand[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double kursGemeldet))
               {
                  kurs = kursGemeldet;
                  this.FlugKurs = kursGemeldet;
               }

               double roh = 0, ist = 0;
               if (stand.Length > 2 && double.TryParse(stand[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double grund))
               {
                  this.FlugGrundhoehe = grund;
               }

               if (stand.Length > 3)
               {
                  double.TryParse(stand[3], NumberStyles.Float, CultureInfo.InvariantCulture, out roh);
               }

               if (stand.Length > 4)
               {
                  double.TryParse(stand[4], NumberStyles.Float, CultureInfo.InvariantCulture, out ist);
               }

               Trace.WriteLine($"Map3DViewModel: Flug {this.FlugFortschritt}% Kurs {kurs:0.0} " +
                               $"Hoehe {this.FlugGrundhoehe:0} Roh {roh:0} Ist {ist:0}",
                               "Info");
            }
            else if (art == "flugende")
            {
               // The page ended the flight by itself, so the toggle state is reset and the
               // progress is pinned at 100.
               this.IstFlugAktiv = false;
               this.FlugFortschritt = 100;
               Trace.WriteLine("Map3DViewModel: Routenflug beendet.", "Info");
            }
            else if (art == "fehler")
            {
               Trace.WriteLine($"Map3DViewModel: Seite meldet Fehler: {(string)nachricht?.text}", "Error");
            }
         }
         catch (Exception ex)
         {
            Trace.WriteLine($"Map3DViewModel.OnWebMessageReceived failed: {ex}", "Error");
         }
      }

      /// <summary>
      /// Sends the start configuration to tdInit. Without a known map centre it falls back to
      /// 47/10.
      /// </summary>
      public async Task InitialisiereSeiteAsync()
      {
         try
         {
            double breite = this.letzteMitte != null ? this.letzteMitte.Latitude : 47;
            double laenge = this.letzteMitte != null ? this.letzteMitte.Longitude : 10;
            // The 3D view is one zoom step wider than the main map, but never below 3. For
            // example, the default 8 gives 7, and 3.5 gives 3.
            double zoom = Math.Max(3, this.letzterZoom - 1);

            // A single key is appended to both the imagery URL and the labels URL. The labels use
            // the UI culture's ISO code as their language.
            string schluessel = ApiKeyManager.Current.GetApiKeyByUrl(LuftbildVorlage);
            string luftbild = "https://atlas.microsoft.com/map/tile" +
                              "?api-version=2024-04-01&tilesetId=microsoft.imagery&zoom={z}&x={x}&y={y}" +
                              "&subscription-key=" + schluessel;
            string beschriftung = "https://atlas.microsoft.com/map/tile" +
                                  "?api-version=2024-04-01&tilesetId=microsoft.base.labels&zoom={z}&x={x}&y={y}" +
                                  "&view=Unified&language=" + Models.UiCulture.CurrentCulture.ISOCode +
                                  "&subscription-key=" + schluessel;
            // Serialized with the property names as written, so these lowercase names are the keys
            // that tdInit receives.
            var start = new
            {
               luftbild,
               beschriftung,
               gelaende = GelaendeVorlage,
               breite,
               laenge,
               zoom,
               neigung = this.Neigung,
               kurs = 0d,
               ueberhoehung = this.Ueberhoehung,
               quelle = "© Microsoft, © TomTom"
            };

            string json = JsonConvert.SerializeObject(start);
            // Logging is switched off because this script contains the subscription key.
            await this.RufeAsync("tdInit(" + json + ");", false).ConfigureAwait(true);
         }
         catch (Exception ex)
         {
            Trace.WriteLine($"Map3DViewModel.InitialisiereSeiteAsync failed: {ex}", "Error");
         }
      }

      /// <summary>
      /// async void Messenger callback. AktualisiereRouteAsync catches its own exceptions.
      /// </summary>
      private async void OnRouteChanged(DisplayRouteFinishedMessage message)
      {
         await this.AktualisiereRouteAsync();
      }

      /// <summary>
      /// Schickt die Routenpunkte an die 3D-Ansicht.
      /// </summary>
      public async Task AktualisiereRouteAsync()
      {
         try
         {
            var punkte = this.SammleRoutenpunkte();
            string farbe = this.FarbeDerRoute();
            // Builds tdSetRoute([[lon,lat],…], "#RRGGBB"). The points are in longitude, latitude
            // order.
            string aufruf = "tdSetRoute(" + JsonConvert.SerializeObject(punkte) + ", \"" + farbe + "\");";

            if (string.Equals(aufruf, this.letzterRoutenaufruf, StringComparison.Ordinal))
            {
               return;
            }

            // Stored before the readiness check. An identical route arriving while the page is
            // loading therefore returns early, and the pending call stays in wartendeRoute.
            this.letzterRoutenaufruf = aufruf;

            /// Ist die Seite noch nicht fertig aufgebaut, wird der Aufruf gemerkt — sonst ginge er verloren.
            if (!this.istSeiteBereit)
            {
               this.wartendeRoute = aufruf;
               return;
            }

            await this.RufeAsync(aufruf).ConfigureAwait(true);
         }
         catch (Exception ex)
         {
            Trace.WriteLine($"Map3DViewModel.AktualisiereRouteAsync failed: {ex}", "Error");
         }
      }

      /// <summary>
      /// Upper limit for the thinning step. The result can hold one point more, because the end
      /// point is always appended.
      /// </summary>
      private const int MaxPunkte = 4000;

      /// <summary>
      /// Returns an empty list when there is no current route or no route points.
      /// </summary>
      private List<double[]> SammleRoutenpunkte()
      {
         var punkte = new List<double[]>();
         RouteViewModel route = this.mainViewModel?.CurrentRoute;
         if (route == null || route.RoutePoints == null)
         {
            return punkte;
         }

         /// Alle Punkte, bevor ausgedünnt wird — erst einmal sammeln, dann auf MaxPunkte kürzen.
         var alle = new List<double[]>();

         // For each route point that has a location, its own position is added first, followed by
         // the points of its calculated route, if it has one.
         foreach (EditGpxRoutePointViewModel punkt in route.RoutePoints.Where(p => p != null && p.HasLocation))
         {
            GpxRoutePoint eigener = punkt.RoutePoint;
            if (eigener != null)
            {
               alle.Add(new double[] { eigener.Longitude, eigener.Latitude });
            }

            if (!punkt.HasCalculatedRoute)
            {
               continue;
            }

            var berechnet = punkt.CurrentCalculatedRoute;
            if (berechnet?.RoutePoints != null)
            {
               foreach (GpxRoutePoint zw in berechnet.RoutePoints)
               {
                  if (zw != null)
                  {
                     alle.Add(new double[] { zw.Longitude, zw.Latitude });
                  }
               }
            }
         }

         if (alle.Count <= MaxPunkte)
         {
            return alle;
         }

         /// Gleichmäßig ausdünnen, der Endpunkt bleibt auf jeden Fall erhalten.
         double schritt = (double)alle.Count / MaxPunkte;
         for (int i = 0; i < MaxPunkte; i++)
         {
            punkte.Add(alle[(int)(i * schritt)]);
         }
         punkte.Add(alle[alle.Count - 1]);

         return punkte;
      }

      /// <summary>Die Farbe der aktuellen Route, sonst Dunkelorange.</summary>
      private string FarbeDerRoute()
      {
         try
         {
            // Alpha is dropped and only RGB goes into the hex string. For example, R=255, G=140,
            // B=0 gives "#FF8C00".
            System.Nullable<System.Windows.Media.Color> farbe = this.mainViewModel?.CurrentRoute?.Color;
            if (farbe.HasValue)
            {
               return "#" + farbe.Value.R.ToString("X2") + farbe.Value.G.ToString("X2") + farbe.Value.B.ToString("X2");
            }
         }
         catch (Exception ex)
         {
            Trace.WriteLine($"Map3DViewModel.FarbeDerRoute failed: {ex}", "Warning");
         }

         // The same DarkOrange hex string is also used when reading the route colour throws.
         return "#" + System.Drawing.Color.DarkOrange.R.ToString("X2") +
                System.Drawing.Color.DarkOrange.G.ToString("X2") +
                System.Drawing.Color.DarkOrange.B.ToString("X2");
      }

      /// <summary>Zoomstufe der letzten Meldung.</summary>
      private double letzterZoom = 8;

      /// <summary>
      /// The view is always stored, but it is only forwarded once the page is ready. Before that,
      /// InitialisiereSeiteAsync picks it up. A message without a centre keeps the old centre and
      /// zoom.
      /// </summary>
      private async void OnMainMapViewChanged(MainMapViewChangedMessage message)
      {
         try
         {
            if (message?.Center != null)
            {
               this.letzteMitte = message.Center;
               this.letzterZoom = message.ZoomLevel;
            }

            if (!this.istSeiteBereit || this.letzteMitte == null)
            {
               return;
            }

            // Uses the same zoom rule as tdInit (one step wider, at least 3). These calls are not
            // written to the trace.
            double zoom = Math.Max(3, this.letzterZoom - 1);
            await this.RufeAsync("tdSetCamera(" + Zahl(this.letzteMitte.Latitude) + "," +
                                 Zahl(this.letzteMitte.Longitude) + "," + Zahl(zoom) + ",null,null,true);", false).ConfigureAwait(true);
         }
         catch (Exception ex)
         {
            Trace.WriteLine($"Map3DViewModel.OnMainMapViewChanged failed: {ex}", "Error");
         }
      }


      private void SchliesseAnsicht()
      {
         if (this.mainViewModel == null)
         {
            return;
         }

         // Clearing the flag on the main view model hides the 3D view, and focus goes back to the
         // main window so its keys work again.
         this.mainViewModel.IsMap3DViewActive = false;
         this.mainViewModel.View?.Focus();
      }

      /// <summary>Ansicht auf die Route ausrichten.</summary>
      public async Task RouteEinpassenAsync()
      {
         await this.RufeAsync("tdFitRoute(" + Zahl(this.Neigung) + ");").ConfigureAwait(true);
      }

      /// <summary>
      /// Zahlen mit Punkt, nicht mit Komma — JavaScript nimmt im Aufruf der Seite keine andere Schreibweise an.
      /// </summary>
      private static string Zahl(double wert)
      {
         // For example, 47.123456789 becomes "47.123457" and 62 becomes "62". There is no
         // thousands separator and never a comma.
         return wert.ToString("0.######", CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Returns the script result as the JSON text that ExecuteScriptAsync gives. It returns null
      /// when there is no browser or the call throws, so callers must allow for null.
      /// </summary>
      private async Task<string> RufeAsync(string skript, bool protokollieren = true)
      {
         try
         {
            if (this.Browser?.CoreWebView2 == null)
            {
               return null;
            }

            string ergebnis = await this.Browser.CoreWebView2.ExecuteScriptAsync(skript).ConfigureAwait(true);
            if (protokollieren)
            {
               // Long scripts such as route calls are cut to 60 characters in the trace.
               string anfang = skript.Length > 60 ? skript.Substring(0, 60) + "…" : skript;
               Trace.WriteLine("Map3DViewModel: " + anfang + " -> " + ergebnis, "Info");
            }

            return ergebnis;
         }
         catch (Exception ex)
         {
            Trace.WriteLine($"Map3DViewModel.RufeAsync failed: {ex}", "Error");
            return null;
         }
      }

      public bool IstFlugAktiv
      {
         get
         {
            return this.istFlugAktiv;
         }

         private set
         {
            this.SetProperty(ref this.istFlugAktiv, value);
         }
      }

      private bool istFlugAktiv;

      public int FlugFortschritt { get; private set; }

      /// <summary>Kurs des Flugs am gezeigten Punkt — aus der Flugstandsmeldung der Seite.</summary>
      public double FlugKurs { get; private set; }

      /// <summary>Grundhöhe am gezeigten Flugpunkt — aus der Flugstandsmeldung der Seite.</summary>
      public double FlugGrundhoehe { get; private set; }

      public double FlugDauer { get; set; }

      /// <summary>
      /// Startet den Flug entlang der Route oder beendet ihn, wenn er bereits läuft.
      /// </summary>
      public async Task FlugUmschaltenAsync()
      {
         try
         {
            // Does nothing until the page is ready, so an early toggle is simply dropped.
            if (!this.istSeiteBereit)
            {
               return;
            }

            if (this.IstFlugAktiv)
            {
               await this.RufeAsync("tdStopFlight();").ConfigureAwait(true);
               this.IstFlugAktiv = false;
               return;
            }

            string antwort = await this.RufeAsync("tdStartFlight({zoom:13,neigung:58});").ConfigureAwait(true);
            // The flight only counts as started when the page's answer contains "gestartet". A
            // null answer, for example with no browser, leaves the flag false.
            this.IstFlugAktiv = antwort != null && antwort.Contains("gestartet");
            if (!this.IstFlugAktiv)
            {
               Trace.WriteLine($"Map3DViewModel: Flug nicht gestartet ({antwort}).", "Warning");
            }
         }
         catch (Exception ex)
         {
            this.IstFlugAktiv = false;
            Trace.WriteLine($"Map3DViewModel.FlugUmschaltenAsync failed: {ex}", "Error");
         }
      }
   }
}
