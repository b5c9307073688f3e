/*
 * Renders an animated route into a video frame by frame, and fits the map view to tracks, routes,
 * overlays and points of interest. The render worker reaches the map, cockpit and pushpin only
 * through dispatcher Invoke calls. It walks each calculated route leg point by point and appends
 * batches to one shared polyline through UpdateAnimatedMap, then moves the pushpin, captures the
 * map grid as a bitmap, crops it and appends it to the VideoHelper. Every bounds method funnels
 * into SetMapBoundsCore, which builds a latitude/longitude box, pads it and sets the view. The
 * zoom-lock overrides briefly clear IsZoomLocked so that SetMapBoundsCore does not return early,
 * then restore it.
 */
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using MsgReader.Mime;
using MsgReader.Outlook;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Properties;
using DorsaTia.Services;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
	public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
{
		#region private RenderAnimatedRouteWorker
		/// <summary>
		/// Cancellation ends the method with a rethrown OperationCanceledException, while any other
		/// exception is only traced, so a caller sees a failed render return like a finished one.
		/// </summary>
		private void RenderAnimatedRouteWorker(VideoHelper videoHelper)
		{
			try
			{
				Map.Dispatcher.Invoke(() =>
				{
					// The cockpit is initialized before IsEnabled is read; its start distance
					// comes from CurrentTrack when one is set, otherwise from CurrentRoute.
					Cockpit.Initialize();
					if (Cockpit.IsEnabled)
					{
						OnPropertyChanged(nameof(AnimationSymbol));
						if (CurrentTrack != null)
						{
							Cockpit.Start(CurrentTrack.Distance);
						}
						else
						{
							Cockpit.Start(CurrentRoute.Distance);
						}
					}
				});

				Pushpin currentPushPin = null;
				if (IsPushpinsEnabled)
				{
					// The pushpin is built inside Invoke because WPF elements belong to the
					// dispatcher thread that creates them; the captured variable is reused by
					// every later frame.
					Map.Dispatcher.Invoke(() =>
					{
						RotateBitmapHelper.CreateRotatedBitmaps(PathHelper.GetVehicleFolder(), "vehicle.png", AnimationSymbol);
						var motorcyclePushpinTemplate = (ControlTemplate)Parent.FindResource(MotorcyclePushpinTemplate);
						currentPushPin = new Pushpin
						{
							Template = motorcyclePushpinTemplate,
							ClipToBounds = true
						};
					});
				}

				Map.Dispatcher.Invoke(() =>
				{
					// Existing pushpins and polylines are cleared so each frame shows only the
					// animated line and vehicle.
					Map.ClearChildren<Pushpin>();
					Map.ClearChildren<MapPolyline>();

					if (IsPushpinsEnabled)
					{
						Map.TryAddPushPin(currentPushPin);
					}
				});

				Thread.Sleep(2000);

				GpxRoutePoint lastRoutePoint = null;
				double totalDistance = 0.0;
				// A frame is captured only every skipFactor accepted points, and also on the first
				// and last point of each leg; with a factor of 3, frames follow points 3, 6, 9 and
				// so on.
				var skipFactor = Settings.Default.VideoAnimationSkipFactor;
				var skippedSections = 0;

				List<GpxRoutePoint> routePoints = new List<GpxRoutePoint>();

				// Frame width adds the grid's offset within its parent to its own width, so a
				// 1000-pixel grid at offset 200 gives 1200-pixel frames, while the height is the
				// map's own height.
				var control = (System.Windows.Controls.Grid)Map.Parent;
				var offset = VisualTreeHelper.GetOffset(control);
				int width = (int)(control.ActualWidth + offset.X);
				int height = (int)Map.ActualHeight;
				videoHelper.Open(Parent, CurrentRoute.FilenameMP4!, width, height);
				BitmapSource? mapImage = null;
				var isFirstMapImage = true;

				Parent.Dispatcher.Invoke(() =>
				{
					// A missing top speed or maximum elevation falls back to 0, and the value is
					// truncated to an int.
					Cockpit.TempoMax = (int)(CurrentRoute.RouteMetrics.TopSpeed.HasValue ? CurrentRoute.RouteMetrics.TopSpeed.Value : 0);
					Cockpit.ElevationMax = (int)(CurrentRoute.RouteMetrics.MaxElevation.HasValue ? CurrentRoute.RouteMetrics.MaxElevation.Value : 0);
				});

				MapPolyline polyline = null;
				Parent.Dispatcher.Invoke(() =>
				{
					// A single polyline serves the whole video, so the drawn line keeps growing
					// across all legs.
					polyline = CreatePolyLine(Settings.Default.VideoOptionsLineColorIndex, Settings.Default.VideoOptionsLineWidth, Settings.Default.VideoOptionsLineOpacity);
				});

				foreach (var route in CurrentRoute.RoutePoints.Where(p => p.HasCalculatedRoute))
				{
					// lastRoutePoint is reset for each leg, so no distance is added across the gap
					// between legs, although totalDistance keeps accumulating.
					lastRoutePoint = null;
					routePoints.Clear();
					var firstRoutePoint = route.CurrentCalculatedRoute.RoutePoints.First();
					var lastPoint = route.CurrentCalculatedRoute.RoutePoints.Last();
					var allPoints = route.CurrentCalculatedRoute.RoutePoints.ToList();
					foreach (var point in allPoints)
					{
						// With manual bounds, points outside the visible map area are skipped
						// entirely: they are not drawn, counted or added to the distance.
						if (!Settings.Default.SetMapBoundsManually || Map.BoundingRectangle.Intersects(point.GetLocation().GetLocationRect()))
						{
							Parent.Dispatcher.Invoke(() =>
							{
								if (Cockpit.IsEnabled)
								{
									// The cockpit receives the previous point, which is null for
									// the first point of each leg.
									Cockpit.CurrentPoint = lastRoutePoint;
								}
							});

							// Consecutive points with identical coordinates add no distance, no
							// frame and no skip count.
							if (lastRoutePoint == null || lastRoutePoint.Latitude != point.Latitude || lastRoutePoint.Longitude != point.Longitude)
							{
								if (lastRoutePoint != null)
								{
									totalDistance += point.GetDistanceFrom(lastRoutePoint);
									Parent.Dispatcher.Invoke(() =>
									{
										AnimationBearing = BearingHelper.GetAverageBearing(lastRoutePoint, allPoints);
										if (Cockpit.IsEnabled)
										{
											Cockpit.UpdateAverageValues();
											Cockpit.Distance = totalDistance;
											Cockpit.Bearing = AnimationBearing;
										}
									});
								}

								// routePoints holds the points since the last frame; after a frame
								// it restarts with the current point, so the next batch joins onto
								// the drawn line.
								routePoints.Add(point);

								//real animation
								skippedSections++;
								if (skippedSections >= skipFactor || point == firstRoutePoint || point == lastPoint)
								{
									skippedSections = 0;

									Map.Dispatcher.Invoke(() => UpdateAnimatedMap(routePoints, currentPushPin, totalDistance, polyline));
									routePoints.Clear();
									routePoints.Add(point);
									Thread.Sleep(35);

									control.Dispatcher.Invoke(() =>
									{
										var rtb = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
										rtb.Render(control);

										// The rendered bitmap goes through PNG into a
										// System.Drawing.Bitmap and is then converted back into a
										// BitmapSource for cropping.
										var encoder = new PngBitmapEncoder();
										encoder.Frames.Add(BitmapFrame.Create(rtb));
										using (MemoryStream ms = new())
										{
											encoder.Save(ms);
											using var drawingBitmap = new System.Drawing.Bitmap(ms);
											BitmapSource? fullMapImage = BitmapHelper.Convert(drawingBitmap);

											// With the side menu shown, the crop starts at the
											// menu width plus 7 and narrows the frame by the menu
											// width plus 9; a 200-pixel menu gives x = 207 and
											// width = full width minus 209. Full screen also drops
											// the top 8 rows.
											if (IsSideMenuVisible)
											{
												int xOffset = (int)Parent.mainMenuGrid.ActualWidth + 9;
												int width = xOffset - 2;
												if (IsFullScreen)
												{
													mapImage = new CroppedBitmap(fullMapImage, new Int32Rect(width, 8, (int)fullMapImage.Width - xOffset, (int)fullMapImage.Height - 8));
												}
												else
												{
													mapImage = new CroppedBitmap(fullMapImage, new Int32Rect(width, 0, (int)fullMapImage.Width - xOffset, (int)fullMapImage.Height));
												}
											}
											else
											{
												if(IsFullScreen)
												{
													mapImage = new CroppedBitmap(fullMapImage, new Int32Rect(0, 0, (int)fullMapImage.Width, (int)fullMapImage.Height));
												}
												else
												{
													// A windowed frame with no side menu loses 5 columns
													// on the left and 8 rows at the top.
													mapImage = new CroppedBitmap(fullMapImage, new Int32Rect(5, 8, (int)fullMapImage.Width - 5, (int)fullMapImage.Height - 8));
												}
											}
										}
										// Freezing makes the bitmap immutable, so it can be handed
										// to the video helper and used outside the dispatcher
										// thread.
										mapImage.Freeze();
										// The first captured frame is repeated as a still intro,
										// for example 30 fps × 2 seconds = 60 copies.
										if (isFirstMapImage && Settings.Default.StillImageSecondsStart > 0)
										{
											isFirstMapImage = false;
											for (var i = 0; i < Settings.Default.VideoFrameRate * Settings.Default.StillImageSecondsStart; i++)
											{
												videoHelper.AppendFrame(mapImage);
											}
										}
										else
										{
											videoHelper.AppendFrame(mapImage);
										}
									});

								}
								// Cancellation is checked after each distinct point, and the
								// pushpin is removed from the map before the exception is thrown.
								if (RenderAnimatedVideoCancellationTokenSource.IsCancellationRequested)
								{
									Trace.WriteLine($"RenderAnimatedTrackTask cancellation requested.");
									Map.Dispatcher.Invoke(() => Map.Children.Remove(currentPushPin));
									RenderAnimatedVideoCancellationTokenSource.Token.ThrowIfCancellationRequested();
								}

								lastRoutePoint = point;
							}
						}
					}
				}
				// The last captured frame is held as an end still, using the same frame-rate ×
				// seconds count as the intro.
				if (mapImage != null && Settings.Default.StillimageSecondsEnd > 0)
				{
					for (var i = 0; i < Settings.Default.VideoFrameRate * Settings.Default.StillimageSecondsEnd; i++)
					{
						videoHelper.AppendFrame(mapImage);
					}
				}
			}
			catch (OperationCanceledException oce)
			{
				Trace.WriteLine("RenderAnimatedTrackWorker cancelled", "Info");
				throw oce;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"RenderAnimatedTrackWorker failed: {ex}", "Error");
			}
		}
		#endregion

		/// <summary>
		/// Track points are cast to GpxPoint and passed through TakeMax(256); a null list leaves
		/// the view unchanged.
		/// </summary>
		private void SetMapBoundsToTrackOrRoute(List<GpxTrackPoint> trackPoints, bool overrideIsZoomLocked = false)
		{
			if (trackPoints != null)
			{
				if (IsZoomLocked && overrideIsZoomLocked)
				{
					IsZoomLocked = false;
					SetMapBoundsCore(trackPoints.Cast<GpxPoint>().ToList().TakeMax(256));
					IsZoomLocked = true;
				}
				else
				{
					SetMapBoundsCore(trackPoints.Cast<GpxPoint>().ToList().TakeMax(256));
				}
			}
		}

		private void SetMapBoundsToTrackOrRoute(List<GpxRoutePoint> routePoints, bool overrideIsZoomLocked = false)
		{
			if (routePoints != null)
			{
				if (IsZoomLocked && overrideIsZoomLocked)
				{
					IsZoomLocked = false;
					SetMapBoundsCore(routePoints.Cast<GpxPoint>().ToList().TakeMax(256));
					IsZoomLocked = true;
				}
				else
				{
					SetMapBoundsCore(routePoints.Cast<GpxPoint>().ToList().TakeMax(256));
				}
			}
		}

		/// <summary>
		/// Points described as "EOS" are left out of the bounds, and this path applies no TakeMax
		/// limit.
		/// </summary>
		internal void SetMapBoundsToOverlay(RoutingOverlayViewModel overlay, bool overrideIsZoomLocked = false)
		{
			if (overlay != null && overlay.Points != null && overlay.Points.Any())
			{
				if (IsZoomLocked && overrideIsZoomLocked)
				{
					IsZoomLocked = false;
					SetMapBoundsCore(overlay.Points.Cast<GpxPoint>().Where(p => p.Description != "EOS").ToList());
					IsZoomLocked = true;
				}
				else
				{
					SetMapBoundsCore(overlay.Points.Cast<GpxPoint>().Where(p => p.Description != "EOS").ToList());
				}
			}
		}

		/// <summary>
		/// Fewer than two waypoints leave the view unchanged. When any leg has a calculated route,
		/// the waypoints are combined with every calculated point, and no limit is applied.
		/// </summary>
		private void SetMapBoundsToRoute(List<EditGpxRoutePointViewModel> routePoints)
		{
			if (routePoints != null && routePoints.Count > 1)
			{
				var hasCalculatedRoute = routePoints.Any(r => r.HasCalculatedRoute);
				if (!hasCalculatedRoute)
				{
					SetMapBoundsCore(routePoints.Select(r => r.RoutePoint).Cast<GpxPoint>().ToList().TakeMax(256));
				}
				else
				{
					var points = routePoints.Select(r => r.RoutePoint).Cast<GpxPoint>().ToList();
					var pointsOfCalculatedRoute = routePoints.Where(p => p.HasCalculatedRoute).SelectMany(p => p.CurrentCalculatedRoute.RoutePoints);
					points.AddRange(pointsOfCalculatedRoute);
					SetMapBoundsCore(points);
				}
			}
		}

		private void SetMapBoundsToRoutingOverlay(RoutingOverlayViewModel overlay)
		{
			if (overlay != null && overlay.Points.Count > 1)
			{
				SetMapBoundsCore(overlay.Points.ToList().TakeMax(256));
			}
		}

		public void SetMapBoundsToPOIs(List<PoiViewModel> pois)
		{
			if (pois is null || pois.Count == 0)
			{
				return;
			}
			List<GpxPoint> points = new();
			foreach (var p in pois.Where(p => p.Location != null).ToList().TakeMax(256))
			{
				points.Add(new GpxPoint()
				{
					Latitude = p.Location.Latitude,
					Longitude = p.Location.Longitude
				});
			}
			// A single point of interest centres the map and caps zoom at 15 without zooming in.
			// Several points are fitted with topOffset 2, which adds half the latitude span above
			// the box.
			if (pois.Count == 1)
			{
				Map.Center = pois.First().Location;
				if (Map.ZoomLevel > 15)
				{
					Map.ZoomLevel = 15;
				}
			}
			else
			{
				SetMapBoundsCore(points, topOffset: 2);
			}
		}

		/// <summary>
		/// The method returns without change while initializing or zoom-locked. The polyline only
		/// collects locations and is never added to the map.
		/// </summary>
		private void SetMapBoundsCore(List<GpxPoint> gpxPoints, double? topOffset = null)
		{
			if (gpxPoints == null || gpxPoints.Count == 0 || IsInitializing)
			{
				return;
			}
			if (IsZoomLocked)
			{
				return;
			}

			var boundsPolyline = CreatePolyLine(Color.FromRgb(255, 255, 255), null, null);
			foreach (var point in gpxPoints.Where(p => p.HasLocation()).ToList().TakeMax(256))
			{
				boundsPolyline.Locations.Add(point.GetLocation());
			}

			if (boundsPolyline.Locations.Count == 0)
			{
				// When no point has a location, the view falls back to MyLocation at zoom level 5.
				Map.Center = MyLocation;
				Map.ZoomLevel = 5;
				return;
			}

			var minLatitude = boundsPolyline.Locations.Min(l => l.Latitude);
			var minLongitude = boundsPolyline.Locations.Min(l => l.Longitude);
			var maxLatitude = boundsPolyline.Locations.Max(l => l.Latitude);
			var maxLongitude = boundsPolyline.Locations.Max(l => l.Longitude);
			var latitudeSpan = Math.Abs(maxLatitude - minLatitude);

			// Padding example: with a span of 4° and topOffset 2, the top edge rises by 2°.
			// Otherwise, when the info panel is visible, a 6° span with UIZoomFactor 1 adds 1°.
			if (topOffset.HasValue)
			{
				maxLatitude += latitudeSpan / topOffset.Value;
			}
			else if (IsTrackOrRouteInfoVisible || TrackOrRouteInfoPreview.IsVisible)
			{
				maxLatitude += latitudeSpan / 2 / (Settings.Default.UIZoomFactor * 3);
			}

			if (IsRenderVideoActive)
			{
				// While a video renders, the bottom edge drops by a fifth of the span.
				minLatitude -= latitudeSpan / 5;
			}

			if (minLatitude == 0 && minLongitude == 0 && maxLatitude == 0 && maxLongitude == 0)
			{
				Map.Center = MyLocation;
				Map.ZoomLevel = 5;
				return;
			}

			Map.SetView(new LocationRect(new Location(minLatitude, minLongitude), new Location(maxLatitude, maxLongitude)));
			// Dividing the zoom by 1.03 zooms out slightly after fitting, for example from 12 to
			// about 11.65.
			Map.ZoomLevel = Map.ZoomLevel / 1.03;
		}

		/// <summary>
		/// Every passed point is appended to the shared polyline. The pushpin is removed and
		/// re-added, then moved to the last point, so an empty list throws from Last().
		/// </summary>
		private void UpdateAnimatedMap(List<GpxTrackPoint> trackPoints, Pushpin pushPin, double totalDistance, MapPolyline polyline)
		{
			foreach (var trackPoint in trackPoints)
			{
				polyline.Locations.Add(trackPoint.GetLocation());
			}
			Map.TryAddPolyline(polyline);

			if (pushPin != null)
			{
				Map.TryRemovePushpin(pushPin);
				Map.TryAddPushPin(pushPin);
				pushPin.Dispatcher.Invoke(() =>
				{
					pushPin.Location = trackPoints.Last().GetLocation();
				});
			}
		}

		/// <summary>
		/// A point already matched by IsMatch anywhere on the line is skipped, which scans the
		/// whole polyline for each point.
		/// </summary>
		private void UpdateAnimatedMap(List<GpxTrackPoint> trackPoints, Pushpin pushPin, double totalDistance, Color segmentColor, MapPolyline polyline)
		{
			foreach (var trackPoint in trackPoints)
			{
				if (!polyline.Locations.Any(p => p.IsMatch(trackPoint.GetLocation())))
				{
					polyline.Locations.Add(trackPoint.GetLocation());
				}
			}

			if (!Map.Children.Contains(polyline))
			{
				Map.Children.Add(polyline);
			}

			if (pushPin != null)
			{
				Map.TryRemovePushpin(pushPin);
				Map.TryAddPushPin(pushPin);
				pushPin.Dispatcher.Invoke(() =>
				{
					pushPin.Location = trackPoints.Last().GetLocation();
				});
			}
		}

		/// <summary>
		/// Besides moving the pushpin, the route version shows the accumulated distance as its
		/// content, truncated to an int, so 12345.7 becomes 12345.
		/// </summary>
		private void UpdateAnimatedMap(List<GpxRoutePoint> routePoints, Pushpin pushPin, double totalDistance, MapPolyline polyline)
		{
			foreach (var routePoint in routePoints)
			{
				polyline.Locations.Add(routePoint.GetLocation());
			}
			Map.TryAddPolyline(polyline);

			if (pushPin != null)
			{
				Map.TryRemovePushpin(pushPin);
				Map.TryAddPushPin(pushPin);
				pushPin.Dispatcher.Invoke(() =>
				{
					pushPin.Location = routePoints.Last().GetLocation();
					pushPin.Content = (int)totalDistance;
				});
			}
		}
	}
}
