using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using LineChartControl.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Common.Messages;
using DorsaTia.Contracts;
using DorsaTia.Controls.Helpers;
using DorsaTia.Controls.Models;
using DorsaTia.Controls.ViewModels;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Services;
using static DorsaTia.CustomControls.MessageBoxEx;
using MapPolyline = Microsoft.Maps.MapControl.WPF.MapPolyline;

namespace DorsaTia.ViewModels
{
	public class InspectorViewModel : ViewModelBase, IWindowPersistance
	{
		private CancellationTokenSource surfaceResolveCts;
		string IWindowPersistance.PersistanceName => "InspectorViewModel";
		public MainViewModel MainViewModel { get; }
		private DebounceHelper ElevationDebounce { get; } = new DebounceHelper();
		private readonly object surfaceResolveLock = new object();
		/// <summary>
		/// Initializes a new instance of the <see cref="InspectorViewModel"/> class.
		/// </summary>
		/// <param name="mainViewModel">The main view model.</param>
		public InspectorViewModel(MainViewModel mainViewModel)
		{
			MainViewModel = mainViewModel;

			Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
			Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
			Messenger.Default.Register<ElevationProfileUpdatedMessage>(this, OnElevationProfileUpdated);
			Messenger.Default.Register<RoutePointDeletedMessage>(this, OnRoutePointDeleted);
			Messenger.Default.Register<TrackPointItemsChangedMessage>(this, OnTrackPointItemsChanged);
			Messenger.Default.Register<QuickRouteChangedMessage>(this, OnQuickRouteChanged);
			Messenger.Default.Register<CurrentCalculatedRouteChangedMessage>(this, OnCurrentCalculatedRouteChanged);
		}

		/// <summary>
		/// Commands that should be executed before the main window is closed.
		/// </summary>
		/// <param name="parameter">Optional parameter.</param>
		public override void BeforeClose(object parameter = null)
		{
			CancelSurfaceResolve();
			Messenger.Default.Unregister<SelectedTrackChangedMessage>(this);
			Messenger.Default.Unregister<SelectedRouteChangedMessage>(this);
			Messenger.Default.Unregister<ElevationProfileUpdatedMessage>(this);
			Messenger.Default.Unregister<RoutePointDeletedMessage>(this);
			Messenger.Default.Unregister<TrackPointItemsChangedMessage>(this);
			Messenger.Default.Unregister<QuickRouteChangedMessage>(this);
			Messenger.Default.Unregister<CurrentCalculatedRouteChangedMessage>(this);

			base.BeforeClose(parameter);
		}

		/// <summary>
		/// Cancels and drops the current surface resolve so its result is discarded; safe to call
		/// when nothing is running.
		/// </summary>
		private void CancelSurfaceResolve()
		{
			lock (surfaceResolveLock)
			{
				if (this.surfaceResolveCts != null)
				{
					try
					{
						if (!this.surfaceResolveCts.IsCancellationRequested)
						{
							// A source that is already cancelled is not cancelled again; any
							// exception from a disposed source is ignored because only its result
							// matters.
							this.surfaceResolveCts.Cancel();
						}
					}
					catch
					{
						/* ignore */
					}

					try
					{
						this.surfaceResolveCts.Dispose();
					}
					catch
					{
						/* ignore */
					}
					this.surfaceResolveCts = null;
				}
			}
		}

		/// <summary>
		/// Called when a property has changed.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		public override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == nameof(IsVisible))
			{
				// Reopening the pane only loads a profile when none is shown, with precedence
				// track, then route, then an open quick route.
				if (IsVisible && !ElevationProfile.HasPoints)
				{
					if (this.Track != null)
					{
						CalculateElevationProfile(this.Track);
					}
					else if (this.Route != null)
					{
						await CalculateElevationProfileAsync(this.Route);
					}
					else if (QuickRoutingManager.Current.IsOpen)
					{
						await CalculateElevationProfileAsync(QuickRoutingManager.Current.PolyLines.ToList());
					}
				}
			}

			if (propertyName == nameof(Track))
			{
				// cancel any previous surface resolve when track changes so we don't accidentally apply old results
				CancelSurfaceResolve();
				CalculateElevationProfile(this.Track);
				Messenger.Default.Send(new RefreshInspectorMessage());
			}

			if (propertyName == nameof(Route))
			{
				// cancel any previous surface resolve when route changes so we don't accidentally apply old results
				CancelSurfaceResolve();
				await CalculateElevationProfileAsync(Route);
				Messenger.Default.Send(new RefreshInspectorMessage());
			}

			if (propertyName == nameof(IsDragActionActive))
			{
				if (!IsDragActionActive)
				{
					// The current position is sent only when a drag ends, not for each index
					// change during the drag.
					Messenger.Default.Send(new ElevationProfileCurrentIndexChangedMessage(CurrentIndex));
				}
			}
		}

		/// <summary>
		/// Called when [selected track changed].
		/// </summary>
		/// <param name="message">The message.</param>
		private void OnSelectedTrackChanged(SelectedTrackChangedMessage message)
		{
			// A hidden pane ignores selection changes; the selection is picked up again via
			// OnPropertyChanged(IsVisible) only if no profile is still shown.
			if (!IsVisible)
			{
				return;
			}

			// When a different track becomes selected, cancel any ongoing surface resolve so we don't apply stale data
			CancelSurfaceResolve();

			// Setting Track triggers a profile load through OnPropertyChanged; Route is cleared
			// after, so only one source stays selected.
			Track = message?.CurrentTrack ?? null;
			Route = null;
		}

		/// <summary>
		/// Called when [selected route changed].
		/// </summary>
		/// <param name="message">The message.</param>
		private void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
		{
			if (!IsVisible)
			{
				return;
			}

			// cancel any surface resolve when route changes
			CancelSurfaceResolve();

			Track = null;
			Route = message?.Route ?? null;

			RaiseDisplayPropertiesChanged();
		}

		/// <summary>
		/// Called when [elevation profile updated].
		/// </summary>
		/// <param name="message">The message.</param>
		private async void OnElevationProfileUpdated(ElevationProfileUpdatedMessage message)
		{
			if (!IsVisible)
			{
				return;
			}

			// Route is checked before Track, so a route wins if both happen to be set.
			if (Route is not null)
			{
				await CalculateElevationProfileAsync(Route);
			}
			else if (Track is not null)
			{
				CalculateElevationProfile(Track);
			}
		}

		/// <summary>
		/// Called when [route point deleted].
		/// </summary>
		/// <param name="message">The message.</param>
		private async void OnRoutePointDeleted(RoutePointDeletedMessage message)
		{
			if (!IsVisible)
			{
				return;
			}

			try
			{
				// A route with fewer than two points has no distance to plot, so the profile is
				// cleared instead of calculated.
				if (Route == null || Route.RoutePoints.IsNullOrEmpty() || Route.RoutePoints.Count < 2)
				{
					ClearElevationProfile();
					return;
				}

				await CalculateElevationProfileAsync(Route);
			}
			catch (Exception e)
			{
				Trace.WriteLine($"{nameof(InspectorViewModel)}.{nameof(OnRoutePointDeleted)} failed:", "Error");
			}
		}

		/// <summary>
		/// Called when [track point deleted].
		/// </summary>
		/// <param name="message">The message.</param>
		private void OnTrackPointItemsChanged(TrackPointItemsChangedMessage message)
		{
			if (!IsVisible)
			{
				return;
			}

			try
			{
				// Same rule for tracks: fewer than two points means no profile.
				if (Track == null || Track.TrackPoints.IsNullOrEmpty() || Track.TrackPoints.Count < 2)
				{
					ClearElevationProfile();
					return;
				}

				// The 200 ms debounce merges fast bursts of point edits into one recalculation.
				ElevationDebounce.DebounceAsync(async () =>
				{
					await CalculateElevationProfileInternalAsync(Track);
				}, 200);
			}
			catch (Exception e)
			{
				Trace.WriteLine($"{nameof(InspectorViewModel)}.{nameof(OnTrackPointItemsChanged)} failed:", "Error");
			}
		}

		/// <summary>
		/// Called when [quick routing changed].
		/// </summary>
		/// <param name="message">The message.</param>
		private async void OnQuickRouteChanged(QuickRouteChangedMessage message)
		{
			if (!IsVisible)
			{
				return;
			}

			try
			{
				switch (message.Action)
				{
					// Close, Clear and Calculate empty the profile; the calculate lifecycle events
					// redraw it from the quick-route polylines.
					case QuickRouteChangedMessage.ActionEnum.Close:
					case QuickRouteChangedMessage.ActionEnum.Clear:
					case QuickRouteChangedMessage.ActionEnum.Calculate:
						ClearElevationProfile();
						break;

					case QuickRouteChangedMessage.ActionEnum.CalculateStarted:
					case QuickRouteChangedMessage.ActionEnum.CalculateFinished:
					case QuickRouteChangedMessage.ActionEnum.CalculateCanceled:
						await CalculateElevationProfileAsync(QuickRoutingManager.Current.PolyLines.ToList());
						break;

					default:
						return;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine($"{nameof(InspectorViewModel)}.OnQuickRoutingInfo failed:", "Error");
			}
		}

		/// <summary>
		/// Called when [current calculated route changed].
		/// </summary>
		/// <param name="message">The message.</param>
		private async void OnCurrentCalculatedRouteChanged(CurrentCalculatedRouteChangedMessage message)
		{
			try
			{
				if (!IsVisible)
				{
					return;
				}

				// Only recalculates when the newly calculated route still has points without
				// elevation.
				if (message.RoutePoint?.CurrentCalculatedRoute?.RoutePoints?.Any(p => !p.Elevation.HasValue) == true)
				{
					await CalculateElevationProfileAsync(Route);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine($"{nameof(InspectorViewModel)}.{nameof(OnCurrentCalculatedRouteChanged)} failed:", "Error");
			}
		}

		/// <summary>
		/// Clears the elevation profile.
		/// </summary>
		private void ClearElevationProfile()
		{
			// The index range is reset to 0 so the chart cursor cannot point past the emptied
			// profile.
			ElevationProfile.Points.Clear();
			this.SurfacePoints = null;
			ResetElevationFigures();
			MaxIndex = 0;
			CurrentIndex = 0;
			ElevationProfile.RefreshView();
			RaiseDisplayPropertiesChanged();
		}

		#region Properties
		private bool isVisible;
		public bool IsVisible
		{
			get => this.isVisible;
			set
			{
				SetProperty(ref this.isVisible, value);
				// Showing the pane always docks it again.
				if (value)
				{
					IsUndocked = false;
				}
			}
		}

		private double minElevation;
		public double MinElevation
		{
			get => this.minElevation;
			set => SetProperty(ref this.minElevation, value);
		}

		private double maxElevation;
		public double MaxElevation
		{
			get => this.maxElevation;
			set => SetProperty(ref this.maxElevation, value);
		}

		private double avgElevation;
		public double AvgElevation
		{
			get => this.avgElevation;
			set => SetProperty(ref this.avgElevation, value);
		}

		private double elevationGain;
		public double ElevationGain
		{
			get => this.elevationGain;
			set => SetProperty(ref this.elevationGain, value);
		}

		private double elevationLoss;
		public double ElevationLoss
		{
			get => this.elevationLoss;
			set => SetProperty(ref this.elevationLoss, value);
		}

		public string MinElevationDisplayText => $"{MinElevation:F0} {Resources.Text_Metre}";

		public string MaxElevationDisplayText => $"{MaxElevation:F0} {Resources.Text_Metre}";

		public string AvgElevationDisplayText => $"{AvgElevation:F0} {Resources.Text_Metre}";

		public string ElevationGainDisplayText => $"{ElevationGain:F0} {Resources.Text_Metre}";

		public string ElevationLossDisplayText => $"{ElevationLoss:F0} {Resources.Text_Metre}";

		private CurrentTrackViewModel track;
		public CurrentTrackViewModel Track
		{
			get => this.track;
			set => SetProperty(ref this.track, value);
		}

		private RouteViewModel route;
		public RouteViewModel Route
		{
			get => this.route;
			set => SetProperty(ref this.route, value);
		}

		private int maxIndex;
		public int MaxIndex
		{
			get => this.maxIndex;
			set => SetProperty(ref this.maxIndex, value);
		}

		private int currentIndex;
		public int CurrentIndex
		{
			get => this.currentIndex;
			set => SetProperty(ref this.currentIndex, value);
		}

		private bool isDragActionActive;
		public bool IsDragActionActive
		{
			get => this.isDragActionActive;
			set => SetProperty(ref this.isDragActionActive, value);
		}

		/// <summary>
		/// Created on first access with axis units km and m; the X values come from summed
		/// CalculatedDistanceFromPrevious.
		/// </summary>
		private LineChartViewModel elevationProfile;
		public LineChartViewModel ElevationProfile
		{
			get
			{
				if (this.elevationProfile == null)
				{
					this.elevationProfile = new LineChartViewModel();

					this.elevationProfile.Title = null;
					this.elevationProfile.TitleX = null;
					this.elevationProfile.TitleY = null;
					this.elevationProfile.UnitX = "km";
					this.elevationProfile.UnitY = "m";
					this.elevationProfile.IsControlsVisible = false;
				}
				return this.elevationProfile;
			}
		}

		/// <summary>
		/// Surface points shown in the surface bar (per represented segment)
		/// </summary>
		private IList<SurfacePoint> surfacePoints;

		public IList<SurfacePoint> SurfacePoints
		{
			get => this.surfacePoints;
			set => SetProperty(ref this.surfacePoints, value);
		}
		#endregion

		#region Methods

		/// <summary>
		/// Calculates the elevation profile.
		/// </summary>
		/// <param name="track">The track.</param>
		private void CalculateElevationProfile(CurrentTrackViewModel track)
		{
			// Not awaited; the 200 ms debounce drops earlier calls so only the last one within the
			// window runs.
			ElevationDebounce.DebounceAsync(async () =>
			{
				await CalculateElevationProfileInternalAsync(track);
			}, 200);
		}

		/// <summary>
		/// Calculates the elevation profile.
		/// </summary>
		/// <param name="track">The track.</param>
		private async Task CalculateElevationProfileInternalAsync(CurrentTrackViewModel track)
		{
			try
			{
				if (!IsVisible)
				{
					return;
				}

				// Old profile, bar and figures are reset first, so an early return below leaves an
				// empty view rather than stale data.
				ElevationProfile.Points.Clear();
				// clear previously shown surface points and update surface bar
				this.SurfacePoints = null;
				ResetElevationFigures();
				MaxIndex = 0;
				CurrentIndex = 0;
				if (track?.IsValid == true && track.TrackPoints?.Count > 0)
				{
					// If we need up-to-date or missing elevation data, calculate it
					if (track.HasMissingElevationData)
					{
						// Ensure metrics are calculated before proceeding
						track.CalculateTrackMetrics(false);
					}

					ElevationProfile.DefaultFilename = track.DefaultName;

					var analysisList = GpxTrackPointAnalysis.GetList(track.TrackPoints.Cast<GpxPoint>().ToList());

					if (analysisList.Count == 0)
					{
						return;
					}

					// Calculate distances between the points
					double d = 0;
					// Points without elevation or with zero distance are skipped, so the profile
					// has no duplicate X values; e.g. steps of 0.5, 0 and 0.3 give X values 0.5
					// and 0.8.
					foreach (var x in analysisList.Where(p => p.Elevation.HasValue && p.CalculatedDistanceFromPrevious > 0))
					{
						d += x.CalculatedDistanceFromPrevious;
						ElevationProfile.Points.Add(new System.Windows.Point(d, x.Elevation.Value));
					}

					// MaxIndex counts all track points, not just the plotted ones, so it can
					// exceed the number of chart points.
					MaxIndex = track?.TrackPoints?.Count - 1 ?? 0;

					UpdateElevationFigures(analysisList);

					// Resolve and show surface bar after elevation figures are computed
					await ResolveSurfacePoints(analysisList);
					// Resets listeners to the first point once the new profile is ready.
					Messenger.Default.Send(new ElevationProfileCurrentIndexChangedMessage(0));
				}

				ElevationProfile.RefreshView();
			}
			catch (Exception e)
			{
				Trace.WriteLine($"{nameof(InspectorViewModel)}.{nameof(CalculateElevationProfileInternalAsync)} failed: {e}", "Error");
			}
		}

		// New: resolve and display using centralized helper
		private async Task ResolveSurfacePoints(List<GpxTrackPointAnalysis> trackPoints)
		{
			if (this.MainViewModel.IsSurfaceProfileUsageEnabled == false)
			{
				// Do not resolve surface points
				return;
			}

			// cancel previous resolve, if any
			lock (this.surfaceResolveLock)
			{
				if (this.surfaceResolveCts != null)
				{
					try
					{
						if (!this.surfaceResolveCts.IsCancellationRequested)
						{
							this.surfaceResolveCts.Cancel();
						}
					}
					catch
					{
						/* ignore */
					}

					try
					{
						this.surfaceResolveCts.Dispose();
					}
					catch
					{
						/* ignore */
					}
				}

				this.surfaceResolveCts = new CancellationTokenSource();
			}

			// The token source is captured before the await; another resolve may replace the field
			// meanwhile, so this local is what decides whether the result still applies.
			var cts = this.surfaceResolveCts;
			try
			{
				var resolved = await SurfaceResolver.ResolveAsync(trackPoints, cts.Token);
				// A newer resolve cancels this token before swapping in its own, so a late result
				// from an older request is dropped instead of overwriting the current bar.
				if (!cts.IsCancellationRequested)
				{
					this.SurfacePoints = resolved ?? new List<SurfacePoint>();
				}
			}
			catch (OperationCanceledException oce)
			{
				return;
			}
			catch (Exception e)
			{
				// On failure the bar gets an empty list rather than null, so it shows no surfaces
				// instead of keeping stale data.
				this.SurfacePoints = new List<SurfacePoint>();
				Trace.WriteLine($"{nameof(InspectorViewModel)}.ResolveAsync(track) failed: {e}", "Error");
				DisplayResolveSurfaceError();                
			}
			finally
			{
				// cleanup in-flight CTS if it is still the current one
				lock (this.surfaceResolveLock)
				{
					// Dispose and clear only our own source; if a newer resolve already replaced
					// the field, disposing it here would break that in-flight request.
					if (ReferenceEquals(this.surfaceResolveCts, cts))
					{
						try
						{
							this.surfaceResolveCts.Dispose();
						}
						catch
						{
							/* ignore */
						}

						this.surfaceResolveCts = null;
					}
				}
			}
		}

		/// <summary>
		/// Calculates the elevation profile.
		/// </summary>
		/// <param name="route">The route.</param>
		private async Task CalculateElevationProfileAsync(RouteViewModel route)
		{
			if (route is not null && !route.RoutePoints.IsNullOrEmpty())
			{
				await ElevationDebounce.DebounceAsync(
					async (RouteViewModel r) =>
					{
						await CalculateElevationProfileInternalAsync(r);
						return;
					},
					route,
					200);
			}
		}

		/// <summary>
		/// Calculates the elevation profile.
		/// </summary>
		/// <param name="route">The route.</param>
		private async Task CalculateElevationProfileInternalAsync(RouteViewModel route)
		{
			try
			{
				if (!IsVisible)
				{
					return;
				}

				ElevationProfile.Points.Clear();
				// clear previously shown surface points and update surface bar
				this.SurfacePoints = null;
				ResetElevationFigures();
				MaxIndex = 0;
				CurrentIndex = 0;

				if (route?.IsValid == true && route.CalculatedPoints?.Count() > 0)
				{
					// If we need up-to-date or missing elevation data, calculate it
					if (route.HasMissingElevationData)
					{
						// Ensure metrics are calculated before proceeding
						await route.CalculateMetricsAsync();
					}

					ElevationProfile.DefaultFilename = route.FilenameJPG;

					// At most 2000 calculated points are analysed, which keeps long routes fast to
					// plot.
					var analysisList = GpxTrackPointAnalysis.GetList(route.CalculatedPoints.Cast<GpxPoint>().ToList().TakeMax(2000));

					if (analysisList.Count == 0)
					{
						return;
					}

					// Calculate distances between the points
					double d = 0;
					try
					{
						// Suspend notifications for bulk updates (may call RefreshView internally)
						ElevationProfile.Points.SuspendNotifications();

						foreach (var x in analysisList.Where(p => p.Elevation.HasValue && p.CalculatedDistanceFromPrevious > 0))
						{
							d += x.CalculatedDistanceFromPrevious;
							ElevationProfile.Points.Add(new System.Windows.Point(d, x.Elevation.Value));
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine($"{nameof(InspectorViewModel)}: Adding points to elevation profile failed: {e}", "Error");
					}
					finally
					{
						ElevationProfile.Points.ResumeNotifications();
					}

					// MaxIndex uses the full calculated point count, not the capped 2000 used for
					// the chart.
					MaxIndex = route?.CalculatedPoints?.Count() - 1 ?? 0;

					UpdateElevationFigures(analysisList);

					// Resolve and show surface bar after elevation figures are computed
					await ResolveSurfacePoints(route);
				}

				ElevationProfile.RefreshView();
			}
			catch (Exception e)
			{
				Trace.WriteLine($"{nameof(InspectorViewModel)}.{nameof(CalculateElevationProfileInternalAsync)} failed: {e}", "Error");
			}
		}

		/// <summary>
		/// Resolves the surface points for a route
		/// </summary>
		// New: resolve and display using centralized helper
		private async Task ResolveSurfacePoints(RouteViewModel route)
		{
			if (this.MainViewModel.IsSurfaceProfileUsageEnabled == false)
			{
				// Do not resolve surface points
				return;
			}

			// cancel previous resolve, if any
			lock (this.surfaceResolveLock)
			{
				if (this.surfaceResolveCts != null)
				{
					try
					{
						if (!this.surfaceResolveCts.IsCancellationRequested)
						{
							this.surfaceResolveCts.Cancel();
						}
					}
					catch
					{
						/* ignore */
					}

					try
					{
						this.surfaceResolveCts.Dispose();
					}
					catch
					{
						/* ignore */
					}
				}

				this.surfaceResolveCts = new CancellationTokenSource();
			}

			var cts = this.surfaceResolveCts;
			try
			{
				// Starts at 1 of 3 until the first progress callback replaces the maximum.
				ProgressInfoManager.Current.Open(this.MainViewModel.Parent, minimum: 0, maximum: 3, value: 1, text: Resources.Progress_ResolvingSurfaceData);

				// Called by the resolver with (current, total); it also polls the progress dialog
				// so its cancel button cancels this resolve.
				var progress = new Action<int, int>((current, total) =>
				{
					ProgressInfoManager.Current.SetMaximum(total, current);
					if (ProgressInfoManager.Current.IsCancellationRequested)
					{
						// Cancelling here makes the resolver throw or return early, and the check
						// after the await keeps any partial result from being applied.
						cts.Cancel();
						return;
					}
				});

				var resolved = await SurfaceResolver.ResolveAsync(route.CalculatedPoints, cts.Token, progress);
				if (!cts.IsCancellationRequested)
				{
					this.SurfacePoints = resolved ?? new List<SurfacePoint>();
				}
			}
			catch (OperationCanceledException oce)
			{
				return;
			}
			catch (Exception e)
			{
				this.SurfacePoints = new List<SurfacePoint>();
				Trace.WriteLine($"{nameof(InspectorViewModel)}.ResolveAsync(route) failed: {e}", "Error");
				DisplayResolveSurfaceError();
			}
			finally
			{
				// cleanup in-flight CTS if it is still the current one
				lock (this.surfaceResolveLock)
				{
					if (ReferenceEquals(this.surfaceResolveCts, cts))
					{
						try
						{
							this.surfaceResolveCts.Dispose();
						}
						catch
						{
							/* ignore */
						}

						this.surfaceResolveCts = null;
					}
				}
				// The dialog opened before the try is always closed, including on cancel or
				// failure.
				ProgressInfoManager.Current.Close(false);
			}
		}

		/// <summary>
		/// Display an error message box that the surface data could not be found for the selected track or route
		/// </summary>
		private void DisplayResolveSurfaceError()
		{
			MainViewModel.ShowInteractionNotification($"{Resources.Text_SurfaceData}", $"{Resources.Text_NoData}", $"{Resources.Text_NoSurfaceDataFound}");
		}

		/// <summary>
		/// Calculates the elevation profile.
		/// </summary>
		/// <param name="polylines">The polylines.</param>
		private async Task CalculateElevationProfileAsync(List<MapPolyline> polylines)
		{
			await ElevationDebounce.DebounceAsync(async () =>
			{
				await CalculateElevationProfileInternalAsync(polylines);
			}, 200);
		}

		/// <summary>
		/// Calculates the elevation profile.
		/// </summary>
		/// <param name="polylines">The polylines.</param>
		private async Task CalculateElevationProfileInternalAsync(List<MapPolyline> polylines)
		{
			try
			{
				if (!IsVisible)
				{
					return;
				}

				ElevationProfile.Points.Clear();
				// clear previously shown surface points and update surface bar
				this.SurfacePoints = null;
				ResetElevationFigures();
				MaxIndex = 0;
				CurrentIndex = 0;

				if (polylines.Any(l => l.Locations.Any()))
				{
					// Quick-route polylines are wrapped in a temporary route so the same metrics
					// and analysis apply.
					var polylineRoute = new RouteViewModel(polylines);
					if (polylineRoute.HasCalculatedPoints)
					{
						await polylineRoute.CalculateMetricsAsync();

						ElevationProfile.DefaultFilename = polylineRoute.FilenameJPG;

						var analysisList = GpxTrackPointAnalysis.GetList(polylineRoute.CalculatedPoints.Cast<GpxPoint>().ToList());

						if (analysisList.Count == 0)
						{
							return;
						}

						// Calculate distances between the points
						double d = 0;

						try
						{
							// Suspend notifications to avoid repeated refreshes while adding many points
							ElevationProfile.Points.SuspendNotifications();

							foreach (var p in analysisList.Where(p => p.Elevation.HasValue && p.CalculatedDistanceFromPrevious > 0))
							{
								d += p.CalculatedDistanceFromPrevious;
								ElevationProfile.Points.Add(new System.Windows.Point(d, p.Elevation.Value));
							}
						}
						catch (Exception e)
						{
							Trace.WriteLine($"{nameof(InspectorViewModel)}: Adding points to elevation profile failed: {e}", "Error");
						}
						finally
						{
							ElevationProfile.Points.ResumeNotifications();
						}

						MaxIndex = polylineRoute?.CalculatedPoints?.Count() - 1 ?? 0;

						UpdateElevationFigures(analysisList);

						// Resolve and show surface bar after elevation figures are computed
						await ResolveSurfacePoints(polylines);
					}
				}
				ElevationProfile.RefreshView();
			}
			catch (Exception e)
			{
				Trace.WriteLine($"{nameof(InspectorViewModel)}.{nameof(CalculateElevationProfileInternalAsync)} failed: {e}", "Error");
			}
		}

		// New: resolve and display using centralized helper
		private async Task ResolveSurfacePoints(List<MapPolyline> polylines)
		{
			if (this.MainViewModel.IsSurfaceProfileUsageEnabled == false)
			{
				// Do not resolve surface points
				return;
			}

			// cancel previous resolve, if any
			lock (this.surfaceResolveLock)
			{
				if (this.surfaceResolveCts != null)
				{
					try
					{
						if (!this.surfaceResolveCts.IsCancellationRequested)
						{
							this.surfaceResolveCts.Cancel();
						}
					}
					catch
					{
						/* ignore */
					}

					try
					{
						this.surfaceResolveCts.Dispose();
					}
					catch
					{
						/* ignore */
					}
				}

				this.surfaceResolveCts = new CancellationTokenSource();
			}

			var cts = this.surfaceResolveCts;
			try
			{
				// Only latitude and longitude are passed; the map locations carry no elevation for
				// the surface lookup.
				var resolved = await SurfaceResolver.ResolveAsync(polylines.SelectMany(l => l.Locations.Select(loc => new GpxPoint { Latitude = loc.Latitude, Longitude = loc.Longitude })).ToList(), cts.Token);
				if (!cts.IsCancellationRequested)
				{
					this.SurfacePoints = resolved ?? new List<SurfacePoint>();
				}
			}
			catch (OperationCanceledException oce)
			{
				return;
			}
			catch (Exception e)
			{
				this.SurfacePoints = new List<SurfacePoint>();
				Trace.WriteLine($"{nameof(InspectorViewModel)}.ResolveAsync(route) failed: {e}", "Error");
				DisplayResolveSurfaceError();
			}
			finally
			{
				// cleanup in-flight CTS if it is still the current one
				lock (this.surfaceResolveLock)
				{
					if (ReferenceEquals(this.surfaceResolveCts, cts))
					{
						try
						{
							this.surfaceResolveCts.Dispose();
						}
						catch
						{
							/* ignore */
						}

						this.surfaceResolveCts = null;
					}
				}
			}
		}

		/// <summary>
		/// Updates the elevation figures.
		/// </summary>
		/// <param name="points">The points.</param>
		public void UpdateElevationFigures(IEnumerable<GpxPoint> points)
		{
			// If no elevation values reset all to 0
			ResetElevationFigures();

			// Figures stay at zero for null or empty input.
			if (points.IsNullOrEmpty())
			{
				// returns when no points
				return;
			}

			var elevationFigures = ElevationHelper.GetElevationKeyFigures(points);

			MinElevation = elevationFigures.MinElevation;
			MaxElevation = elevationFigures.MaxElevation;
			AvgElevation = elevationFigures.AvgElevation;
			ElevationGain = elevationFigures.ElevationGain;
			ElevationLoss = elevationFigures.ElevationLoss;

			RaiseDisplayPropertiesChanged();
		}

		/// <summary>
		/// Resets the elevation figures.
		/// </summary>
		private void ResetElevationFigures()
		{
			MinElevation = 0;
			MaxElevation = 0;
			AvgElevation = 0;
			ElevationGain = 0;
			ElevationLoss = 0;

			RaiseDisplayPropertiesChanged();
		}

		/// <summary>
		/// Raises the display properties changed.
		/// </summary>
		private void RaiseDisplayPropertiesChanged()
		{
			// The display texts are computed properties, so their change must be raised by hand
			// after the values change.
			OnPropertyChanged(nameof(MinElevationDisplayText));
			OnPropertyChanged(nameof(MaxElevationDisplayText));
			OnPropertyChanged(nameof(AvgElevationDisplayText));
			OnPropertyChanged(nameof(ElevationGainDisplayText));
			OnPropertyChanged(nameof(ElevationLossDisplayText));
		}
		#endregion

		#region Refresh Elevation Profile Command
		private ICommand refreshElevationProfileCommand;
		public ICommand RefreshElevationProfileCommand => this.refreshElevationProfileCommand ?? (this.refreshElevationProfileCommand = new CommandHandler(async () => await ExecuteRefreshElevationProfileCommand(), () => true));

		private async Task ExecuteRefreshElevationProfileCommand()
		{
			try
			{
				if (Track != null)
				{
					// Existing heights are removed first so CalculateElevationData fetches all of
					// them again instead of only filling gaps.
					ElevationHelper.RemoveElevationData(Track.TrackViewModels);
					await ElevationHelper.CalculateElevationData(this.MainViewModel.Parent, Track.TrackViewModels);

					if (Track.HasElevationData)
					{
						ElevationDebounce.DebounceAsync(async () =>
						{
							await CalculateElevationProfileInternalAsync(Track);
						}, 200);
					}
					else
					{
						ClearElevationProfile();
					}
				}
				else if (Route != null)
				{
					// No elevation data, missing elevation data or outdated elevation data, recalculate it
					ElevationHelper.RemoveElevationData(Route);
					// For a route no profile recalculation is started here; the profile may only
					// redraw when an elevation-updated message arrives.
					await ElevationHelper.CalculateElevationData(Route);
					if (Route.HasElevationData == false)
					{
						ClearElevationProfile();
					}
				}
				// After all have been done, refresh the surfaces - this is done without blocking the UI
				_ = ResolveSurfacesAsync();
			}
			catch (Exception e)
			{
				Trace.WriteLine($"{nameof(InspectorViewModel)}.{nameof(ExecuteRefreshElevationProfileCommand)} failed: {e}", "Error");
			}
		}
		#endregion

		#region Show Surface Bar Command
		private ICommand showSurfaceBarCommand;
		/// <summary>
		/// Enabled only while the surface bar is off; the hide command is its mirror.
		/// </summary>
		public ICommand ShowSurfaceBarCommand => this.showSurfaceBarCommand ?? (this.showSurfaceBarCommand = new CommandHandler(() => ExecuteShowSurfaceBarCommand(), () => this.MainViewModel.IsSurfaceProfileUsageEnabled == false));

		private void ExecuteShowSurfaceBarCommand()
		{
			this.MainViewModel.IsSurfaceProfileUsageEnabled = true;
		}
		#endregion

		#region Hide Surface Bar Command
		private ICommand hideSurfaceBarCommand;
		public ICommand HideSurfaceBarCommand => this.hideSurfaceBarCommand ?? (this.hideSurfaceBarCommand = new CommandHandler(() => ExecuteHideSurfaceBarCommand(), () => this.MainViewModel.IsSurfaceProfileUsageEnabled == true));

		private void ExecuteHideSurfaceBarCommand()
		{
			this.MainViewModel.IsSurfaceProfileUsageEnabled = false;
		}
		#endregion

		#region Resolve Surfaces Command
		private ICommand resolveSurfacesCommand;
		public ICommand ResolveSurfacesCommand => this.resolveSurfacesCommand ?? (this.resolveSurfacesCommand = new CommandHandler(() => ExecuteResolveSurfacesCommand(), () => true));

		private void ExecuteResolveSurfacesCommand()
		{
			// Call async handler without awaiting to avoid blocking UI
			_ = ResolveSurfacesAsync();
		}

		private async Task ResolveSurfacesAsync()
		{
			try
			{
				// cancel previous resolve, if any
				lock (this.surfaceResolveLock)
				{
					if (this.surfaceResolveCts != null)
					{
						try
						{
							if (!this.surfaceResolveCts.IsCancellationRequested)
							{
								this.surfaceResolveCts.Cancel();
							}
						}
						catch
						{
							/* ignore */
						}

						try
						{
							this.surfaceResolveCts.Dispose();
						}
						catch
						{
							/* ignore */
						}
					}

					this.surfaceResolveCts = new CancellationTokenSource();
				}

				// The source is read outside the lock; if another resolve starts between the lock
				// and this line, this call uses the newer source instead of its own.
				var cts = this.surfaceResolveCts;

				if (Track != null)
				{
					try
					{
						var resolved = await SurfaceResolver.ResolveAsync(Track.TrackPoints, cts.Token);
						if (!cts.IsCancellationRequested)
						{
							this.SurfacePoints = resolved ?? new List<SurfacePoint>();
						}
					}
					catch (OperationCanceledException oce)
					{
						// This return runs the finally first, so the source is still cleaned up.
						return;
					}
					catch (Exception e)
					{
						this.SurfacePoints = new List<SurfacePoint>();
						Trace.WriteLine($"{nameof(InspectorViewModel)}.ResolveSurfacesAsync failed: {e}", "Error");
					}
					finally
					{
						// cleanup in-flight CTS if it is still the current one
						lock (this.surfaceResolveLock)
						{
							if (ReferenceEquals(this.surfaceResolveCts, cts))
							{
								try
								{
									this.surfaceResolveCts.Dispose();
								}
								catch
								{
									/* ignore */
								}

								this.surfaceResolveCts = null;
							}
						}
					}
				}
				else if (Route != null)
				{
					try
					{
						var resolved = await SurfaceResolver.ResolveAsync(Route.CalculatedPoints, cts.Token);
						if (!cts.IsCancellationRequested)
						{
							this.SurfacePoints = resolved ?? new List<SurfacePoint>();
						}
					}
					catch (OperationCanceledException oce)
					{
						return;
					}
					catch (Exception e)
					{
						this.SurfacePoints = new List<SurfacePoint>();
						Trace.WriteLine($"{nameof(InspectorViewModel)}.ResolveSurfacesAsync failed: {e}", "Error");
					}
					finally
					{
						// cleanup in-flight CTS if it is still the current one
						lock (this.surfaceResolveLock)
						{
							if (ReferenceEquals(this.surfaceResolveCts, cts))
							{
								try
								{
									this.surfaceResolveCts.Dispose();
								}
								catch
								{
									/* ignore */
								}

								this.surfaceResolveCts = null;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine($"{nameof(InspectorViewModel)}.ResolveSurfacesAsync failed outer: {e}", "Error");
			}
		}
		#endregion

		#region UnDock Command

		private bool isUndocked;
		public bool IsUndocked
		{
			get => this.isUndocked;
			set => SetProperty(ref this.isUndocked, value);
		}

		private ICommand unDockCommand;
		public ICommand UnDockCommand => this.unDockCommand ?? (this.unDockCommand = new CommandHandler(() => ExecuteUnDockCommand(), () => true));

		private void ExecuteUnDockCommand()
		{
			try
			{
				// Hidden first so the docked pane stops loading; ToggleInspector then saves its
				// width for the later redock.
				this.IsVisible = false;
				this.IsUndocked = true;
				this.MainViewModel.IsInspectorViewActive = false;

				// We store the current width (0), so when toggling to docked later, the previous width is restored
				this.MainViewModel.ToggleInspector();
			}
			catch (Exception e)
			{
				Show(e.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

		#region Close Command
		private ICommand closeCommand;
		public ICommand CloseCommand => this.closeCommand ?? (this.closeCommand = new CommandHandler(async () => await ExecuteCloseCommand(), () => true));

		private async Task ExecuteCloseCommand()
		{
			// Clear map when hidden
			if (SurfaceTileViewer.Instance.IsRunning)
			{
				await SurfaceTileViewer.Instance.ClearAsync();
			}

			IsVisible = false;
			this.MainViewModel.IsInspectorViewActive = false;
		}
		#endregion
	}
}
