/*
 * Builds Word roadbooks from a recorded track or a planned route, optionally opened by an
 * AI-written overview, and then either opens the result or lets the user save a copy. Each public
 * Create method follows the same path: check the input, delete any earlier cached file, open a
 * progress dialog, create a WordprocessingDocument with one body, and write a header paragraph
 * plus screenshot. It then writes one paragraph per point, appends a POI section through
 * AddPOIsToDocumentAsync, and saves. All text goes through AddParagraph and AddRun, and all
 * pictures go through AddImage and then AddImageToBody. The lazily built elevation chart view
 * model and the keyed ProgressInfoManager dialogs are shared across calls. Failures are logged to
 * Trace and turn into a null result.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using LineChartControl.ViewModels;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Core.Gpx;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using DorsaTia.Extensions;
using DorsaTia.Views;
using Resources = DorsaTia.Properties.Resources;
using Settings = DorsaTia.Properties.Settings;
using DorsaTia.Routing;

namespace DorsaTia.Helpers
{
  /// <summary>
  /// Has only static members, so every call shares the same chart view model and the same progress
  /// dialog keys; nothing else is kept between documents.
  /// </summary>
  public class DocXHelper
  {
    /// <summary>
    /// Sizes are written into FontSize.Val, which Word reads in half-points, so SizeTiny 12 becomes
    /// 6 pt, SizeStandard 24 becomes 12 pt and SizeTitle 48 becomes 24 pt.
    /// </summary>
    private static int SizeTiny { get; } = 12;

    private static int SizeSmall { get; } = 18;

    private static int SizeStandard { get; } = 24;

    private static int SizeLarge { get; } = 32;

    private static int SizeTitle { get; } = 48;

    /// <summary>
    /// Colour strings are handed to AddRun, which writes them into the run's Color.Val; AddRun
    /// leaves the colour out only when the string is null or empty.
    /// </summary>
    private static string ColorBlack { get; } = "#000000";

    private static string ColorLightGray { get; } = "#A0A0A0";

    private static string ColorGray { get; } = "#808080";

    private static string ColorBlue { get; } = "#0000A0";

    private static string ColorGreen { get; } = "#00A000";

    private static string ColorRed { get; } = "#A00000";

    /// <summary>
    /// These localized labels are read once, when the static initializers run, so a culture change
    /// made after first use is not picked up by this class.
    /// </summary>
    private static string Roadbook { get; } = Resources.DOCX_Roadbook;

    /// <summary>
    /// Besides labelling, this text is used as the "Waypoint: " prefix test that marks a route
    /// point name as generated rather than chosen by the user.
    /// </summary>
    private static string Waypoint { get; } = Resources.DOCX_RoutePoint;

    private static string Time { get; } = Resources.DOCX_Time;

    private static string Minutes { get; } = Resources.DOCX_Minutes;

    private static string Duration { get; } = Resources.DOCX_Duration;

    private static string Arrival { get; } = Resources.DOCX_Arrival;

    private static string Total { get; } = Resources.DOCX_Total;

    private static string Distance { get; } = Resources.DOCX_Distance;

    private static string Hours { get; } = Resources.DOCX_Hours;

    private static string Pause { get; } = Resources.DOCX_Pause;

    /// <summary>
    /// Backing field for ElevationProfileViewModel; it stays null until the first track document
    /// needs a profile and is then reused for the life of the process.
    /// </summary>
    private static LineChartViewModel elevationProfileViewModel;

    /// <summary>
    /// Decides how a finished document is shown: when this returns true the file is opened
    /// directly, otherwise a save dialog is offered. It checks the classic ProgID key first and
    /// then a second location under PackagedCom.
    /// </summary>
    public static bool IsMicrosoftWordInstalled
    {
      get
      {
        // OpenSubKey returns null when the key is missing, so a null here only means this first
        // location was not found.
        using (var rootKey = Registry.ClassesRoot.OpenSubKey("Word.Application"))
        {
          if (rootKey != null)
          {
            return true;
          }
          // Fallback lookup, reached only when the first key is absent; the result is simply
          // whether this second key exists.
          using var subKey = Registry.ClassesRoot.OpenSubKey(@"PackagedCom\ProgIdIndex\Word.Application");
          return subKey != null;
        }
      }
    }

    /// <summary>
    /// Lazily creates one chart view model with fixed titles and km/m units. Later calls get the
    /// same instance, whose Points are replaced by CalculateElevationProfile each time.
    /// </summary>
    public static LineChartViewModel ElevationProfileViewModel
    {
      get
      {
        if (elevationProfileViewModel == null)
        {
          elevationProfileViewModel = new LineChartViewModel();
          elevationProfileViewModel.Title = Resources.TrackAnalysis_ElevationProfile;
          elevationProfileViewModel.TitleX = Resources.TrackAnalysis_DistanceKilometres;
          elevationProfileViewModel.TitleY = Resources.Trackanalysis_ElevationMetres;
          elevationProfileViewModel.UnitX = "km";
          elevationProfileViewModel.UnitY = "m";
        }
        return elevationProfileViewModel;
      }
    }

    /// <summary>
    /// Fills the shared chart with (cumulative distance, elevation) pairs. Points are cleared
    /// first, so an invalid or empty track leaves an empty chart rather than the previous track's
    /// profile.
    /// </summary>
    private static void CalculateElevationProfile(CurrentTrackViewModel track)
    {
      ElevationProfileViewModel.Points.Clear();
      if (track?.IsValid != true)
        return;
      if (track.TrackPoints?.Count > 0)
      {
        ElevationProfileViewModel.DefaultFilename = track.DefaultName;
        // Cast requires every track point to be a GpxPoint, otherwise enumerating it throws; the
        // analysis list supplies CalculatedDistanceFromPrevious for each point.
        var analysePoints = GpxTrackPointAnalysis.GetList(track.TrackPoints.Cast<GpxPoint>().ToList());
        if (analysePoints.Count == 0)
          return;
        var distance = 0d;
        // Only points with an elevation and a positive step distance are plotted, and a skipped
        // point's step is not added to the running total. Example: steps 0, 0.5 and 0.3 with
        // elevations 100, 110 and 120 give the points (0.5, 110) and (0.8, 120).
        foreach (var p in analysePoints.Where(p => p.Elevation.HasValue && p.CalculatedDistanceFromPrevious > 0))
        {
          distance += p.CalculatedDistanceFromPrevious;
          ElevationProfileViewModel.Points.Add(new System.Windows.Point(distance, p.Elevation.Value));
        }
        // Called once after all points are added, so the chart redraws a single time instead of
        // once per point.
        ElevationProfileViewModel.RefreshView();
      }
    }

    /// <summary>
    /// Renders the profile to a bitmap by briefly showing a minimized, owned window bound to the
    /// shared chart view model, capturing it, and closing it again. Any exception yields null, so
    /// the caller simply omits the profile image.
    /// </summary>
    private static BitmapSource GetElevationProfile(CurrentTrackViewModel track)
    {
      BitmapSource elevationProfile = null;
      try
      {
        CalculateElevationProfile(track);
        var window = new ElevationProfileView()
        {
          Owner = MainViewModel.Current.Parent,
          ShowActivated = true,
          WindowState = WindowState.Minimized,
          DataContext = ElevationProfileViewModel
        };
        // The screenshot is taken between Show and Close, while the window bound to the chart
        // exists.
        window.Show();
        elevationProfile = ElevationProfileViewModel.GetScreenShot();
        window.Close();
      }
      catch (Exception e)
      {
        // Closes only the progress entry registered under this method's name, leaving dialogs
        // keyed by other names alone.
        ProgressInfoManager.Current.Close(false, nameof(GetElevationProfile));
        Trace.WriteLine($"{nameof(DocXHelper)}.{nameof(GetElevationProfile)} failed: {e}", "Error");
      }
      return elevationProfile;
    }

    /// <summary>
    /// Writes a roadbook for a recorded track and returns the cached file path, or null when the
    /// track is null, has no points, or any step throws. The track must have a non-null TrackPoints
    /// list, because Count is read before the try block.
    /// </summary>
    public static async Task<string> CreateDocXFromCurrentTrackViewModelAsync(CurrentTrackViewModel track, BitmapSource screenShot, List<PoiViewModel> pois = null)
    {
      if (track == null || track.TrackPoints.Count == 0)
        return null;
      try
      {
        BitmapSource elevationProfile = null;
        // The profile is rendered before the document and the progress dialog are created, and
        // only when the track reports elevation data.
        if (track.HasElevationData)
          elevationProfile = GetElevationProfile(track);

        // Now set up the word document
        var filename = CachedFileHelper.GetDocXPath(track.FilenameDOCX);
        // Removes the output of an earlier run so that the new package starts from a fresh file at
        // the same cached path.
        if (File.Exists(filename))
          File.Delete(filename);
        var waypoints = track.TrackPoints.Where(p => p.IsShapingPoint != true).ToList().Count;
        // The range 0 to 10 is only nominal here; the track path reports progress text once and
        // does not step through the range.
        ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, 10, 0, Resources.Progress_CreateDOCX, null, nameof(CreateDocXFromCurrentTrackViewModelAsync));
        var routingUnit = Settings.Default.RoutingUnit;
        // Disposing the package at the end of this block closes the file, so the later
        // Process.Start or File.Copy works on the finished document.
        using (var doc = WordprocessingDocument.Create(filename, WordprocessingDocumentType.Document))
        {
          var wayPointResolver = new WayPointResolver();

          // setup of document
          var mainPart = doc.AddMainDocumentPart();
          mainPart.Document = new Document();
          mainPart.Document.Body = new Body();
          var body = doc.MainDocumentPart.Document.Body;
          // An empty paragraph before the header places a blank line at the top of the first page.
          body.AppendChild(new Paragraph());

          // Header
          var paragraphHeader = AddParagraph(true, body);
          // Every header run ends in a Break, so the header lines stack inside one KeepLines
          // paragraph and stay on the same page.
          AddRun($"{Roadbook}", ColorGray, SizeLarge, true, true, paragraphHeader);
          AddRun(track.Name, ColorBlue, SizeTitle, false, true, paragraphHeader);
          AddRun("www.roadbook-app.example", ColorGray, SizeStandard, false, true, paragraphHeader);
          AddRun($"{System.DateTime.Today.ToShortDateString()}", ColorGray, SizeSmall, false, true, paragraphHeader);
          // The start is printed with a fixed day.month.year pattern, followed by the formatted
          // track duration.
          if (track.Start != null)
            AddRun($"{Resources.DOCX_Time}: {track.Start.Value.ToString("dd.MM.yyyy HH:mm")} - {TimeCalculationsHelper.GetDisplayTextFromTimeSpan(track.Duration, false)}", ColorBlue, SizeStandard, true, true, paragraphHeader);
          // track.Distance is in kilometres and is converted only when the miles setting is
          // active. InvariantCulture keeps the decimal point whatever the UI culture, so 12.3456
          // km prints as "12.35".
          if ((DistanceUnitEnum)Settings.Default.CurrentDistanceUnit == DistanceUnitEnum.Kilometres)
            AddRun($"{Resources.DOCX_Distance}: {track.Distance.ToString("0.00", CultureInfo.InvariantCulture)} {Resources.Text_Kilometres}", ColorBlue, SizeStandard, true, true, paragraphHeader);
          else
            AddRun($"{Resources.DOCX_Distance}: {track.Distance.KilometresToMiles().ToString("0.00", CultureInfo.InvariantCulture)} {Resources.Text_Miles}", ColorBlue, SizeStandard, true, true, paragraphHeader);
          // AddImage appends its own paragraph to the end of the body, so the screenshot lands
          // directly after the header paragraph.
          AddImage(screenShot, doc, mainPart);

          // Elevation profile
          if (elevationProfile != null)
            AddImage(elevationProfile, doc, mainPart);

          // Route Waypoints
          ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_CreateDOCX}...", nameof(CreateDocXFromCurrentTrackViewModelAsync));

          // Show start/end information
          var paragraph = AddParagraph(true, body);
          // Start and end names are assigned on the track's own point objects, so the resolved
          // names remain on those points after the document is written.
          var startPoint = track.TrackPoints.First();
          // An empty or null lookup result falls back to the localized Start label plus the
          // formatted coordinates.
          var startLocationName = await wayPointResolver.TryFindLocationNameAsync(startPoint.Latitude, startPoint.Longitude);
          startPoint.Name = !string.IsNullOrEmpty(startLocationName) ? startLocationName : $"{Resources.Text_Start}: {startPoint.GetLocation().ToFormattedString()}";
          var endPoint = track.TrackPoints.Last();
          var endLocationName = await wayPointResolver.TryFindLocationNameAsync(endPoint.Latitude, endPoint.Longitude);
          endPoint.Name = !string.IsNullOrEmpty(endLocationName) ? endLocationName : $"{Resources.Text_End}: {endPoint.GetLocation().ToFormattedString()}";
          AddRun(Resources.Text_Start, ColorGray, SizeSmall, false, true, paragraph);
          AddRun(startPoint.Name, ColorBlue, SizeStandard, true, true, paragraph);
          if (startPoint.Time != null)
            AddRun($"{startPoint.Time.Value.ToString("HH:mm")}", ColorRed, SizeStandard, true, true, paragraph);
          AddRun(Resources.Text_End, ColorGray, SizeSmall, false, true, paragraph);
          AddRun(endPoint.Name, ColorBlue, SizeStandard, true, true, paragraph);
          if (endPoint.Time != null)
            AddRun($"{endPoint.Time.Value.ToString("HH:mm")}", ColorRed, SizeStandard, true, true, paragraph);

          // Track Metrics
          if (track.HasTrackMetrics)
          {
            // An empty run that ends in a break works as a blank spacer line between the start/end
            // block and the metrics heading.
            AddRun(string.Empty, ColorBlue, SizeLarge, true, true, paragraph);
            AddRun(Resources.Text_Metrics, ColorBlue, SizeLarge, true, true, paragraph);
            AddRun($"{Resources.Text_Difficulty}: {track.DifficultyDisplayText}", ColorBlack, SizeStandard, true, true, paragraph);
            AddRun($"{Resources.Text_Trackpoints}: {track.TrackPoints.Count}", ColorBlack, SizeStandard, true, true, paragraph);
            // Speeds are rounded to whole numbers with the current culture, and the unit text is
            // the literal "km/h" for every distance setting.
            AddRun($"{Resources.Text_AverageSpeed}: {track.AverageSpeed.ToString("0")} km/h", ColorBlack, SizeStandard, false, true, paragraph);
            AddRun($"{Resources.Text_MaximumSpeed}: {track.MaximumSpeed.ToString("0")} km/h", ColorBlack, SizeStandard, false, true, paragraph);
            if (track.MaxElevation != null)
              AddRun($"{Resources.Text_MaximumElevation}: {track.MaxElevation.Value.ToString("0")} m", ColorBlack, SizeStandard, false, true, paragraph);
            if (track.CurvesTotal != null)
              AddRun($"{Resources.Text_Curves}: {track.CurvesTotal.Value.ToString("0")}", ColorBlack, SizeStandard, false, true, paragraph);
          }
          // This progress dialog is closed before the POI section, which opens and closes its own
          // dialog under a different key.
          ProgressInfoManager.Current.Close(false, nameof(CreateDocXFromCurrentTrackViewModelAsync));

          // Add the POIs to the end of the roadbook.
          await AddPOIsToDocumentAsync(track, pois, body, wayPointResolver, doc, mainPart);

          // Insert text and images
          mainPart.Document.Save();
        }

        // Show
        if (IsMicrosoftWordInstalled)
        {
          // The file is started by path, so whichever program handles .docx opens the cached copy;
          // no save dialog is shown on this branch.
          Process.Start(filename);
        }
        else
        {
          // Without Word the user picks a destination, and the cached file is copied there. The
          // dialog starts in the last folder used, or in a default when that folder is not usable.
          var dlg = new SaveFileDialog()
          {
            Title = Resources.Title_SaveRoadbook,
            Filter = Resources.Text_FilterWordDocumentDocxAllFiles,
            DefaultExt = "docx",
            FileName = filename,
            CheckPathExists = true,
            InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastDocXFolder),
          };
          if (CommonDialogHelper.ShowDialog(dlg) == true)
          {
            // The chosen folder is stored and saved right away, so the next export's dialog opens
            // there.
            Settings.Default.LastDocXFolder = Path.GetDirectoryName(dlg.FileName);
            Settings.Default.Save();
            // Overwrites an existing file at the chosen destination, because the overwrite flag is
            // true.
            File.Copy(filename, dlg.FileName, true);
          }
        }

        // Returns the cached path even when the user also saved a copy elsewhere.
        return filename;
      }
      catch (Exception e)
      {
        // Any failure closes the progress entry under this method's key and returns null; the
        // caller sees no exception.
        ProgressInfoManager.Current.Close(false, nameof(CreateDocXFromCurrentTrackViewModelAsync));
        Trace.WriteLine($"Creating the docx failed: {e}", "Error");
      }
      return null;
    }

    /// <summary>
    /// Writes a roadbook for a route with one section per non-shaping point. Returns the cached
    /// path, or null for an empty route, a declined edition check, or any exception.
    /// </summary>
    public static async Task<string> CreateDocXFromRouteViewModel(RouteViewModel route, BitmapSource screenShot, List<PoiViewModel> pois = null)
    {
      if (route == null || route.RoutePoints.Count == 0)
        return null;
      try
      {
        // Free-edition users only continue when ShowGoPro returns true; otherwise nothing is
        // written and null is returned.
        if (LicenseManager.Current.IsFreeEdition == true && !EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
          return null;

        // Metrics are computed on demand, because the per-point times, DistanceFromStart values
        // and totals below read them.
        if (!route.HasRouteMetrics)
          await route.CalculateMetricsAsync();

        // Now set up the word document
        var filename = CachedFileHelper.GetDocXPath(route.FilenameDOCX);
        if (File.Exists(filename))
          File.Delete(filename);

        // Shaping points are dropped, so only these points get a section; their count is also the
        // progress maximum.
        var routePoints = route.RoutePoints.Where(p => p.IsShapingPoint != true).ToList();
        var count = routePoints.Count;
        ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, count, 0, Resources.Progress_CreateDOCX, null, nameof(CreateDocXFromRouteViewModel));
        // The routing unit setting is printed verbatim after every leg and total distance in the
        // loop.
        var routingUnit = Settings.Default.RoutingUnit;
        using (var doc = WordprocessingDocument.Create(filename, WordprocessingDocumentType.Document))
        {
          var wayPointResolver = new WayPointResolver();

          // setup of document
          var mainPart = doc.AddMainDocumentPart();
          mainPart.Document = new Document();
          mainPart.Document.Body = new Body();
          var body = doc.MainDocumentPart.Document.Body;
          body.AppendChild(new Paragraph());

          // Header
          var paragraphHeader = AddParagraph(true, body);
          AddRun($"{Roadbook}", ColorGray, SizeLarge, true, true, paragraphHeader);
          AddRun(route.Name, ColorBlue, SizeTitle, false, true, paragraphHeader);
          AddRun("www.roadbook-app.example", ColorGray, SizeStandard, false, true, paragraphHeader);
          AddRun($"{System.DateTime.Today.ToShortDateString()}", ColorGray, SizeSmall, false, true, paragraphHeader);
          if (route.Start != null)
            AddRun($"{Resources.DOCX_Time}: {route.Start.Value.ToString("dd.MM.yyyy HH:mm")} - {route.ArrivalDisplayText}", ColorBlue, SizeStandard, true, true, paragraphHeader);
          if ((DistanceUnitEnum)Settings.Default.CurrentDistanceUnit == DistanceUnitEnum.Kilometres)
            AddRun($"{Resources.DOCX_Distance}: {route.Distance.ToString("0.00", CultureInfo.InvariantCulture)} {Resources.Text_Kilometres}", ColorBlue, SizeStandard, true, true, paragraphHeader);
          else
            AddRun($"{Resources.DOCX_Distance}: {route.Distance.KilometresToMiles().ToString("0.00", CultureInfo.InvariantCulture)} {Resources.Text_Miles}", ColorBlue, SizeStandard, true, true, paragraphHeader);
          AddImage(screenShot, doc, mainPart);

          // Route Waypoints
          var index = 1;
          // One KeepLines paragraph per point, so the point's name, coordinates, times and
          // distances stay together on one page.
          foreach (var point in routePoints)
          {
            ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_CreateDOCX} {index++}/{count}", nameof(CreateDocXFromRouteViewModel));

            // Add page break
            var paragraph = AddParagraph(true, body);

            // Duration
            AddRun(point.WaterMarkDisplayText, ColorGray, SizeSmall, false, true, paragraph);
            // Gets a POI suffix for the name line, which can be null and then adds nothing to the
            // interpolated text.
            var poiPostFix = TryGetPOIPostfix(point);

            // A name counts as generated when it is empty, equals the watermark text, or starts
            // with the "Waypoint: " prefix. Such points are reverse-geocoded, and the watermark
            // text is used when no place name is found.
            if (string.IsNullOrEmpty(point.Name) || point.WaterMarkDisplayText == point.Name || point.Name.StartsWith($"{Waypoint}: "))
            {
              var name = await wayPointResolver.TryFindLocationNameAsync(point.Latitude, point.Longitude);
              if (!string.IsNullOrEmpty(name))
                AddRun($"{name}{poiPostFix}", ColorBlue, SizeStandard, true, true, paragraph);
              else
                AddRun($"{point.WaterMarkDisplayText}{poiPostFix}", ColorBlue, SizeStandard, true, true, paragraph);
            }
            else
            {
              AddRun($"{point.Name}{poiPostFix}", ColorBlue, SizeStandard, true, true, paragraph);
            }

            // Location coordinates
            AddRun(point.Location.ToFormattedString().Replace(",", ", "), ColorBlack, SizeSmall, false, true, paragraph);

            // Pause in minutes
            if (point.PauseViewModel.DurationInMinutes > 0)
              AddRun($"{Pause}: {point.PauseViewModel.DurationInMinutes} {Minutes}", ColorGreen, SizeLarge, true, true, paragraph);

            // Time
            if (point.Start != null)
            {
              // The last point prints an arrival time taken from the previous point's End; every
              // other point prints its start time and, where it has one, the following point's
              // start.
              if (routePoints.IsLast(point))
              {
                var previous = routePoints.GetPrevious(point);
                if (previous != null)
                {
                  if (previous.End != null)
                    AddRun($"{Arrival}: {previous.End.Value.ToString("HH:mm")}", ColorRed, SizeStandard, true, true, paragraph);
                }
              }
              else
              {
                // For a non-last point this returns the following point in the filtered list, so
                // the skipped shaping points never appear as "next".
                var next = routePoints.GetNext(point);
                AddRun($"{Time}: {point.Start.Value.ToString("HH:mm")}", ColorBlack, SizeStandard, false, false, paragraph);
                if (next.Start != null && !routePoints.IsLast(point))
                  AddRun($" - {next.Start.Value.ToString("HH:mm")}", ColorBlack, SizeStandard, false, false, paragraph);
                // The time runs were added without breaks so that start and end share one line;
                // this Break ends that line.
                paragraph.AppendChild(new Break());

                if (next != null)
                {
                  if (point.Start != null)
                  {
                    if (next.Start != null)
                    {
                      // The duration is the gap between this start and the next start, and hh':'mm
                      // prints only the hours and minutes components. For example 1 h 35 min
                      // prints "01:35", while 25 h 10 min prints "01:10".
                      var duration = next.Start - point.Start;
                      if (duration != null)
                      {
                        // A zero or negative gap prints no duration line.
                        if (duration.Value.TotalMinutes > 0)
                          AddRun($"{Duration}: {duration.Value.ToString("hh':'mm")} {Hours}", ColorBlack, SizeStandard, false, true, paragraph);
                      }
                    }
                  }
                }
              }
            }

            // next waypoint information
            if (point.HasCalculatedRoute)
            {
              // The leg distance uses the next point in the filtered list.
              var next = routePoints.GetNext(point);
              // Legs whose calculated route is 0.1 or less get no leg distance line.
              if (point.CurrentCalculatedRoute.TotalDistance > 0.1)
              {
                // The leg distance is the difference of the cumulative DistanceFromStart values;
                // for example 20.25 minus 12.5 gives 7.75. When this point has no value, the next
                // point's cumulative distance is printed instead.
                if (next != null && point.DistanceFromStart != null && next.DistanceFromStart != null)
                  AddRun($"{Distance}: {Math.Round(next.DistanceFromStart.Value - point.DistanceFromStart.Value, 2)} {routingUnit}", ColorBlack, SizeStandard, false, true, paragraph);
                else if (next != null && next.DistanceFromStart != null)
                  AddRun($"{Distance}: {Math.Round(next.DistanceFromStart.Value, 2)} {routingUnit}", ColorBlack, SizeStandard, false, true, paragraph);
              }
              // The first point is skipped because its distance from the start is zero.
              if (!routePoints.IsFirst(point))
              {
                var routeDistance = route.GetDistanceFromStart(point);
                if (routeDistance > 0)
                  AddRun($"{Total}: {Math.Round(routeDistance, 2)} {routingUnit}", ColorRed, SizeStandard, true, true, paragraph);
              }
            }
            // The last point gets its total from the route whether or not it has a calculated
            // route of its own, and only when the total is positive.
            if (routePoints.IsLast(point))
            {
              var routeDistance = route.GetDistanceFromStart(point);
              if (routeDistance > 0)
                AddRun($"{Total}: {Math.Round(routeDistance, 2)} {routingUnit}", ColorRed, SizeStandard, true, true, paragraph);
            }
          }
          // Closes the per-point progress dialog before the POI section opens its own dialog.
          ProgressInfoManager.Current.Close(false, nameof(CreateDocXFromRouteViewModel));

          // Add the POIs to the end of the roadbook.
          await AddPOIsToDocumentAsync(route, pois, body, wayPointResolver, doc, mainPart);

          // Insert text and images
          mainPart.Document.Save();
        }

        // Show
        if (IsMicrosoftWordInstalled)
        {
          // Opens the cached file by path through the program registered for .docx files.
          Process.Start(filename);
        }
        else
        {
          // Same save flow as the track export: the cached file is copied to the chosen location,
          // and the folder is remembered.
          var dlg = new SaveFileDialog()
          {
            Title = Resources.Title_SaveRoadbook,
            Filter = Resources.Text_FilterWordDocumentDocxAllFiles,
            DefaultExt = "docx",
            FileName = filename,
            CheckPathExists = true,
            InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastDocXFolder),
          };
          if (CommonDialogHelper.ShowDialog(dlg) == true)
          {
            Settings.Default.LastDocXFolder = Path.GetDirectoryName(dlg.FileName);
            Settings.Default.Save();
            File.Copy(filename, dlg.FileName, true);
          }
        }

        // The cached path is returned even when a copy was also saved elsewhere.
        return filename;
      }
      catch (Exception e)
      {
        // Any exception closes this method's progress entry and returns null.
        ProgressInfoManager.Current.Close(false, nameof(CreateDocXFromRouteViewModel));
        Trace.WriteLine($"Creating the docx failed: {e}", "Error");
      }
      return null;
    }

    /// <summary>
    /// https://learn.microsoft.com/de-de/office/open-xml/open-xml-sdk
    /// https://docs.microsoft.com/en-us/office/open-xml/how-to-insert-a-picture-into-a-word-processing-document
    /// https://stackoverflow.com/questions/8837751/open-xml-sdk-how-to-programmatically-add-page-number-into-footer
    /// https://stackoverflow.com/questions/68814512/how-do-i-insert-a-horizontal-line-on-a-word-document-by-openxml
    /// </summary>
    public static async Task<string> CreateAiDocXFromRouteViewModelAsync(RouteViewModel route, BitmapSource screenShot, List<PoiViewModel> pois, AIDescriptionOptionsViewModel aiOptions)
    {
      // Returns early when there are no route points. Otherwise the document matches the route
      // roadbook, with the AI text placed after the header image and the points chosen by
      // aiOptions.
      if (route == null || route.RoutePoints.Count == 0)
        return null;
      try
      {
        // Metrics are needed both for the point sections below and before the AI description is
        // requested.
        if (!route.HasRouteMetrics)
          await route.CalculateMetricsAsync();

        // Now set up the word document
        var filename = CachedFileHelper.GetDocXPath(route.FilenameDOCX);
        if (File.Exists(filename))
          File.Delete(filename);

        // Create AI description
        var routePoints = new List<EditGpxRoutePointViewModel>();
        // AllPoints keeps shaping points, ViaPoints drops them, and StartFinish keeps only points
        // flagged as first or last. Any other value leaves the list empty, so the document then
        // has only the header, the overview and the POIs.
        switch (aiOptions.RoutePointType)
        {
          case AIDescriptionRoutePointTypeEnum.AllPoints:
            routePoints = route.RoutePoints.ToList();
            break;
          case AIDescriptionRoutePointTypeEnum.ViaPoints:
            routePoints = route.RoutePoints.Where(p => p.IsShapingPoint != true).ToList();
            break;
          case AIDescriptionRoutePointTypeEnum.StartFinish:
            routePoints.AddRange(route.RoutePoints.Where(p => p.IsFirst == true || p.IsLast == true));
            break;
          default:
            break;
        }
        // The description is awaited before the progress dialog opens. A null or empty result
        // makes AddAiOverview add nothing.
        var aiRouteDescription = await AIManager.CreateAiRouteDescriptionAsync(MainViewModel.Current, MainViewModel.GetMainWindow(), route, aiOptions);
        // The count of the selected points sets the progress maximum.
        var count = routePoints.Count;

        ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, count, 0, Resources.Progress_CreateDOCX, null, nameof(CreateAiDocXFromRouteViewModelAsync));
        var routingUnit = Settings.Default.RoutingUnit;
        using (var doc = WordprocessingDocument.Create(filename, WordprocessingDocumentType.Document))
        {
          var wayPointResolver = new WayPointResolver();

          // setup of document
          var mainPart = doc.AddMainDocumentPart();
          mainPart.Document = new Document();
          mainPart.Document.Body = new Body();
          var body = doc.MainDocumentPart.Document.Body;
          body.AppendChild(new Paragraph());

          // Header
          var paragraphHeader = AddParagraph(true, body);
          AddRun($"{Roadbook}", ColorGray, SizeLarge, true, true, paragraphHeader);
          AddRun(route.Name, ColorBlue, SizeTitle, false, true, paragraphHeader);
          AddRun("www.roadbook-app.example", ColorGray, SizeStandard, false, true, paragraphHeader);
          AddRun($"{System.DateTime.Today.ToShortDateString()}", ColorGray, SizeSmall, false, true, paragraphHeader);
          if (route.Start != null)
            AddRun($"{Resources.DOCX_Time}: {route.Start.Value.ToString("dd.MM.yyyy HH:mm")} - {route.ArrivalDisplayText}", ColorBlue, SizeStandard, true, true, paragraphHeader);
          if ((DistanceUnitEnum)Settings.Default.CurrentDistanceUnit == DistanceUnitEnum.Kilometres)
            AddRun($"{Resources.DOCX_Distance}: {route.Distance.ToString("0.00", CultureInfo.InvariantCulture)} {Resources.Text_Kilometres}", ColorBlue, SizeStandard, true, true, paragraphHeader);
          else
            AddRun($"{Resources.DOCX_Distance}: {route.Distance.KilometresToMiles().ToString("0.00", CultureInfo.InvariantCulture)} {Resources.Text_Miles}", ColorBlue, SizeStandard, true, true, paragraphHeader);
          AddImage(screenShot, doc, mainPart);

          // OVERVIEW
          AddAiOverview(aiRouteDescription, body);

          // Route Waypoints
          var index = 1;
          // Uses the same per-point layout as the plain route roadbook, but over the list selected
          // above.
          foreach (var point in routePoints)
          {
            ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_CreateDOCX} {index++}/{count}", nameof(CreateAiDocXFromRouteViewModelAsync));

            // Add page break
            var paragraph = AddParagraph(true, body);

            // Duration
            AddRun(point.WaterMarkDisplayText, ColorGray, SizeSmall, false, true, paragraph);
            var poiPostFix = TryGetPOIPostfix(point);

            if (string.IsNullOrEmpty(point.Name) || point.WaterMarkDisplayText == point.Name || point.Name.StartsWith($"{Waypoint}: "))
            {
              var name = await wayPointResolver.TryFindLocationNameAsync(point.Latitude, point.Longitude);
              if (!string.IsNullOrEmpty(name))
                AddRun($"{name}{poiPostFix}", ColorBlue, SizeStandard, true, true, paragraph);
              else
                AddRun($"{point.WaterMarkDisplayText}{poiPostFix}", ColorBlue, SizeStandard, true, true, paragraph);
            }
            else
            {
              AddRun($"{point.Name}{poiPostFix}", ColorBlue, SizeStandard, true, true, paragraph);
            }

            // Location coordinates
            AddRun(point.Location.ToFormattedString().Replace(",", ", "), ColorBlack, SizeSmall, false, true, paragraph);

            // Pause in minutes
            if (point.PauseViewModel.DurationInMinutes > 0)
              AddRun($"{Pause}: {point.PauseViewModel.DurationInMinutes} {Minutes}", ColorGreen, SizeLarge, true, true, paragraph);

            // Time
            if (point.Start != null)
            {
              // IsLast, GetNext and GetPrevious work on the selected list. With StartFinish,
              // "next" of the start is the finish, so its duration and leg distance span the whole
              // route.
              if (routePoints.IsLast(point))
              {
                var previous = routePoints.GetPrevious(point);
                if (previous != null)
                {
                  if (previous.End != null)
                    AddRun($"{Arrival}: {previous.End.Value.ToString("HH:mm")}", ColorRed, SizeStandard, true, true, paragraph);
                }
              }
              else
              {
                // With AllPoints, shaping points take part here, so the times are shown between
                // consecutive points including shaping points.
                var next = routePoints.GetNext(point);
                AddRun($"{Time}: {point.Start.Value.ToString("HH:mm")}", ColorBlack, SizeStandard, false, false, paragraph);
                if (next.Start != null && !routePoints.IsLast(point))
                  AddRun($" - {next.Start.Value.ToString("HH:mm")}", ColorBlack, SizeStandard, false, false, paragraph);
                paragraph.AppendChild(new Break());

                if (next != null)
                {
                  if (point.Start != null)
                  {
                    if (next.Start != null)
                    {
                      var duration = next.Start - point.Start;
                      if (duration != null)
                      {
                        if (duration.Value.TotalMinutes > 0)
                          AddRun($"{Duration}: {duration.Value.ToString("hh':'mm")} {Hours}", ColorBlack, SizeStandard, false, true, paragraph);
                      }
                    }
                  }
                }
              }
            }

            // next waypoint information
            if (point.HasCalculatedRoute)
            {
              // The next point comes from the selected list, matching the time section above.
              var next = routePoints.GetNext(point);
              if (point.CurrentCalculatedRoute.TotalDistance > 0.1)
              {
                // The leg distance is the difference of cumulative distances between consecutive
                // selected points; for StartFinish it equals the route's full distance.
                if (next != null && point.DistanceFromStart != null && next.DistanceFromStart != null)
                  AddRun($"{Distance}: {Math.Round(next.DistanceFromStart.Value - point.DistanceFromStart.Value, 2)} {routingUnit}", ColorBlack, SizeStandard, false, true, paragraph);
                else if (next != null && next.DistanceFromStart != null)
                  AddRun($"{Distance}: {Math.Round(next.DistanceFromStart.Value, 2)} {routingUnit}", ColorBlack, SizeStandard, false, true, paragraph);
              }
              if (!routePoints.IsFirst(point))
              {
                var routeDistance = route.GetDistanceFromStart(point);
                if (routeDistance > 0)
                  AddRun($"{Total}: {Math.Round(routeDistance, 2)} {routingUnit}", ColorRed, SizeStandard, true, true, paragraph);
              }
            }
            // The last selected point always gets a positive total from the route, even when it
            // has no calculated route itself.
            if (routePoints.IsLast(point))
            {
              var routeDistance = route.GetDistanceFromStart(point);
              if (routeDistance > 0)
                AddRun($"{Total}: {Math.Round(routeDistance, 2)} {routingUnit}", ColorRed, SizeStandard, true, true, paragraph);
            }
          }
          // The per-point dialog is closed before AddPOIsToDocumentAsync opens its own.
          ProgressInfoManager.Current.Close(false, nameof(CreateAiDocXFromRouteViewModelAsync));

          // Add the POIs to the end of the roadbook.
          await AddPOIsToDocumentAsync(route, pois, body, wayPointResolver, doc, mainPart);

          // Insert text and images
          mainPart.Document.Save();
        }

        // Show
        if (IsMicrosoftWordInstalled)
        {
          // Opens the cached file by path when Word was detected.
          Process.Start(filename);
        }
        else
        {
          var dlg = new SaveFileDialog()
          {
            Title = Resources.Title_SaveRoadbook,
            Filter = Resources.Text_FilterWordDocumentDocxAllFiles,
            DefaultExt = "docx",
            FileName = filename,
            CheckPathExists = true,
            InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastDocXFolder),
          };
          // Only a confirmed dialog copies the file and stores the folder; cancelling leaves just
          // the cached file.
          if (CommonDialogHelper.ShowDialog(dlg) == true)
          {
            Settings.Default.LastDocXFolder = Path.GetDirectoryName(dlg.FileName);
            Settings.Default.Save();
            File.Copy(filename, dlg.FileName, true);
          }
        }

        // Returns the cached path on success.
        return filename;
      }
      catch (Exception e)
      {
        // Failures of the AI request or of writing the document all end here, with the progress
        // entry closed and null returned.
        ProgressInfoManager.Current.Close(false, nameof(CreateAiDocXFromRouteViewModelAsync));
        Trace.WriteLine($"Creating the docx failed: {e}", "Error");
      }
      return null;
    }

    /// <summary>
    /// Writes the AI text as one run per line inside a single paragraph. The paragraph has no
    /// KeepLines, so a long overview can flow across pages.
    /// </summary>
    private static void AddAiOverview(string aiRouteDescription, Body body)
    {
      if (string.IsNullOrEmpty(aiRouteDescription))
        return;
      var paragraph = AddParagraph(false, body);
      // Splitting on '\n' alone leaves a trailing '\r' on each line of CRLF text, and that
      // character is written into the run as it is.
      var lines = aiRouteDescription.Split('\n').ToList();
      if (lines.Any())
      {
        foreach (var line in lines)
        {
          AddRun(line, ColorBlack, SizeStandard, false, true, paragraph);
        }
      }
      return;
    }

    /// <summary>
    /// Returns a suffix for a route point's name line, or null. The POI is first looked up by the
    /// point's stored GUID in the database and, when that fails, found as the closest loaded POI
    /// whose rectangle meets a small rectangle around the point.
    /// </summary>
    private static string TryGetPOIPostfix(EditGpxRoutePointViewModel point)
    {
      string result = null;
      PoiViewModel poi = null;

      if (point.HasPOIGuid)
      {
        // Get point by GUID
        var poiDm = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == point.POIGuid);
        if (poiDm != null)
          poi = new PoiViewModel(poiDm);
      }
      if (poi == null)
      {
        // Try find the POI by location
        var epsilon = 0.0003139224611520954; // should equal ~30m
        // The point's rectangle is widened by epsilon degrees, and each POI's rectangle is used at
        // its default size.
        var pointLocationRect = point.Location.GetLocationRect(epsilon);
        if (MainViewModel.Current.POIs.Any(p => p.Location.GetLocationRect().Intersects(pointLocationRect)))
        {
          var pois = MainViewModel.Current.POIs.Where(p => p.Location.GetLocationRect().Intersects(pointLocationRect)).ToList();
          if (pois.Any())
            poi = GpxHelper.GetClosestPOI(pois, point.Location);
        }
      }

      // A POI without a name yields null. An unnamed point yields the POI name plus " (POI)". A
      // named point whose route-point name contains the POI name, or does not contain " (POI",
      // yields " (POI)". Any other named point yields null.
      if (poi != null && !string.IsNullOrEmpty(poi.Name))
      {
        if (string.IsNullOrEmpty(point.Name))
          result = $"{poi.Name} (POI)";
        else if (point.RoutePoint.Name.Contains(poi.Name) || !point.RoutePoint.Name.Contains(" (POI"))
          result = " (POI)";
        else if (!point.RoutePoint.Name.Contains(" (POI"))
          result = $" (POI:{poi.Name})";
      }
      return result;
    }

    /// <summary>
    /// Appends the POI section for a track: each POI's distance to the track is updated, the POIs
    /// are sorted and refreshed from the database, and each one gets a ruled-off block. Nothing is
    /// written for a null or empty list.
    /// </summary>
    private static async Task AddPOIsToDocumentAsync(CurrentTrackViewModel track, List<PoiViewModel> pois, Body body, WayPointResolver wayPointResolver, WordprocessingDocument doc, MainDocumentPart mainPart)
    {
      if (pois == null || pois.Count == 0)
        return;

      // Get the distance for each POI to the track.
      pois.ForEach(p => p.UpdateDistanceToTrack(track));
      // Sorted by DistanceToTrackOrRouteStart ascending; POIs without a value come first, because
      // nulls sort lowest.
      var orderedPois = pois.OrderBy(p => p.DistanceToTrackOrRouteStart).ToList();
      // The refresh runs after sorting, so it changes names and texts but not the order. It also
      // changes the caller's view model objects.
      RefreshPOIsFromDataBase(orderedPois);

      var count = orderedPois.Count;
      ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, count, 0, Resources.Progress_ProcessingPOI, null, nameof(AddPOIsToDocumentAsync));
      // A blank paragraph separates the POI heading from the preceding roadbook content.
      body.AppendChild(new Paragraph());
      var paragraphHeader = AddParagraph(true, body);
      AddRun(Resources.Text_PointsOfInterest, ColorGray, SizeLarge, true, true, paragraphHeader);
      AddRun(Resources.Label_POIs, ColorBlue, SizeTitle, false, true, paragraphHeader);

      var index = 1;
      foreach (var poi in orderedPois)
      {
        ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ProcessingPOI} {index++}/{count}", nameof(AddPOIsToDocumentAsync));

        // Add page break
        InsertHorizontalLine(body);
        // AddImage appends its own paragraph after this one. Runs added to this paragraph still
        // sit before the image, so an attachment is shown below the POI's text.
        var paragraph = AddParagraph(true, body);

        // Add the attachment if available.
        if (!string.IsNullOrEmpty(poi.AttachmentFullPathname))
        {
          // An attachment that cannot be loaded into a bitmap is skipped.
          var bitmapSource = BitmapHelper.GetBitmapSourceFromFile(poi.AttachmentFullPathname);
          if (bitmapSource != null)
            AddImage(bitmapSource, doc, mainPart);
        }

        // Type/Category/Subcategory
        if (poi.HasPOIType == true)
        {
          // The type run has no break, so the category follows on the same line as " - category";
          // without a type, the line starts with " - ".
          AddRun(poi.Type, ColorLightGray, SizeTiny, false, false, paragraph);
          if (poi.Category != null)
            AddRun(" - " + poi.Category, ColorLightGray, SizeTiny, false, true, paragraph);
        }
        else if (poi.Category != null)
        {
          AddRun(" - " + poi.Category, ColorLightGray, SizeTiny, false, true, paragraph);
        }

        // Name
        AddRun(poi.Name, ColorBlue, SizeLarge, true, true, paragraph);

        // Coordinates
        AddRun(poi.LocationDisplayText, ColorGray, SizeSmall, false, true, paragraph);

        // Distance to track/route
        if (poi.DistanceToTrackOrRouteStart != null)
          AddRun($"{Resources.Text_DistanceFromStart}: {poi.DistanceToTrackOrRouteStart.Value.ToString("0.00")} km", ColorRed, SizeSmall, true, true, paragraph);
        // Both the distance along from the start and the distance to the track are printed when
        // available, each in km with two decimals.
        if (poi.DistanceToTrack != null)
          AddRun($"{Resources.Text_Distance}: {poi.DistanceToTrack.Value.ToString("0.00")} km", ColorRed, SizeSmall, true, true, paragraph);

        // Address
        if (poi.HasAddress && poi.Address != poi.Name)
          AddRun(poi.Address, ColorBlack, SizeStandard, false, true, paragraph);
        else
        {
          // The address is reverse-geocoded when the POI has none or its address only repeats the
          // name; an empty result prints nothing.
          var address = await wayPointResolver.TryFindLocationAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
          if (!string.IsNullOrEmpty(address))
            AddRun(address, ColorBlack, SizeStandard, false, true, paragraph);
        }

        // Description
        if (poi.HasDescription && poi.Description != poi.Name)
          AddRun(poi.Description, ColorBlack, SizeStandard, false, true, paragraph);

        // Comment
        if (poi.HasComment)
          AddRun(poi.Comment, ColorGray, SizeSmall, false, true, paragraph);

        // Phone
        if (poi.HasPhone)
          AddRun(poi.Phone, ColorGreen, SizeStandard, true, true, paragraph);

        // Web site
        if (poi.HasWebSite)
          AddRun(poi.WebSite, ColorGray, SizeTiny, false, true, paragraph);
      }
      ProgressInfoManager.Current.Close(false, nameof(AddPOIsToDocumentAsync));
    }

    /// <summary>
    /// The route version of the POI section. It measures distances to the route and adds, for each
    /// POI, the preceding route point with the straight-line distance from it.
    /// </summary>
    private static async Task AddPOIsToDocumentAsync(RouteViewModel route, List<PoiViewModel> pois, Body body, WayPointResolver wayPointResolver, WordprocessingDocument doc, MainDocumentPart mainPart)
    {
      if (pois == null || pois.Count == 0)
        return;

      // Get the distance for each POI to the route.
      pois.ForEach(p => p.UpdateDistanceToRoute(route));
      // Same ordering as the track version, based on the distances just computed against the
      // route.
      var orderedPois = pois.OrderBy(p => p.DistanceToTrackOrRouteStart).ToList();
      RefreshPOIsFromDataBase(orderedPois);

      var count = orderedPois.Count;
      // Uses the same progress key for both overloads, so the Close at the end matches this Open.
      ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, count, 0, Resources.Progress_ProcessingPOI, null, nameof(AddPOIsToDocumentAsync));
      body.AppendChild(new Paragraph());
      var paragraphHeader = AddParagraph(true, body);
      AddRun(Resources.Text_PointsOfInterest, ColorGray, SizeLarge, true, true, paragraphHeader);
      AddRun(Resources.Label_POIs, ColorBlue, SizeTitle, false, true, paragraphHeader);

      var index = 1;
      foreach (var poi in orderedPois)
      {
        ProgressInfoManager.Current.ReportProgress($"{Resources.Progress_ProcessingPOI} {index++}/{count}", nameof(AddPOIsToDocumentAsync));

        // Add page break
        InsertHorizontalLine(body);
        var paragraph = AddParagraph(true, body);

        // Add the attachment if available.
        if (!string.IsNullOrEmpty(poi.AttachmentFullPathname))
        {
          var bitmapSource = BitmapHelper.GetBitmapSourceFromFile(poi.AttachmentFullPathname);
          if (bitmapSource != null)
            AddImage(bitmapSource, doc, mainPart);
        }

        // Type/Category/Subcategory
        if (poi.HasPOIType == true)
        {
          AddRun(poi.Type, ColorLightGray, SizeTiny, false, false, paragraph);
          if (poi.Category != null)
            AddRun(" - " + poi.Category, ColorLightGray, SizeTiny, false, true, paragraph);
        }
        else if (poi.Category != null)
        {
          AddRun(" - " + poi.Category, ColorLightGray, SizeTiny, false, true, paragraph);
        }

        // calculated proximity information
        var precedingPoint = route.GetPrecedingRoutePoint(poi.Location.Latitude, poi.Location.Longitude);
        // A POI with no preceding route point gets no proximity lines.
        if (precedingPoint != null)
        {
          AddRun(precedingPoint.WaterMarkDisplayText, ColorGray, SizeSmall, true, false, paragraph);
          // A straight-line distance from the preceding route point to the POI's coordinates,
          // printed in km.
          var distance = precedingPoint.RoutePoint.GetDistanceFrom(new GpxPoint() { Latitude = poi.Location.Latitude, Longitude = poi.Location.Longitude });
          AddRun($" - {Distance}: {Math.Round(distance, 2)} km", ColorBlack, SizeSmall, true, true, paragraph);
          var precedingPrecedingPoint = precedingPoint;
          if (precedingPrecedingPoint != null)
          {
            AddRun($"{Resources.Text_DistanceFromStart}: ", ColorRed, SizeSmall, true, false, paragraph);
            // Example: if the preceding point is 12.5 km from start and the POI lies 0.8 km from
            // it, 13.3 km is printed.
            var totalDistance = route.GetDistanceFromStart(precedingPrecedingPoint) + distance;
            // The sum is rounded to two decimals and shown in km.
            AddRun($"{Math.Round(totalDistance, 2)} km", ColorBlack, SizeSmall, true, true, paragraph);
          }
        }

        // Name
        AddRun(poi.Name, ColorBlue, SizeLarge, true, true, paragraph);

        // Coordinates
        AddRun(poi.LocationDisplayText, ColorGray, SizeSmall, false, true, paragraph);

        // Address
        if (poi.HasAddress && poi.Address != poi.Name)
          AddRun(poi.Address, ColorBlack, SizeStandard, false, true, paragraph);
        else
        {
          // Address lookup follows the same rule as in the track version.
          var address = await wayPointResolver.TryFindLocationAddressAsync(poi.Location.Latitude, poi.Location.Longitude);
          if (!string.IsNullOrEmpty(address))
            AddRun(address, ColorBlack, SizeStandard, false, true, paragraph);
        }

        // Description
        if (poi.HasDescription && poi.Description != poi.Name)
          AddRun(poi.Description, ColorBlack, SizeStandard, false, true, paragraph);

        // Comment
        if (poi.HasComment)
          AddRun(poi.Comment, ColorGray, SizeSmall, false, true, paragraph);

        // Phone
        if (poi.HasPhone)
          AddRun(poi.Phone, ColorGreen, SizeStandard, true, true, paragraph);

        // Web site
        if (poi.HasWebSite)
          AddRun(poi.WebSite, ColorGray, SizeTiny, false, true, paragraph);
      }
      ProgressInfoManager.Current.Close(false, nameof(AddPOIsToDocumentAsync));
    }

    /// <summary>
    /// Draws the separator as the bottom border of an otherwise empty KeepLines paragraph, so the
    /// line sits above the POI block that follows.
    /// </summary>
    private static void InsertHorizontalLine(Body body)
    {
      AddParagraph(true, body).Append(CreateHorizontalLine());
    }

    /// <summary>
    /// Builds paragraph properties with a single bottom border. Size 12 in eighths of a point gives
    /// a 1.5 pt line.
    /// </summary>
    private static ParagraphProperties CreateHorizontalLine()
    {
      return new ParagraphProperties(
            new ParagraphBorders(
                new BottomBorder
                {
                  Val = new EnumValue<BorderValues>(BorderValues.Single),
                  Color = "auto",
                  //size in units of 1/8 Pt
                  Size = 12,
                  //distance between the line and the text
                  Space = 1
                }));
    }

    /// <summary>
    /// Copies the current database values onto each POI view model by GUID. POIs that are not found
    /// keep their values, and any exception is only logged, leaving the remaining POIs as they
    /// were.
    /// </summary>
    private static void RefreshPOIsFromDataBase(List<PoiViewModel> pois)
    {
      try
      {
        if (pois == null || !pois.Any())
          return;
        var db = MainViewModel.Current.DB;
        foreach (var poi in pois)
        {
          var poiDm = db.POIs.FirstOrDefault(p => p.GUID == poi.GUID);
          if (poiDm != null)
          {
            poi.Name = poiDm.Name;
            poi.Description = poiDm.Description;
            poi.Comment = poiDm.Comment;
            poi.Phone = poiDm.Phone;
            poi.Address = poiDm.Address;
            poi.Attachment = poiDm.Attachment;
            poi.Elevation = poiDm.Elevation;
            poi.HashTags = poiDm.HashTags;
          }
        }
      }
      catch (Exception e)
      {
        Trace.WriteLine($"{nameof(DocXHelper)}.{nameof(RefreshPOIsFromDataBase)} failed: {e}", "Error");
      }
      return;
    }

    /// <summary>
    /// Appends a paragraph at the end of the body. KeepLines tells Word not to split the paragraph
    /// across pages; because AddRun separates lines with breaks inside one paragraph, a whole block
    /// stays together.
    /// </summary>
    private static Paragraph AddParagraph(bool keepLines, Body body)
    {
      var paragraph = body.AppendChild(new Paragraph());
      if (keepLines)
      {
        paragraph.ParagraphProperties = new ParagraphProperties();
        paragraph.ParagraphProperties.KeepLines = new KeepLines();
      }
      return paragraph;
    }

    /// <summary>
    /// Appends one formatted run. A null size or an empty colour leaves that property out. addBreak
    /// false lets the next run continue on the same line.
    /// </summary>
    private static Run AddRun(string text, string color, int? fontSize, bool bold, bool addBreak, Paragraph paragraph)
    {
      var run = paragraph.AppendChild<Run>(new Run());
      run.RunProperties = new RunProperties();
      if (bold)
        run.RunProperties.Bold = new Bold();

      if (!string.IsNullOrEmpty(color))
      {
        run.RunProperties.Color = new Color();
        run.RunProperties.Color.Val = color;
      }

      if (fontSize != null)
      {
        run.RunProperties.FontSize = new FontSize();
        run.RunProperties.FontSize.Val = fontSize.Value.ToString();
      }

      // Space preservation keeps leading and trailing spaces such as the " - " separators, which
      // Word would otherwise drop.
      run.AppendChild<Text>(new Text(text) { Space = SpaceProcessingModeValues.Preserve });
      if (addBreak)
        run.AppendChild<Break>(new Break());

      return run;
    }

    /// <summary>
    /// Re-encodes any bitmap as JPEG, stores it in a new image part, and appends a paragraph that
    /// shows it at the end of the body. The image therefore appears at the body's current end, not
    /// inside any paragraph the caller is filling.
    /// </summary>
    private static void AddImage(BitmapSource image, WordprocessingDocument doc, MainDocumentPart mainPart, double? maxHeight = null)
    {
      var imagePart = mainPart.AddImagePart(ImagePartType.Jpeg);
      var jpegBitmapEncoder = new JpegBitmapEncoder();
      jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(image));

      using (var ms = new System.IO.MemoryStream())
      {
        jpegBitmapEncoder.Save(ms);
        var bytes = ms.ToArray();

        // Save leaves the stream at its end, and FeedData reads from the current position, so the
        // stream is rewound first.
        ms.Position = 0;
        imagePart.FeedData(ms);
        // Width and height serve only as an aspect ratio here, unless maxHeight is given.
        AddImageToBody(doc, mainPart.GetIdOfPart(imagePart), image.Width, image.Height, maxHeight);
      }
    }

    /// <summary>
    /// The displayed width is the fixed Cx value and the height follows the aspect ratio. For an
    /// 800×600 image, heightRatio 0.75 gives Cy = round(5784113 × 0.75) = 4338085.
    /// </summary>
    private static void AddImageToBody(WordprocessingDocument wordDoc, string relationshipId, double width, double height, double? maxHeight = null)
    {
      var heightRatio = height / width;

      // Define the reference of the image.
      var extentsCx = (Int64Value)5784113L;
      // Math.Round rounds to the nearest whole unit before the value is cast.
      var extentsCy = (Int64Value)Math.Round(5784113L * heightRatio);

      // maxHeight scales both extents by maxHeight / height. For height 600 and maxHeight 300 the
      // factor is 0.5, so Cx becomes 2892056 after the cast truncates.
      if (maxHeight != null)
      {
        var resizeFactor = maxHeight.Value / height;
        extentsCx = (Int64Value)(extentsCx * resizeFactor);
        extentsCy = (Int64Value)(extentsCy * resizeFactor);
      }

      // An inline drawing flows with the text. The same extents appear in Extent and in
      // Transform2D so that the frame and the picture agree.
      var element = new Drawing
      {
        Inline = new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
          new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent { Cx = extentsCx, Cy = extentsCy },
          new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
          new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties { Id = 1U, Name = "Picture 1" },

          new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties(new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks { NoChangeAspect = true }),
          new DocumentFormat.OpenXml.Drawing.Graphic(
            new DocumentFormat.OpenXml.Drawing.GraphicData(
              new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties { Id = 0U, Name = "New Bitmap Image.jpg" },
                    new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()),
                new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                  new DocumentFormat.OpenXml.Drawing.Blip(
                    new DocumentFormat.OpenXml.Drawing.BlipExtensionList(
                      new DocumentFormat.OpenXml.Drawing.BlipExtension
                      {
                        Uri =
                          "{28A0092B-C50C-407E-A947-70E740481C1C}"
                      })
                  )
                  {
                    // Embed ties the picture to the image part through the relationship id from
                    // GetIdOfPart.
                    Embed = relationshipId,
                    CompressionState =
                    DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print
                  },
                  new DocumentFormat.OpenXml.Drawing.Stretch(
                    new DocumentFormat.OpenXml.Drawing.FillRectangle())),
                new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                  new DocumentFormat.OpenXml.Drawing.Transform2D(
                    new DocumentFormat.OpenXml.Drawing.Offset { X = 0L, Y = 0L },
                    new DocumentFormat.OpenXml.Drawing.Extents { Cx = extentsCx, Cy = extentsCy }),
                  new DocumentFormat.OpenXml.Drawing.PresetGeometry(
                    new DocumentFormat.OpenXml.Drawing.AdjustValueList()
                  )
                  { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle }))
            )
            { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
        )
        {
          // Zero distances leave no extra space between the picture and the surrounding text.
          DistanceFromTop = (UInt32Value)0U,
          DistanceFromBottom = (UInt32Value)0U,
          DistanceFromLeft = (UInt32Value)0U,
          DistanceFromRight = (UInt32Value)0U,
          EditId = "50D07946"
        }
      };

      // Append the reference to body, the element should be in a Run.
      wordDoc.MainDocumentPart.Document.Body.AppendChild(new Paragraph(new Run(element)));
    }
  }
}
