/*
 * Exports all of the main view model's data into one synchronization folder. It reuses the folder
 * stored in settings or lets the user pick one, and asks for confirmation before touching existing
 * contents. It then writes database items, GPX tracks, GPX routes and one POI file into Database,
 * Tracks, Routes and POIs subfolders. A progress dialog advances in five steps under one string
 * key. Failed track and route writes are counted and reported once at the end. Two commands,
 * enabled under the same conditions, open the folder in Explorer and start the import.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using SharpKml.Dom;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using DorsaTia.AzureMaps.Api;
using DorsaTia.Commands;
using DorsaTia.Controls;
using DorsaTia.Converters;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.HttpServer;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.VideoPlayer;
using DorsaTia.MapRendering;
using DorsaTia.GoogleMaps.Api;
using DorsaTia.Contracts;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Passing true for showFolderPicker always shows the folder dialog. With false, the dialog
        /// appears only when the stored directory is empty or no longer exists.
        /// </summary>
        private async Task ExportAllCoreAsync(bool showFolderPicker)
        {
            try
            {
                // ggf Ordner abrufen
                var currentDirectory = Properties.Settings.Default.SynchronizeAllDirectory;
                // For example, a stored path whose folder was deleted still opens the dialog even
                // when showFolderPicker is false.
                if (showFolderPicker || string.IsNullOrEmpty(currentDirectory) || !Directory.Exists(currentDirectory))
                {
                    CommonOpenFileDialog selectDirectory = new()
                    {
                        Title = Properties.Resources.Title_SelectTheExportDirectory,
                        IsFolderPicker = true,
                        InitialDirectory = PathHelper.GetDirectoryOrDefault(currentDirectory),
                    };

                    // If the dialog is cancelled, the stored setting is left unchanged. An empty
                    // setting then ends the run at the check below and switches automatic
                    // synchronization off.
                    if (CommonDialogHelper.ShowDialog(selectDirectory) == CommonFileDialogResult.Ok)
                    {
                        // Ausgewaehltes Verzeichnis nicht vorhanden? -> fertig
                        if (!Directory.Exists(selectDirectory.FileName))
                        {
                            return;
                        }
                        // The chosen folder is stored, so later runs with showFolderPicker false
                        // reuse it without asking.
                        Properties.Settings.Default.SynchronizeAllDirectory = selectDirectory.FileName;
                    }
                }

                // nichts ausgewaehlt? -> fertig
                if (String.IsNullOrEmpty(Properties.Settings.Default.SynchronizeAllDirectory))
                {
                    Properties.Settings.Default.IsSynchronizeAllEnabled = false;   // kein Verzeichnis -> Funktion "automatiche Synchronisation" deaktivieren
                    return;
                }

                // bestehende Eintraege im Zielverzeichnis entfernen
                if (Directory.GetFileSystemEntries(Properties.Settings.Default.SynchronizeAllDirectory, "*.*", SearchOption.AllDirectories).Any()
                        && CustomControls.MessageBoxEx.Show(Parent, 
                                               Properties.Resources.Warning_ExportAllFilesWillBeDeleted + System.Environment.NewLine + Properties.Settings.Default.SynchronizeAllDirectory,
                                               new object[] { Properties.Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Hand }) != MessageBoxResult.Yes)
                {
                    // Any existing file or subfolder, searched recursively, triggers the warning.
                    // Any answer other than Yes aborts before anything is written, while an empty
                    // folder skips the question entirely.
                    return;
                }

                // Verzeichnisse aufräumen
                PathHelper.EnsureDirectoryExists(Properties.Settings.Default.SynchronizeAllDirectory);
                // The boolean returned by the Empty extension alone decides whether the cleanup
                // warning is shown. Answering anything but Yes stops the export here.
                if (new DirectoryInfo(Properties.Settings.Default.SynchronizeAllDirectory).Empty())
                {
                    if (CustomControls.MessageBoxEx.Show(Parent,
                                           Properties.Resources.Warning_CleanupExportDirectoryFailed,
                                           new object[] { Properties.Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Question }) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // alle DB-Einträge + Zielunterverzeichnisse erzeugen
                var exportDir = PathHelper.EnsureDirectoryExists(Path.Combine(Properties.Settings.Default.SynchronizeAllDirectory, "Database"));
                // Each subfolder is created below the sync root if it is missing. The path
                // returned by EnsureDirectoryExists is the one used as the export target.
                var tracksExportDir = PathHelper.EnsureDirectoryExists(Path.Combine(Properties.Settings.Default.SynchronizeAllDirectory, "Tracks"));
                var routesExportDir = PathHelper.EnsureDirectoryExists(Path.Combine(Properties.Settings.Default.SynchronizeAllDirectory, "Routes"));
                var poisExportDir = PathHelper.EnsureDirectoryExists(Path.Combine(Properties.Settings.Default.SynchronizeAllDirectory, "POIs"));

                // Five IncrementProgress calls follow, one after each stage, and all of them use
                // the same "ExportAllCoreAsync" key as the Close call in the finally block.
                ProgressInfoManager.Current.Open(Parent, 0, 5, 1, Properties.Resources.Progress_ExportAllActive, null, "ExportAllCoreAsync");

                // DB exportieren
                DatabaseViewModel.ExportAllDatabaseItemsCore(exportDir);

                ProgressInfoManager.Current.IncrementProgress("ExportAllCoreAsync");

                // Tracks and routes share this failure count and first-failure name. For example,
                // failed tracks A and B plus failed route C give a count of 3 and the name "A".
                int nichtGeschrieben = 0; string ersterFehlschlag = null;

                // Tracks
                foreach (var track in Tracks)
                {
                    var filename = FileHelper.GetUniqueFilename(Path.Combine(tracksExportDir, track.FilenameGPX));
                    // A false result counts as a failure, but the loop carries on with the
                    // remaining tracks instead of stopping.
                    if (!GpxHelper.ExportTrackCore(track, filename))
                    {
                        nichtGeschrieben++;
                        if (ersterFehlschlag == null)
                        {
                            ersterFehlschlag = track.Name;
                        }
                    }
                }

                ProgressInfoManager.Current.IncrementProgress("ExportAllCoreAsync");

                // Routes
                foreach (var route in Routes)
                {
                    var filename = FileHelper.GetUniqueFilename(Path.Combine(routesExportDir, route.FilenameGPX));
                    // A null or empty result from the route export counts as a failure. Routes are
                    // written with all points, and both boolean options are false.
                    if (String.IsNullOrEmpty(await GpxHelper.ExportRouteCoreAsync(route, filename, false, false, ExportRouteFormatEnum.AllPoints)))
                    {
                        nichtGeschrieben++;
                        if (ersterFehlschlag == null)
                        {
                            ersterFehlschlag = route.Name;
                        }
                        continue;
                    }
                }

                ProgressInfoManager.Current.IncrementProgress("ExportAllCoreAsync");

                // POIs
                if (POIs.Any())
                {
                    // All POIs go into the single file POIs.gpx. The empty check means no file is
                    // created when there are no POIs. A failure here is not added to the track and
                    // route count.
                    await GpxHelper.ExportPOIsToGPXFileAsync(Parent, POIs.ToList(), Path.Combine(poisExportDir, "POIs.gpx"), POITargetDeviceType.Undefined, false);
                }

                ProgressInfoManager.Current.IncrementProgress("ExportAllCoreAsync");

                // Garage, AvoidZones und POIIcons speichern
                if (Properties.Settings.Default.IsSyncAdditionalDataEnabled)
                {
                    // The additional data is exported only while the matching setting is on. None
                    // of these calls is passed the sync directory.
                    RoutingOptionsViewModel.GarageViewModel.ExportAll();
                    RoutingOptionsViewModel.RoutingProfilesViewModel.ExportAll();
                    POIIconManager.Current.ExportAll();
                    RoutingOverlaysViewModel.ExportAll();
                    ExportRouteOptionsViewModel.ExportAll();
                }

                ProgressInfoManager.Current.IncrementProgress("ExportAllCoreAsync");

                // Ergebnis melden
                if (nichtGeschrieben > 0)
                {
                    // The trace message names ExecuteExportAllCommand rather than this method,
                    // which matters when searching the logs.
                    Trace.WriteLine($"MainViewModel.ExecuteExportAllCommand: {nichtGeschrieben} Eintrag/Eintraege wurden NICHT geschrieben, zuerst '{ersterFehlschlag}'.", "Error");
                    // On failure, the error notification is shown and the first failing name is
                    // passed on for reporting. The return then skips the success notification.
                    ShowInteractionNotification(Properties.Resources.MenuItem_ExportAll, Properties.Resources.Text_ExportFailed, Properties.Resources.Text_WithErrors);

                    // dem Benutzer anbieten auf Programmfehler zu reagieren
                    ReportFailedHydration(ersterFehlschlag);

                    return;
                }

                ShowInteractionNotification(Properties.Resources.MenuItem_ExportAll, Properties.Resources.Text_Success, Properties.Resources.Text_NoErrors);
            }
            catch (Exception ex)
            {
                // Any exception from folder access, dialogs or the export steps ends the run here.
                // Counts gathered up to that point are not reported.
                ShowInteractionNotification(Properties.Resources.MenuItem_ExportAll, Properties.Resources.Text_ExportFailed, Properties.Resources.Text_WithErrors);
                Trace.WriteLine($"MainViewModel.ExecuteExportAllCommand failed: {ex}", "Error");
            }
            finally
            {
                // This runs on every exit path, including the early returns that happen before the
                // progress dialog is opened.
                ProgressInfoManager.Current.Close(false, "ExportAllCoreAsync");
            }
        }

        #region OpenExportAllDirectoryCommand

        /// <summary>
        /// Holt den Befehl, um den Synchronisationsordner ueber den Windows-Explorer zu oeffnen.
        /// </summary>
        public ICommand OpenExportAllDirectoryCommand
        {
            get
            {
                // The command is created on first access and then reused. It can execute only
                // while synchronization is enabled and no sharing, settings view, video rendering,
                // track animation or analysis is active.
                return this.openExportAllDirectoryCommand
                       ?? (this.openExportAllDirectoryCommand = new CommandHandler(() => this.ExecuteOpenExportAllDirectoryCommand(), () => SettingsViewModel.IsSynchronizeAllEnabled && !IsSharingActive && !SettingsViewModel.IsSettingsViewActive && !IsRenderVideoActive && !IsAnimateTrackActive && !AnalysisViewModel.IsAnalysisActive));
            }
        }

        /// <summary>
        /// Implementierung des OpenExportAllDirectory-Befehls
        /// </summary>
        private void ExecuteOpenExportAllDirectoryCommand()
        {
            // ggf. bei Bedarf das letze Verzeichnis nochmals öffnen lassen
            if (!String.IsNullOrEmpty(Properties.Settings.Default.SynchronizeAllDirectory))
            {
                // The stored path is passed straight to Process.Start. An empty setting skips the
                // call.
                Process.Start(Properties.Settings.Default.SynchronizeAllDirectory);
            }
        }

        #endregion

        #region ImportAllCommand

        /// <summary>
        /// Holt den Befehl, um alle Daten aus dem Synchronisationsordner zu importieren.
        /// </summary>
        public ICommand ImportAllCommand
        {
            get
            {
                // This uses the same lazy creation and the same enabling conditions as the
                // open-folder command.
                return this.importAllCommand
                       ?? (this.importAllCommand = new CommandHandler(() => this.ExecuteImportAllCommand(), () => SettingsViewModel.IsSynchronizeAllEnabled && !IsSharingActive && !SettingsViewModel.IsSettingsViewActive && !IsRenderVideoActive && !IsAnimateTrackActive && !AnalysisViewModel.IsAnalysisActive));
            }
        }

        /// <summary>
        /// Implementierung des ImportAll-Befehls
        /// </summary>
        private void ExecuteImportAllCommand()
        {
            // The import task is started without being awaited, so the command returns before the
            // import finishes.
            ExecuteImportAllCoreAsync();
        }

        #endregion
    }
}
