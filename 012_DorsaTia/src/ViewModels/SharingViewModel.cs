/*
 * Backs the map-sharing panel: it crops the stored main-window screenshot to the map area, then
 * copies it to the clipboard, saves it as JPEG, bundles it into an email draft, or embeds it in
 * DOCX/XLSX documents. Each command reads the current track, route, POIs and map bounds from the
 * parent main view model, so its result depends on what the main window shows at that moment.
 * Commands shared with other paths (route export, POI device transfer, routing overlay) are handed
 * to helpers, managers or the messenger. Several commands first run the free-edition check and
 * stop unless the upgrade prompt returns true.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BitmapEncoder = System.Windows.Media.Imaging.BitmapEncoder;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using ViewRect = System.Windows.Rect;
using DorsaTia.Commands;

namespace DorsaTia.ViewModels
{
	public class SharingViewModel : ViewModelBase
	{
		#region Private members

		/// <summary>
		/// Flags bound by the sharing view; each setter goes through SetProperty so bound controls
		/// are notified, and IsSendPOIsToDeviceEnabled also feeds the CanExecute of
		/// SendPOIsToDeviceCommand.
		/// </summary>
		private bool isOverlayEditingEnabled = false;
		private bool isTrackSelected = false;
		private bool isRouteSelected = false;
		private bool isDeviceConnected = false;
		private bool isSendPOIsToDeviceEnabled = false;
		/// <summary>
		/// Command backing fields stay null until their property is first read, then hold the one
		/// CommandHandler reused for every later binding.
		/// </summary>
		private ICommand closeWindowCommand = null;
		private ICommand copyToClipboardCommand = null;
		private ICommand saveAsJpgCommand = null;
		private ICommand sendViaEmailCommand = null;
		private ICommand exportTrackCommand = null;
		private ICommand exportAllTracksCommand = null;
		private ICommand exportRouteCommand = null;
		private ICommand exportPOIsCommand = null;
		private ICommand sendPOIsToDeviceCommand = null;
		private ICommand createRoutingOverlayCommand = null;
		private ICommand createDocXCommand = null;
		private ICommand createAiDocXCommand = null;
		private ICommand createXlsXCommand = null;
		/// <summary>
		/// Full-window capture set from outside; MapImage derives the cropped map picture from it
		/// on every read.
		/// </summary>
		private BitmapImage screenShot;

		#endregion //Private members

		#region Construction

		/// <summary>
		/// The parent supplies all shared state; its own Parent is used as the owner window for
		/// dialogs and export helpers.
		/// </summary>
		public SharingViewModel(MainViewModel parent)
		{
			this.Parent = parent;
		}

		#endregion //Construction

		#region Public properties

		public MainViewModel Parent { get; }

		public bool IsOverlayEditingEnabled
		{
			get { return this.isOverlayEditingEnabled; }
			set { SetProperty(ref this.isOverlayEditingEnabled, value); }
		}

		public bool IsTrackSelected
		{
			get { return this.isTrackSelected; }
			set { SetProperty(ref this.isTrackSelected, value); }
		}

		public bool IsRouteSelected
		{
			get { return this.isRouteSelected; }
			set { SetProperty(ref this.isRouteSelected, value); }
		}

		public bool IsDeviceConnected
		{
			get { return this.isDeviceConnected; }
			set { SetProperty(ref this.isDeviceConnected, value); }
		}

		public bool IsSendPOIsToDeviceEnabled
		{
			get { return this.isSendPOIsToDeviceEnabled; }
			set { SetProperty(ref this.isSendPOIsToDeviceEnabled, value); }
		}

		public ICommand CloseWindowCommand => this.closeWindowCommand ?? (this.closeWindowCommand = new CommandHandler(() => this.ExecuteCloseWindowCommand(), () => true));

		public ICommand CopyToClipboardCommand => this.copyToClipboardCommand ?? (this.copyToClipboardCommand = new CommandHandler(() => this.ExecuteCopyToClipboardCommand(), () => true));

		public ICommand SaveAsJpgCommand => this.saveAsJpgCommand ?? (this.saveAsJpgCommand = new CommandHandler(() => this.ExecuteSaveAsJpgCommand(), () => true));

		public ICommand SendViaEmailCommand => this.sendViaEmailCommand ?? (this.sendViaEmailCommand = new CommandHandler(() => this.ExecuteSendViaEmailCommand(), () => true));

		public ICommand ExportTrackCommand => this.exportTrackCommand ?? (this.exportTrackCommand = new CommandHandler(() => this.ExecuteExportTrackCommand(), () => true));

		public ICommand ExportAllTracksCommand => this.exportAllTracksCommand ?? (this.exportAllTracksCommand = new CommandHandler(() => this.ExecuteExportAllTracksCommand(), () => true));

		public ICommand ExportRouteCommand => this.exportRouteCommand ?? (this.exportRouteCommand = new CommandHandler(async () => await this.ExecuteExportRouteCommand(), () => true));

		/// <summary>
		/// Enabled only while the parent reports that POIs exist.
		/// </summary>
		public ICommand ExportPOIsCommand => this.exportPOIsCommand ?? (this.exportPOIsCommand = new CommandHandler(() => this.ExecuteExportPOIsCommand(), () => this.Parent.HasPOIs));

		/// <summary>
		/// CanExecute mirrors IsSendPOIsToDeviceEnabled, so whoever sets that flag controls this
		/// command.
		/// </summary>
		public ICommand SendPOIsToDeviceCommand => this.sendPOIsToDeviceCommand ?? (this.sendPOIsToDeviceCommand = new CommandHandler(() => this.ExecuteSendPOIsToDeviceCommand(), () => this.IsSendPOIsToDeviceEnabled));

		public ICommand CreateRoutingOverlayCommand => this.createRoutingOverlayCommand ?? (this.createRoutingOverlayCommand = new CommandHandler(() => this.ExecuteCreateRoutingOverlayCommand(), () => true));

		/// <summary>
		/// Enabled when either the current track or the current route has at least two points;
		/// ExecuteCreateDocXCommand then gives the track priority.
		/// </summary>
		public ICommand CreateDocXCommand => this.createDocXCommand ?? (this.createDocXCommand = new CommandHandler(async () => await this.ExecuteCreateDocXCommand(), () => ((this.Parent.CurrentTrack != null) && (this.Parent.CurrentTrack.TrackPoints.Count() > 1)) || ((this.Parent.CurrentRoute != null) && (this.Parent.CurrentRoute.RoutePoints.Count() > 1))));

		/// <summary>
		/// The AI document and the XLSX export are both route-only, so they need a current route
		/// with at least two route points.
		/// </summary>
		public ICommand CreateAiDocXCommand => this.createAiDocXCommand ?? (this.createAiDocXCommand = new CommandHandler(() => this.ExecuteCreateAiDocXCommand(), () => (this.Parent.CurrentRoute != null) && (this.Parent.CurrentRoute.RoutePoints.Count() > 1)));

		public ICommand CreateXlsXCommand => this.createXlsXCommand ?? (this.createXlsXCommand = new CommandHandler(() => this.ExecuteCreateXlsXCommand(), () => (this.Parent.CurrentRoute != null) && (this.Parent.CurrentRoute.RoutePoints.Count() > 1)));

		public BitmapImage ScreenShot
		{
			get { return this.screenShot; }
			set
			{
				// MapImage has no field of its own, so it is signalled here as well; otherwise
				// bindings would keep showing the old crop.
				this.SetProperty(ref this.screenShot, value);
				this.OnPropertyChanged("MapImage");
			}
		}

		/// <summary>
		/// Builds a new frozen CroppedBitmap on each read, or returns null when there is no
		/// screenshot or the crop throws (for example a rectangle larger than the bitmap).
		/// </summary>
		public BitmapSource MapImage
		{
			get
			{
				try
				{
					if (this.ScreenShot != null)
					{
						var mainMenu = MainViewModel.GetMainWindow().mainMenuGrid;
						// Example: a 200-wide menu gives menuWidth 205, leftShift 207 and
						// newWidthShift 209; on a 1920x1080 shot the crop starts at (207, 2) and
						// is 1711 by 1078, removing the menu on the left, 2 pixels on the right
						// and 2 on top.
						var menuWidth = mainMenu.Width + 5;
						var leftShift = (int)(menuWidth + 2);
						var newWidthShift = (int)(menuWidth + 4);

						var cb = new CroppedBitmap(this.ScreenShot, new Int32Rect(leftShift, 2, (int)ScreenShot.Width - newWidthShift, (int)ScreenShot.Height - 2));
						// Freezing makes the bitmap immutable, so it can be passed to encoders,
						// the clipboard and async document helpers without being tied to this
						// thread.
						cb.Freeze();
						return cb;
					}
				}
				catch (Exception)
				{
				}
				// A missing screenshot and a failed crop both end here, so callers must handle a
				// null image.
				return null;
			}
		}

		#endregion //Public properties

		#region Commands functions

		/// <summary>
		/// Only clears the parent's flag; hiding the panel is left to whatever reacts to
		/// IsSharingActive.
		/// </summary>
		private void ExecuteCloseWindowCommand()
		{
			this.Parent.IsSharingActive = false;
		}

		private void ExecuteCopyToClipboardCommand()
		{
			try
			{
				if (this.ScreenShot != null)
				{
					// Places the cropped map rather than the whole screenshot on the clipboard.
					Clipboard.SetData("Bitmap", this.MapImage);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteCopyToClipboardCommand failed: {ex}", "Error");
				MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Saves the cropped map as a JPEG through a save dialog that starts in the last-used
		/// folder. The dialog title, default filename and image title come from the current track,
		/// or else from the current route, and stay empty when neither exists.
		/// </summary>
		private void ExecuteSaveAsJpgCommand()
		{
			try
			{
				if (this.ScreenShot != null)
				{
					var currentTrack = this.Parent.CurrentTrack;
					string title = string.Empty;
					string filename = string.Empty;
					string name = string.Empty;
					if (currentTrack != null)
					{
						title = Resources.Text_ExportTrackAsJPG;
						filename = currentTrack.FilenameJPG;
						name = this.Parent.CurrentTrack.Name;
					}
					else if (this.Parent.CurrentRoute != null)
					{
						title = Resources.Text_ExportRouteToGpxFile;
						filename = this.Parent.CurrentRoute.FilenameJPG;
						name = this.Parent.CurrentRoute.Name;
					}
					var dlg = new Microsoft.Win32.SaveFileDialog
					{
						Title = title,
						Filter = Resources.Text_FilterJPGFilesJpgAllFiles,
						DefaultExt = "jpg",
						FileName = filename,
						CheckPathExists = true,
						InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastJpgFolder),
					};
					bool? result = CommonDialogHelper.ShowDialog(dlg);
					if (result == true)
					{
						// The folder is remembered only after the user confirms, so cancelling
						// leaves the stored folder unchanged.
						Settings.Default.LastJpgFolder = Path.GetDirectoryName(dlg.FileName);
						Settings.Default.Save();

						// The WPF encoder writes the frame at quality 90 with title, comment,
						// subject and camera tags set in the metadata.
						var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
						var metadata = new BitmapMetadata("jpg");
						metadata.Title = name;
						metadata.Comment = "Created with 'Dorsatia' by www.routebook.example";
						metadata.Subject = "Track visualized with 'Dorsatia' by www.routebook.example";
						metadata.CameraManufacturer = "www.routebook.example";
						metadata.CameraModel = "Dorsatia";
						var frame = BitmapFrame.Create(this.MapImage, null, metadata, null);
						encoder.Frames.Add(frame);

						using (var stream = new MemoryStream())
						{
							encoder.Save(stream);
							stream.Position = 0;
							// The encoded JPEG is reloaded through System.Drawing because the 300
							// DPI resolution is set on that Bitmap, which is then saved again as
							// JPEG to the chosen path.
							using (Bitmap bitmap = (Bitmap)System.Drawing.Image.FromStream(stream))
							{
								bitmap.SetResolution(300f, 300f);
								bitmap.Save(dlg.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteSaveAsJpgCommand failed: {ex}", "Error");
				MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Writes the cropped map as PNG and the current track as GPX into the temp folder,
		/// attaches both to an HTML mail and saves it as a .eml file. The file is then opened
		/// through its shell association, so the user finishes and sends the draft in their mail
		/// program.
		/// </summary>
		private void ExecuteSendViaEmailCommand()
		{
			try
			{
				var track = this.Parent.CurrentTrack;
				if (track == null)
				{
					MessageBoxEx.Show(Resources.Text_PleaseSelectATrack, Resources.Text_Info, MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}

				var pngFile = Path.Combine(PathHelper.GetTempFolder(), track.FilenamePNG);
				// The helper's return value replaces the path, so the attachment uses whatever
				// filename it actually wrote.
				pngFile = BitmapHelper.SaveBitmapSourceToFile(pngFile, MapImage);

				var gpxFile = Path.Combine(PathHelper.GetTempFolder(), track.FilenameGPX);
				gpxFile = GpxHelper.ExportTrack(track, gpxFile);
				// An empty path from the GPX export ends the command silently, with no message and
				// no mail.
				if (string.IsNullOrEmpty(gpxFile))
				{
					return;
				}
				var subject = "GPX-Track: " + track.Name;
				var body = "I would like to share this GPX track with you.<br/><br/>Please visit: <a href=\"https://www.routebook.example\">www.routebook.example<a/>";
				MailMessage mail = new MailMessage();
				mail.IsBodyHtml = true;
				mail.BodyEncoding = Encoding.UTF8;
				mail.Body = body;
				mail.SubjectEncoding = Encoding.UTF8;
				mail.Subject = subject;
				mail.Attachments.Add(new Attachment(gpxFile));
				mail.Attachments.Add(new Attachment(pngFile));
				mail.From = new MailAddress("your@email.com");

				// A fixed filename in the temp folder is used, so each send writes to the same
				// .eml path.
				var emailFile = Path.Combine(PathHelper.GetTempFolder(), "dorsatia.eml");
				Helpers.MailUtility.Save(mail, emailFile, true);
				if (File.Exists(emailFile))
				{
					// Process.Start on a data file opens it with the program registered for .eml.
					Process.Start(emailFile);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteSendViaEmailCommand failed: {ex}", "Error");
				MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The helper runs the whole export, including choosing the target, and reports success; a
		/// false result, such as a cancelled export, shows nothing.
		/// </summary>
		private async void ExecuteExportTrackCommand()
		{
			try
			{
				var track = this.Parent.CurrentTrack;
				if (track == null)
				{
					MessageBoxEx.Show(Resources.Text_PleaseSelectATrack, Resources.Text_Info, MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}

				var success = await GpxHelper.ExportTrackAsync(this.Parent.Parent, track);
				if (success)
				{
					MessageDialog.Show(this.Parent.Parent, Resources.Text_SelectedTrackExportedSuccessfully);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteExportTrackCommand failed: {ex}", "Error");
				MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Exports every loaded track after the edition check. The helper returns how many files it
		/// wrote; zero only produces a trace entry, with no message to the user.
		/// </summary>
		private async void ExecuteExportAllTracksCommand()
		{
			try
			{
				if (LicenseManager.Current.IsFreeEdition)
				{
					if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
					{
						return;
					}
				}

				if ((this.Parent.Tracks == null) || (this.Parent.Tracks.Count == 0))
				{
					MessageBoxEx.Show(Resources.Text_PleaseOpenAGpxFileFirst, Resources.Info_Average, MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}

				var c = await GpxHelper.ExportTracks(this.Parent.Parent, this.Parent.Tracks.ToList());
				if (c > 0)
				{
					MessageDialog.Show(this.Parent.Parent, $"{c} {Resources.Text_TracksExportedSuccessfully}");
				}
				else
				{
					Trace.WriteLine($"SharingViewModel.ExecuteExportAllTracksCommand: keine einzige Datei geschrieben.", "Error");
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteExportAllTracksCommand failed: {ex}", "Error");
				MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The single-route options dialog picks the export target, and ExportRouteManager runs the
		/// export with both main window and main view model as context.
		/// </summary>
		private async Task ExecuteExportRouteCommand()
		{
			try
			{
				if (LicenseManager.Current.IsFreeEdition)
				{
					if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
					{
						return;
					}
				}

				var route = this.Parent.CurrentRoute;
				if (route == null)
				{
					MessageBoxEx.Show(Resources.Text_PleaseSelectARoute, Resources.Text_Info, MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}

				var routingTarget = this.Parent.ShowExportSingleRouteOptionsDialog(route, null);
				await ExportRouteManager.Current.RunExportAsync(this.Parent.Parent, this.Parent, routingTarget, false);
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteExportRouteCommand failed: {ex}", "Error");
				MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Opens the POI list editor without blocking, preloaded with the POIs that MainViewModel
		/// reports as visible; the export itself happens in that editor.
		/// </summary>
		private void ExecuteExportPOIsCommand()
		{
			try
			{
				if (LicenseManager.Current.IsFreeEdition)
				{
					if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
					{
						return;
					}
				}

				var viewModel = new POIListEditorViewModel(this.Parent, MainViewModel.GetVisiblePOIs());
				var view = new POIListEditorView { Owner = this.Parent.Parent, DataContext = viewModel };
				view.Show();
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteExportPOIsCommand failed: {ex}", "Error");
				MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Derives a device type from the SupportedDevice setting and broadcasts a
		/// StartExportPOIsToDeviceMessage; the transfer is done by whichever recipient is
		/// registered for that message.
		/// </summary>
		private void ExecuteSendPOIsToDeviceCommand()
		{
			try
			{
				if (LicenseManager.Current.IsFreeEdition)
				{
					if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
					{
						return;
					}
				}

				var garminDevice = POITargetDeviceType.Undefined;
				// Matching uses case-sensitive substring checks, and several spellings of the same
				// model name with different diacritics are accepted. The first branch wins, and
				// any setting that matches neither branch is sent as Undefined.
				if ((Settings.Default.SupportedDevice.Contains("BMW Motorrad")) ||
					(Settings.Default.SupportedDevice.Contains("Garmin")) ||
					(Settings.Default.SupportedDevice.Contains("zumo")) ||
					(Settings.Default.SupportedDevice.Contains("zümo")) ||
					(Settings.Default.SupportedDevice.Contains("zūmo")))
				{
					garminDevice = POITargetDeviceType.Garmin;
				}
				else if (Settings.Default.SupportedDevice.Contains("TomTom"))
				{
					garminDevice = POITargetDeviceType.TomTom;
				}

				Messenger.Default.Send(new StartExportPOIsToDeviceMessage(garminDevice));
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteSendPOIsToDeviceCommand failed: {ex}", "Error");
				MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void ExecuteCreateRoutingOverlayCommand()
		{
			try
			{
				// Builds the overlay from all routes, not just the current one; a false result
				// shows no message.
				var success = GpxHelper.CreateRoutingOverlay(this.Parent.Parent, this.Parent.Routes.ToList());
				if (success)
				{
					MessageBoxEx.Show(Resources.Message_RoutingOverlayCreateSuccess, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteCreateRoutingOverlayCommand failed: {ex}", "Error");
				MessageBoxEx.Show($"Creating the routing overlay failed: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Creates a DOCX from the cropped map plus the POIs on the visible map. The track branch
		/// returns early, so when both a track and a route are valid, only the track document is
		/// made.
		/// </summary>
		private async Task ExecuteCreateDocXCommand()
		{
			try
			{
				if (this.Parent.IsCurrentTrackValid)
				{
					// Keeps only POIs whose location rectangle intersects the map's current
					// bounding rectangle, so the document lists what the screenshot area shows.
					var pois = this.Parent.POIs.Where(p => p.Location.GetLocationRect().Intersects(this.Parent.Map.BoundingRectangle)).ToList();
					var docx2 = await DocXHelper.CreateDocXFromCurrentTrackViewModelAsync(this.Parent.CurrentTrack, this.MapImage, pois);
					Trace.WriteLine($"SharingViewModel.ExecuteCreateDocXCommand success: Filename: {docx2}", "Info");
					return;
				}
				if (this.Parent.IsCurrentRouteValid)
				{
					var pois = this.Parent.POIs.Where(p => p.Location.GetLocationRect().Intersects(this.Parent.Map.BoundingRectangle)).ToList();
					// Adds POIs referenced by route points even if they lie outside the visible
					// map; the track branch skips this step.
					this.ReadReferencedPOIs(pois);
					var docx = await DocXHelper.CreateDocXFromRouteViewModel(this.Parent.CurrentRoute, this.MapImage, pois);
					Trace.WriteLine($"SharingViewModel.ExecuteCreateDocXCommand success: Filename: {docx}", "Info");
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteCreateDocXCommand failed: {ex}", "Error");
				MessageBoxEx.Show($"Creating the docx failed: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// After the edition check, the user picks AI description options in a modal dialog;
		/// cancelling or closing it stops the command before any POI lookup or document creation.
		/// </summary>
		private async void ExecuteCreateAiDocXCommand()
		{
			try
			{
				if (LicenseManager.Current.IsFreeEdition)
				{
					if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
					{
						return;
					}
				}

				if (this.Parent.IsCurrentRouteValid)
				{
					var optionsViewModel = new AIDescriptionOptionsViewModel(this.Parent.CurrentRoute);
					var optionsView = new AIDescriptionOptionsView { Owner = this.Parent.Parent, DataContext = optionsViewModel };
					var result = optionsView.ShowDialog();
					if (result != true)
					{
						return;
					}
					var pois = this.Parent.POIs.Where(p => p.Location.GetLocationRect().Intersects(this.Parent.Map.BoundingRectangle)).ToList();
					this.ReadReferencedPOIs(pois);
					// The options view model is passed on as-is, so the choices made in the dialog
					// drive the generated document.
					var docx = await DocXHelper.CreateAiDocXFromRouteViewModelAsync(this.Parent.CurrentRoute, this.MapImage, pois, optionsViewModel);
					Trace.WriteLine($"SharingViewModel.ExecuteCreateAiDocXCommand success: Filename: {docx}", "Info");
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.ExecuteCreateAiDocXCommand failed: {ex}", "Error");
				MessageBoxEx.Show($"Creating the docx failed: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Appends to the given list, in place, every POI that a current-route point references by
		/// GUID and that is found in the database. GUIDs already in the list are skipped, so a POI
		/// shown on the map and also referenced by a route point is listed once. CurrentRoute must
		/// be non-null.
		/// </summary>
		private void ReadReferencedPOIs(List<PoiViewModel> pois)
		{
			if (pois == null)
			{
				pois = new List<PoiViewModel>();
			}
			foreach (var point in this.Parent.CurrentRoute.RoutePoints)
			{
				// try to find referenced POI
				if (point.HasPOIGuid)
				{
					// Route points without a matching database row add nothing.
					var poiRow = MainViewModel.Current.DB.POIs.FirstOrDefault(p => p.GUID == point.POIGuid);
					if (poiRow != null)
					{
						var poi = new PoiViewModel(poiRow);
						var alreadyExists = pois.Any(p => p.GUID == poi.GUID);
						if (!alreadyExists)
						{
							pois.Add(poi);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds an XLSX from the current route, the cropped map and the visible plus
		/// route-referenced POIs. It checks no route itself and relies on the command's CanExecute
		/// requiring a route with at least two points.
		/// </summary>
		private async void ExecuteCreateXlsXCommand()
		{
			try
			{
				if (LicenseManager.Current.IsFreeEdition)
				{
					if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
					{
						return;
					}
				}

				var pois = this.Parent.POIs.Where(p => p.Location.GetLocationRect().Intersects(this.Parent.Map.BoundingRectangle)).ToList();
				this.ReadReferencedPOIs(pois);
				var xlsx = await XlsXHelper.CreateXlsXFromRouteViewModel(this.Parent.CurrentRoute, this.MapImage, pois);
				Trace.WriteLine($"SharingViewModel.CreateXlsXFromRouteViewModel success: Filename: {xlsx}", "Info");
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"SharingViewModel.CreateXlsXFromRouteViewModel failed: {ex}", "Error");
				MessageBoxEx.Show($"Creating the xlsx failed: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion //Commands functions
	}
}
