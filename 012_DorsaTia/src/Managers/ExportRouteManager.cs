/*
 * Keeps one shared list of route-export settings profiles for the UI. It loads them from a JSON
 * file when opened, shows them through a sorted and optionally filtered collection view, and on
 * close writes them back only if their serialized text changed. The collection view is created
 * lazily the first time SettingsList is read, and Open reads SettingsList before it uses the view.
 * A built-in standard profile fills the list when no settings file exists. The class also seeds
 * the user folder from an examples folder, restores factory settings, and dispatches an older
 * export path by target and format.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
	/// <summary>
	/// Single shared instance reached through Current; the constructor is private.
	/// </summary>
	public class ExportRouteManager : ViewModelBase
	{
		/// <summary>
		/// Guards Open and Close so loading and saving each run once per open/close cycle.
		/// </summary>
		private bool isOpen;

		private bool? isExportToDeviceEnabled;

		/// <summary>
		/// Default view over settingsList; it stays null until the SettingsList getter first runs.
		/// </summary>
		private ICollectionView settingsCollectionView;

		private ObservableCollection<ExportRouteSettings> settingsList;

		private ExportRouteSettings currentSettings;

		/// <summary>
		/// Created on first access of Current and reused afterwards.
		/// </summary>
		private static ExportRouteManager current;

		/// <summary>
		/// Built once in the constructor and added to the list only when no settings file exists.
		/// </summary>
		internal ExportRouteSettings StandardSetting { get; }

		public bool IsOpen
		{
			get { return isOpen; }
			set { SetProperty(ref isOpen, value); }
		}

		public bool? IsExportToDeviceEnabled
		{
			get { return isExportToDeviceEnabled; }
			set { SetProperty(ref isExportToDeviceEnabled, value); }
		}

		public bool IsExportRouteSettingsFilterEnabled
		{
			get { return Settings.Default.IsExportRouteSettingsFilterEnabled; }
			// The value lives in Settings.Default and is not saved here (Close saves). Refresh
			// re-runs the view filter and re-checks the selection.
			set
			{
				if (Settings.Default.IsExportRouteSettingsFilterEnabled != value)
				{
					Settings.Default.IsExportRouteSettingsFilterEnabled = value;

					OnPropertyChanged();
					Refresh();
				}
			}
		}

		/// <summary>
		/// Returns a new list each call, holding the items in the order and subset the view
		/// presents: filtered, and sorted ascending by SortingKey.
		/// </summary>
		internal List<ExportRouteSettings> SettingsCollectionView => settingsCollectionView.OfType<ExportRouteSettings>().ToList();

		public ObservableCollection<ExportRouteSettings> SettingsList
		{
			get
			{
				if (settingsList == null)
				{
					settingsList = new ObservableCollection<ExportRouteSettings>();

					settingsCollectionView = CollectionViewSource.GetDefaultView(settingsList);
					settingsCollectionView.SortDescriptions.Add(new SortDescription(nameof(ExportRouteSettings.SortingKey), ListSortDirection.Ascending));

					// The filter reads the property on every evaluation. With the filter on,
					// profiles whose IsEnabled is false are hidden; with it off, all profiles
					// show.
					settingsCollectionView.Filter = (s) => !IsExportRouteSettingsFilterEnabled || (s as ExportRouteSettings).IsEnabled;
				}

				return settingsList;
			}
		}

		public ExportRouteSettings CurrentSettings
		{
			get { return currentSettings; }
			set { SetProperty(ref currentSettings, value); }
		}

		public static ExportRouteManager Current
		{
			get
			{
				if (current == null)
				{
					current = new ExportRouteManager();
				}

				return current;
			}
		}

		/// <summary>
		/// False when no profile is selected or the selected profile's prefix is null or empty.
		/// </summary>
		public bool HasExportFilenamePrefix => CurrentSettings != null && !string.IsNullOrEmpty(CurrentSettings.ExportFilenamePrefix);

		/// <summary>
		/// Example: with prefix "TD_", "C:\out\route.gpx" becomes "C:\out\TD_route.gpx". Calling it
		/// again returns that path unchanged because the file name already starts with the prefix.
		/// Cached files and the no-prefix case return the input as is.
		/// </summary>
		public string GetPathnameWithPrefix(string pathname)
		{
			if (HasExportFilenamePrefix)
			{
				// note: do nothing with cached files
				if (!CachedFileHelper.IsCachedFile(pathname))
				{
					var filename = Path.GetFileName(pathname);
					var path = Path.GetDirectoryName(pathname);

					// do not apply for names already converted
					if (!filename.StartsWith(CurrentSettings.ExportFilenamePrefix))
					{
						return Path.Combine(path, CurrentSettings.ExportFilenamePrefix + filename);
					}
				}
			}

			return pathname;
		}

		private ExportRouteManager()
		{
			// The provider is chosen by casting this integer to ExportRouteProviderTypeEnum.
			var defaultProvider = 1;
			var standardExportImages = new List<string>() { "TD-01.jpg", "TD-02.jpg", "TD-03.jpg" };

			// The fixed GUID keeps the standard profile identifiable across runs. Culture is taken
			// from the UI culture current when the singleton is constructed.
			StandardSetting = new ExportRouteSettings((ExportRouteProviderTypeEnum)defaultProvider, standardExportImages)
			{
				GUID = "00000000-0000-0006-0000-000000000000",
				Culture = UiCulture.CurrentCulture.ISOCode,
				DisplayName = Resources.Text_StandardRouteExport,
				ExportFilenamePrefix = string.Empty,
				ExportRouteUSBDeviceDesription = null,
				ExportRouteFormat = ExportRouteFormatEnum.AllPoints,
				IsAppendPOINameToRoutePointsEnabled = true,
				IsEmbedTrackIntoRouteEnabled = false,
				IsExportToMemoryCardEnabled = false,
				IsEmbedPOIsIntoRouteEnabled = false,
				IsExportShapingPointsEnabled = false,
				IsRefineIgnoreHighwaysEnabled = false,
				RoutingPointsMaximum = Settings.Default.RoutingPointsMaximum,
				ExportRouteTarget = ExportRouteTargetEnum.FileSystem,

				Description = Resources.Hint_StandardRouteExport
			};
		}

		/// <summary>
		/// Only forwards to the base class. CallerMemberName fills in the caller's name, so a
		/// setter calling OnPropertyChanged() raises the event for itself.
		/// </summary>
		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
		}

		/// <summary>
		/// Copies the examples folder's top-level files, and the files one folder level below, into
		/// the user folder. Deeper nesting is not copied. A destination file that already exists is
		/// skipped even though File.Copy is told to overwrite. Errors are logged and not thrown.
		/// </summary>
		public static void TryCopyDefaultSettings()
		{
			try
			{
				var folderPath = PathHelper.GetExportRouteSettingsExamplesFolder();
				if (Directory.Exists(folderPath))
				{
					var files = Directory.GetFiles(folderPath);
					if (files != null && files.Any())
					{
						// copy root files
						foreach (var file in files)
						{
							if (File.Exists(file))
							{
								var filename = Path.GetFileName(file);
								var destination = Path.Combine(PathHelper.GetExportRouteSettingsUserFolder(), filename);
								if (!File.Exists(destination))
								{
									File.Copy(file, destination, true);
								}
							}
						}

						// create sub folders
						var subFolders = Directory.EnumerateDirectories(PathHelper.GetExportRouteSettingsExamplesFolder()).ToList();
						foreach (var subFolder in subFolders)
						{
							// The folder name is the last segment after splitting on backslashes.
							var foldername = subFolder.Split('\\').Last();
							var destination = Path.Combine(PathHelper.GetExportRouteSettingsUserFolder(), foldername);
							if (!Directory.Exists(destination))
							{
								Directory.CreateDirectory(destination);
							}

							// now copy the sub folder files
							var parentFiles = Directory.EnumerateFiles(subFolder).ToList();
							foreach (var parentFile in parentFiles)
							{
								var filename = Path.GetFileName(parentFile);
								var destFile = Path.Combine(destination, filename);
								if (!File.Exists(destFile))
								{
									File.Copy(parentFile, destFile, true);
								}
							}
						}
					}
				}
				else
				{
					Trace.WriteLine($"ExportRouteSettings factory defaults not found: '{PathHelper.GetExportRouteSettingsExamplesFolder()}'", "Error");
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"ExportRouteSettingsManager.{nameof(TryCopyDefaultSettings)} failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Does nothing while already open, so a list that is open and possibly edited is not
		/// reloaded over.
		/// </summary>
		public void Open()
		{
			try
			{
				if (!IsOpen)
				{
					// may be open, if left open previously when switching language
					IsOpen = true;

					// Clearing stops a reopen from duplicating entries. Reading SettingsList here
					// also creates the collection view that the loop below queries.
					SettingsList.Clear();

					// load
					var filename = PathHelper.GetRouteExportSettingsFilename();
					if (!File.Exists(filename))
					{
						if (!SettingsList.Any(s => s.GUID == StandardSetting.GUID))
						{
							// Standard route export
							StandardSetting.SetProvider();
							SettingsList.Add(StandardSetting);
						}
					}
					else
					{
						var contents = File.ReadAllText(filename);
						if (contents != null)
						{
							var result = JsonConvert.DeserializeObject<List<ExportRouteSettings>>(contents);
							if (result != null)
							{
								foreach (var settings in result)
								{
									// reset - avoid crash
									if (settings.GUID == Guid.Empty.ToString() ||
										settingsCollectionView.OfType<ExportRouteSettings>().Any(s => s.GUID == settings.GUID))
									{
										settings.GUID = Guid.NewGuid().ToString();
									}

									// Each loaded profile gets its provider set and is validated
									// before it enters the list, so IsValid reflects the loaded
									// data.
									settings.SetProvider();
									settings.Validate();

									SettingsList.Add(settings);
								}
							}
						}
					}

					// Re-applies sort and filter after the bulk adds.
					settingsCollectionView?.Refresh();

					// last selection?
					var lastSettingGuid = Settings.Default.LastSelectedExportRouteFavorite;
					if (!string.IsNullOrEmpty(lastSettingGuid))
					{
						CurrentSettings = SettingsList.FirstOrDefault(s => s.GUID == lastSettingGuid);
					}
					else
					{
						// init to first enabled item
						CurrentSettings = SettingsList.FirstOrDefault(s => s.IsEnabled);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(ExportRouteManager)}.{nameof(Open)} failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Saves the selected GUID and the application settings, clears IsOpen, then persists the
		/// profiles. Failures are logged and not thrown.
		/// </summary>
		public void Close()
		{
			try
			{
				if (IsOpen)
				{
					Settings.Default.LastSelectedExportRouteFavorite = CurrentSettings?.GUID;
					Settings.Default.Save();

					IsOpen = false;

					SaveSettings();
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(ExportRouteManager)}.{nameof(Close)} failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Disables every profile and clears the selection. With the filter on, the view then shows
		/// no items.
		/// </summary>
		public void ResetSelection()
		{
			SettingsList.ToList().ForEach(s => s.IsEnabled = false);

			CurrentSettings = null;
		}

		/// <summary>
		/// Serializes the list only to test it; true when serialization succeeds and yields
		/// non-empty text. Nothing is written.
		/// </summary>
		public bool CanSerialzeSettings
		{
			get
			{
				string contents = null;
				return JsonConvertHelper.TrySerializeObject(SettingsList, Formatting.Indented, out contents) &&
					   !string.IsNullOrEmpty(contents);
			}
		}

		/// <summary>
		/// An empty list writes nothing and leaves any existing file in place. Invalid profiles
		/// trigger a notification and are re-validated. The file is written only if all profiles
		/// are valid after that step.
		/// </summary>
		public void SaveSettings()
		{
			try
			{
				string compare = null;
				var filename = PathHelper.GetRouteExportSettingsFilename();
				if (File.Exists(filename))
				{
					compare = File.ReadAllText(filename);
				}

				// contents
				if (SettingsList.Any())
				{
					if (SettingsList.Any(s => !s.IsValid))
					{
						MainViewModel.Current.ShowInteractionNotification(Resources.Text_ExportSettings, Resources.Error_SomeSettingsAreInvalid, Resources.Hint_CheckExportSettings);

						// validate
						foreach (var setting in SettingsList.Where(s => !s.IsValid))
						{
							setting.Validate();
						}
					}

					if (!SettingsList.Any(s => !s.IsValid))
					{
						string contents = null;

						if (JsonConvertHelper.TrySerializeObject(SettingsList, Formatting.Indented, out contents) && !string.IsNullOrEmpty(contents))
						{
							// is there any difference?
							if (contents != compare)
							{
								if (File.Exists(filename))
								{
									// backup
									var backup = filename + ".backup";
									if (File.Exists(backup))
									{
										File.Delete(backup);
									}

									File.Move(filename, backup);
								}

								// write updated
								File.WriteAllText(filename, contents);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(ExportRouteManager)}.{nameof(SaveSettings)} failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Builds a new profile with a fresh GUID and an Undefined format. It is not added to
		/// SettingsList, so the caller decides whether to add it.
		/// </summary>
		public ExportRouteSettings CreateSettings(string settingsName, string culture, ExportRouteProviderTypeEnum providerType)
		{
			var settings = new ExportRouteSettings(providerType)
			{
				GUID = Guid.NewGuid().ToString(),
				DisplayName = settingsName,
				Culture = culture,
				ExportFilenamePrefix = string.Empty,
				ExportRouteUSBDeviceDesription = null,
				ExportRouteFormat = ExportRouteFormatEnum.Undefined,
				IsAppendPOINameToRoutePointsEnabled = true,
				IsEmbedTrackIntoRouteEnabled = false,
				IsExportToMemoryCardEnabled = false,
				IsEmbedPOIsIntoRouteEnabled = false,
				IsExportShapingPointsEnabled = false,
				IsRefineIgnoreHighwaysEnabled = false,
				RoutingPointsMaximum = Settings.Default.RoutingPointsMaximum
			};

			return settings;
		}

		/// <summary>
		/// Keeps the selection if it is still visible after refiltering. Otherwise it selects the
		/// first visible item, which is null when the view is empty.
		/// </summary>
		public void Refresh()
		{
			try
			{
				settingsCollectionView?.Refresh();

				// bring selection into view
				if (CurrentSettings != settingsCollectionView.CurrentItem)
				{
					if (settingsCollectionView.Contains(CurrentSettings))
					{
						settingsCollectionView.MoveCurrentTo(CurrentSettings);
					}
					else
					{
						CurrentSettings = settingsCollectionView.OfType<ExportRouteSettings>().FirstOrDefault();
						settingsCollectionView.MoveCurrentTo(CurrentSettings);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(ExportRouteManager)}.{nameof(Refresh)} failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Dispatches by target. Device and the file-system branches choose all routes or only
		/// selected/current ones from isExportAllRequested. The file-system format comes from
		/// Settings.Default.ExportRouteFormat, not from CurrentSettings.
		/// </summary>
		[Obsolete]
		public async Task RunExportAsync(Window owner, MainViewModel mainViewModel, ExportRouteTargetEnum exportBehavior, bool isExportAllRequested)
		{
			try
			{
				if (exportBehavior == ExportRouteTargetEnum.Undefined)
				{
					return;
				}

				// send to device
				if (exportBehavior == ExportRouteTargetEnum.Device)
				{
					if (isExportAllRequested)
					{
						GpxHelper.ExportRoutesToDevice(owner, mainViewModel.Routes.ToList());
					}
					else
					{
						GpxHelper.ExportRoutesToDevice(owner, mainViewModel.Routes.Where(r => r.IsSelected).ToList());
					}

					return;
				}

				// export to file system
				if (exportBehavior == ExportRouteTargetEnum.FileSystem)
				{
					// Each format branch returns after exporting; a format matching none of them
					// falls through to the generic file-system export below.
					if (Settings.Default.ExportRouteFormat == (int)ExportRouteFormatEnum.ITN)
					{
						// garmin itn
						if (isExportAllRequested)
						{
							await GpxHelper.ExportRoutesITNAsync(owner, mainViewModel.Routes.ToList(), Settings.Default.IsAppendPOINameToRoutePointsEnabled);
						}
						else
						{
							await GpxHelper.ExportRouteITNAsync(owner, mainViewModel.CurrentRoute, Settings.Default.IsAppendPOINameToRoutePointsEnabled);
						}

						return;
					}

					// BMW Bimmer.XML
					if (Settings.Default.ExportRouteFormat == (int)ExportRouteFormatEnum.BMWBimmerXML)
					{
						if (isExportAllRequested)
						{
							await GpxHelper.ExportRoutesBMWBimmerXmlAsync(owner, mainViewModel.Routes.ToList());
						}
						else
						{
							await GpxHelper.ExportRouteBMWBimmerXmlAsync(owner, mainViewModel.CurrentRoute);
						}

						return;
					}

					// JSON format - single file with all routes
					if (Settings.Default.ExportRouteFormat == (int)ExportRouteFormatEnum.JSON)
					{
						// JSON export always receives every route, together with the flag that
						// says whether all of them were requested.
						await GpxHelper.ExportRoutesToJsonAsync(owner, mainViewModel.Routes.ToList(), isExportAllRequested);
						return;
					}

					// all other formats
					if (isExportAllRequested)
					{
						await GpxHelper.ExportRoutesToFileSystemAsync(owner, mainViewModel.Routes.ToList(), true);
					}
					else
					{
						await GpxHelper.ExportRouteAsync(mainViewModel.CurrentRoute, owner);
					}

					return;
				}

				// BaseCamp collection file
				if (exportBehavior == ExportRouteTargetEnum.BaseCamp)
				{
					GpxHelper.ExportRoutesToBaseCamp(owner, mainViewModel.Routes.ToList());
					return;
				}

				// Instant Sharing
				if (exportBehavior == ExportRouteTargetEnum.InstantSharing)
				{
					await GpxHelper.ExportRoutesViaInstantSharing(owner, mainViewModel.Routes.ToList());
					return;
				}

				// invalid provider case
				if (MessageBoxEx.Show(owner, Resources.Error_ExportParametersNotValid, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.Yes)
				{
					HelpManager.DisplayHelpTopic("export-parameter");
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(ExportRouteManager)}.RunExport failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// The order matters: Close saves the open list, the user folder is deleted, defaults are
		/// copied in, Open reloads, and the first profile is selected.
		/// </summary>
		internal static void RestoreFactorySettings()
		{
			try
			{
				// close
				Current.Close();

				// remove user settings
				if (Directory.Exists(PathHelper.GetExportRouteSettingsUserFolder()))
				{
					try
					{
						// Deletion failures are ignored. The copy then skips any files that
						// survived, because it never replaces existing files.
						Directory.Delete(PathHelper.GetExportRouteSettingsUserFolder(), true);
					}
					catch
					{
						// eat irrelevant IO exceptions
					}
				}

				// copy defaults
				TryCopyDefaultSettings();

				// reopen
				Current.Open();

				// reselect first item
				Current.CurrentSettings = Current.SettingsList.FirstOrDefault();
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(ExportRouteManager)}.{nameof(RestoreFactorySettings)} failed: {ex}", "Error");
			}
		}

		/// <summary>
		/// Returns true when any profile is invalid, and false while closed.
		/// </summary>
		internal bool CheckSettings()
		{
			if (IsOpen)
			{
				return SettingsList.Any(s => !s.IsValid);
			}

			return false;
		}

		/// <summary>
		/// True when any profile's culture equals the current UI culture; false while closed.
		/// </summary>
		internal bool CheckCurrentLanguage()
		{
			if (IsOpen)
			{
				return SettingsList.Any(s => s.Culture == UiCulture.CurrentCulture.ISOCode);
			}

			return false;
		}

		/// <summary>
		/// True when any profile's culture differs from the current UI culture; false while closed.
		/// </summary>
		internal bool CheckOtherLanguage()
		{
			if (IsOpen)
			{
				return SettingsList.Any(s => s.Culture != UiCulture.CurrentCulture.ISOCode);
			}

			return false;
		}

		/// <summary>
		/// Removes every profile whose culture differs from the current UI culture. Nothing is
		/// removed while closed, because CheckOtherLanguage then returns false.
		/// </summary>
		internal void DeleteOtherLanguages()
		{
			try
			{
				if (CheckOtherLanguage())
				{
					if (CheckOtherLanguage())
					{
						var currentCulture = UiCulture.CurrentCulture.ISOCode;
						// The matches are copied to a list first so that removing them does not
						// modify the collection being enumerated.
						var remove = SettingsList.Where(s => s.Culture != currentCulture).ToList();
						if (remove.Any())
						{
							foreach (var item in remove)
							{
								SettingsList.Remove(item);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"{nameof(ExportRouteManager)}.{nameof(DeleteOtherLanguages)} failed: {ex}", "Error");
			}
		}
	}
}
