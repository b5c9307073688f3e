/*
 * Builds the region list for the offline-maps window and serves the map's per-region queries.
 * Reload merges the display-map catalog, the routing catalog and the region folders found on disk
 * into one list of item view models. While doing so it keeps entries whose downloads are still
 * busy, so their progress survives the rebuild. The outdated counts and ids and the active region
 * id are cached and marked stale by RaiseOutdatedStateChanged and InvalidateActiveRegionId, then
 * recomputed on the next read. The remote catalog load is shared through remoteCatalogTask with a
 * retry delay, and most actions end with Reload and RefreshMap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.MapTileSystem;
using DorsaTia.Models;
using DorsaTia.Offline;
using DorsaTia.Properties;
using DorsaTia.Valhalla;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Every list entry is constructed with a reference to this instance (see Reload), so the
    /// public per-region queries further down are reachable from the items.
    /// </summary>
    public class OfflineMapsViewModel : ViewModelBase, IOfflineMapsHost
    {
        /// <summary>
        /// Every use of this field is null-conditional, so without a main view model the map
        /// refresh and the quick offline toggle update quietly do nothing.
        /// </summary>
        private readonly MainViewModel mainViewModel;
        /// <summary>
        /// Both catalogs are created on the same maps folder, and ApplyMapsFolderChange moves their
        /// Root together, so they always point at one folder.
        /// </summary>
        private readonly DisplayMapCatalog displayCatalog;
        private readonly ValhallaTileCatalog routingCatalog;

        /// <summary>
        /// The command fields are filled on first access through ??=, so each property hands out
        /// the same instance from then on.
        /// </summary>
        private ICommand openFolderCommand;
        private ICommand changeFolderCommand;
        private ICommand resetFolderCommand;

        /// <summary>
        /// Maps creates this collection lazily, and Reload clears and refills that same instance
        /// instead of replacing it, so bindings to Maps stay attached.
        /// </summary>
        private ObservableCollection<OfflineMapItemViewModel> maps;

        /// <summary>
        /// Merker dafuer, dass die veralteten Karten bereits gezaehlt wurden.
        /// </summary>
        private bool areOutdatedCountsKnown;

        /// <summary>
        /// Zwischengespeicherter Wert von <see cref="OutdatedMapCount"/>.
        /// </summary>
        private int outdatedCountCache;
        /// <summary>
        /// Number of installed list entries, filled in the same pass as outdatedCountCache and used
        /// as the second argument of the outdated summary text.
        /// </summary>
        private int installedCountCache;
        /// <summary>
        /// Starts as null; ApplyFilter treats null like an empty filter, so at first every entry is
        /// visible.
        /// </summary>
        private string filterText;

        /// <summary>
        /// Laufende Downloads nach Id. Ein Reload der Liste behaelt die Eintraege laufender Downloads,
        /// damit ihr Fortschritt nicht verloren geht.
        /// </summary>
        private readonly Dictionary<string, OfflineMapItemViewModel> runningDownloads = new Dictionary<string, OfflineMapItemViewModel>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Lazily created like the other commands; its handler starts a fire-and-forget catalog
        /// refresh.
        /// </summary>
        private ICommand refreshCatalogCommand;

        /// <summary>
        /// Die Ids der veralteten Karten, gefuellt bei <see cref="EnsureOutdatedCounts"/>.
        /// Sie wird zusammen mit dem Zaehler erneuert.
        /// </summary>
        private readonly HashSet<string> outdatedIdsCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Backing field of IsUpdatingAllMaps; the series download checks it at entry so a second
        /// series cannot start while one is marked as running.
        /// </summary>
        private bool isUpdatingAllMaps;

        /// <summary>
        /// Wird gesetzt, sobald die Stapelaktualisierung abgebrochen werden soll - geprueft wird nur zwischen
        /// zwei Regionen.
        /// </summary>
        private bool updateAllCancelRequested;
        /// <summary>
        /// The entry the series download is currently awaiting; the cancel command uses it to stop
        /// that download. It is reset to null after each region and in the final cleanup.
        /// </summary>
        private OfflineMapItemViewModel updateAllCurrent;
        /// <summary>
        /// Starts empty so HasUpdateAllStatus is false until a series download writes progress.
        /// </summary>
        private string updateAllStatusText = string.Empty;
        /// <summary>
        /// Backing fields of the series-download, cancel and delete-all commands, all created
        /// lazily on first access.
        /// </summary>
        private ICommand updateAllMapsCommand;
        private ICommand redownloadAllMapsCommand;
        private ICommand cancelUpdateAllMapsCommand;
        private ICommand deleteAllCommand;

        /// <summary>
        /// Zwischengespeicherte aktive Region. Reload, Aktivieren und Deaktivieren setzen den Wert zurueck.
        /// </summary>
        private bool isActiveRegionIdKnown;
        /// <summary>
        /// A null value is ambiguous on its own: it can mean "not loaded yet" or "no region
        /// active", which is why isActiveRegionIdKnown is kept beside it.
        /// </summary>
        private string activeRegionIdCache;

        /// <summary>
        /// Set to true only after both catalog refreshes finished without an exception; no line
        /// here sets it back to false. It decides what IsRegionOfferable answers and which message
        /// the series download shows when it finds nothing to update.
        /// </summary>
        private bool isRemoteCatalogLoaded;
        /// <summary>
        /// The most recently started catalog load; concurrent callers receive this task instead of
        /// starting a second load.
        /// </summary>
        private Task remoteCatalogTask;
        /// <summary>
        /// Only compared once remoteCatalogTask exists; the first call never reaches the delay
        /// check, because the task is still null then.
        /// </summary>
        private DateTime lastRemoteCatalogAttemptUtc = DateTime.MinValue;

        /// <summary>
        /// Wie lange nach einem Versuch gewartet wird, bevor ohne Zwang ein neuer beginnt.
        /// </summary>
        private static readonly TimeSpan RemoteCatalogRetryDelay = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Created lazily by Extras with four fixed entries.
        /// </summary>
        private ObservableCollection<OfflineExtraItemViewModel> extras;

        /// <summary>
        /// The folder is read once and passed to both catalogs. The replace callback is registered
        /// before the first Reload, so the catalogs are ready when the list is built.
        /// </summary>
        public OfflineMapsViewModel(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;

            string mapsFolder = PathHelper.GetOfflineMapsFolder();
            // Sent by both catalogs with their network requests; built from the fixed product name
            // and the display version.
            string userAgent = "DorsaTia/" + VersionHelper.GetDisplayText();

            // The display catalog receives null as its second argument, whereas the routing
            // catalog receives a base URL resolved from the maps folder.
            displayCatalog = new DisplayMapCatalog(mapsFolder, null, userAgent);
            routingCatalog = new ValhallaTileCatalog(mapsFolder, OfflineCatalogSource.ResolveRoutingBaseUrl(mapsFolder), userAgent);

            // Registering the static callback here means a catalog that replaces an installed file
            // first closes the open display map.
            HookDisplayCatalogRelease();
            this.Reload();
        }

        /// <summary>
        /// Wendet einen neuen Kartenordner auf den laufenden Betrieb an: die beiden Kataloge zeigen auf
        /// den neuen Ordner, die Liste, die Zusatzpakete und die Schnellumschaltung werden neu befuellt.
        /// </summary>
        private void ApplyMapsFolderChange()
        {
            try
            {
                // Both catalogs are moved to the folder the settings now name before anything is
                // reloaded, so the rebuilt list reads the new folder.
                string mapsFolder = PathHelper.GetOfflineMapsFolder();
                displayCatalog.Root = mapsFolder;
                routingCatalog.Root = mapsFolder;

                // The folder path and the default flag are computed properties, so the window only
                // sees the change through these notifications.
                OnPropertyChanged(nameof(OfflineMapsFolderPath));
                OnPropertyChanged(nameof(IsDefaultMapsFolder));

                // Reload also drops the cached active region, so the ActiveRegionId read below
                // loads the configuration found in the new folder.
                this.Reload();

                try
                {
                    // Pushes the active region of the new folder into both catalogs; a failure
                    // here is only logged, so the extras and the quick toggle are still refreshed.
                    string regionId = ActiveRegionId;
                    displayCatalog.ActiveRegionId = regionId;
                    routingCatalog.ActiveRegionId = regionId;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"OfflineMapsViewModel: active.txt im neuen Ordner nicht schreibbar: {ex}", "Warning");
                }

                // Refreshes each extra's state and the total size, and rebuilds the map when it is
                // in offline mode.
                OnExtrasChanged();
                this.mainViewModel?.UpdateQuickOfflineToggle();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ApplyMapsFolderChange failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Anzahl der gerade laufenden Downloads beider Kataloge.
        /// </summary>
        private int RunningDownloadCount
        {
            get
            {
                try
                {
                    // Sums the in-flight counts of both catalogs; if reading them throws, 0 is
                    // returned and a folder change proceeds without asking.
                    return displayCatalog.InFlightDownloadCount + routingCatalog.InFlightDownloadCount;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"OfflineMapsViewModel.RunningDownloadCount failed: {ex}", "Error");
                    return 0;
                }
            }
        }

        /// <summary>
        /// Bestaetigt einen Ordnerwechsel, sobald Downloads laufen.
        /// </summary>
        private bool ConfirmFolderChangeWithRunningDownloads()
        {
            // With no running downloads there is no dialog. Otherwise the count is formatted into
            // the question, for example 2 running downloads give a text with 2, and only Yes lets
            // the change go on.
            int downloads = this.RunningDownloadCount;
            if (downloads == 0)
            {
                return true;
            }

            // The collection passed after the message holds title, buttons and icon, in that
            // order.
            return MessageBoxEx.Show(
                string.Format(Resources.OfflineMaps_ConfirmFolderChangeWithDownloads, downloads),
                [
                    Resources.Text_Question,
                    MessageBoxButton.YesNo, // Buttons
                    MessageBoxImage.Question // Icon
                ]) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Bricht alle laufenden Downloads ab - die der Eintraege, der Zusatzpakete und der Kataloge.
        /// </summary>
        private void CancelRunningDownloads()
        {
            try
            {
                // The busy entries are copied into a list first, so the loop does not enumerate
                // Maps while the cancel handlers run.
                foreach (OfflineMapItemViewModel item in this.Maps.Where(m => m.IsBusy).ToList())
                {
                    // An entry whose cancel command cannot run right now is skipped, not forced.
                    if (item.CancelCommand.CanExecute(null))
                    {
                        item.CancelCommand.Execute(null);
                    }
                }
                // Same pattern for the extras: only busy ones are cancelled, over a copied list.
                foreach (OfflineExtraItemViewModel extra in this.Extras.Where(e => e.IsBusy).ToList())
                {
                    if (extra.CancelCommand.CanExecute(null))
                    {
                        extra.CancelCommand.Execute(null);
                    }
                }

                // After the per-entry cancels, both catalogs are told to cancel whatever is still
                // in flight, which covers downloads the entry commands did not stop.
                displayCatalog.CancelInFlightDownloads();
                routingCatalog.CancelInFlightDownloads();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.CancelRunningDownloads failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Aktueller Kartenordner zur Anzeige im Fenster.
        /// </summary>
        public string OfflineMapsFolderPath => PathHelper.GetOfflineMapsFolder();

        /// <summary>
        /// Gibt an, ob der Kartenordner am voreingestellten Ort liegt (kein eigener Ordner).
        /// </summary>
        public bool IsDefaultMapsFolder => string.IsNullOrEmpty(Settings.Default.OfflineMapsFolderOverride);

        /// <summary>
        /// Oeffnet den aktuellen Kartenordner im Explorer.
        /// </summary>
        public ICommand OpenFolderCommand => this.openFolderCommand ??= new CommandHandler(() =>
        {
            try
            {
                // The folder path is passed to explorer.exe as its argument; any start failure is
                // only logged.
                Process.Start("explorer.exe", this.OfflineMapsFolderPath);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.OpenFolder failed: {ex}", "Error");
            }
        }, () => true);

        /// <summary>
        /// Waehlt einen anderen Kartenordner - laufende Downloads werden nach Rueckfrage abgebrochen.
        /// </summary>
        public ICommand ChangeFolderCommand => this.changeFolderCommand ??= new CommandHandler(() =>
        {
            this.ExecuteChangeFolder();
        }, () => true);

        /// <summary>
        /// The order matters: confirm, pick a folder, note the old configuration path, store the
        /// new override, carry the configuration over, cancel the downloads and finally re-root and
        /// reload. Any exception is only logged, so the folder setting may already be changed when
        /// a later step fails.
        /// </summary>
        private void ExecuteChangeFolder()
        {
            try
            {
                // Declining here leaves the folder, the settings and all downloads untouched.
                if (!this.ConfirmFolderChangeWithRunningDownloads())
                {
                    return;
                }

                // A folder picker that opens at the current maps folder; using disposes it on
                // every exit path.
                using var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
                {
                    IsFolderPicker = true,
                    Title = Resources.OfflineMapsFolder_Change,
                    InitialDirectory = this.OfflineMapsFolderPath,
                };

                // The owner is the first visible offline-maps window, or null when there is none
                // or no running Application.
                OfflineMapsWindow parent = Application.Current?.Windows.OfType<OfflineMapsWindow>().FirstOrDefault(w => w.IsVisible);

                // Cancelling the picker or any other result except Ok returns without any change.
                if (CommonDialogHelper.ShowDialog(dialog, parent) != Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                {
                    return;
                }

                // Read before the override changes and handed to CarryOverToCurrentFolder
                // afterwards, which also receives the new location through the settings.
                string oldConfigurationFile = PathHelper.GetOfflineMapsConfigurationFile();

                // In folder-picker mode FileName holds the chosen folder, which becomes the
                // override.
                Settings.Default.OfflineMapsFolderOverride = dialog.FileName;
                SettingsSaver.RequestSave();

                // Die Konfigurationsdatei zieht in den neuen Ordner mit.
                OfflineMapsConfiguration.CarryOverToCurrentFolder(oldConfigurationFile);

                // Downloads are cancelled only after the new setting is saved and before the
                // catalogs are moved to the new root.
                this.CancelRunningDownloads();
                this.ApplyMapsFolderChange();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ExecuteChangeFolder failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Setzt den Kartenordner auf den voreingestellten Ort zurueck.
        /// </summary>
        public ICommand ResetFolderCommand => this.resetFolderCommand ??= new CommandHandler(() =>
        {
            // Same sequence as a folder change without the picker; the command can only run while
            // an override is set.
            if (!this.ConfirmFolderChangeWithRunningDownloads())
            {
                return;
            }

            string oldConfigurationFile = PathHelper.GetOfflineMapsConfigurationFile();

            // An empty override is what IsDefaultMapsFolder treats as the default location.
            Settings.Default.OfflineMapsFolderOverride = string.Empty;
            SettingsSaver.RequestSave();

            OfflineMapsConfiguration.CarryOverToCurrentFolder(oldConfigurationFile);

            this.CancelRunningDownloads();
            this.ApplyMapsFolderChange();
        }, () => !this.IsDefaultMapsFolder);

        /// <summary>
        /// Statustext des Fensters: Routing-Daten und aktive Karte.
        /// </summary>
        public string StatusText
        {
            get
            {
                // An unreachable folder replaces the whole status with a warning, so routing and
                // the active map are not reported then.
                if (!PathHelper.IsOfflineMapsFolderAvailable())
                {
                    return "⚠ " + string.Format(Resources.OfflineMaps_FolderUnavailable, this.OfflineMapsFolderPath);
                }

                // Routing counts as ready as soon as any listed entry has routing installed. An
                // example result is the routing part, three spaces, a middle dot, three spaces and
                // then the active-map part.
                string routing = this.HasRoutingData
                    ? "✓ " + Resources.OfflineMaps_RoutingReady
                    : "– " + Resources.OfflineMaps_RoutingUnavailable;

                // The first entry flagged active supplies the name; with none, the no-active-map
                // text is used.
                OfflineMapItemViewModel active = this.Maps.FirstOrDefault(m => m.IsActive);
                string map = active != null
                    ? string.Format(Resources.OfflineMaps_ActiveMap, active.Name)
                    : Resources.OfflineMaps_NoActiveMap;

                return routing + "   ·   " + map;
            }
        }

        /// <summary>
        /// Scans the list on every read; nothing is cached here.
        /// </summary>
        private bool HasRoutingData => this.Maps.Any(m => m.IsRoutingInstalled);

        /// <summary>
        /// Die Kartenliste des Katalogs.
        /// </summary>
        public ObservableCollection<OfflineMapItemViewModel> Maps => this.maps ??= new ObservableCollection<OfflineMapItemViewModel>();

        /// <summary>
        /// Meldet, dass sich Zustand oder Fortschritt eines Region-Downloads geaendert hat.
        /// </summary>
        public event Action<string> RegionDownloadChanged;

        /// <summary>
        /// Laeuft fuer diese Region gerade ein Download.
        /// </summary>
        public bool IsRegionDownloading(string regionId)
        {
            // A null or empty id is never downloading.
            if (string.IsNullOrEmpty(regionId))
            {
                return false;
            }

            // The region must be tracked and its entry must still be busy; a tracked entry that is
            // no longer busy answers false.
            return this.runningDownloads.TryGetValue(regionId, out OfflineMapItemViewModel item) && item is { IsBusy: true };
        }

        /// <summary>
        /// Der verfolgte Download zu einer Region oder <c>null</c>, falls keiner verfolgt wird.
        /// </summary>
        public OfflineMapItemViewModel FindRunningDownload(string regionId)
        {
            if (string.IsNullOrEmpty(regionId))
            {
                return null;
            }

            // Unlike IsRegionDownloading, this returns the tracked entry even after it has stopped
            // being busy, as long as it is still in the dictionary.
            return this.runningDownloads.TryGetValue(regionId, out OfflineMapItemViewModel item) ? item : null;
        }

        /// <summary>
        /// Der Karten-Eintrag des Fensters – <c>null</c>, wenn die Region dort nicht aufgelistet ist.
        /// </summary>
        private OfflineMapItemViewModel FindMapItem(string regionId)
        {
            if (string.IsNullOrEmpty(regionId))
            {
                return null;
            }

            // Null entries are skipped, and ids are matched without regard to case.
            return this.Maps.FirstOrDefault(m => m != null && string.Equals(m.Id, regionId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gibt an, ob die zu dieser Region installierten Dateien ein Update aus dem Katalog haben.
        /// </summary>
        public bool IsRegionOutdated(string regionId)
        {
            try
            {
                // An empty id is never outdated and does not trigger a recount.
                if (string.IsNullOrEmpty(regionId))
                {
                    return false;
                }

                // Fills the outdated id set on demand; lookups in it ignore case, like the rest of
                // the id handling here.
                EnsureOutdatedCounts();
                return this.outdatedIdsCache.Contains(regionId);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.IsRegionOutdated failed: {ex}", "Error");
                return false;
            }
        }

        /// <summary>
        /// Aktualisiert eine Region von der Karte aus – ueber denselben Weg wie der Knopf im Fenster.
        /// Laeuft fuer die Region schon ein Download, passiert nichts.
        /// </summary>
        public Task UpdateRegionAsync(string regionId)
        {
            try
            {
                // A region that is not listed, or whose entry is busy, gets an already completed
                // task, so no second download starts.
                OfflineMapItemViewModel item = this.FindMapItem(regionId);
                if (item == null || item.IsBusy)
                {
                    return Task.CompletedTask;
                }

                // The caller can await the entry's own task. Every listed entry is hooked by
                // Reload, so when this download sets IsBusy, OnItemStateChanged records it as
                // running.
                return item.RedownloadAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.UpdateRegionAsync failed: {ex}", "Error");
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, even when Reload
        /// or TrackDownload hooks the same entry again.
        /// </summary>
        private void HookItem(OfflineMapItemViewModel item)
        {
            if (item == null)
            {
                return;
            }

            item.PropertyChanged -= this.OnItemStateChanged;
            item.PropertyChanged += this.OnItemStateChanged;
        }

        /// <summary>
        /// Detaches the handler so a discarded entry no longer reaches the running-download
        /// bookkeeping.
        /// </summary>
        private void UnhookItem(OfflineMapItemViewModel item)
        {
            if (item != null)
            {
                item.PropertyChanged -= this.OnItemStateChanged;
            }
        }

        /// <summary>
        /// Nimmt einen Download in die Verfolgung auf.
        /// </summary>
        private void TrackDownload(OfflineMapItemViewModel item)
        {
            if (item == null)
            {
                return;
            }

            // If another instance is tracked under the same id, its handler is removed so only the
            // new instance reports progress for that region.
            if (this.runningDownloads.TryGetValue(item.Id, out OfflineMapItemViewModel previous) && !ReferenceEquals(previous, item))
            {
                this.UnhookItem(previous);
            }

            this.HookItem(item);
            // Replaces any earlier entry for the id; the dictionary ignores case, so differently
            // cased ids share one slot.
            this.runningDownloads[item.Id] = item;
        }

        /// <summary>
        /// Beobachtet den Fortschritt, damit eine laufende Region auf der Karte aktuell bleibt.
        /// </summary>
        private void OnItemStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only item view models are handled; other senders are ignored.
                if (!(sender is OfflineMapItemViewModel item))
                {
                    return;
                }

                // Only busy state, progress and status text matter for the map; any other property
                // change returns early.
                if (e.PropertyName != nameof(OfflineMapItemViewModel.IsBusy)
                    && e.PropertyName != nameof(OfflineMapItemViewModel.ProgressPercent)
                    && e.PropertyName != nameof(OfflineMapItemViewModel.StatusText))
                {
                    return;
                }

                if (e.PropertyName == nameof(OfflineMapItemViewModel.IsBusy))
                {
                    // A download that becomes busy is recorded, which also covers downloads
                    // started through the entry's own buttons.
                    if (item.IsBusy)
                    {
                        this.runningDownloads[item.Id] = item;
                    }
                    else
                    {
                        // The event is raised while the entry is still tracked, so a handler
                        // calling FindRunningDownload still finds it, while IsRegionDownloading
                        // already answers false. It is removed afterwards.
                        RaiseRegionDownloadChanged(item.Id);
                        this.runningDownloads.Remove(item.Id);
                        return;
                    }
                }

                // Progress and status changes, and a new busy state, only raise the event; the
                // dictionary stays as it is.
                RaiseRegionDownloadChanged(item.Id);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.OnItemStateChanged failed: {ex}", "Error");
            }
        }

        private void RaiseRegionDownloadChanged(string regionId)
        {
            // The handler is copied into a local first, so an unsubscribe between the check and
            // the call cannot make it null.
            Action<string> handler = this.RegionDownloadChanged;
            if (handler != null)
            {
                handler(regionId);
            }
        }

        /// <summary>
        /// Gibt an, ob die Liste Eintraege hat.
        /// </summary>
        public bool HasMaps => this.Maps.Count > 0;

        /// <summary>
        /// Gibt an, ob mindestens eine Karte lokal installiert ist.
        /// </summary>
        public bool HasInstalledMaps => this.Maps.Any(m => m.IsInstalled);

        /// <summary>
        /// Anzahl der installierten Karten, zu denen der Katalog eine andere Fassung hat.
        /// Die Zaehlung bleibt im Zwischenspeicher, bis sich etwas an der Liste aendert.
        /// </summary>
        public int OutdatedMapCount
        {
            get
            {
                // Recounts only when the cache was marked stale, otherwise it returns the stored
                // value.
                this.EnsureOutdatedCounts();
                return this.outdatedCountCache;
            }
        }

        /// <summary>
        /// Counts only installed entries, and among them the ones with an update. Example: 5
        /// entries, 3 installed, 1 of those with HasUpdate, gives outdated 1, installed 3 and a set
        /// holding that one id. An entry that is not installed never counts, even with HasUpdate.
        /// </summary>
        private void EnsureOutdatedCounts()
        {
            if (this.areOutdatedCountsKnown)
            {
                return;
            }

            int outdated = 0;
            int installed = 0;
            // Cleared before refilling, so ids from an older list cannot stay in the set.
            this.outdatedIdsCache.Clear();
            foreach (OfflineMapItemViewModel item in this.Maps)
            {
                if (item.IsInstalled)
                {
                    installed++;
                    if (item.HasUpdate)
                    {
                        outdated++;
                        this.outdatedIdsCache.Add(item.Id);
                    }
                }
            }

            this.outdatedCountCache = outdated;
            this.installedCountCache = installed;
            // Stays true until RaiseOutdatedStateChanged clears it, which happens on every list
            // rebuild and when the series state changes.
            this.areOutdatedCountsKnown = true;
        }

        /// <summary>
        /// Hinweiszeile ueber der Liste - leer, solange keine Karte als veraltet gilt.
        /// Waehrend einer Stapelaktualisierung bleibt sie leer, ihren Text zeigt stattdessen die Zeile
        /// <see cref="UpdateAllStatusText"/>.
        /// </summary>
        public string OutdatedSummaryText
        {
            get
            {
                // During a series download the summary is empty, and the series progress line is
                // shown instead.
                if (this.IsUpdatingAllMaps)
                {
                    return string.Empty;
                }

                this.EnsureOutdatedCounts();
                if (this.outdatedCountCache <= 0)
                {
                    return string.Empty;
                }

                // Example: 1 outdated out of 3 installed formats the resource text with 1 and 3.
                return string.Format(Resources.OfflineMaps_OutdatedSummary, this.outdatedCountCache, this.installedCountCache);
            }
        }

        /// <summary>
        /// Uses the same conditions as OutdatedSummaryText, so the line's visibility and its text
        /// always agree.
        /// </summary>
        public bool HasOutdatedSummary
        {
            get
            {
                if (this.IsUpdatingAllMaps)
                {
                    return false;
                }

                this.EnsureOutdatedCounts();
                return this.outdatedCountCache > 0;
            }
        }

        /// <summary>
        /// Gibt an, ob der Katalog geladen ist, aber der Filter gar nichts übrig lässt.
        /// </summary>
        public bool HasNoMatch => this.HasMaps && !this.Maps.Any(m => m.IsVisible);

        public string FilterText
        {
            get
            {
                return this.filterText;
            }

            set
            {
                // SetProperty reports whether the value actually changed, so setting the same text
                // again does not re-filter.
                if (this.SetProperty(ref this.filterText, value))
                {
                    this.ApplyFilter();
                }
            }
        }

        private void ApplyFilter()
        {
            // Leading and trailing spaces are ignored; an empty result shows every entry.
            string filter = (this.FilterText ?? string.Empty).Trim();
            foreach (OfflineMapItemViewModel item in this.Maps)
            {
                // Substring match on the display name in the current culture, ignoring case; for
                // example " ger " becomes "ger" and matches "Germany".
                item.IsVisible = filter.Length == 0 || item.Name.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            // Whether anything still matches depends on the new visibility flags, so the window is
            // told to re-check it.
            this.OnPropertyChanged(nameof(HasNoMatch));
        }

        /// <summary>
        /// Liste neu aufbauen – aus beiden Katalogen und den Regionsordnern auf der Platte.
        /// </summary>
        public void Reload()
        {
            try
            {
                // Dropping the cached active region first means the next read loads the
                // configuration again.
                this.InvalidateActiveRegionId();

                // An unreachable folder is only logged; the rebuild continues with whatever the
                // catalogs and the disk return.
                if (!PathHelper.IsOfflineMapsFolderAvailable())
                {
                    Trace.WriteLine("OfflineMapsViewModel: Kartenordner nicht erreichbar: " + this.OfflineMapsFolderPath, "Warning");
                }

                // Pseudo regions are dropped from the display catalog here and from the folder
                // listing, while the routing catalog is taken as it is.
                var remoteRegions = new Dictionary<string, DisplayMapRegion>(StringComparer.OrdinalIgnoreCase);
                foreach (DisplayMapRegion region in displayCatalog.Catalog)
                {
                    if (!DisplayMapCatalog.IsPseudoRegion(region.Id))
                    {
                        remoteRegions[region.Id] = region;
                    }
                }

                var remoteRouting = new Dictionary<string, ValhallaRegion>(StringComparer.OrdinalIgnoreCase);
                foreach (ValhallaRegion region in routingCatalog.Catalog)
                {
                    remoteRouting[region.Id] = region;
                }

                // The set ignores case, so a region known to both catalogs and found on disk still
                // yields a single entry. The sorting happens below.
                var orderedIds = new HashSet<string>(remoteRegions.Keys, StringComparer.OrdinalIgnoreCase);
                orderedIds.UnionWith(remoteRouting.Keys);
                orderedIds.UnionWith(this.InstalledRegionIdsOnDisk());

                // Old entries are detached before the collection is cleared; entries that keep
                // running are attached again below.
                foreach (OfflineMapItemViewModel previous in this.Maps)
                {
                    this.UnhookItem(previous);
                }

                this.Maps.Clear();
                // Sorted by display name in the current culture. NameOf searches the catalogs
                // again for each id it is called with.
                foreach (string id in orderedIds.OrderBy(this.NameOf, StringComparer.CurrentCulture))
                {
                    // Laeuft fuer diese Region gerade ein Download, bleibt sein Eintrag in der Liste.
                    if (this.runningDownloads.TryGetValue(id, out OfflineMapItemViewModel running)
                        && running is { IsBusy: true })
                    {
                        // The busy entry is reused rather than rebuilt, so its progress and cancel
                        // state survive the rebuild.
                        this.HookItem(running);
                        this.Maps.Add(running);
                        continue;
                    }

                    // A missing key leaves the variable null, so an id found only on disk gets an
                    // entry with no display and no routing region.
                    remoteRegions.TryGetValue(id, out DisplayMapRegion display);
                    remoteRouting.TryGetValue(id, out ValhallaRegion routing);

                    var item = new OfflineMapItemViewModel(id, this.NameOf(id), display, routing, displayCatalog, routingCatalog, this);
                    this.HookItem(item);
                    this.Maps.Add(item);
                }

                // New entries start with their default visibility, so the current filter text is
                // applied again.
                this.ApplyFilter();
                // Also marks the outdated counts as stale, so they are recounted against the new
                // entries.
                this.RaiseListChanged();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.Reload failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Lookup order: display catalog, then routing catalog, then a formatted form of the id. A
        /// catalog region is used only when it has a names collection or a non-empty name.
        /// </summary>
        private string NameOf(string id)
        {
            // The preferred language is derived from the ISO code of the current UI culture and
            // passed to the name picker.
            string preferred = RegionDisplayName.LanguageOf(UiCulture.CurrentCulture.ISOCode);
            DisplayMapRegion display = displayCatalog.Catalog.FirstOrDefault(r => string.Equals(r.Id, id, StringComparison.OrdinalIgnoreCase));
            if (display != null && (display.Names != null || !string.IsNullOrEmpty(display.Name)))
            {
                return RegionDisplayName.Pick(display.Names, display.Name, id, preferred);
            }

            ValhallaRegion valhalla = routingCatalog.Catalog.FirstOrDefault(r => string.Equals(r.Id, id, StringComparison.OrdinalIgnoreCase));
            if (valhalla != null && (valhalla.Names != null || !string.IsNullOrEmpty(valhalla.Name)))
            {
                return RegionDisplayName.Pick(valhalla.Names, valhalla.Name, id, preferred);
            }

            return OfflineCoverageBounds.PrettyId(id);
        }

        /// <summary>
        /// Every subfolder of the maps root counts, whatever it contains, except pseudo regions. A
        /// missing root or any error gives an empty result.
        /// </summary>
        private IEnumerable<string> InstalledRegionIdsOnDisk()
        {
            try
            {
                string root = PathHelper.GetOfflineMapsFolder();
                if (!Directory.Exists(root))
                {
                    return Array.Empty<string>();
                }

                // ToList runs inside the try, so errors during enumeration are caught here too.
                return Directory.GetDirectories(root)
                    .Select(Path.GetFileName)
                    .Where(name => !DisplayMapCatalog.IsPseudoRegion(name))
                    .ToList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.InstalledRegionIdsOnDisk failed: {ex}", "Error");
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// The list-level properties are all computed on read, so each one has to be announced
        /// after a rebuild.
        /// </summary>
        private void RaiseListChanged()
        {
            this.OnPropertyChanged(nameof(HasMaps));
            this.OnPropertyChanged(nameof(HasInstalledMaps));
            this.OnPropertyChanged(nameof(HasNoMatch));
            this.OnPropertyChanged(nameof(StatusText));
            this.OnPropertyChanged(nameof(TotalSizeDisplayText));
            this.RaiseOutdatedStateChanged();
            this.RaiseExtrasStateChanged();
        }

        /// <summary>
        /// Meldet die aus den veralteten Karten errechneten Anzeigen neu.
        /// Nach diesem Aufruf werden die veralteten Karten beim naechsten Zugriff neu gezaehlt.
        /// </summary>
        private void RaiseOutdatedStateChanged()
        {
            // The cache is marked stale before the notifications, so bound readers trigger a fresh
            // count.
            this.areOutdatedCountsKnown = false;
            this.OnPropertyChanged(nameof(OutdatedMapCount));
            this.OnPropertyChanged(nameof(OutdatedSummaryText));
            this.OnPropertyChanged(nameof(HasOutdatedSummary));
        }

        private void RaiseExtrasStateChanged()
        {
            // These properties ask the display catalog on each read, so a notification is all they
            // need to update.
            this.OnPropertyChanged(nameof(HasWorldMap));
            this.OnPropertyChanged(nameof(HasCurvyData));
            this.OnPropertyChanged(nameof(HasHillshading));
        }

        /// <summary>
        /// Gesamter lokaler Platzbedarf aller installierten Teile in Anzeigeform.
        /// </summary>
        public string TotalSizeDisplayText
        {
            get
            {
                // Sums the installed bytes of both catalogs for each entry and of the display
                // catalog for each extra. Example: 300 MB display plus 200 MB routing, plus a 50
                // MB extra, gives 550 MB for formatting.
                long bytes = 0;
                foreach (OfflineMapItemViewModel item in this.Maps)
                {
                    bytes += displayCatalog.InstalledSizeBytes(item.Id) + routingCatalog.InstalledSizeBytes(item.Id);
                }

                foreach (OfflineExtraItemViewModel extra in this.Extras)
                {
                    bytes += displayCatalog.InstalledSizeBytes(extra.Id);
                }

                return OfflineMapItemViewModel.FormatSize(bytes);
            }
        }

        /// <summary>
        /// Kataloge neu aus dem Netz laden.
        /// </summary>
        public ICommand RefreshCatalogCommand => this.refreshCatalogCommand ??= new CommandHandler(() =>
        {
            this.ExecuteRefreshCatalog();
        }, () => true);

        private void ExecuteRefreshCatalog()
        {
            try
            {
                // RefreshCatalogAsync returns nothing to await, so this catch only sees exceptions
                // thrown before its first await; later errors are logged inside it.
                this.RefreshCatalogAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ExecuteRefreshCatalog failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Gibt an, ob gerade alle installierten Karten nacheinander geladen werden.
        /// </summary>
        public bool IsUpdatingAllMaps
        {
            get
            {
                return this.isUpdatingAllMaps;
            }

            private set
            {
                // A change also updates the progress line, and marks the outdated counts stale so
                // the summary hides or shows again.
                if (this.SetProperty(ref this.isUpdatingAllMaps, value))
                {
                    this.OnPropertyChanged(nameof(HasUpdateAllStatus));
                    this.RaiseOutdatedStateChanged();
                }
            }
        }

        /// <summary>
        /// Statusanzeige waehrend einer Stapelaktualisierung. Sie ersetzt die Zeile mit der Anzahl der
        /// veralteten Karten im Fensterkopf.
        /// </summary>
        public string UpdateAllStatusText
        {
            get
            {
                return this.updateAllStatusText;
            }

            private set
            {
                // Only a real change updates HasUpdateAllStatus.
                if (this.SetProperty(ref this.updateAllStatusText, value))
                {
                    this.OnPropertyChanged(nameof(HasUpdateAllStatus));
                }
            }
        }

        public bool HasUpdateAllStatus
        {
            get
            {
                // The progress line is visible exactly while its text is not empty.
                return !string.IsNullOrEmpty(this.UpdateAllStatusText);
            }
        }

        /// <summary>
        /// Alle installierten Karten neu laden, bei denen der Katalog eine andere Fassung führt.
        /// </summary>
        public ICommand UpdateAllMapsCommand => this.updateAllMapsCommand ??= new CommandHandler(() =>
        {
            // The series runs without being awaited; CanExecute requires installed maps and no
            // series already running.
            this.ExecuteSeriesDownloadAsync(onlyOutdated: true);
        }, () => this.HasInstalledMaps && !this.IsUpdatingAllMaps);

        /// <summary>
        /// Alle installierten Karten neu laden - auch die aktuellen.
        /// </summary>
        public ICommand RedownloadAllMapsCommand => this.redownloadAllMapsCommand ??= new CommandHandler(() =>
        {
            // Same series as the update command, except that entries without an update are
            // included too.
            this.ExecuteSeriesDownloadAsync(onlyOutdated: false);
        }, () => this.HasInstalledMaps && !this.IsUpdatingAllMaps);

        /// <summary>
        /// Bricht die laufende Stapelaktualisierung ab.
        /// </summary>
        public ICommand CancelUpdateAllMapsCommand => this.cancelUpdateAllMapsCommand ??= new CommandHandler(() =>
        {
            // Can only run while a series is marked as running.
            this.ExecuteCancelUpdateAllMaps();
        }, () => this.IsUpdatingAllMaps);

        private void ExecuteCancelUpdateAllMaps()
        {
            try
            {
                // The flag is only checked between regions, so cancelling the current download
                // below is what ends the running step.
                this.updateAllCancelRequested = true;

                // The field is read into a local once, because the series clears it after each
                // region.
                OfflineMapItemViewModel current = this.updateAllCurrent;
                if (current != null && current.CancelCommand.CanExecute(null))
                {
                    current.CancelCommand.Execute(null);
                }

                Trace.WriteLine("OfflineMapsViewModel: Reihendownload wurde abgebrochen.", "Info");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ExecuteCancelUpdateAllMaps failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Laedt die Karten nacheinander neu, eine Region nach der anderen.
        /// </summary>
        private async void ExecuteSeriesDownloadAsync(bool onlyOutdated)
        {
            // An early return here happens before the try, so the final cleanup and Reload do not
            // run for it.
            if (this.IsUpdatingAllMaps)
            {
                return;
            }

            try
            {
                // Erst den Katalog aus dem Netz holen, damit die Fassungen der Liste aktuell sind.
                await this.EnsureRemoteCatalogReadyAsync(forceRetry: true).ConfigureAwait(true);

                // Installed entries, and when onlyOutdated is set, only those that have an update.
                List<OfflineMapItemViewModel> targets = this.Maps
                    .Where(m => m.IsInstalled && (!onlyOutdated || m.HasUpdate))
                    .ToList();
                if (targets.Count == 0)
                {
                    // Only the update variant reports an empty result. If the remote catalog did
                    // not load, it warns that the check failed instead of saying that nothing is
                    // outdated.
                    if (onlyOutdated)
                    {
                        MessageBoxEx.Show(
                            string.Format(this.isRemoteCatalogLoaded ? Resources.OfflineMaps_NothingToUpdate : Resources.OfflineMaps_UpdateCheckFailed, Resources.OfflineMaps_RedownloadAll),
                            [
                                this.isRemoteCatalogLoaded ? Resources.Text_Information : Resources.Text_Warning,
                                MessageBoxButton.OK, // Buttons
                                this.isRemoteCatalogLoaded ? MessageBoxImage.Information : MessageBoxImage.Warning // Icon
                            ]);
                    }

                    return;
                }

                // Example: two targets of about 120 MB and 80 MB give 200 MB in the confirmation
                // question.
                long approxBytes = 0;
                foreach (OfflineMapItemViewModel item in targets)
                {
                    approxBytes += item.ForcedApproxSizeBytes;
                }

                string question = onlyOutdated
                    ? string.Format(Resources.OfflineMaps_ConfirmUpdateOutdated, targets.Count, OfflineMapItemViewModel.FormatSize(approxBytes))
                    : string.Format(Resources.OfflineMaps_ConfirmUpdateAll, targets.Count, OfflineMapItemViewModel.FormatSize(approxBytes));

                if (MessageBoxEx.Show(question, [
                        Resources.Text_Question,
                        MessageBoxButton.YesNo, // Buttons
                        MessageBoxImage.Question // Icon
                ]) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Die Ids werden zuerst festgehalten: ein Reload baut die Eintraege der Liste neu auf.
                List<string> regionIds = targets.Select(m => m.Id).ToList();
                // The cancel flag is reset before the series is marked as running, so a cancel
                // from an earlier run has no effect.
                this.updateAllCancelRequested = false;
                // This switches the command states and hides the outdated summary through the
                // property setter.
                this.IsUpdatingAllMaps = true;

                Trace.WriteLine("OfflineMapsViewModel: Reihendownload gestartet " +
                    (onlyOutdated ? "(nur veraltete) - " : "(alle installierten) - ") +
                    $"{regionIds.Count} Regionen, " +
                    "ungefaehr " + OfflineMapItemViewModel.FormatSize(approxBytes) + ".",
                    "Info");

                // done is increased before the skip checks, so skipped regions also count. With 3
                // regions and the second skipped, the third still shows 3 of 3.
                int done = 0;
                foreach (string regionId in regionIds)
                {
                    // Cancellation is honoured here, between regions, never in the middle of a
                    // download.
                    if (this.updateAllCancelRequested)
                    {
                        break;
                    }

                    done++;
                    // The entry is looked up by id each time, because a Reload in between may have
                    // replaced the entry objects.
                    OfflineMapItemViewModel item = this.FindRegion(regionId);
                    if (item == null || !item.CanDownload)
                    {
                        Trace.WriteLine($"OfflineMapsViewModel: Reihendownload ueberspringt {regionId} - kein ladbarer Eintrag.", "Warning");
                        continue;
                    }

                    // A region already downloading is left to that download and not started a
                    // second time.
                    if (this.IsRegionDownloading(regionId))
                    {
                        Trace.WriteLine($"OfflineMapsViewModel: Reihendownload ueberspringt {regionId} - laeuft bereits.", "Info");
                        continue;
                    }

                    this.UpdateAllStatusText = string.Format(Resources.OfflineMaps_UpdateAllProgress, done, regionIds.Count, item.Name);

                    // The current entry is stored for the cancel command, then tracked and
                    // registered with the coverage viewer before the download starts.
                    this.updateAllCurrent = item;
                    this.TrackDownload(item);
                    OfflineCoverageViewer.Instance.SetDownloading(regionId, true);
                    OfflineCoverageViewer.Instance.Attach(regionId, item);

                    // Eine Region je Durchgang: die naechste startet erst, wenn diese fertig ist.
                    try
                    {
                        // Awaited, so regions run strictly one after another; an exception from it
                        // leaves the loop and ends the whole series in the outer catch.
                        await item.RedownloadAsync().ConfigureAwait(true);
                    }
                    finally
                    {
                        // Cleared even when the download throws, so a later cancel never targets a
                        // finished entry.
                        this.updateAllCurrent = null;
                    }
                }

                Trace.WriteLine(this.updateAllCancelRequested ? "OfflineMapsViewModel: Reihendownload abgebrochen." : "OfflineMapsViewModel: Reihendownload abgeschlossen.", "Info");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ExecuteSeriesDownloadAsync failed: {ex}", "Error");
            }
            finally
            {
                // Runs after every path inside the try, including no targets and a declined
                // question, so the list is always rebuilt afterwards.
                this.updateAllCurrent = null;
                this.IsUpdatingAllMaps = false;
                this.UpdateAllStatusText = string.Empty;
                this.Reload();
            }
        }

        /// <summary>
        /// Laedt die fehlenden Teile einer Region von der Karte aus, ohne Rueckfrage.
        /// Der Download laeuft im Hintergrund weiter.
        /// </summary>
        public async void DownloadRegionFromMapAsync(string regionId)
        {
            // Fire-and-forget: the result is dropped, and StartRegionDownloadAsync already catches
            // and logs its own errors.
            await this.StartRegionDownloadAsync(regionId, false).ConfigureAwait(true);
        }

        /// <summary>
        /// Laedt die fehlenden Teile einer Region aus der Schnellumschaltung – nach einer Rueckfrage
        /// mit der Groessenangabe.
        /// </summary>
        public Task<bool> DownloadRegionFromQuickToggleAsync(string regionId)
        {
            // Returns true only when a download was actually started.
            return this.StartRegionDownloadAsync(regionId, true);
        }

        private async Task<bool> StartRegionDownloadAsync(string regionId, bool askForConfirmation)
        {
            try
            {
                if (string.IsNullOrEmpty(regionId))
                {
                    return false;
                }

                // A second request for a region already downloading is refused.
                if (this.IsRegionDownloading(regionId))
                {
                    Trace.WriteLine($"OfflineMapsViewModel: Download „{regionId}\" laeuft bereits - kein zweiter.", "Info");
                    return false;
                }

                // A region that is not listed, not loadable, or has nothing missing triggers one
                // refresh of both catalogs and a rebuild, followed by a second lookup.
                OfflineMapItemViewModel item = this.FindRegion(regionId);
                if (item == null || !item.CanDownload || !item.HasMissingParts)
                {
                    // Die Region ist nicht in der Liste oder nicht ladbar – der Katalog wird einmal nachgeholt.
                    Trace.WriteLine($"OfflineMapsViewModel: Region „{regionId}\" nicht ladbar aus der Liste - Katalog wird geholt.", "Info");
                    // Both requests start before either is awaited, so they run at the same time.
                    // This path does not set isRemoteCatalogLoaded.
                    Task<IReadOnlyList<DisplayMapRegion>> displayRefresh = this.displayCatalog.RefreshCatalogAsync();
                    Task<IReadOnlyList<ValhallaRegion>> valhallaRefresh = this.routingCatalog.RefreshCatalogAsync();
                    await Task.WhenAll(displayRefresh, valhallaRefresh).ConfigureAwait(true);
                    this.ApplyCatalogBoundsToRegionInfo();
                    this.Reload();
                    item = this.FindRegion(regionId);
                }

                // Still not listed after the refresh: only the quick-toggle path shows a warning,
                // while the map path stays silent.
                if (item == null)
                {
                    Trace.WriteLine($"OfflineMapsViewModel: Region „{regionId}\" ist auch im Katalog nicht enthalten.", "Warning");
                    if (askForConfirmation)
                    {
                        MessageBoxEx.Show(
                            string.Format(Resources.OfflineMaps_RegionNotAvailable, this.NameOf(regionId)),
                            [
                                Resources.Text_Warning,
                                MessageBoxButton.OK, // Buttons
                                MessageBoxImage.Warning // Icon
                            ]);
                    }

                    return false;
                }

                if (!item.DownloadCommand.CanExecute(null))
                {
                    Trace.WriteLine($"OfflineMapsViewModel: Region „{regionId}\" laesst sich derzeit nicht laden " +
                        $"(laeuft bereits: {item.IsBusy}).", "Warning");
                    return false;
                }

                // Even after a refresh the region may have nothing missing, in which case nothing
                // is started.
                if (!item.HasMissingParts)
                {
                    Trace.WriteLine($"OfflineMapsViewModel: Region „{regionId}\" hat keinen fehlenden Teil, den der Katalog fuehrt - es gibt nichts zu laden.", "Warning");
                    return false;
                }

                if (askForConfirmation && !this.ConfirmQuickDownload(item))
                {
                    return false;
                }

                // Tracked before the command runs, so IsRegionDownloading sees the region at once
                // and refuses a second request.
                this.TrackDownload(item);
                OfflineCoverageViewer.Instance.SetDownloading(regionId, true);
                OfflineCoverageViewer.Instance.Attach(regionId, item);
                // The command is not awaited; true is returned while the download continues in the
                // background.
                item.DownloadCommand.Execute(null);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.StartRegionDownloadAsync failed: {ex}", "Error");
                return false;
            }
        }

        /// <summary>
        /// Fragt vor einem Download aus der Schnellumschaltung nach – mit der noch zu ladenden Groesse
        /// und, falls schon ein Teil geladen ist, mit dessen Groesse.
        /// </summary>
        private bool ConfirmQuickDownload(OfflineMapItemViewModel item)
        {
            // With partial data the resume text shows both sizes; otherwise only the size still to
            // load. Example: 40 MB partial and 200 MB pending use the resume text with both
            // values.
            long total = item.PendingApproxSizeBytes;
            long partial = item.PartialSizeBytes;
            string question = partial > 0
                ? string.Format(Resources.OfflineMaps_ConfirmQuickResume, item.Name, OfflineMapItemViewModel.FormatSize(partial), OfflineMapItemViewModel.FormatSize(total))
                : string.Format(Resources.OfflineMaps_ConfirmQuickDownload, item.Name, OfflineMapItemViewModel.FormatSize(total));
            return MessageBoxEx.Show(question, [
                Resources.Text_Question,
                MessageBoxButton.YesNo, // Buttons
                MessageBoxImage.Question // Icon
            ]) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Bricht den Download einer Region ab, falls einer laeuft.
        /// </summary>
        public void CancelRegionDownload(string regionId)
        {
            try
            {
                // A tracked download takes precedence, with the listed entry as fallback; an entry
                // that is not busy is left alone.
                OfflineMapItemViewModel item = this.FindRunningDownload(regionId) ?? this.FindRegion(regionId);
                if (item == null || !item.IsBusy)
                {
                    return;
                }

                if (item.CancelCommand.CanExecute(null))
                {
                    item.CancelCommand.Execute(null);
                    Trace.WriteLine($"OfflineMapsViewModel: Download {regionId} abgebrochen.", "Info");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.CancelRegionDownload failed: {ex}", "Error");
            }
        }

        private OfflineMapItemViewModel FindRegion(string regionId)
        {
            // Case-insensitive first match by id; null when the region is not listed.
            return this.Maps.FirstOrDefault(m => string.Equals(m.Id, regionId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Beide Kataloge aus dem Netz neu laden und die Liste danach neu aufbauen.
        /// </summary>
        private async void RefreshCatalogAsync()
        {
            try
            {
                // Both requests run at the same time; if either fails, WhenAll throws, the loaded
                // flag and the list stay unchanged, and the error is only logged.
                Task<IReadOnlyList<DisplayMapRegion>> displayRefresh = this.displayCatalog.RefreshCatalogAsync();
                Task<IReadOnlyList<ValhallaRegion>> valhallaRefresh = this.routingCatalog.RefreshCatalogAsync();
                await Task.WhenAll(displayRefresh, valhallaRefresh).ConfigureAwait(true);
                this.isRemoteCatalogLoaded = true;

                // Region bounds are updated from the routing catalog before the rebuild.
                this.ApplyCatalogBoundsToRegionInfo();

                // Nach der Aktualisierung muss die Zaehlung der veralteten Karten neu kommen.
                this.Reload();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.RefreshCatalogAsync failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Alle installierten Regionen löschen – mit Rückfrage.
        /// </summary>
        public ICommand DeleteAllCommand => this.deleteAllCommand ??= new CommandHandler(() =>
        {
            // Can only run while at least one listed entry is installed.
            this.ExecuteDeleteAll();
        }, () => this.HasInstalledMaps);

        private void ExecuteDeleteAll()
        {
            try
            {
                if (MessageBoxEx.Show(Resources.OfflineMaps_ConfirmDeleteAll, [
                        Resources.Text_Question,
                        MessageBoxButton.YesNo, // Buttons
                        MessageBoxImage.Question // Icon
                ]) != MessageBoxResult.Yes)
                {
                    return;
                }

                // The open display map is closed first so its file does not block the folder
                // deletion.
                this.ReleaseDisplayMap();
                // The installed entries are copied first; an exception from one deletion stops the
                // loop and skips the reload, and the catch only logs it.
                foreach (OfflineMapItemViewModel item in this.Maps.Where(m => m.IsInstalled).ToList())
                {
                    this.DeleteRegionCore(item.Id);
                }

                this.Reload();
                this.RefreshMap();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ExecuteDeleteAll failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Loescht eine Region nach Rueckfrage samt ihrem Ordner von der Platte.
        /// </summary>
        public void DeleteRegion(string regionId, string displayName)
        {
            // The display name is used only in the question. Unlike deleting all regions, a
            // failure here is also shown to the user.
            try
            {
                if (MessageBoxEx.Show(string.Format(Resources.OfflineMaps_ConfirmDelete, displayName), [
                        Resources.Text_Question,
                        MessageBoxButton.YesNo, // Buttons
                        MessageBoxImage.Question // Icon
                ]) != MessageBoxResult.Yes)
                {
                    return;
                }

                this.ReleaseDisplayMap();
                this.DeleteRegionCore(regionId);
                this.Reload();
                this.RefreshMap();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.DeleteRegion failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, [
                    Resources.Text_Error,
                    MessageBoxButton.OK, // Buttons
                    MessageBoxImage.Error // Icon
                ]);
            }
        }

        private void DeleteRegionCore(string regionId)
        {
            // The region folder is the maps root combined with the id; a folder that does not
            // exist means there is nothing to delete.
            string folder = Path.Combine(PathHelper.GetOfflineMapsFolder(), regionId);
            if (!Directory.Exists(folder))
            {
                return;
            }

            try
            {
                Directory.Delete(folder, recursive: true);
            }
            catch (IOException ioEx)
            {
                // On an IO error, a garbage collection and a wait for pending finalizers give
                // handles held by unreachable objects a chance to close. After 250 ms one retry
                // follows, and if that also fails the exception goes to the caller.
                Trace.WriteLine($"OfflineMapsViewModel.DeleteRegionCore: '{regionId}' im ersten Anlauf nicht loeschbar ({ioEx.Message}) - zweiter Versuch nach dem Aufraeumen.", "Warning");
                GC.Collect();
                GC.WaitForPendingFinalizers();
                System.Threading.Thread.Sleep(250);
                Directory.Delete(folder, recursive: true);
            }
        }

        /// <summary>
        /// Nach einer Aenderung am Bestand: Liste und Karte neu aufbauen.
        /// </summary>
        public void OnMapsChanged()
        {
            // Rebuilds the list and then the map, so both show the changed files.
            this.Reload();
            this.RefreshMap();
        }

        /// <summary>
        /// Gibt die Anzeigekarte frei, damit ihre Datei geloescht oder ersetzt werden kann.
        /// </summary>
        private void ReleaseDisplayMap()
        {
            try
            {
                // Walks from the main view model down to the current tile source; only a
                // PmTilesTileSource is closed, and any null link along the way means nothing
                // happens.
                if (this.mainViewModel?.MapModesViewModel?.OfflineMapMode?.MapMode?.TileLayer?.TileSource is PmTilesTileSource
                    source)
                {
                    source.Close();
                    Trace.WriteLine("OfflineMapsViewModel.ReleaseDisplayMap: Anzeigekarte freigegeben (Speicherzuordnung geloest).", "Information");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ReleaseDisplayMap failed: {ex}", "Warning");
            }
        }

        /// <summary>
        /// Gibt die Anzeigekarte frei, bevor der Katalog eine installierte Datei ersetzt.
        /// </summary>
        private void HookDisplayCatalogRelease()
        {
            try
            {
                // The callback is a static member of the catalog type, so this assignment replaces
                // any earlier handler. The lambda ignores the region id and always closes the
                // current display map.
                DisplayMapCatalog.BeforeReplaceInstalledFile = (string regionId) =>
                {
                    this.ReleaseDisplayMap();
                };
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.HookDisplayCatalogRelease failed: {ex}", "Warning");
            }
        }

        /// <summary>
        /// The map is rebuilt only while the offline mode is active; in other modes the change
        /// takes effect the next time that mode is activated.
        /// </summary>
        private void RefreshMap()
        {
            try
            {
                // Im Offline-Modus den Modus neu aktivieren, damit die Karte den geaenderten Bestand laedt.
                if (this.mainViewModel?.MapMode == MapModeEnum.OfflineMap)
                {
                    this.mainViewModel.MapModesViewModel.ActivateMapMode(this.mainViewModel.Map, MapModeEnum.OfflineMap);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.RefreshMap failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Die Zusatzpakete neben der Regionsliste: Uebersichtskarte, Kurvendaten, Schattierung und Hoehendaten.
        /// </summary>
        public ObservableCollection<OfflineExtraItemViewModel> Extras
        {
            get
            {
                // Created on first read with four fixed ids. Each entry gets OnExtrasChanged as a
                // callback; only the elevation entry gets an install check delegate, the others
                // pass null.
                if (this.extras == null)
                {
                    this.extras = new ObservableCollection<OfflineExtraItemViewModel>
                    {
                        new OfflineExtraItemViewModel("world", Resources.OfflineMaps_WorldMap, Resources.OfflineMaps_WorldMapHint, displayCatalog, this.OnExtrasChanged, false, null),
                        new OfflineExtraItemViewModel("curvy", Resources.OfflineMaps_CurvyData, Resources.OfflineMaps_CurvyDataHint, displayCatalog, this.OnExtrasChanged, true, null),
                        new OfflineExtraItemViewModel("hillshade", Resources.OfflineMaps_Hillshading, Resources.OfflineMaps_HillshadingHint, displayCatalog, this.OnExtrasChanged, false, null),
                        new OfflineExtraItemViewModel("elevation", Resources.Text_ElevationData, Resources.OfflineMaps_ElevationHint, displayCatalog, this.OnExtrasChanged, false, IsElevationDataInstalled),
                    };
                }

                return this.extras;
            }
        }

        private static bool IsElevationDataInstalled()
        {
            try
            {
                // Any exception while reading the path or checking the file counts as not
                // installed.
                return File.Exists(Elevation.ElevationDataConfiguration.ElevationDataFilePath);
            }
            catch
            {
                return false;
            }
        }

        private void OnExtrasChanged()
        {
            // Every extra re-reads its state first, then the total size and the flags are
            // announced and the map is rebuilt.
            foreach (OfflineExtraItemViewModel extra in this.Extras)
            {
                extra.RefreshState();
            }

            this.OnPropertyChanged(nameof(TotalSizeDisplayText));
            this.RaiseExtrasStateChanged();
            this.RefreshMap();
        }

        /// <summary>
        /// Asks the display catalog on each read; RaiseExtrasStateChanged tells the window when to
        /// read it again.
        /// </summary>
        public bool HasWorldMap => this.displayCatalog.IsInstalled("world");

        public bool HasCurvyData => this.displayCatalog.IsInstalled("curvy");

        public bool HasHillshading => this.displayCatalog.IsInstalled("hillshade");

        /// <summary>
        /// Schattierung im Offline-Untergrund ein- oder ausschalten.
        /// </summary>
        public bool IsHillshadingEnabled
        {
            get
            {
                return Settings.Default.IsOfflineHillshadingEnabled;
            }

            // Saves and rebuilds the map on every assignment, even when the value did not change.
            set
            {
                Settings.Default.IsOfflineHillshadingEnabled = value;
                SettingsSaver.RequestSave();
                this.OnPropertyChanged();
                this.RefreshMap();
            }
        }

        /// <summary>
        /// Gibt an, ob eine Region zum Laden angeboten werden kann. Solange der Katalog nicht aus dem Netz
        /// geladen ist, gilt das fuer jede echte Region.
        /// </summary>
        public bool IsRegionOfferable(string regionId)
        {
            // Empty ids and pseudo regions are never offered.
            if (string.IsNullOrEmpty(regionId) || DisplayMapCatalog.IsPseudoRegion(regionId))
            {
                return false;
            }

            // Until the remote catalog has loaded, every real id is offered, because the local
            // catalog may be incomplete.
            if (!this.isRemoteCatalogLoaded)
            {
                return true;
            }
            // After loading, a region is offered if either catalog lists it or its display map is
            // installed.
            return this.displayCatalog.Catalog.Any(r => string.Equals(r.Id, regionId, StringComparison.OrdinalIgnoreCase))
                || this.routingCatalog.Catalog.Any(r => string.Equals(r.Id, regionId, StringComparison.OrdinalIgnoreCase))
                || this.displayCatalog.IsInstalled(regionId);
        }

        /// <summary>
        /// Ungefaehre Groesse einer Region laut Katalog – Anzeigekarte und Wegenetz zusammen.
        /// </summary>
        public long ApproxRegionSizeBytes(string regionId)
        {
            try
            {
                if (string.IsNullOrEmpty(regionId))
                {
                    return 0;
                }

                // A region missing from a catalog adds 0. Example: a 300 MB display entry and no
                // routing entry give 300 MB.
                DisplayMapRegion display = this.displayCatalog.Catalog.FirstOrDefault(r => string.Equals(r.Id, regionId, StringComparison.OrdinalIgnoreCase));
                ValhallaRegion valhalla = this.routingCatalog.Catalog.FirstOrDefault(r => string.Equals(r.Id, regionId, StringComparison.OrdinalIgnoreCase));
                return (display?.ApproxSizeBytes ?? 0) + (valhalla?.ApproxSizeBytes ?? 0);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ApproxRegionSizeBytes failed: {ex}", "Error");
                return 0;
            }
        }

        /// <summary>
        /// <c>true</c>, wenn ein Teil der Region, den der Katalog fuehrt, nicht installiert ist.
        /// </summary>
        public bool HasMissingParts(string regionId) => IsMapMissing(regionId) || IsRoutingMissing(regionId);

        /// <summary>
        /// Ungefaehre Groesse der noch fehlenden Teile einer Region laut Katalog.
        /// </summary>
        public long PendingApproxRegionSizeBytes(string regionId)
        {
            try
            {
                if (string.IsNullOrEmpty(regionId))
                {
                    return 0;
                }

                long total = 0;
                // Only parts that are listed in their catalog but not installed add to the total.
                // Example: map installed and routing missing at 150 MB gives 150 MB.
                if (this.IsMapMissing(regionId))
                {
                    DisplayMapRegion display = this.displayCatalog.Catalog.FirstOrDefault(r => string.Equals(r.Id, regionId, StringComparison.OrdinalIgnoreCase));
                    total += display?.ApproxSizeBytes ?? 0;
                }

                if (this.IsRoutingMissing(regionId))
                {
                    ValhallaRegion valhalla = this.routingCatalog.Catalog.FirstOrDefault(r => string.Equals(r.Id, regionId, StringComparison.OrdinalIgnoreCase));
                    total += valhalla?.ApproxSizeBytes ?? 0;
                }

                return total;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.PendingApproxRegionSizeBytes failed: {ex}", "Error");
                return 0;
            }
        }

        /// <summary>
        /// Groesse der bereits teilweise geladenen Daten einer Region.
        /// </summary>
        public long PartialRegionSizeBytes(string regionId)
        {
            try
            {
                if (string.IsNullOrEmpty(regionId))
                {
                    return 0;
                }

                // Adds the partial bytes reported by both catalogs for the region.
                return this.displayCatalog.PartialSizeBytes(regionId) + this.routingCatalog.PartialSizeBytes(regionId);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.PartialRegionSizeBytes failed: {ex}", "Error");
                return 0;
            }
        }

        /// <summary>
        /// Stößt das Laden beider Kataloge aus dem Netz im Hintergrund an. Ein Fehler wird nur protokolliert.
        /// </summary>
        public async void EnsureRemoteCatalogAsync(bool forceRetry = false)
        {
            try
            {
                // Fire-and-forget wrapper around EnsureRemoteCatalogReadyAsync; errors are only
                // logged.
                await this.EnsureRemoteCatalogReadyAsync(forceRetry).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.EnsureRemoteCatalogAsync failed: {ex}", "Warning");
            }
        }

        /// <summary>
        /// Laedt beide Kataloge aus dem Netz, falls das noch nicht geschehen ist. Ein laufender Versuch wird
        /// weitergereicht; nach einem abgeschlossenen Versuch beginnt ein neuer erst nach einer Wartezeit,
        /// ausser er wird erzwungen.
        /// </summary>
        public Task EnsureRemoteCatalogReadyAsync(bool forceRetry = false)
        {
            // Once loaded, later calls finish immediately without touching the network.
            if (this.isRemoteCatalogLoaded)
            {
                return Task.CompletedTask;
            }

            if (this.remoteCatalogTask != null)
            {
                // A running attempt is shared, and forceRetry does not start a second one
                // alongside it.
                if (!this.remoteCatalogTask.IsCompleted)
                {
                    return this.remoteCatalogTask;
                }

                // Ein neuer Versuch erst nach Ablauf der Wartezeit, ausser er wird erzwungen.
                if (!forceRetry && DateTime.UtcNow - this.lastRemoteCatalogAttemptUtc < RemoteCatalogRetryDelay)
                {
                    return this.remoteCatalogTask;
                }
            }

            // The timestamp is set when an attempt starts and set again on failure, so the wait is
            // counted from the end of a failed attempt.
            this.lastRemoteCatalogAttemptUtc = DateTime.UtcNow;
            this.remoteCatalogTask = this.LoadRemoteCatalogCoreAsync();
            return this.remoteCatalogTask;
        }

        /// <summary>
        /// Catches every exception, so the returned task never faults; callers that await it check
        /// isRemoteCatalogLoaded to learn the outcome.
        /// </summary>
        private async Task LoadRemoteCatalogCoreAsync()
        {
            try
            {
                Task<IReadOnlyList<DisplayMapRegion>> displayRefresh = this.displayCatalog.RefreshCatalogAsync();
                Task<IReadOnlyList<ValhallaRegion>> valhallaRefresh = this.routingCatalog.RefreshCatalogAsync();
                await Task.WhenAll(displayRefresh, valhallaRefresh).ConfigureAwait(true);
                // Set only after both refreshes succeeded, so a half-finished load leaves the flag
                // false.
                this.isRemoteCatalogLoaded = true;

                this.ApplyCatalogBoundsToRegionInfo();

                // Die Kartenliste und die Schnellumschaltung übernehmen den neuen Katalog.
                this.Reload();
                // The quick toggle is updated after the rebuild, so it sees the new list.
                this.mainViewModel?.UpdateQuickOfflineToggle();

                // Redraws the coverage viewer if it is open; ApplyCatalogBoundsToRegionInfo may
                // already have redrawn it.
                if (OfflineCoverageViewer.Instance.IsShown)
                {
                    OfflineCoverageViewer.Instance.Redraw();
                }
            }
            catch (Exception ex)
            {
                // Marks the failure time, so the retry delay runs from here.
                this.lastRemoteCatalogAttemptUtc = DateTime.UtcNow;
                Trace.WriteLine($"OfflineMapsViewModel.LoadRemoteCatalogCoreAsync failed: {ex}", "Warning");
            }
        }

        /// <summary>
        /// Übernimmt die Regionsgrenzen aus dem Wegenetz-Katalog und zeichnet die Abdeckungsanzeige neu,
        /// falls sich etwas geaendert hat und sie offen ist.
        /// </summary>
        private void ApplyCatalogBoundsToRegionInfo()
        {
            try
            {
                // The result of ApplyCatalogBounds decides whether a redraw is needed, and the
                // redraw only happens while the viewer is shown.
                if (OfflineRegionInfo.ApplyCatalogBounds(this.routingCatalog.Catalog) && OfflineCoverageViewer.Instance.IsShown)
                {
                    OfflineCoverageViewer.Instance.Redraw();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ApplyCatalogBoundsToRegionInfo failed: {ex}", "Warning");
            }
        }

        public string DisplayNameOf(string regionId)
        {
            // Uses the listed entry's name, or the formatted id when the region is not listed; it
            // does not search the catalogs like NameOf.
            OfflineMapItemViewModel item = this.Maps.FirstOrDefault(m => string.Equals(m.Id, regionId, StringComparison.OrdinalIgnoreCase));
            return item?.Name ?? OfflineCoverageBounds.PrettyId(regionId);
        }

        /// <summary>
        /// Die aktive Region (fest vom Nutzer gewaehlt, nicht von der Ansicht abgeleitet).
        /// </summary>
        public string ActiveRegionId
        {
            get
            {
                if (!this.isActiveRegionIdKnown)
                {
                    // A null configuration gives a null id but still marks the value as known, so
                    // the file is not read again until the cache is invalidated.
                    OfflineMapsConfiguration configuration = OfflineMapsConfiguration.Load();
                    this.activeRegionIdCache = configuration?.ActiveRegionId;
                    this.isActiveRegionIdKnown = true;
                }

                return this.activeRegionIdCache;
            }
        }

        private void InvalidateActiveRegionId()
        {
            // The next read of ActiveRegionId loads the configuration again.
            this.isActiveRegionIdKnown = false;
            this.activeRegionIdCache = null;
        }

        /// <summary>
        /// Region als aktive Offline-Region festlegen und die Anzeige neu aufbauen.
        /// </summary>
        public void ActivateRegion(string regionId)
        {
            // Shorthand that always rebuilds the map.
            this.ActivateRegion(regionId, true);
        }

        /// <summary>
        /// Region als aktive Offline-Region festlegen – optional, ohne die Anzeige sofort neu aufzubauen.
        /// </summary>
        /// <param name="regionId">Id der Region.</param>
        /// <param name="refreshMap">True, wenn die Anzeige sofort neu aufgebaut werden soll.</param>
        public void ActivateRegion(string regionId, bool refreshMap)
        {
            try
            {
                // Without a configuration nothing changes, not even the catalog markers.
                OfflineMapsConfiguration configuration = OfflineMapsConfiguration.Load();
                if (configuration == null)
                {
                    return;
                }

                configuration.ActiveRegionId = regionId;
                configuration.Save();
                // Invalidated after saving, so the next read returns the id just stored.
                this.InvalidateActiveRegionId();

                // A region with routing but no display map is allowed; this only logs which data
                // will back the map.
                if (this.IsRegionRoutingOnly(regionId))
                {
                    Trace.WriteLine(
                        $"OfflineMapsViewModel: Region „{regionId}\" ist jetzt aktiv, bringt aber KEINE Anzeigekarte mit (map.pmtiles fehlt). Als Untergrund dient die weltweite Uebersichtskarte 'world\\map.pmtiles', das Offline-Routing kommt aus der 'tiles.tar' dieser Region.",
                        "Info");
                }

                try
                {
                    // A failure to set the catalog markers is logged, but the entries and the list
                    // are still refreshed.
                    this.displayCatalog.ActiveRegionId = regionId;
                    this.routingCatalog.ActiveRegionId = regionId;
                }
                catch (Exception markerEx)
                {
                    Trace.WriteLine($"OfflineMapsViewModel: active.txt nicht schreibbar: {markerEx}", "Warning");
                }

                foreach (OfflineMapItemViewModel item in this.Maps)
                {
                    // Every entry re-reads its state, so the active flag moves to the new region.
                    item.RefreshState();
                }

                this.RaiseListChanged();
                if (refreshMap)
                {
                    this.RefreshMap();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.ActivateRegion failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Macht eine gerade geladene Region zur aktiven Offline-Region, wenn sie den Kartenausschnitt
        /// beruehrt und noch nicht aktiv ist. Liegt sie ausserhalb, bleibt die bisherige Region aktiv.
        /// </summary>
        public void TryActivateAfterDownload(string regionId)
        {
            try
            {
                // Empty ids and pseudo regions never become active automatically.
                if (string.IsNullOrEmpty(regionId) || DisplayMapCatalog.IsPseudoRegion(regionId))
                {
                    return;
                }

                if (string.Equals(this.ActiveRegionId, regionId, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // The current map view comes from MainViewModel.Current, not from the stored
                // field; without a map or bounds nothing happens.
                var map = MainViewModel.Current?.Map;
                var bounds = map?.BoundingRectangle;
                if (bounds == null)
                {
                    return;
                }

                // Only installed regions come back from this query, so the downloaded region must
                // already count as available to be activated.
                IReadOnlyList<string> touched = this.InstalledRegionsIntersecting(bounds.West, bounds.South, bounds.East, bounds.North);
                if (touched == null || !touched.Any(id => string.Equals(id, regionId, StringComparison.OrdinalIgnoreCase)))
                {
                    Trace.WriteLine($"OfflineMapsViewModel.TryActivateAfterDownload: „{regionId}\" liegt nicht im angezeigten Ausschnitt - sie wird NICHT von selbst aktiviert.", "Information");
                    return;
                }

                Trace.WriteLine($"OfflineMapsViewModel.TryActivateAfterDownload: „{regionId}\" ueberschneidet sich mit dem Kartenausschnitt und wird zur aktiven Offline-Region.", "Information");
                // The map is rebuilt right away only when it is in offline mode.
                bool refreshMap = MainViewModel.Current?.MapMode == MapModeEnum.OfflineMap;
                this.ActivateRegion(regionId, refreshMap);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.TryActivateAfterDownload failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Alle installierten Regionen (Karte oder Wegenetz), deren Grenzen den Kartenausschnitt überschneiden.
        /// </summary>
        public IReadOnlyList<string> InstalledRegionsIntersecting(double west, double south, double east, double north)
        {
            try
            {
                // Without known region bounds the result is an empty list.
                IReadOnlyDictionary<string, RegionBounds> boundsById = OfflineRegionInfo.Bounds;
                if (boundsById == null || boundsById.Count == 0)
                {
                    return new List<string>();
                }

                // Intersecting regions are filtered to those that are not pseudo regions and have
                // display or routing data installed.
                return OfflineCoverageBounds.RegionsIntersecting(boundsById, west, south, east, north)
                    .Where(id => !DisplayMapCatalog.IsPseudoRegion(id) && this.IsRegionAvailable(id))
                    .ToList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.InstalledRegionsIntersecting failed: {ex}", "Error");
                return new List<string>();
            }
        }

        /// <summary>
        /// Alle installierten Regionen, deren Grenzen den gesamten Kartenausschnitt (Ecken UND Mitte)
        /// umfassen – auch über eine Staatsgrenze hinweg.
        /// </summary>
        public IReadOnlyList<string> InstalledRegionsCovering(double west, double south, double east, double north, double centerLon, double centerLat)
        {
            try
            {
                IReadOnlyDictionary<string, RegionBounds> boundsById = OfflineRegionInfo.Bounds;
                if (boundsById == null || boundsById.Count == 0)
                {
                    return new List<string>();
                }

                // Example: a view with west 10, south 47, east 12, north 48 and centre 11/47.5
                // checks the points (10,47), (12,47), (10,48), (12,48) and (11,47.5).
                var points = new[]
                {
                    new OfflineCoverageBounds.GeoPoint(west, south),
                    new OfflineCoverageBounds.GeoPoint(east, south),
                    new OfflineCoverageBounds.GeoPoint(west, north),
                    new OfflineCoverageBounds.GeoPoint(east, north),
                    new OfflineCoverageBounds.GeoPoint(centerLon, centerLat),
                };

                // The cross-border check is passed along to the covering test; the result is
                // filtered like InstalledRegionsIntersecting.
                return OfflineCoverageBounds.RegionsCoveringAll(
                        boundsById,
                        points,
                        OfflineRegionInfo.IsCrossBorder)
                    .Where(id => !DisplayMapCatalog.IsPseudoRegion(id) && this.IsRegionAvailable(id))
                    .ToList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.InstalledRegionsCovering failed: {ex}", "Error");
                return new List<string>();
            }
        }

        /// <summary>
        /// Aktive Region aufgeben, damit die Anzeige wieder dynamisch wird.
        /// </summary>
        public void DeactivateRegion()
        {
            try
            {
                // Mirrors ActivateRegion with a null id, but always rebuilds the map.
                OfflineMapsConfiguration configuration = OfflineMapsConfiguration.Load();
                if (configuration == null)
                {
                    return;
                }

                configuration.ActiveRegionId = null;
                configuration.Save();
                this.InvalidateActiveRegionId();

                try
                {
                    this.displayCatalog.ActiveRegionId = null;
                    this.routingCatalog.ActiveRegionId = null;
                }
                catch (Exception markerEx)
                {
                    Trace.WriteLine($"OfflineMapsViewModel: active.txt nicht schreibbar: {markerEx}", "Warning");
                }

                foreach (OfflineMapItemViewModel item in this.Maps)
                {
                    item.RefreshState();
                }

                this.RaiseListChanged();
                this.RefreshMap();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsViewModel.DeactivateRegion failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Gibt an, ob die Region Daten – Anzeigekarte oder Wegenetz – enthält.
        /// </summary>
        public bool IsRegionAvailable(string regionId)
        {
            // Either part is enough; this is the availability test used by the intersect and cover
            // queries.
            return this.displayCatalog.IsInstalled(regionId) || this.routingCatalog.IsInstalled(regionId);
        }

        /// <summary>
        /// Gibt an, dass die Region nur Wegenetz-Daten (tiles.tar), aber *keine* eigene Anzeigekarte (map.pmtiles)
        /// hat. Als Offline-Kartenanzeige dient dann die weltweite Übersichtskarte „world".
        /// </summary>
        public bool IsRegionRoutingOnly(string regionId)
        {
            if (string.IsNullOrEmpty(regionId) || DisplayMapCatalog.IsPseudoRegion(regionId))
            {
                return false;
            }

            // True only with routing installed and no installed display map for the same id.
            return this.routingCatalog.IsInstalled(regionId) && !this.displayCatalog.IsInstalled(regionId);
        }

        /// <summary>
        /// Gibt an, dass eine Anzeigekarte (map.pmtiles) zur Region gehört, aber noch nicht installiert ist.
        /// Nur für bekannte Katalogregionen – eine völlig fremde Region-Id gilt nicht als „fehlend", sondern als unbekannt.
        /// </summary>
        public bool IsMapMissing(string regionId)
        {
            if (string.IsNullOrEmpty(regionId) || DisplayMapCatalog.IsPseudoRegion(regionId))
            {
                return false;
            }

            // An id the display catalog does not list is never missing, even when nothing is
            // installed for it.
            bool knownInCatalog = this.displayCatalog.Catalog.Any(r => string.Equals(r.Id, regionId, StringComparison.OrdinalIgnoreCase));
            return knownInCatalog && !this.displayCatalog.IsInstalled(regionId);
        }

        /// <summary>
        /// Gibt an, dass ein Wegenetz (tiles.tar) zur Region gehört, aber noch nicht installiert ist.
        /// </summary>
        public bool IsRoutingMissing(string regionId)
        {
            if (string.IsNullOrEmpty(regionId) || DisplayMapCatalog.IsPseudoRegion(regionId))
            {
                return false;
            }

            // Same rule for routing: only ids listed in the routing catalog can be missing.
            bool knownInCatalog = this.routingCatalog.Catalog.Any(r => string.Equals(r.Id, regionId, StringComparison.OrdinalIgnoreCase));
            return knownInCatalog && !this.routingCatalog.IsInstalled(regionId);
        }
    }
}
