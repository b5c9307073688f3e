/*
 * Imports dropped or chosen files (GPX tracks and routes, Bimmer route XML, vCard and .msg
 * contacts, POI files) into the main view model, and keeps the map in step with track and route
 * selection. GPX import clears TransientWayPointList, reads the files on the UI dispatcher in two
 * passes split by creator, clears source paths, saves the list of additional tracks, and only then
 * offers to handle the waypoints left in TransientWayPointList. The selection handlers reset
 * shared flags such as IsSharingActive before redrawing. Track drawing is queued: each
 * DisplayTrackOnMap call restarts a 200 ms DispatcherTimer, and its tick draws only the newest
 * queued request.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
	public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
	{
		#region Methods

		/// <summary>
		/// Reads GPX files in two passes, chosen by the creator string GpxHelper.GetCreators
		/// reports per file. The progress window advances after each step, and the finally block
		/// always closes it and saves the additional-track list, even after an error or a
		/// cancellation.
		/// </summary>
		private async Task ReadAdditionalGpxFilesCoreAsync(string[] filenames, GpxDataTypeEnum gpxDataTypeEnum)
		{
			// import them in another thread, plz otherwise UI will stop during import
			TransientWayPointList.Clear();

			#region preconditions

			// Returning here also skips HandleImportOfEmbeddPOIs, so no waypoint dialog appears
			// for an empty call.
			if (filenames == null || filenames.Length == 0)
			{
				return;
			}

			#endregion

			// StartNew returns a Task<Task>; the first await yields the inner import task and the
			// second waits for it, so step 3 below starts only once the import has finished,
			// failed or been cancelled.
			await await Task.Factory.StartNew(() =>
			{
				// The import body runs through the dispatcher because it touches Tracks, Routes
				// and the progress window, which belong to the UI thread. Invoke is given an async
				// lambda and its Task is returned, so the outer await
				// waits for the whole import.
				return Parent.Dispatcher.Invoke<Task>(async () =>
				{
					try
					{
						IsSharingActive = false;

						// open progress info
						ProgressInfoManager.Current.Open(Parent, 0, 5, 1, Resources.Progress_GPXImportActive, true, "ReadAdditionalGpxFilesCoreAsync");

						// Keys are file names and values are creator strings, as the filters below
						// use them. A creator starting with either BMW constant sends the file to
						// step 1, and any other creator sends it to step 2, so each file is read
						// exactly once.
						var creators = GpxHelper.GetCreators(filenames);

						ProgressInfoManager.Current.IncrementProgress("ReadAdditionalGpxFilesCoreAsync");

						// step 1: import BMW tracks
						await GpxHelper.ReadGpxFilesSplittedAsync(creators.Where(c => c.Value.StartsWith(BMW_Navigator) || c.Value.StartsWith(BMW_Connected)).Select(c => c.Key).ToArray(), Tracks, Routes, gpxDataTypeEnum, true, true, true);

						ProgressInfoManager.Current.IncrementProgress("ReadAdditionalGpxFilesCoreAsync");

						// Cancellation is only checked between steps and never stops a step that
						// is already running. The return still runs the finally block.
						if (ProgressInfoManager.Current.IsCancellationRequested)
						{
							return;
						}

						// step 2: import the remaining gpx files
						await GpxHelper.ReadGpxFilesAsync(creators.Where(c => !c.Value.StartsWith(BMW_Navigator) && !c.Value.StartsWith(BMW_Connected)).Select(c => c.Key).ToArray(), Tracks, Routes, gpxDataTypeEnum, DB);

						ProgressInfoManager.Current.IncrementProgress("ReadAdditionalGpxFilesCoreAsync");

						if (ProgressInfoManager.Current.IsCancellationRequested)
						{
							return;
						}

						// Only tracks and routes that are neither header-only nor cached lose
						// their GpxSourceFilePath.
						CleanupGpxSourceFilePath(Tracks, Routes);

						ProgressInfoManager.Current.IncrementProgress("ReadAdditionalGpxFilesCoreAsync");
					}
					catch (Exception ex)
					{
						// Failures are only traced, and the embedded-POI step after the await
						// still runs.
						Trace.WriteLine(string.Format("ReadAdditionalGpxFilesCoreAsync failed: {0}", ex));
					}
					finally
					{
						// close progress info
						ProgressInfoManager.Current.Close(false, "ReadAdditionalGpxFilesCoreAsync");

						Trace.WriteLine("Additional gpx file processed");

						// persist list of additional files, as DB is globally shutting down
						PersistListOfAdditionalTracks();
					}
				});
			});

			// step 3: import POIs, if embedded POIs are present
			HandleImportOfEmbeddPOIs(filenames);
		}

		/// <summary>
		/// Acts only when the waypoint setting is AskUser and the import left waypoints behind; the
		/// user's choice then decides whether they are ignored, read again as POIs, or turned into
		/// new tracks or routes.
		/// </summary>
		internal void HandleImportOfEmbeddPOIs(string[] filenames)
		{
			try
			{
				#region preconditions

				if (Settings.Default.WayPointImportOption != (int)WayPointImportOptionEnum.AskUser || !TransientWayPointList.Any())
				{
					return;
				}

				#endregion

				// ask user what to do with embedded POIs

				var dialog = new WayPointHandlingDialog();
				dialog.Owner = Parent;

				// ShowDialog returns bool?, so a dialog closed without a result (null) is treated
				// like Cancel.
				if (!dialog.ShowDialog().GetValueOrDefault())
				{
					return;
				}

				switch (dialog.WayPointImportOption)
				{
					case WayPointImportOptionEnum.Ignore:
						break;
					case WayPointImportOptionEnum.TreatAsPOIs:
						// This option reads the original files again instead of using the
						// collected waypoints.
						POIHelper.ImportPOIsFromFiles(this, filenames);
						break;
					case WayPointImportOptionEnum.TreatAsTracks:
						CreateTracksFromWayPoints(TransientWayPointList);
						break;
					case WayPointImportOptionEnum.TreatAsRoutes:
						CreateRoutesFromWayPoints(TransientWayPointList);
						break;
					default:
						// The exception is caught by the handler below and only traced.
						throw new NotSupportedException();
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("MainViewModel.HandleImportOfEmbeddPOIs failed: {0}", ex));
			}
		}

		/// <summary>
		/// Each file has its own try, so one unreadable file does not stop the rest. The outer
		/// catch handles a null array, which makes the foreach throw.
		/// </summary>
		private void ImportRouteBMWBimmer(string[] filenames)
		{
			try
			{
				foreach (var filename in filenames)
				{
					try
					{
						var routes = BimmerHelper.ImportRoutesBMWBimmerXmlCore(filename);

						// A null or empty result adds nothing.
						if (routes != null && routes.Any())
						{
							Routes.AddRange(routes);
						}
					}
					catch (Exception ex)
					{
						Trace.WriteLine(String.Format("BMWBimmer route cannot be imported: {0}", ex));
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(String.Format("MainViewModel.ImportBMWBimmerRoute failed: {0}", ex));
			}
		}

		/// <summary>
		/// Clears GpxSourceFilePath on full, non-cached tracks and routes; header-only and cached
		/// items keep theirs.
		/// </summary>
		private void CleanupGpxSourceFilePath(ObservableCollection<TrackViewModel> tracks, ObservableCollection<RouteViewModel> routes)
		{
			if (tracks.Any())
			{
				// clean up GpxSourceFilePath
				tracks.Where(t => !t.IsHeaderOnly && !t.IsCachedTrack).ToList().ForEach(t => t.GpxSourceFilePath = null);
			}

			if (routes.Any())
			{
				// clean up GpxSourceFilePath
				routes.Where(r => !r.IsHeaderOnly && !r.IsCachedRoute).ToList().ForEach(r => r.GpxSourceFilePath = null);
			}
		}

		/// <summary>
		/// Builds one track per distinct Item1 key, with the points in list order. Each track is
		/// named "Track " plus today's date in dd.MM.yyyy format.
		/// </summary>
		private void CreateTracksFromWayPoints(List<Tuple<string, GpxWayPoint>> wayPoints)
		{
			// unselect all tracks
			TrackViewModel.ClearSelection(Tracks);

			foreach (var group in wayPoints.GroupBy(t => t.Item1))
			{
				TrackViewModel viewModel = new TrackViewModel();
				viewModel.Name = "Track " + DateTime.Today.ToString("dd.MM.yyyy");

				foreach (var item in group)
				{
					viewModel.Segment.TrackPoints.Add(GpxTrackPoint.FromWayPoint(item.Item2));
				}

				// Computed again for each group after the previous Add, so new tracks count
				// upward: with existing ids 0 and 3, two groups get 4 and 5. An empty list starts
				// at 0, and the colour follows the id.
				viewModel.SortingId = Tracks.Any() ? Tracks.Select(t => t.SortingId).Max() + 1 : 0;
				viewModel.Color = ColorHelper.GetColor(viewModel.SortingId);

				Tracks.Add(viewModel);
			}
		}

		/// <summary>
		/// Groups waypoints into temporary tracks in the same way as CreateTracksFromWayPoints, but
		/// never adds them to Tracks. Each one is converted by RoutingHelper.ConvertTrackToRoute,
		/// and a null result is skipped silently.
		/// </summary>
		private void CreateRoutesFromWayPoints(List<Tuple<string, GpxWayPoint>> wayPoints)
		{
			// unselect all routes
			RouteViewModel.ClearSelection(Routes);

			List<TrackViewModel> tracks = new List<TrackViewModel>();

			foreach (var group in wayPoints.GroupBy(t => t.Item1))
			{
				TrackViewModel viewModel = new TrackViewModel();
				viewModel.Name = "Track " + DateTime.Today.ToString("dd.MM.yyyy");

				foreach (var item in group)
				{
					viewModel.Segment.TrackPoints.Add(GpxTrackPoint.FromWayPoint(item.Item2));
				}

				tracks.Add(viewModel);
			}

			foreach (var track in tracks)
			{
				RouteViewModel routeViewModel = RoutingHelper.ConvertTrackToRoute(track, 0, 29);

				if (routeViewModel != null)
				{
					routeViewModel.Name = "Route " + DateTime.Today.ToString("dd.MM.yyyy");

					// Same max-plus-one numbering as for tracks, read again after each Add.
					routeViewModel.SortingId = Routes.Any() ? Routes.Select(r => r.SortingId).Max() + 1 : 0;
					routeViewModel.Color = ColorHelper.GetColor(routeViewModel.SortingId);

					Routes.Add(routeViewModel);
				}
			}
		}

		/// <summary>
		/// As an async void method, callers cannot await it, so every error must be caught here.
		/// The progress total counts all given names, while the loop reads only names ending in
		/// .vcf, in any letter case.
		/// </summary>
		private async void ImportVCardsAsync(string[] filenames)
		{
			#region preconditions

			if (filenames == null || !filenames.Any())
			{
				return;
			}

			#endregion

			try
			{
				#region ok to proceed

				// display import options dialog
				if (!ContactImportDialog.ShowDialog(this).GetValueOrDefault())
				{
					return;
				}

				var count = filenames.Count();

				// open progress info
				ProgressInfoManager.Current.Open(Parent, 0, count, 0, string.Format("{0}... 0/{1}", Resources.Progress_ReadingContacts, count), default(int?), "ImportVCardsAsync");

				int index = 1;

				foreach (var filename in filenames.Where(f => f.ToLowerInvariant().EndsWith(".vcf")).ToList())
				{
					ProgressInfoManager.Current.ReportProgress(string.Format("{0}... {1}/{2}", Resources.Progress_ReadingContacts, index, count), index, count, "ImportVCardsAsync");

					index++;

					// Checked after the progress report and the index increment, so a cancel stops
					// before the next file is read.
					if (ProgressInfoManager.Current.IsCancellationRequested)
					{
						break;
					}

					await ContactsHelper.ReadVCardAsync(filename, this, true);
				}

				// POIs are made visible even when the loop ended by cancellation.
				IsPOIsVisible = true;

				#endregion
			}
			catch (Exception ex)
			{
				Trace.WriteLine(String.Format("MainViewModel.ImportVCardsAsync failed: {0}", ex), "Error");
			}
			finally
			{
				// close progress info
				ProgressInfoManager.Current.Close(false, "ImportVCardsAsync");
			}
		}

		/// <summary>
		/// Same flow as ImportVCardsAsync, but only names ending in .msg are read, through
		/// ContactsHelper.ReadMsgFileAsync.
		/// </summary>
		private async void ImportMsgFilesAsync(string[] filenames)
		{
			#region preconditions

			if (filenames == null || !filenames.Any())
			{
				return;
			}

			#endregion

			try
			{
				#region ok to proceed

				// display import options dialog
				if (!ContactImportDialog.ShowDialog(this).GetValueOrDefault())
				{
					return;
				}

				var count = filenames.Count();

				// open progress info
				ProgressInfoManager.Current.Open(Parent, 0, count, 0, string.Format("{0}... 0/{1}", Resources.Progress_ReadingContacts, count), default(int?), "ImportMsgFilesAsync");

				int index = 1;

				foreach (var filename in filenames.Where(f => f.ToLowerInvariant().EndsWith(".msg")).ToList())
				{
					ProgressInfoManager.Current.ReportProgress(string.Format("{0}... {1}/{2}", Resources.Progress_ReadingContacts, index, count), index, count, "ImportMsgFilesAsync");

					index++;

					if (ProgressInfoManager.Current.IsCancellationRequested)
					{
						break;
					}

					await ContactsHelper.ReadMsgFileAsync(filename, this, true);
				}

				IsPOIsVisible = true;

				#endregion
			}
			catch (Exception ex)
			{
				Trace.WriteLine(String.Format("MainViewModel.ImportVCardsAsync failed: {0}", ex), "Error");
			}
			finally
			{
				// close progress info
				ProgressInfoManager.Current.Close(false, "ImportMsgFilesAsync");
			}
		}

		/// <summary>
		/// The import work runs inside the modal POIImportView through its POIImportViewModel, so
		/// this returns only after the dialog closes.
		/// </summary>
		private void ImportPOIFiles(string[] filenames, POIImportFileTypeEnum fileType)
		{
			try
			{
				#region preconditions

				if (filenames == null || filenames.Length == 0)
				{
					return;
				}

				#endregion

				// declare POI import dialog
				POIImportView dlg = new POIImportView();
				dlg.Owner = Parent;
				dlg.DataContext = new POIImportViewModel(this, filenames, fileType);

				// show the dialog to the user
				dlg.ShowDialog();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(String.Format("MainViewModel.ImportPOIFiles failed: {0}", ex), "Error");
			}
		}

		/// <summary>
		/// Single-file form of ImportPOIFiles; a name that is empty or points to no existing file
		/// opens nothing.
		/// </summary>
		private void ImportPOIFile(string filename, POIImportFileTypeEnum fileType)
		{
			try
			{
				#region preconditions

				if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
				{
					return;
				}

				#endregion

				// declare POI import dialog
				POIImportView dlg = new POIImportView();
				dlg.Owner = Parent;
				dlg.DataContext = new POIImportViewModel(this, new string[] { filename }, fileType);

				// show the dialog to the user
				dlg.ShowDialog();
			}
			catch (Exception ex)
			{
				Trace.WriteLine(String.Format("MainViewModel.ImportPOIFile failed: {0}", ex), "Error");
			}
		}

		/// <summary>
		/// Stores the source paths of additional tracks as one string sorted by path, each path
		/// followed by "|": paths a and b give "a|b|".
		/// </summary>
		private void PersistListOfAdditionalTracks()
		{
			// Reset first so the loop rebuilds the value instead of appending to the old one.
			Settings.Default.AdditionalGpxFiles = string.Empty;

			foreach (var trackViewModel in Tracks.Where(t => t.IsAdditionalTrack).OrderBy(t => t.GpxSourceFilePath).Distinct())
			{
				Settings.Default.AdditionalGpxFiles += trackViewModel.GpxSourceFilePath + "|";
			}

			// persist settings
			Settings.Default.Save();
		}

		/// <summary>
		/// Ignored during initialization. When nothing is selected, the map is reinitialized if no
		/// route is current either. Otherwise the multi-track info is refreshed and the track is
		/// queued for drawing.
		/// </summary>
		private void OnSelectedTrackChanged(CurrentTrackViewModel currentTrack)
		{
			#region preconditions

			if (IsInitializing)
			{
				return;
			}

			#endregion
			
			// remove existing street view pushpins, as they are stale now
			ClearStreetViewPushPins();

			OnPropertyChanged("HasSelectedTrackOrRoute");
			IsSharingActive = false;

			// Cleared every time and filled again only when more than one track is selected.
			SelectedTracks.Clear();

			if (currentTrack == null)
			{
				if (CurrentRoute == null)
				{
					// initialize the map when no track is selected
					InitMap(false).FireAndForgetSafe(ex =>
					{
						Trace.WriteLine(string.Format("InitMap failed: {0}", ex), "Error");
					});
				}

				Messenger.Default.Send(new DisplaySingleTrackOrRouteOnMapMessage());

				RegionalOffersManager.Current.ClearOffer();
			}
			else
			{
				// force update of headers for multi select case
				IsMultiTrackInfoVisible = Tracks.Count(t => t.IsSelected) > 1;

				if (IsMultiTrackInfoVisible)
				{
					foreach (var track in Tracks.Where(t => t.IsSelected))
					{
						SelectedTracks.Add(track);
					}
				}

				// A non-null current track with no track flagged as selected means the selection
				// is gone, so CurrentTrack is cleared.
				if (!Tracks.Any(t => t.IsSelected))
				{
					// nothing selected any more
					CurrentTrack = null;
				}
				else
				{
					// Always try to set the map center, e.g. if the current location is out of map boundries
					DisplayTrackOnMap(currentTrack);
				}
			}
		}

		/// <summary>
		/// Ignored during initialization. Any selected route turns quick routing off, clears the
		/// track selection and resets the sharing, speed and elevation modes before the route is
		/// shown.
		/// </summary>
		private void OnSelectedRouteChanged(RouteViewModel currentRoute)
		{
			#region preconditions

			if (IsInitializing)
			{
				return;
			}

			#endregion

			if (Routes.Any(r => r.IsSelected))
			{
				// disable quick routing in case a route has been selected
				IsQuickRoutingActive = false;
			}
			
			// reset current track
			ResetCurrentTrack();

			OnPropertyChanged("HasSelectedTrackOrRoute");
			IsSharingActive = false;
			IsSpeedMappingActive = false;
			IsElevationMappingActive = false;

			// Set even when null, so the editor never keeps a route that was deselected.
			RouteEditor.Route = currentRoute;

			if (currentRoute == null)
			{
				IsRouteEditorVisible = false;

				// initialize the map when no track is selected
				InitMap(false).FireAndForgetSafe(ex =>
				{
					Trace.WriteLine(string.Format("InitMap failed: {0}", ex), "Error");
				});

				Messenger.Default.Send(new DisplaySingleTrackOrRouteOnMapMessage());

				RegionalOffersManager.Current.ClearOffer();
			}
			else
			{
				bool setMapCenter = true;

				// A route with a single located point keeps the viewport when that point already
				// lies inside the map's current bounds; every other route recenters.
				if (CurrentRoute.RoutePoints.Count == 1 && CurrentRoute.RoutePoints.First().HasLocation)
				{
					if (Map.BoundingRectangle.Intersects(LocationExtensions.GetLocationRect(CurrentRoute.RoutePoints.First().GetLocation())))
					{
						// don't adjust the view port if the route point is wihin the map's current bounding rectangle
						setMapCenter = false;
					}
				}

				// Always try to set the map center, e.g. if the current location is out of map boundries
				DisplayRouteOnMap(currentRoute, setMapCenter);
			}
		}

		/// <summary>
		/// Clears CurrentTrack and the IsSelected flag of every selected track.
		/// </summary>
		private void ResetCurrentTrack()
		{
			// unset CurrentTrack
			CurrentTrack = null;

			// unselect all tracks, as the selection is resetted
			foreach (var trackViewModel in tracks.Where(t => t.IsSelected))
			{
				trackViewModel.IsSelected = false;
			}
		}

		#region MapViewport

		/// <summary>
		/// Redraws for the first state that applies, in this order: a valid track, a valid route,
		/// routing overlays, nothing. The track and route branches keep the viewport. The last two
		/// clear pushpins and polylines and then redraw POIs and the range marker; overlays are
		/// drawn only while active.
		/// </summary>
		public void RefreshMap()
		{
			if (IsCurrentTrackValid)
			{
				// no recenter of map here, as the current context doesn't change
				DisplayTrackOnMap(CurrentTrack, setMapCenter: false);
			}
			else if (IsCurrentRouteValid)
			{
				DisplayRouteOnMap(CurrentRoute, setMapCenter: false);
			}
			else if (RoutingOverlaysViewModel.HasRoutingOverlays)
			{
				Map.ClearChildren<Pushpin>();
				Map.ClearChildren<MapPolyline>();

				if (RoutingOverlaysViewModel.IsRoutingOverlayActive)
				{
					DisplayRoutingOverlaysOnMap(RoutingOverlaysViewModel.RoutingOverlays.ToList());
				}

				// POIs are shown independant of the other map modes
				DisplayPOIsOnMap();

				// refresh range marker
				DisplayRangeMarker();
			}
			else
			{
				Map.ClearChildren<Pushpin>();
				Map.ClearChildren<MapPolyline>();

				// POIs are shown independant of the other map modes
				DisplayPOIsOnMap();

				// refresh range marker
				DisplayRangeMarker();
			}
		}

		/// <summary>
		/// Raises a change for MapModesViewModel so that its bindings read it again.
		/// </summary>
		public void RefreshMapModes()
		{
			OnPropertyChanged("MapModesViewModel");
		}

		/// <summary>
		/// Created on first access, with the Tick handler attached once, so repeated reads share
		/// one timer.
		/// </summary>
		private DispatcherTimer RefreshTrackTimer
		{
			get
			{
				if (refreshTrackTimer == null)
				{
					refreshTrackTimer = new DispatcherTimer();
					refreshTrackTimer.Interval = TimeSpan.FromMilliseconds(200);
					refreshTrackTimer.Tick += RefreshTrackTimer_Tick;
				}

				return refreshTrackTimer;
			}
		}

		/// <summary>
		/// Stopping first makes the timer fire once per burst. Only the newest queued request is
		/// drawn and older ones are dropped: three calls within 200 ms draw only the third.
		/// </summary>
		private void RefreshTrackTimer_Tick(object sender, EventArgs e)
		{
			RefreshTrackTimer.Stop();

			var refreshTrackQueueItem = RefreshTrackQueue.LastOrDefault();

			if (refreshTrackQueueItem != null)
			{
				RefreshTrackQueue.Clear();

				DisplayTrackOnMapCore(refreshTrackQueueItem.Track, refreshTrackQueueItem.SetMapCenter, refreshTrackQueueItem.ForceSetMapCenter);
			}
		}

		/// <summary>
		/// Closes the route mouse-action popup and queues the request. Stop followed by Start
		/// restarts the 200 ms interval, so drawing waits until calls stop arriving.
		/// </summary>
		internal void DisplayTrackOnMap(CurrentTrackViewModel currentTrack, bool setMapCenter = true, bool forceSetMapCenter = false)
		{
			RouteMouseActions.IsOpen = false;

			RefreshTrackQueue.Add(new RefreshTrackQueueItem(currentTrack, setMapCenter, forceSetMapCenter));
			RefreshTrackTimer.Stop();
			RefreshTrackTimer.Start();
		}
		#endregion MapViewport

		#endregion
	}
}
