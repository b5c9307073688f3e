/*
 * Builds and maintains one route's view-model state: it creates the route either from drawn map
 * polylines or from an AI route result, tracks dirty and selection flags, and derives identity,
 * validity, warnings, centre and drawable points from its route points. RoutePoints is the shared
 * state. Each of its points may hold calculated routes, and the one in CurrentCalculatedRoute is
 * treated as the leg leaving that point. Retiming goes through SetStart, which walks the legs in
 * order. Refresh and DoAutoShaping act on the points in place and then let bindings pick up the
 * route-level values.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;

namespace DorsaTia.ViewModels
{
  public partial class RouteViewModel : ViewModelBase, IInfoProvider
  {
    #region Constructors

    /// <summary>
    /// Each polyline with at least one location becomes one route point at its first location,
    /// holding one calculated route made of all the polyline's locations. One end point is then
    /// added at the last polyline's last location. Example: polylines A (3 locations) and B (2
    /// locations) give three points: A's start with 3 calculated points, B's start with 2, and B's
    /// end. Empty polylines are skipped, and if all are empty no points are added.
    /// </summary>
    public RouteViewModel(List<MapPolyline> polylines)
    {
      Name = "QuickRoute";

      if (polylines.Any(l => l.Locations.Any()))
      {
        foreach (MapPolyline p in polylines.Where(l => l.Locations.Any()))
        {
          EditGpxRoutePointViewModel point = new EditGpxRoutePointViewModel(p.Locations.First(), 1);
          RoutePoints.Add(point);

          GpxRouteEx calculatedRoute = new GpxRouteEx(Properties.Resources.RoutingDistanceUnitKilometer, DateTime.Now, GpxTimeType.Undefined);
          point.CalculatedRoutes.Add(new CalculatedRouteViewModel(calculatedRoute, point.Name, ColorHelper.GetColor(0)));
          // The new calculated route is selected before the loop below fills it, because the loop
          // adds points through CurrentCalculatedRoute.
          point.CurrentCalculatedRoute = point.CalculatedRoutes.First();

          foreach (Location location in p.Locations)
          {
            // Only latitude and longitude are taken from each map location.
            GpxRoutePoint gpxRoutePoint = new GpxRoutePoint(location.Latitude, location.Longitude);
            point.CurrentCalculatedRoute.RoutePoints.Add(gpxRoutePoint);
          }
        }

        // The end point comes from the last polyline in the list even when it is empty; then
        // LastOrDefault yields null and no end point is added.
        EditGpxRoutePointViewModel endPoint = polylines.LastOrDefault()?.Locations?.LastOrDefault() is Location endLocation
          ? new EditGpxRoutePointViewModel(endLocation, 1)
          : null;
        if (endPoint is not null)
        {
          RoutePoints.Add(endPoint);
        }
      }
    }


    /// <summary>
    /// The route is named "Start - End" from the AI route. Each waypoint becomes a route point that
    /// keeps its id and name and gets a colour by its position (0, 1, 2, …). No calculated routes
    /// are created here.
    /// </summary>
    public RouteViewModel(int sortingId, AIRouteViewModel aiRoute, Color color)
    {
      // Sorting id, colour and name are written to their fields, so construction raises no change
      // notifications.
      this.sortingId = sortingId;
      this.color = color;
      this.name = $"{aiRoute.Start} - {aiRoute.End}";
      // AI output is HTML; the description shows it as plain text.
      // The AI result is converted to plain text and stored in the field, so no change
      // notification is raised and the route is not marked dirty.
      this.description = HtmlHelper.GetPlainText(aiRoute.Result);

      var waypoints = aiRoute.GetWaypoints();
      int index = 0;
      foreach (var wp in waypoints)
      {
        GpxRoutePoint gpxRoutePoint = new GpxRoutePoint(wp.Lat, wp.Lon) { Name = wp.Name, Address = wp.Address };
        RoutePoints.Add(new EditGpxRoutePointViewModel(gpxRoutePoint, wp.Id, wp.Name, ColorHelper.GetColor(index++)));
      }
    }

    #endregion


    #region Methods

    /// <summary>
    /// Other property names, and IsDirty itself, still notify but leave the dirty flag alone. This
    /// override only ever sets the flag to true and never clears it.
    /// </summary>
    public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      if ((propertyName != nameof(IsDirty)) && !string.IsNullOrEmpty(propertyName))
      {
        // Only name, description, time type and hashtags mark the route as dirty.
        if ((propertyName == nameof(Name)) || (propertyName == nameof(Description)) || (propertyName == nameof(TimeType)) || (propertyName == nameof(HashTags)))
        {
          IsDirty = true;
        }
      }

      base.OnPropertyChanged(propertyName);
    }


    /// <summary>
    /// Always returns true; no timestamps are examined.
    /// </summary>
    public bool EnsureTimestampIntegrity() => true;

    /// <summary>
    /// Each point with a calculated route refreshes itself first. Then the route-level derived
    /// values are announced so bindings read them again from the updated points.
    /// </summary>
    public void Refresh()
    {
      var calculatedPoints = RoutePoints.Where(p => p.HasCalculatedRoute);
      foreach (var point in calculatedPoints)
      {
        point.Refresh();
      }

      OnPropertyChanged(nameof(Start));
      OnPropertyChanged(nameof(End));
      OnPropertyChanged(nameof(Duration));
      OnPropertyChanged(nameof(DurationWithPause));
      OnPropertyChanged(nameof(DurationWithTraffic));
      OnPropertyChanged(nameof(DurationWithTrafficWithPause));
      OnPropertyChanged(nameof(Arrival));
      OnPropertyChanged(nameof(ArrivalDisplayText));
      OnPropertyChanged(nameof(CanCreateRoutingOverlay));
      OnPropertyChanged(nameof(AlternativeRoutesCount));
      OnPropertyChanged(nameof(AlternativeRouteIndex));
      OnPropertyChanged(nameof(AlternativeRouteIndexDisplayText));
      OnPropertyChanged(nameof(HasAlternatives));
    }


    public string Identifier
    {
      get { return identifier; }
      set { SetProperty(ref identifier, value); }
    }


    /// <summary>
    /// Builds a pipe-separated key from name, distance rounded to two decimals (current culture
    /// formatting) and point count, plus first and last timestamps (yyyyMMddHHmmss) and/or first
    /// and last locations when present. Example: a route "Tour" with distance 12.346, three points
    /// and neither times nor locations gives "Tour|12.35|3". The result is written to the field, so
    /// no change notification is raised. Header-only routes keep their previous key.
    /// </summary>
    public void UpdateIdentifier()
    {
      try
      {
        if (IsHeaderOnly)
        {
          return;
        }

        if (RoutePoints.Count == 0)
        {
          identifier = null;
        }


        // The first branch needs one point that has both a time and a location. The first and last
        // time and the first and last location are then each looked up independently.
        if (RoutePoints.Any(p => p.Time.HasValue && (p.Location != null)))
        {
          identifier = Name + "|" +
          $"{Math.Round(Distance, 2)}|" +
          $"{RoutePoints.Count}|" +
          RoutePoints.First(p => p.Time.HasValue).Time.Value.ToString("yyyyMMddHHmmss") + "|" +
          RoutePoints.Last(p => p.Time.HasValue).Time.Value.ToString("yyyyMMddHHmmss") + "|" +
          RoutePoints.First(p => p.Location != null).GetLocation().ToFormattedString() + "|" +
          RoutePoints.Last(p => p.Location != null).GetLocation().ToFormattedString();
        }
        else if (RoutePoints.Any(p => p.Time.HasValue))
        {
          identifier = Name + "|" +
          $"{Math.Round(Distance, 2)}|" +
          $"{RoutePoints.Count}|" +
          RoutePoints.First(p => p.Time.HasValue).Time.Value.ToString("yyyyMMddHHmmss") + "|" +
          RoutePoints.Last(p => p.Time.HasValue).Time.Value.ToString("yyyyMMddHHmmss");
        }
        else if (RoutePoints.Any(p => p.Location != null))
        {
          identifier = Name + "|" +
          $"{Math.Round(Distance, 2)}|" +
          $"{RoutePoints.Count}|" +
          RoutePoints.First(p => p.Location != null).GetLocation().ToFormattedString() + "|" +
          RoutePoints.Last(p => p.Location != null).GetLocation().ToFormattedString();
        }
        else
        {
          identifier = Name + "|" +
          $"{Math.Round(Distance, 2)}|" + 
          $"{RoutePoints.Count}";
        }
      }
      catch (Exception exc)
      {
        // On an exception the identifier keeps whatever value it had before the failing
        // assignment.
        Trace.WriteLine($"RouteViewModel.UpdateIdentifier failed: {exc}", "Error");
      }
    }


    public string POISnapshotFilename
    {
      // Requires at least one point with a location, since First and Last throw otherwise. Invalid
      // filename characters are removed and commas become hyphens before ".json" is appended.
      get { return FilenameHelper.RemoveInvalidCharactersFromFilename(Name + "-" + RoutePoints.First(p => p.Location != null).GetLocation().ToFormattedString() + "-" + RoutePoints.Last(p => p.Location != null).GetLocation().ToFormattedString()).Replace(",", "-") + ".json"; }
    }


    /// <summary>
    /// Runs only when shaping points are enabled and manual shaping is off. Ends and POI-linked
    /// points become via points, refined points become shaping points, and other points get their
    /// via flag aligned with whether they have a pause.
    /// </summary>
    public void DoAutoShaping()
    {
      if (!RoutePoints.Any() || !MainViewModel.IsShapingPointsEnabled || MainViewModel.IsManualShapingEnabled)
      {
        return;
      }

      try
      {
        foreach (EditGpxRoutePointViewModel point in RoutePoints)
        {
          if (RoutePoints.IsFirst(point) || RoutePoints.IsLast(point) || point.HasPOIGuid)
          {
            point.IsViaPoint = true;
            point.IsShapingPoint = false;

            if (RoutePoints.IsFirst(point) || RoutePoints.IsLast(point))
            {
              // Start and end points never keep a pause, while POI points between them get a pause
              // of 5 if they have none.
              point.SetPause(null);
            }
            else if (!point.HasPause)
            {
              point.SetPause(5);
            }
          }
          else
          {
            // Refined route points become pure shaping points, which also drops any pause.
            if (point.IsRefinedRoutePoint == true)
            {
              point.IsViaPoint = false;
              point.IsShapingPoint = true;
              point.SetPause(null);
            }
            else
            {
              // For other points, SetViaPoint(true) is called when a pause exists but the point is
              // not a via point, and SetViaPoint(false) when there is no pause but the point is a via point.
              if (point.HasPause && (point.IsViaPoint == false))
              {
                point.SetViaPoint(true);
              }
              else if (!point.HasPause && (point.IsViaPoint == true))
              {
                point.SetViaPoint(false);
              }
            }
          }
        }
      }
      catch (Exception exc)
      {
        Trace.WriteLine($"RouteViewModel.DoAutoShaping failed: {exc}", "Error");
      }
    }


    public void RefreshSelectedRoutePoint()
    {
      // Stores the first selected point, or null, in the field without a change notification;
      // ToList takes a snapshot first.
      selectedRoutePoint = RoutePoints.ToList().FirstOrDefault(p => p.IsSelected == true);
    }


    public void UpdateIsCachedRoute()
    {
      // Only a route without a source path gets a cache path; an existing path is kept.
      if (string.IsNullOrEmpty(GpxSourceFilePath))
      {
        GpxSourceFilePath = CachedFileHelper.GetCachedRouteFilePath();
      }
    }

    public bool IsCachedRoute => CachedFileHelper.IsCachedFile(GpxSourceFilePath);
    public bool IsInCache => File.Exists(GpxSourceFilePath);
    /// <summary>
    /// True for any source path, including a cache path assigned by UpdateIsCachedRoute.
    /// </summary>
    public bool IsAdditionalRoute => !string.IsNullOrEmpty(GpxSourceFilePath);

    public bool IsValid
    {
      // A header-only route is valid when hydration has not failed and its header reports at least
      // one point; a full route needs at least one route point.
      get
      {
        if (IsHeaderOnly)
        {
          if (HasHydrationFailed)
          {
            return false;
          }

          return (header != null) && (header.PointCount > 0);
        }

        if (RoutePoints is null || !RoutePoints.Any())
        {
          return false;
        }

        return RoutePoints?.Count > 0;
      }
    }

    public bool IsCalculationValid
    {
      get
      {
        if (RoutePoints is null || !RoutePoints.Any())
        {
          return false;
        }

        // Exactly one valid leg per consecutive pair is required. Example: 4 points need exactly 3
        // points with a valid current calculated route, so 4 valid routes fail as well. A single
        // point with no valid route passes.
        return RoutePoints.Count(p => (p.CurrentCalculatedRoute != null) && p.CurrentCalculatedRoute.IsValid) == (RoutePoints.Count - 1);
      }
    }

  /// <summary>
  /// A null RoutePoints collection counts as having no warnings.
  /// </summary>
  public bool HasWarnings => RoutePoints?.Any(p => p.HasWarnings) ?? false;

  public List<WarningViewModel> GetWarnings()
  {
      // Returns null rather than an empty list when there are no warnings; otherwise the warnings
      // are flattened in point order.
      if (!HasWarnings)
      {
          return null;
      }

      return RoutePoints.Where(p => p.HasWarnings).SelectMany(p => p.Warnings).ToList();
  }

  public void ClearWarnings()
  {
      if (HasWarnings)
      {
          foreach (EditGpxRoutePointViewModel p in RoutePoints.Where(p => p.HasWarnings))
          {
              p.ClearWarnings();
          }
      }
  }

    public bool IsSelected
    {
      get { return isSelected; }
      set { SetProperty(ref isSelected, value); }
    }


    public bool IsDirty
    {
      get { return isDirty; }
      set { SetProperty(ref isDirty, value); }
    }


    public void SetSelected(bool selected)
    {
      // Writes the field directly, so unlike the IsSelected setter no change notification is
      // raised.
      isSelected = selected;
    }

    #endregion


    #region Public properties

    public int SortingId
    {
      get { return sortingId; }
      set { SetProperty(ref sortingId, value); }
    }

    public Color Color
    {
      get { return color; }
      set { SetProperty(ref color, value); }
    }

    public string Name
    {
      get { return name; }
      set { SetProperty(ref name, value); }
    }

    public string Description
    {
      get { return description; }
      set { SetProperty(ref description, value); }
    }

    /// <summary>
    /// Only "\n" is replaced, so "\r\n" becomes "\r&lt;br/&gt;".
    /// </summary>
    public string DescriptionHTML => !string.IsNullOrEmpty(Description) ? Description.Replace("\n", "<br/>") : string.Empty;

    public EditGpxRoutePointViewModel StartPoint => RoutePoints?.FirstOrDefault();

    /// <summary>
    /// Middle point of the calculated route points, or of the route points when nothing
    /// has been calculated. Null for routes with two points or fewer.
    /// </summary>
    public GpxRoutePoint CenterPoint
    {
      get
      {
        // When calculated points are flagged but the collection is null, the route-point branch is
        // used instead.
        var calculated = HasCalculatedPoints ? CalculatedPoints?.ToList() : null;
        if (calculated is not null)
        {
          int count = calculated.Count;
          if (count <= 2)
          {
            return null;
          }

          // The index is ceil(count / 2): 5 points give index 3, the fourth point; 4 points give
          // index 2, the third point.
          int index = (int)System.Math.Ceiling(count / 2.0);
          var center = calculated.ElementAtOrDefault(index);
          if (center is not null)
          {
            return center;
          }
        }
        else
        {
          int count = RoutePoints?.Count() ?? 0;
          if (count <= 2)
          {
            return null;
          }

          int index = (int)System.Math.Ceiling(count / 2.0);
          var center = RoutePoints.ElementAtOrDefault(index);
          if (center is not null)
          {
            return center.RoutePoint;
          }
        }

        return null;
      }
    }

    public EditGpxRoutePointViewModel EndPoint => RoutePoints?.LastOrDefault();

    /// <summary>
    /// Returns true only with a non-empty snapshot of calculated points and start and end points
    /// that both have a RoutePoint. On every false result, exceptions included, all three outputs
    /// are null. For a one-point route, start and end are the same object.
    /// </summary>
    internal bool TryGetDrawablePoints(out List<GpxRoutePoint> calculatedPoints, out EditGpxRoutePointViewModel startPoint, out EditGpxRoutePointViewModel endPoint)
    {
      calculatedPoints = null;
      startPoint = null;
      endPoint = null;

      try
      {
        var points = CalculatedPoints;
        var start = StartPoint;
        var end = EndPoint;

        if ((points is null) || (start?.RoutePoint is null) || (end?.RoutePoint is null))
        {
          return false;
        }

        calculatedPoints = points.ToList();
        if (calculatedPoints.Count == 0)
        {
          calculatedPoints = null;
          return false;
        }

        startPoint = start;
        endPoint = end;
        return true;
      }
      catch (Exception exc)
      {
        Trace.WriteLine($"RouteViewModel.TryGetDrawablePoints: '{Name}' liess sich nicht auswerten: {exc}", "Error");
        calculatedPoints = null;
        startPoint = null;
        endPoint = null;
        return false;
      }
    }

    public GpxTimeType? TimeType
    {
      get { return timeType; }
      set { SetProperty(ref timeType, value); }
    }

    /// <summary>
    /// The time type is always updated. Routes that are not fully timed only get their first
    /// point's start set. Fully timed routes have each calculated leg shifted so the legs run back
    /// to back from the given start.
    /// </summary>
    public void SetStart(DateTime start, GpxTimeType timeType)
    {
      TimeType = timeType;

      // Each "more than one" test tolerates a single point without a start, leg or timed leg
      // points; by IsCalculationValid's count, that is the one point that carries no leg.
      if ((RoutePoints?.Count == 0) ||
          (RoutePoints.Count(p => p.Start.HasValue == false) > 1) ||
          (RoutePoints.Count(p => p.CurrentCalculatedRoute == null) > 1) ||
          (RoutePoints.Count(p => (p.CurrentCalculatedRoute != null) && p.CurrentCalculatedRoute.RoutePoints.Any(rp => rp.Time.HasValue == false)) > 1))
      {
        if (StartPoint != null)
        {
          StartPoint.Start = start;
          TimeType = timeType;
          return;
        }

        return;
      }

      try
      {
        foreach (var point in RoutePoints.Where(p => (p.CurrentCalculatedRoute != null) && (p.CurrentCalculatedRoute.RoutePoints.Any())))
        {
          // Each leg keeps its own duration and is moved so that it starts at the given time, or
          // where the previous leg ends.
          // Example: a leg from 08:00 to 09:30 with a new start of 10:00 becomes 10:00 to 11:30.
          TimeSpan diff = TimeCalculationsHelper.GetDuration(point.End.Value, point.Start.Value);
          // Here start is the running time, which advances to each leg's new end after the leg is
          // moved.
          point.Start = start;
          point.End = start + diff;
          point.CurrentCalculatedRoute.Route.Start = point.Start;
          point.CurrentCalculatedRoute.Route.End = point.End;
          point.CurrentCalculatedRoute.Route.Duration = point.Duration;
          // A traffic duration is kept only when it is positive; otherwise the stored route's
          // value is cleared.
          point.CurrentCalculatedRoute.Route.DurationWithTraffic = (point.CurrentCalculatedRoute.DurationWithTraffic != null) && (point.CurrentCalculatedRoute.DurationWithTraffic.Value.TotalSeconds > 0) ? point.CurrentCalculatedRoute.DurationWithTraffic : null;
          point.CurrentCalculatedRoute.UpdateTimeStamps(point.Number.ToString(), point.Start, point.End);
          start = point.End.Value;
        }

        // The final point starts and ends at the last calculated point's time, so it shows the
        // arrival. A missing time there throws, and the exception is traced below.
        RoutePoints.Last().Start = CalculatedPoints.Last().Time.Value;
        RoutePoints.Last().End = CalculatedPoints.Last().Time.Value;
      }
      catch (Exception exc)
      {
        System.Diagnostics.Trace.WriteLine($"RouteViewModel.SetStart failed: {exc}", "Error");
      }
    }
    #endregion
  }
}
