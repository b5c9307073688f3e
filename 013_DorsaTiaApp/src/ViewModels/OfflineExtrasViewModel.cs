/*
 * Together these view models run the panel for offline extras. OfflineExtrasViewModel creates one
 * OfflineExtraItemViewModel for each of four data kinds: world map, curvy data, elevation and
 * hillshade. It gives each item a delete callback and forwards the items' Changed and TiersChanged
 * events, and its confirmation prompts are set by the window view. Each item asks
 * OfflineSetupService whether its data is installed and starts downloads or update checks through
 * RunAsync with a progress reporter. It also holds a cancellation source only while busy and
 * re-evaluates its commands from IsBusy and IsInstalled. For curvy data, the checkboxes read and
 * write tier choices straight into settings through CurvyTierSettings, and the hint flags are
 * derived from those settings and a scenic-layer probe.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Maps;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Services;
using DorsaTia.Elevation;

namespace DorsaTia.App.ViewModels;

public partial class OfflineExtraItemViewModel : ObservableObject
{
        /// <summary>
        ///     Kurvendaten (Kurven/Bergpässe/Orientierung/Modus) einzeln an- und abwählbar. Der persistierte Werte
        ///     sind die einzige Wahrheit; die Flags halten nur, was die Checkboxen zeigen.
        /// </summary>
        [ObservableProperty]
        private bool _tier1Enabled = true;

        [ObservableProperty]
        private bool _tier2Enabled = true;

        [ObservableProperty]
        private bool _tier3Enabled = true;

        [ObservableProperty]
        private bool _scenicTopEnabled = true;

        /// <summary>
        /// Unlike the other four flags this one starts false. Curvy items overwrite all five from
        /// settings in the constructor, while other kinds keep these defaults.
        /// </summary>
        [ObservableProperty]
        private bool _scenicGoodEnabled;

        [ObservableProperty]
        private bool _isInstalled;

        [ObservableProperty]
        private bool _isBusy;

    [ObservableProperty]
    private int _progressPercent;

    [ObservableProperty]
    private string _statusText = "";

    private readonly OfflineSetupService _setup;
    private readonly global::System.Func<global::System.Threading.Tasks.Task<bool> > _delete;
    /// <summary>
    /// Holds a source only while a download or update check runs; it is created at the start and
    /// disposed and set to null in finally. While idle, Cancel hits null and does nothing.
    /// </summary>
    private global::System.Threading.CancellationTokenSource _cts;
    private readonly global::DorsaTia.Core.Services.ISettingsService _settings;
    /// <summary>
    /// True while LoadTiers copies settings into the flags, so the generated change handlers do not
    /// write the same values straight back.
    /// </summary>
    private bool _loadingTiers;

    /// <summary>
    /// settings defaults to null; the hint properties check for that. Tiers are loaded before
    /// RefreshState, so the checkboxes already show the saved choice when IsInstalled is first set.
    /// </summary>
    public OfflineExtraItemViewModel(global::DorsaTia.App.Services.OfflineSetupService setup, global::DorsaTia.App.Services.OfflineSetupItemKind kind, string name, string hint, long approxSize, global::System.Func<global::System.Threading.Tasks.Task<bool> > delete, global::DorsaTia.Core.Services.ISettingsService settings = default(global::DorsaTia.Core.Services.ISettingsService)) {
        this._setup = setup;
        this._delete = delete;
        this._settings = settings;
        this.Kind = kind;
        this.Name = name;
        this.Hint = hint;
        this.ApproxSize = approxSize;
        if (this.HasTiers) {
         this.LoadTiers();
        }
        this.RefreshState();
    }

    /// <summary>true, wenn die Kurvendaten einzeln gewählt werden können (nicht bei Satellitenbildern).</summary>
    public bool HasTiers => this.Kind == global::DorsaTia.App.Services.OfflineSetupItemKind.CurvyData;

    /// <summary>Eine Stufen-Auswahl wurde geändert.</summary>
    public event global::System.Action TiersChanged;

    /// <summary>Liest die gewählten Stufen neu aus den Einstellungen.</summary>
    public void ReloadTiers() {
        if (!this.HasTiers) {
         return;
        }
        this.LoadTiers();
        this.RaiseHiddenHints();
    }

    /// <summary>
    /// Assigning the properties fires the OnTierXEnabledChanged handlers; the guard flag makes
    /// PersistTier skip them for the whole copy.
    /// </summary>
    private void LoadTiers() {
        this._loadingTiers = true;
        var t = CurvyTierSettings.Read(this._settings); // persistierte Werte sind die einzige Wahrheit
        this.Tier1Enabled = t.Tier1;
        this.Tier2Enabled = t.Tier2;
        this.Tier3Enabled = t.Tier3;
        this.ScenicTopEnabled = t.ScenicTop;
        this.ScenicGoodEnabled = t.ScenicGood;
        this._loadingTiers = false;
    }

    /// <summary>
    /// The number passed to PersistTier selects which setting CurvyTierSettings.Write updates: 1 to
    /// 3 are the curve tiers, 4 is scenic top and 5 is scenic good.
    /// </summary>
    partial void OnTier1EnabledChanged(bool value) => this.PersistTier(1, value);

    partial void OnTier2EnabledChanged(bool value) => this.PersistTier(2, value);

    partial void OnTier3EnabledChanged(bool value) => this.PersistTier(3, value);

    partial void OnScenicTopEnabledChanged(bool value) => this.PersistTier(4, value);

    partial void OnScenicGoodEnabledChanged(bool value) => this.PersistTier(5, value);

    /// <summary>
    /// IsInstalled feeds CanDownload, CanDelete and CanCheckUpdate and all three hint properties,
    /// so all of them are re-evaluated.
    /// </summary>
    partial void OnIsInstalledChanged(bool value) {
        this.RefreshCommands();
        this.RaiseHiddenHints();
    }

    partial void OnIsBusyChanged(bool value) => this.RefreshCommands();

    /// <summary>Jedes einzelne Feld speichert sofort — bleibt das Fenster auch nur kurz offen, soll die
    /// Wahl schon wirken, nicht erst dann, wenn der Nutzer an den Fensterrand klickt.</summary>
    private void PersistTier(int tier, bool enabled) {
        // Beim Laden feuern die Änderungs-Handler ebenfalls — sonst würde beim Öffnen unnötig gespeichert.
        if (this._loadingTiers || !this.HasTiers) {
         return;
        }
        // The write must come before the hints are raised, because the hint getters re-read
        // settings, not the checkbox flags.
        CurvyTierSettings.Write(this._settings, tier, enabled);
        this.RaiseHiddenHints();
        // Fired after saving, so listeners (the parent forwards this to the map) read the new
        // values.
        this.TiersChanged?.Invoke();
    }

    /// <summary>Regler aus oder alle Stufen abgewählt, Daten installiert: die Karte zeigt keine
    /// Kurven. Ohne Daten gibt es im Verwalten-Bereich nichts Verstecktes.</summary>
    public bool IsCurvyHiddenHintVisible => this.HasTiers && this._settings != null && this.IsInstalled
                                         && (!CurvyTierSettings.IsCurvyActive(this._settings)
                                             || !CurvyTierSettings.Read(this._settings).IsAnyEnabled);

    /// <summary>Aussichtsebene vorhanden, aber abgeschaltet oder ohne gewählte Stufe: die Karte zeigt
    /// keine Aussichtsstrecken.</summary>
    public bool IsScenicHiddenHintVisible => this.HasTiers && this._settings != null && this.IsInstalled
                                          && this.HasScenicLayer
                                          && (!CurvyTierSettings.IsScenicActive(this._settings) || !this.ScenicLevelChosen);

    /// <summary>Kurvendaten installiert, aber ohne Aussichtsebene.</summary>
    public bool IsScenicLayerMissingHintVisible => this.HasTiers && this.IsInstalled && !this.HasScenicLayer;

    /// <summary>Prüft, ob die installierten Kurvendaten die Aussichtsebene enthalten; ohne Prüfung gilt
    /// sie als vorhanden.</summary>
    public global::System.Func<bool> ScenicLayerProbe { get; set; }

    private bool HasScenicLayer => this.ScenicLayerProbe?.Invoke() ?? true;
    /// <summary>
    /// Reads the stored values, not the ScenicTop/ScenicGood flags. With both stored as false this
    /// returns false, and the scenic hint shows if the layer exists.
    /// </summary>
    private bool ScenicLevelChosen {
        get {
         var t = CurvyTierSettings.Read(this._settings);
         return t.ScenicTop || t.ScenicGood;
        }
    }

    /// <summary>Die Hinweise hängen vom Regler und dem Besitz der Fahrstufen ab — wer den Zustand ändert,
    /// ruft dies auf, sonst bleibt je nur die halbe Einblendung stehen.</summary>
    private void RaiseHiddenHints() {
        this.OnPropertyChanged("IsScenicLayerMissingHintVisible");
        this.OnPropertyChanged("IsCurvyHiddenHintVisible");
        this.OnPropertyChanged("IsScenicHiddenHintVisible");
    }

    public global::DorsaTia.App.Services.OfflineSetupItemKind Kind { get; }
    public string Name { get; }
    public string Hint { get; }
    public long ApproxSize { get; }
    public event global::System.Action Changed;
        /// <summary>
        /// Computed, so RefreshState raises its change by hand. Installed items show a localized
        /// label instead of the size, e.g. an uninstalled curvy item shows its approximate size
        /// formatted by FormatSize.
        /// </summary>
        public string SizeText => this.IsInstalled
                           ? global::DorsaTia.App.Localization.Loc.Instance["OfflineExtras_Installed"]
                           : OfflineMapsViewModel.FormatSize(this.ApproxSize);

    /// <summary>
    /// Passes null as the second argument to IsInstalled. The generated setter raises
    /// OnIsInstalledChanged only on a real change, so the commands are re-evaluated here as well.
    /// </summary>
    public void RefreshState() {
        this.IsInstalled = this._setup.IsInstalled(this.Kind, null);
        this.OnPropertyChanged("SizeText");
        this.DownloadCommand.NotifyCanExecuteChanged();
        this.DeleteCommand.NotifyCanExecuteChanged();
        this.CancelCommand.NotifyCanExecuteChanged();
        this.CheckUpdateCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Installed data cannot be downloaded again through this command; replacing it goes through
    /// CheckUpdateAsync with ersetzen: true.
    /// </summary>
    private bool CanDownload() => !this.IsBusy && !this.IsInstalled;
    [RelayCommand(CanExecute = nameof(CanDownload))]
    private async Task DownloadAsync() => await this.LadenAsync(ersetzen: false);

    /// <summary>
    /// Same condition as HasTiers: only curvy data offers an update check.
    /// </summary>
    public bool HasUpdateCheck => this.Kind == global::DorsaTia.App.Services.OfflineSetupItemKind.CurvyData;
                /// <summary>
                /// Raised in RefreshCommands, because it depends on IsBusy and IsInstalled.
                /// </summary>
                public bool ShowUpdateButton => this.CanCheckUpdate();

    private bool CanCheckUpdate() => this.HasUpdateCheck && this.IsInstalled && !this.IsBusy;

    /// <summary>Rückfrage vor dem Übernehmen einer Aktualisierung.</summary>
    public global::System.Func<string, global::System.Threading.Tasks.Task<bool>> ConfirmUpdateAsync { get; set; }

    /// <summary>
    /// The check uses its own cancellation source, so Cancel also works during the search. IsBusy
    /// is reset in finally before the result is read, so the following LadenAsync can mark the item
    /// busy again.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCheckUpdate))]
    private async Task CheckUpdateAsync() {
        this.IsBusy = true;
        this.ProgressPercent = 0;
        this.StatusText = global::DorsaTia.App.Localization.Loc.Instance["CurvyUpdate_Searching"];
        this.RefreshCommands();
        this._cts = new global::System.Threading.CancellationTokenSource();
        global::DorsaTia.Core.OfflineMaps.CurvyUpdateResult ergebnis;
        try {
            ergebnis = await this._setup.CheckCurvyUpdateAsync(this._cts.Token);
        } catch (global::System.OperationCanceledException) {
            this.StatusText = "";
            return;
        } finally {
            this._cts?.Dispose();
            this._cts = null;
            this.IsBusy = false;
        }
        // Only UpToDate and NotCheckable end here. Every other state falls through to the
        // confirmation and a possible replacing download.
        switch (ergebnis.State) {
            case global::DorsaTia.Core.OfflineMaps.CurvyUpdateState.UpToDate:
                this.StatusText = global::DorsaTia.App.Localization.Loc.Instance["CurvyUpdate_UpToDate"];
                return;
            case global::DorsaTia.Core.OfflineMaps.CurvyUpdateState.NotCheckable:
                this.StatusText = global::DorsaTia.App.Localization.Loc.Instance["CurvyUpdate_ServerUnreachable"];
                return;
        }
        this.StatusText = "";
        // If the server reports no size, the approximate size is used; for curvy data the parent
        // passes 377487360 bytes, formatted by FormatSize.
        var groesse = OfflineMapsViewModel.FormatSize(ergebnis.RemoteBytes ?? this.ApproxSize);
        var frage = global::System.String.Format(global::DorsaTia.App.Localization.Loc.Instance["CurvyUpdate_Confirm"], groesse);
        // Without a confirmation callback nothing is downloaded. The parent wires it to answer
        // false when the window has set no prompt.
        if (this.ConfirmUpdateAsync != null && await this.ConfirmUpdateAsync(frage)) {
         await this.LadenAsync(ersetzen: true);
        }
    }

    /// <summary>
    /// ersetzen is false for a first download and true when an update replaces installed data. The
    /// service gets a one-element list holding just this item.
    /// </summary>
    private async Task LadenAsync(bool ersetzen) {
        this.IsBusy = true;
        this.ProgressPercent = 0;
        this.StatusText = "";
        this.RefreshCommands();
        this._cts = new global::System.Threading.CancellationTokenSource();
        try {
            var punkt = new global::DorsaTia.App.Services.OfflineSetupItem(this.Kind, null, this.Name, this.ApproxSize);
            var fortschritt = new global::System.Progress<global::DorsaTia.App.Services.OfflineSetupService.SetupProgress>(p =>
            {
                // Negative percentages are shown as 0, e.g. -1 becomes 0.
                this.ProgressPercent = p.Percent < 0 ? 0 : p.Percent;
                // With a known total the text shows done, total and percent; with a total of 0 or
                // less only the bytes done so far are shown.
                this.StatusText = p.TotalBytes > 0
                    ? global::System.String.Format(global::DorsaTia.App.Localization.Loc.Instance["Setup_ItemProgress"],
                            OfflineMapsViewModel.FormatSize(p.DoneBytes), OfflineMapsViewModel.FormatSize(p.TotalBytes), this.ProgressPercent)
                    : OfflineMapsViewModel.FormatSize(p.DoneBytes);
            });
            var geladen = await this._setup.RunAsync(new[] { punkt }, fortschritt, this._cts.Token, ersetzen);
            // A non-empty result means success and clears the text. Otherwise the text says
            // cancelled if the token was cancelled, or failed if it was not.
            this.StatusText = geladen.Count > 0
                     ? ""
                     : this._cts.IsCancellationRequested ? global::DorsaTia.App.Localization.Loc.Instance["Setup_Cancelled"]
                                                         : global::DorsaTia.App.Localization.Loc.Instance["Setup_Failed"];
        } finally {
            // Runs after success, failure or an exception: it clears the busy state, re-reads the
            // installed state and notifies the parent.
            this._cts?.Dispose();
            this._cts = null;
            this.IsBusy = false;
            this.RefreshState();
            this.Changed?.Invoke();
        }
    }

    /// <summary>
    /// Cancel is enabled only while a download or check runs, which is also the only time _cts is
    /// set.
    /// </summary>
    private bool CanCancel() => this.IsBusy;
    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel() => this._cts?.Cancel();

    private bool CanDelete() => !this.IsBusy && this.IsInstalled;
    [RelayCommand(CanExecute = nameof(CanDelete))]
    private async Task DeleteAsync() {
        // The callback handles both the confirmation and the deletion. False means declined or
        // failed, and the shown state stays as it is.
        var geloescht = await this._delete();
        if (!geloescht) {
         return;
        }
        this.RefreshState();
        this.Changed?.Invoke();
    }

    /// <summary>
    /// ShowUpdateButton is raised here because CanCheckUpdate has no property of its own that would
    /// notify the view.
    /// </summary>
    private void RefreshCommands() {
        this.DownloadCommand.NotifyCanExecuteChanged();
        this.CancelCommand.NotifyCanExecuteChanged();
        this.DeleteCommand.NotifyCanExecuteChanged();
        this.CheckUpdateCommand.NotifyCanExecuteChanged();
        this.OnPropertyChanged("ShowUpdateButton");
    }
}

/// <summary>
/// Owns the item list and the delete routines for each data kind. The window sets the confirmation
/// callbacks, and the map subscribes to TiersChanged and CurvyFileReleaseRequested.
/// </summary>
public class OfflineExtrasViewModel : ViewModelBase
{
    private readonly global::DorsaTia.Core.OfflineMaps.DisplayMapCatalog _display;
    private readonly global::DorsaTia.Core.Services.ISettingsService _settings;

    /// <summary>Eine Stufen-Checkbox hat sich geändert — die Karte muss die Kurven neu zeichnen.</summary>
    public event global::System.Action TiersChanged;

    /// <summary>Vor dem Löschen der Kurvendaten — der Besitzer soll die offene Datei freigeben, damit sie
    /// gelöscht werden kann.</summary>
    public event global::System.Action CurvyFileReleaseRequested;

    /// <summary>Liest die Stufen aller Einträge neu aus den Einstellungen.</summary>
    public void ReloadTiers() {
        // Items without tiers return at once, so only the curvy item re-reads settings.
        foreach (var eintrag in this.Items) {
         eintrag.ReloadTiers();
        }
    }

    /// <summary>Löschen nur nach Rückfrage — gesetzt von der Fensteransicht.</summary>
    public global::System.Func<string, global::System.Threading.Tasks.Task<bool> > ConfirmDeleteAsync { get; set; }

    /// <summary>Frage vor dem Übernehmen einer bereitstehenden Aktualisierung — gesetzt von der Fensteransicht.</summary>
    public global::System.Func<string, global::System.Threading.Tasks.Task<bool> > ConfirmUpdateAsync { get; set; }

    public event global::System.Action Changed;
    /// <summary>
    /// Filled once in the constructor, in the order world map, curvy data, elevation, hillshade.
    /// </summary>
    public global::System.Collections.ObjectModel.ObservableCollection<OfflineExtraItemViewModel> Items { get; } = new global::System.Collections.ObjectModel.ObservableCollection<OfflineExtraItemViewModel>();

    public OfflineExtrasViewModel(global::DorsaTia.App.Services.OfflineSetupService setup, global::DorsaTia.Core.OfflineMaps.DisplayMapCatalog display, global::DorsaTia.Core.Services.ISettingsService settings = default(global::DorsaTia.Core.Services.ISettingsService)) {
        this._display = display;
        this._settings = settings;
        // The world size comes from the catalog entry with id "world"; if that entry is missing,
        // the fixed byte count in the call is used.
        var welt = display.Catalog.FirstOrDefault(r => r.Id == "world");
        this.Add(setup, global::DorsaTia.App.Services.OfflineSetupItemKind.WorldMap, "Setup_WorldMap", "OfflineExtras_WorldHint", welt?.ApproxSizeBytes ?? 576716800L,
                 () => this.DeletePmTilesAsync("world", global::DorsaTia.App.Localization.Loc.Instance["Setup_WorldMap"]));
        this.Add(setup, global::DorsaTia.App.Services.OfflineSetupItemKind.CurvyData, "Setup_CurvyData", "OfflineExtras_CurvyHint", 377487360L, this.DeleteCurvyAsync);
        this.Add(setup, global::DorsaTia.App.Services.OfflineSetupItemKind.ElevationData, "Setup_ElevationData", "OfflineExtras_ElevationHint", 477102080L,
             () => this.DeleteElevationAsync());
        this.Add(setup, global::DorsaTia.App.Services.OfflineSetupItemKind.HillshadeData, "Setup_HillshadeData", "OfflineExtras_ReliefHint", 374341632L,
             () => this.DeleteReliefAsync());
    }

    /// <summary>
    /// Re-reads the installed state of every item, e.g. after data changed outside this panel.
    /// </summary>
    public void RefreshAll() {
        foreach (var eintrag in this.Items) {
         eintrag.RefreshState();
        }
    }

    private void Add(global::DorsaTia.App.Services.OfflineSetupService setup, global::DorsaTia.App.Services.OfflineSetupItemKind kind, string nameKey, string hintKey, long size, global::System.Func<global::System.Threading.Tasks.Task<bool> > delete) {
        // Name and hint are looked up in Loc once here, so a later language switch does not change
        // them.
        var eintrag = new OfflineExtraItemViewModel(setup, kind, global::DorsaTia.App.Localization.Loc.Instance[nameKey], global::DorsaTia.App.Localization.Loc.Instance[hintKey], size, delete, this._settings);
        // Ohne gesetzte Rückfrage wird keine Aktualisierung übernommen.
        eintrag.ConfirmUpdateAsync = frage => this.ConfirmUpdateAsync?.Invoke(frage) ?? global::System.Threading.Tasks.Task.FromResult(false);
        // Forwarding keeps the subscribers on the parent; they do not need to know the single
        // items.
        eintrag.Changed += () => this.Changed?.Invoke();
        eintrag.TiersChanged += () => this.TiersChanged?.Invoke();
        if (kind == global::DorsaTia.App.Services.OfflineSetupItemKind.CurvyData)
        {
         // The path is resolved again on each call, from the "CurvyDataPath" setting or the
         // display catalog's curvy file, so the hints follow a changed path.
         eintrag.ScenicLayerProbe = () => CurvyScenicLayer.IsPresent(CurvyDataLocator.ResolveEffectivePath(this._settings?.Get<string>("CurvyDataPath"), this._display.CurvyPmtilesPath()));
        }
        this.Items.Add(eintrag);
    }

    private async Task<bool> DeletePmTilesAsync(string regionId, string displayName) {
        // If no confirmation is set, deletion proceeds without asking.
        if (this.ConfirmDeleteAsync != null && !await this.ConfirmDeleteAsync(displayName)) {
         return false;
        }
        try {
         // Returns what TryDeleteRegion reports; an exception is traced and counts as not deleted.
         return this._display.TryDeleteRegion(regionId);
        } catch (global::System.Exception ex) {
         global::System.Diagnostics.Trace.WriteLine($"Löschen von '{regionId}' fehlgeschlagen: " + ex.Message);
         return false;
        }
    }

    private async Task<bool> DeleteCurvyAsync() {
        // Die Karte hält die Datei offen — darum wird das Löschen vorher angekündigt.
        var anzeigename = global::DorsaTia.App.Localization.Loc.Instance["Setup_CurvyData"];
        if (this.ConfirmDeleteAsync != null && !await this.ConfirmDeleteAsync(anzeigename)) {
         return false;
        }
        // The release is requested only after the user agrees, so declining leaves the map's open
        // file untouched.
        this.CurvyFileReleaseRequested?.Invoke();
        bool geloescht;
        try {
         geloescht = this._display.TryDeleteRegion("curvy");
        } catch (global::System.Exception ex) {
         global::System.Diagnostics.Trace.WriteLine("Löschen der Kurvendaten fehlgeschlagen: " + ex.Message);
         geloescht = false;
        }
        if (!geloescht) {
         // Die freigegebene Datei ist noch da — die Karte soll die Kurven wieder zeichnen.
         this.TiersChanged?.Invoke();
        }
        return geloescht;
    }

    /// <summary>Löscht beide Reliefkarten nach Rückfrage; eine fehlende wird übergangen.</summary>
    private async Task<bool> DeleteReliefAsync() {
        if (this.ConfirmDeleteAsync != null && !await this.ConfirmDeleteAsync(global::DorsaTia.App.Localization.Loc.Instance["Setup_HillshadeData"])) {
            return false;
        }
        // Each id is deleted on its own, and a failure on one does not stop the other. The result
        // is true even if neither existed.
        foreach (var kennung in new[] { "hillshade", "hillshade-detail" }) {
             try { this._display.Delete(kennung); } catch { /* nicht vorhanden */ }
        }
        return true;
    }

    private async Task<bool> DeleteElevationAsync() {
        if (this.ConfirmDeleteAsync != null && !await this.ConfirmDeleteAsync(global::DorsaTia.App.Localization.Loc.Instance["Setup_ElevationData"])) {
            return false;
        }
        try {
         // A single file holds the elevation data; a missing file counts as a successful deletion.
         var pfad = ElevationDataConfiguration.ElevationDataFilePath;
         if (File.Exists(pfad)) {
             File.Delete(pfad);
         }
         return true;
        } catch (global::System.Exception ex) {
         global::System.Diagnostics.Trace.WriteLine("Löschen der Höhendaten fehlgeschlagen: " + ex.Message);
         return false;
        }
    }
}
