/*
 * Holds the per-frame, per-segment and per-point state used while rendering an animated track into
 * video, and saves a route view model into the route database. The three nested contexts form a
 * chain. A point context reaches its segment context, which reaches the frame context, which
 * reaches the shared render context and through it the view model and video helper. The frame
 * context captures the map control to a cropped bitmap and appends it to the video. The save
 * method resolves a route, picks or creates a database row according to the chosen action, copies
 * the route's values into it, writes a GPX attachment and saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// State shared by all frames of one render: the animated pin, the last drawn point, the
        /// running distance, the capture size and the control that is captured.
        /// </summary>
        private sealed class RenderFrameContext
        {
            public Pushpin currentPushPin;
            public GpxTrackPoint lastTrackPoint;
            public double totalDistance;
            public List<GpxTrackPoint> trackPoints;
            public int width;
            public int height;
            public Grid control;
            public BitmapSource mapImage;
            public bool isFirstMapImage;
            public RenderContext renderContext;

            /// <summary>
            /// Prepares the rotated vehicle images for the current animation symbol and builds the
            /// pushpin from the motorcycle template. AddCurrentPushPinToMap,
            /// RemoveCurrentPushpinFromMap and the segment updates use this pin, so this must run
            /// first.
            /// </summary>
            internal void CreateRenderWorker()
            {
              RotateBitmapHelper.CreateRotatedBitmaps(PathHelper.GetVehicleFolder(), "vehicle.png", this.renderContext.viewModel.AnimationSymbol);
              ControlTemplate control = (ControlTemplate) this.renderContext.viewModel.Parent.FindResource(MainViewModel.MotorcyclePushpinTemplate);
              this.currentPushPin = new Pushpin();
              this.currentPushPin.Template = control;
              this.currentPushPin.ClipToBounds = true;
            }

            internal void AddCurrentPushPinToMap()
            {
              // Every pushpin and polyline is cleared first, so at most the animated pin remains
              // on the map.
              this.renderContext.viewModel.Map.ClearChildren<Pushpin>();
              this.renderContext.viewModel.Map.ClearChildren<MapPolyline>();
              // When pushpins are disabled, the map is still cleared but the pin is not added.
              if (this.renderContext.viewModel.IsPushpinsEnabled)
                this.renderContext.viewModel.Map.TryAddPushPin(this.currentPushPin);
            }

            internal void UpdateCockpit()
            {
              // The cockpit is only fed the latest point while it is enabled.
              if (!this.renderContext.viewModel.Cockpit.IsEnabled)
                return;
              this.renderContext.viewModel.Cockpit.CurrentPoint = this.lastTrackPoint;
            }

            internal void CreateGraphicsRenderer()
            {
              // The control is rendered at the stored width and height at 96 DPI, encoded to PNG
              // in memory, then read back through a GDI bitmap and converted to a BitmapSource.
              RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(this.width, this.height, 96.0, 96.0, PixelFormats.Default);
              renderTargetBitmap.Render(this.control);
              PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
              pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
              using (MemoryStream destination = new MemoryStream())
              {
                pngBitmapEncoder.Save(destination);
                BitmapSource bitmapSource1;
                using (System.Drawing.Bitmap gdiBitmap = new System.Drawing.Bitmap(destination))
                  bitmapSource1 = BitmapHelper.Convert(gdiBitmap);
                // The crop trims the window chrome around the map and depends on the side menu and
                // full-screen state. For example, a 1280x720 capture with the side menu shown and
                // not full screen is cut to x=234, y=0, width 1041 (1280-239), height 720.
                if (this.renderContext.viewModel.IsSideMenuVisible)
                {
                  if (this.renderContext.viewModel.IsFullScreen)
                    this.mapImage = new CroppedBitmap(bitmapSource1, new Int32Rect(234, 8, (int) bitmapSource1.Width - 239, (int) bitmapSource1.Height - 8));
                  else
                    this.mapImage = new CroppedBitmap(bitmapSource1, new Int32Rect(234, 0, (int) bitmapSource1.Width - 239, (int) bitmapSource1.Height));
                }
                else if (this.renderContext.viewModel.IsFullScreen)
                  this.mapImage = new CroppedBitmap(bitmapSource1, new Int32Rect(0, 0, (int) bitmapSource1.Width, (int) bitmapSource1.Height));
                else
                  this.mapImage = new CroppedBitmap(bitmapSource1, new Int32Rect(5, 8, (int) bitmapSource1.Width - 5, (int) bitmapSource1.Height - 8));
                // Freezing makes the image read-only and usable from other threads; the same
                // frozen image may be appended many times below.
                this.mapImage.Freeze();
                // The first frame is repeated to form a still at the start. At 30 fps and 3
                // seconds that is 90 copies. The flag is cleared so this happens once per render;
                // with 0 seconds the first frame is appended just once.
                if (this.isFirstMapImage && Properties.Settings.Default.StillImageSecondsStart > 0)
                {
                  this.isFirstMapImage = false;
                  for (int index = 0; index < Properties.Settings.Default.VideoFrameRate * Properties.Settings.Default.StillImageSecondsStart; ++index)
                    this.renderContext.videoHelper.AppendFrame(this.mapImage);
                }
                else
                  this.renderContext.videoHelper.AppendFrame(this.mapImage);
              }
            }

            /// <summary>
            /// Removes only the animated pin and leaves other map children in place.
            /// </summary>
            internal void RemoveCurrentPushpinFromMap()
            {
              this.renderContext.viewModel.Map.Children.Remove(this.currentPushPin);
            }
        }

        /// <summary>
        /// Per-segment state: the segment being drawn, its polyline and colour, and the frame
        /// context it belongs to.
        /// </summary>
        private sealed class RenderSegmentContext
        {
            public GpxTrackSegment segment;
            public MapPolyline polyline;
            public Color lineColor;
            public RenderFrameContext frameContext;

            internal void CreatePolyline()
            {
              // The polyline style comes from the video option settings; the separate lineColor
              // field is what UpdateAnimatedMap receives.
              this.polyline = this.frameContext.renderContext.viewModel.CreatePolyLine(Properties.Settings.Default.VideoOptionsLineColorIndex, Properties.Settings.Default.VideoOptionsLineWidth, Properties.Settings.Default.VideoOptionsLineOpacity, null);
            }

            internal void UpdateAnimatedMap()
            {
              // Combines the frame's points, pin and running distance with this segment's colour
              // and polyline.
              this.frameContext.renderContext.viewModel.UpdateAnimatedMap(this.frameContext.trackPoints, this.frameContext.currentPushPin, this.frameContext.totalDistance, this.lineColor, this.polyline);
            }

            internal void ClearPolylineAndPushpins()
            {
              MainViewModel viewModel = this.frameContext.renderContext.viewModel;
              // The polyline's points are emptied before it is detached from the map.
              this.polyline?.Locations?.Clear();
              if (viewModel.Map.Children.Contains(this.polyline))
                viewModel.Map.Children.Remove(this.polyline);
              // The pushpins are copied into a list, so removing them does not change the
              // collection being enumerated.
              List<Pushpin> list = viewModel.Map.Children.OfType<Pushpin>().ToList<Pushpin>();
              if (list == null || !list.Any<Pushpin>())
                return;
              foreach (Pushpin pushpin in list)
              {
                viewModel.Map.TryRemovePushpin(pushpin);
                // Clearing DataContext drops each removed pin's binding to its data.
                pushpin.DataContext = null;
              }
            }
        }

        /// <summary>
        /// Per-point state linking one track point to its segment context.
        /// </summary>
        private sealed class RenderPointContext
        {
            public GpxTrackPoint trackPoint;
            public RenderSegmentContext segmentContext;

            internal void UpdateBearing()
            {
              MainViewModel viewModel = this.segmentContext.frameContext.renderContext.viewModel;
              // The bearing is averaged from this point over the segment's track points, with 10
              // passed to the helper.
              viewModel.AnimationBearing = BearingHelper.GetAverageBearing(this.trackPoint, this.segmentContext.segment.TrackPoints.ToList<GpxTrackPoint>(), 10);
              if (!viewModel.Cockpit.IsEnabled)
                return;
              // Cockpit values are only refreshed when it is enabled; its bearing reuses the value
              // just computed.
              viewModel.Cockpit.UpdateAverageValues();
              viewModel.Cockpit.Distance = this.segmentContext.frameContext.totalDistance;
              viewModel.Cockpit.Bearing = viewModel.AnimationBearing;
            }
        }

        /// <summary>
        /// An explicit view model takes precedence over the GUID lookup. Nothing is saved when
        /// neither is found or the route has no points.
        /// </summary>
        private async Task saveRouteToDatabaseAsync(RouteViewModel routeViewModel = null, string guid = null, AddRouteToDatabaseAction addRouteAction = null)
        {
          RouteViewModel vm = routeViewModel ?? this.Routes.FirstOrDefault<RouteViewModel>(r => r.GUID == guid);
          if (vm != null && vm.RoutePoints.Count > 0)
          {
            // Metrics are computed only when they are missing or invalid, so a valid existing
            // result is reused.
            if (vm.RouteMetrics == null || !vm.RouteMetrics.IsValid)
              await RouteHelper.CalculateRouteMetricsAsync(vm, true);
            Route route = null;
            vm.UpdateIdentifier();
            // Without a caller-supplied action, the action is chosen from the route's name.
            if (addRouteAction == null)
              addRouteAction = this.GetAddRouteToDatabaseAction(vm.Name);
            switch (addRouteAction.Action)
            {
              // Ignore stops without saving if a row with this name exists; otherwise it creates a
              // new row.
              case AddItemToDatabaseActionEnum.Ignore:
                if (this.DB.Routes.Any<Route>(r => r.Name.Equals(vm.Name)))
                  return;
                route = this.DB.Routes.Create();
                route.GUID = Guid.NewGuid().ToString();
                route.Name = vm.Name;
                this.DB.Routes.Add(route);
                break;
              // Insert always adds a new row, even when the name is already taken.
              case AddItemToDatabaseActionEnum.Insert:
                route = this.DB.Routes.Create();
                route.GUID = Guid.NewGuid().ToString();
                route.Name = vm.Name;
                this.DB.Routes.Add(route);
                break;
              // A non-empty NewItemName renames both the new row and the view model.
              case AddItemToDatabaseActionEnum.InsertAsNewElement:
                route = this.DB.Routes.Create();
                route.GUID = Guid.NewGuid().ToString();
                if (!string.IsNullOrEmpty(addRouteAction.NewItemName))
                {
                  route.Name = addRouteAction.NewItemName;
                  vm.Name = addRouteAction.NewItemName;
                }
                else
                  route.Name = vm.Name;
                this.DB.Routes.Add(route);
                break;
              // Replace reuses the last row with a matching name and keeps its GUID; if none
              // matches, it creates a new row.
              case AddItemToDatabaseActionEnum.Replace:
                if (this.DB.Routes.Any<Route>(r => r.Name.Equals(vm.Name)))
                {
                  route = this.DB.Routes.Where<Route>(r => r.Name.Equals(vm.Name)).ToList<Route>().Last<Route>();
                  break;
                }
                route = this.DB.Routes.Create();
                route.GUID = Guid.NewGuid().ToString();
                route.Name = vm.Name;
                this.DB.Routes.Add(route);
                break;
              // Any other action leaves the database untouched.
              default:
                return;
            }
            // The identifier is refreshed again after the switch, before it is copied to the row.
            vm.UpdateIdentifier();
            route.Identifier = vm.Identifier;
            route.Description = vm.Description;
            EditGpxRoutePointViewModel firstRoutePoint = vm.RoutePoints.FirstOrDefault<EditGpxRoutePointViewModel>();
            EditGpxRoutePointViewModel lastRoutePoint = vm.RoutePoints.LastOrDefault<EditGpxRoutePointViewModel>();
            // Start and end come from the first and last route points' times only when both have
            // one; otherwise the view model's own Start and End are used.
            if (firstRoutePoint?.Start.HasValue == true && lastRoutePoint?.Start.HasValue == true)
            {
              route.Start = vm.RoutePoints.First<EditGpxRoutePointViewModel>().Start;
              route.End = vm.RoutePoints.Last<EditGpxRoutePointViewModel>().Start;
            }
            else
            {
              route.Start = vm.Start;
              route.End = vm.End;
            }
            route.Duration = vm.Duration;
            // Distance is rounded to 2 decimals and coordinates to 6. The route has at least one
            // point here, so FirstOrDefault and LastOrDefault return a point.
            route.Distance = new double?(vm.Distance.Round(2));
            route.StartLatitude = new double?(vm.RoutePoints.FirstOrDefault<EditGpxRoutePointViewModel>().Latitude.Round(6));
            route.StartLongitude = new double?(vm.RoutePoints.FirstOrDefault<EditGpxRoutePointViewModel>().Longitude.Round(6));
            route.EndLatitude = new double?(vm.RoutePoints.LastOrDefault<EditGpxRoutePointViewModel>().Latitude.Round(6));
            route.EndLongitude = new double?(vm.RoutePoints.LastOrDefault<EditGpxRoutePointViewModel>().Longitude.Round(6));
            route.PointCount = vm.RoutePoints?.Count;
            route.HashTags = vm.HashTags;
            // Source and WebSite are cleared on every save, including on a row reused by Replace.
            route.Source = null;
            route.WebSite = null;
            // With invalid metrics these fields are not written, so a reused row keeps its earlier
            // values.
            if (vm.RouteMetrics != null && vm.RouteMetrics.IsValid)
            {
              route.TopSpeed = vm.RouteMetrics.TopSpeed.Round(2);
              route.AverageSpeed = vm.RouteMetrics.AverageSpeed.Round(2);
              route.Curves = vm.RouteMetrics.CurvesTotal.Round(0);
              route.Curviness = vm.RouteMetrics.Curviness.Round(2);
              // A missing difficulty is stored as 0.
              route.Difficulty = new int?(vm.RouteMetrics.Difficulty.HasValue ? (int) vm.RouteMetrics.Difficulty.Value : 0);
              route.DifficultyDisplayText = vm.RouteMetrics.DifficultyDisplayText;
              route.ElevationMax = vm.RouteMetrics.MaxElevation.Round(2);
              route.ElevationDeltaTotal = vm.RouteMetrics.ElevationDeltaTotal.Round(2);
              route.ElevationDeltaUp = vm.RouteMetrics.ElevationDeltaUp.Round(2);
              route.ElevationDeltaDown = vm.RouteMetrics.ElevationDeltaDown.Round(2);
            }
            // The GPX file is named after the row's GUID, so under Replace the reused row's file
            // is deleted and rewritten.
            string newFile = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.Route, route.GUID + ".gpx");
            route.Attachment = DatabaseFileHelper.ToAttachmentValue(newFile);
            if (File.Exists(newFile))
              File.Delete(newFile);
            GpxHelper.ExportRouteToCacheCore(vm, newFile);
            // Changes are saved after the file is written, then the database view is told to
            // refresh its route list and switch to the routes category.
            this.DB.SaveChanges();
            this.DatabaseViewModel.OnPropertyChanged("Routes");
            this.DatabaseViewModel.SelectedCategory = DatabaseCategoryEnum.Routes;
          }
        }
    }
}
