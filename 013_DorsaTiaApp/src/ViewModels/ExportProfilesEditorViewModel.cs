/*
 * Edits the export profiles held in an ExportProfileStore by mirroring them into an observable
 * list and exposing one selected profile through bindable wrapper properties. Available targets,
 * formats and the Cap* visibility flags come from the provider descriptor that
 * ExportProviderRegistry returns for the selected profile's provider type. Selection or provider
 * changes go through RaiseSelectionDerived, which also calls RaiseOptionsDerived, while format,
 * target and refine edits call RaiseOptionsDerived alone. Add, copy and delete update both the
 * list and the store, and Save persists the store. A per-profile image gallery is rebuilt from the
 * profile's file names on each selection change, and the shaping option is reached only through
 * delegates set with BindAutoshaping.
 */
using System.Collections.ObjectModel;
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Core.Export;
using DorsaTia.Core.Helpers;
using System.Text.Json;
using Bitmap = Avalonia.Media.Imaging.Bitmap;

namespace DorsaTia.App.ViewModels
{
    /// <summary>
    /// Editor der Exportvorlagen:
    /// Provider, Ziel/Format, Prefix, Track, POIs, Kurvenpunkte, AutoRefine,
    /// Track-Split, Shaping. Bildergalerie je Profil.
    /// </summary>
    public partial class ExportProfilesEditorViewModel : ViewModelBase, IEinheitenAbhaengig
    {
        /// <summary>
        /// Shared store; every add or remove here is applied to both Profiles and the store so the
        /// two lists stay in step.
        /// </summary>
        private readonly ExportProfileStore _store;
        /// <summary>
        /// Culture given to new profiles when AddWithProvider receives none.
        /// </summary>
        private readonly string _culture;

        /// <summary>
        /// Holds the same ExportProfile instances as the store, so edits made through
        /// SelectedProfile change the store's objects directly.
        /// </summary>
        public ObservableCollection<ExportProfile> Profiles { get; } = new();

        // AppleMaps ist nur wählbar, wenn die Übergabe verfügbar ist.
        public IReadOnlyList<ExportProviderDescriptor> ProviderOptions { get; } =
            ExportProviderRegistry.All
                .Where(d => d.ProviderType != ExportRouteProviderType.DorsaTiaMobile
                         || DorsaTia.App.Services.TdmHandoffService.IstVerfuegbar)
                .ToList();
        /// <summary>
        /// Bitmaps for the selected profile's images, rebuilt by ReloadGallery;
        /// SelectedGalleryIndex is -1 whenever this list is empty.
        /// </summary>
        public ObservableCollection<GalleryImage> GalleryImages { get; } = new();
        /// <summary>
        /// The generated setter calls OnSelectedProfileChanged, which refreshes every derived
        /// property and the gallery.
        /// </summary>
        [ObservableProperty] private ExportProfile? _selectedProfile;
        [ObservableProperty] private int _selectedGalleryIndex = -1;
        /// <summary>
        /// Both stay null until BindAutoshaping runs; then the getter of SelectedAutoshaping falls
        /// back to AUTO and the setter writes nothing.
        /// </summary>
        private Func<string>? _shapingRead;
        private Action<string>? _shapingWrite;

        // === Optionslisten + Labels ===
        public IReadOnlyList<LabeledInt> RoutingPointsMaximumOptions { get; } =
        [
            new(29, $"29 {Loc.Instance["Ex_ViaPoints"]}"),
            new(50, $"50 {Loc.Instance["Ex_ViaPoints"]}"),
            new(100, $"100 {Loc.Instance["Ex_ViaPoints"]}"),
            new(256, $"256 {Loc.Instance["Ex_ViaPoints"]}"),
            new(512, $"512 {Loc.Instance["Ex_ViaPoints"]}"),
            new(int.MaxValue, Loc.Instance["Ex_AllViaPoints"]),
        ];

        /// <summary>
        /// Value 0 stands for an individually chosen count; selecting it also sets
        /// IsARIndividualNumberEnabled in the setter of SelectedAutoRefinePoints.
        /// </summary>
        public IReadOnlyList<LabeledInt> AutoRefinePointOptions { get; } =
        [
            new(0, Loc.Instance["Ex_ARPoints_Individual"]),
            new(2, Loc.Instance["Ex_ARPoints_2"]),
            new(10, Loc.Instance["Ex_ARPoints_10"]),
            new(16, Loc.Instance["Ex_ARPoints_16"]),
            new(25, Loc.Instance["Ex_ARPoints_25"]),
            new(29, Loc.Instance["Ex_ARPoints_29"]),
            new(49, Loc.Instance["Ex_ARPoints_49"]),
            new(100, Loc.Instance["Ex_ARPoints_100"]),
            new(102, Loc.Instance["Ex_ARPoints_102"]),
            new(256, Loc.Instance["Ex_ARPoints_256"]),
        ];

        /// <summary>
        /// Values are always kilometres even when labels show miles; the setter is private because
        /// EinheitGeaendert replaces the whole list.
        /// </summary>
        public IReadOnlyList<LabeledInt> AutoSplitMinDistanceOptions { get; private set; } =
            BuildAutoSplitMinDistanceOptions();

        /// <summary>
        /// Each value is the index into ShapingKeys that SelectedAutoshaping reads and writes.
        /// </summary>
        public IReadOnlyList<LabeledInt> AutoshapingOptions { get; } =
        [
            new(0, Loc.Instance["Mvm_ShapingOff"]),
            new(1, Loc.Instance["Mvm_ShapingAuto"]),
            new(2, Loc.Instance["Mvm_ShapingManual"]),
        ];
        /// <summary>
        /// Reihenfolge muss zu AutoshapingOptions passen (Index = Wert).
        /// </summary>
        private static readonly string[] ShapingKeys = ["OFF", "AUTO", "MANUAL"];

        /// <summary>
        /// Values 4 to 11 are the stored TrackAutoSplitOption codes for minimum distances 25 to 200
        /// in steps of 25; only the label carries the distance.
        /// </summary>
        public IReadOnlyList<LabeledInt> TrackAutoSplitOptions { get; } =
        [
            new(0, Loc.Instance["Ex_TrkSplit_None"]),
            new(1, Loc.Instance["Ex_TrkSplit_AllRoutePoints"]),
            new(2, Loc.Instance["Ex_TrkSplit_ViaPoints"]),
            new(3, Loc.Instance["Ex_TrkSplit_POIs"]),
            new(4, string.Format(Loc.Instance["Ex_TrkSplit_MinDistance"], 25)),
            new(5, string.Format(Loc.Instance["Ex_TrkSplit_MinDistance"], 50)),
            new(6, string.Format(Loc.Instance["Ex_TrkSplit_MinDistance"], 75)),
            new(7, string.Format(Loc.Instance["Ex_TrkSplit_MinDistance"], 100)),
            new(8, string.Format(Loc.Instance["Ex_TrkSplit_MinDistance"], 125)),
            new(9, string.Format(Loc.Instance["Ex_TrkSplit_MinDistance"], 150)),
            new(10, string.Format(Loc.Instance["Ex_TrkSplit_MinDistance"], 175)),
            new(11, string.Format(Loc.Instance["Ex_TrkSplit_MinDistance"], 200)),
        ];

        public ExportProfilesEditorViewModel(ExportProfileStore store, string culture)
        {
            _store = store;
            // Null or empty culture falls back to "de-DE".
            _culture = string.IsNullOrEmpty(culture) ? "de-DE" : culture;
            // Reload selects the first profile, which fires the selection handler and loads its
            // gallery.
            Reload();
        }

        /// <summary>
        /// Stored value stays the km number; in miles mode only the label converts it with
        /// Einheiten.DistanzWert and prints it without decimals, so the 10 entry is still saved as
        /// 10.
        /// </summary>
        private static IReadOnlyList<LabeledInt> BuildAutoSplitMinDistanceOptions()
            => [.. new[] { 10, 20, 50, 75, 100, 150, 200, 300, 400, 500 }
                .Select(km => new LabeledInt(km,
                    Einheiten.Meilen
                        ? $"{Einheiten.DistanzWert(km):0} {Loc.Instance["Ex_MiMinimumDistance"]}"
                        : $"{km} {Loc.Instance["Ex_KmMinimumDistance"]}"))];

        /// <summary>Einheitsumschaltung (IEinheitenAbhängig): Auswahlliste und
        /// beschriftete Werte werden lokalisiert neu aufgebaut.</summary>
        public void EinheitGeaendert()
        {
            // A new list instance is needed so the view picks up relabelled entries.
            AutoSplitMinDistanceOptions = BuildAutoSplitMinDistanceOptions();
            // An empty property name tells bindings that all properties changed, so
            // SelectedAutoSplitMinDistance is looked up again in the new list.
            OnPropertyChanged(string.Empty);
        }

        // === Derzeitiger Provider + Beschreibung ===
        public ExportProviderDescriptor CurrentDescriptor =>
            ExportProviderRegistry.Get(SelectedProfile?.ProviderType ?? ExportRouteProviderType.TDNative);

        /// <summary>
        /// Null without a selection; the setter switches provider and then repairs target and
        /// format.
        /// </summary>
        public ExportProviderDescriptor? SelectedProviderDescriptor
        {
            get => SelectedProfile is null ? null : ExportProviderRegistry.Get(SelectedProfile.ProviderType);
            set
            {
                // Nothing happens for null, no selection or an unchanged provider, so re-selecting
                // the same provider keeps the current target and format.
                if (value is null || SelectedProfile is null || SelectedProfile.ProviderType == value.ProviderType) return;
                // If the new provider's Targets list is empty, FirstOrDefault below stores the
                // enum's default value.
                SelectedProfile.ProviderType = value.ProviderType;
                // Ungültige Ziel-/Format-Auswahl nachziehen
                if (!value.Targets.Contains(SelectedProfile.ExportRouteTarget))
                    SelectedProfile.ExportRouteTarget = value.Targets.FirstOrDefault();
                // Same repair for the format: a format the new provider lacks is replaced by its
                // first format.
                if (!value.Formats.Contains(SelectedProfile.ExportRouteFormat))
                    SelectedProfile.ExportRouteFormat = value.Formats.FirstOrDefault();
                // Provider change alters the descriptor, so all capability flags and option lists
                // are announced again.
                RaiseSelectionDerived();
            }
        }

        /// <summary>
        /// Both lists follow CurrentDescriptor, which uses TDNative when nothing is selected.
        /// </summary>
        public IReadOnlyList<ExportRouteTarget> AvailableTargets => CurrentDescriptor.Targets;
        public IReadOnlyList<ExportRouteFormat> AvailableFormats => CurrentDescriptor.Formats;

        public ExportRouteTarget SelectedTarget
        {
            // FileSystem is only shown while no profile is selected; writes are dropped then.
            get => SelectedProfile?.ExportRouteTarget ?? ExportRouteTarget.FileSystem;
            set { if (SelectedProfile is not null) { SelectedProfile.ExportRouteTarget = value; RaiseOptionsDerived(); } }
        }

        public ExportRouteFormat SelectedFormat
        {
            get => SelectedProfile?.ExportRouteFormat ?? default(ExportRouteFormat);
            set { if (SelectedProfile is not null) { SelectedProfile.ExportRouteFormat = value; RaiseOptionsDerived(); } }
        }

        public LabeledInt? SelectedRoutingPointsMaximum
        {
            // Returns null when the stored maximum is not one of the six offered values, and also
            // without a selection, because 0 is not offered.
            get => RoutingPointsMaximumOptions.FirstOrDefault(o => o.Value == (SelectedProfile?.RoutingPointsMaximum ?? 0));
            set { if (SelectedProfile is not null && value is not null) SelectedProfile.RoutingPointsMaximum = value.Value; }
        }
        /// <summary>
        /// The maximum via-point picker only matters for the MaxViaPoints format.
        /// </summary>
        public bool IsMaxViaPointsVisible => SelectedFormat == ExportRouteFormat.MaxViaPoints;

        public LabeledInt? SelectedAutoRefinePoints
        {
            // Without a selection this resolves to the 0 entry, the individual option.
            get => AutoRefinePointOptions.FirstOrDefault(o => o.Value == (SelectedProfile?.ARMaxNumber ?? 0));
            set
            {
                if (SelectedProfile is null || value is null) return;
                SelectedProfile.ARMaxNumber = value.Value;
                // Choosing 0 turns on the individual count; any fixed count turns it off.
                SelectedProfile.IsARIndividualNumberEnabled = value.Value == 0;
                OnPropertyChanged(nameof(IsAutoRefineIndividual));
            }
        }

        /// <summary>
        /// Read from the profile flag that the SelectedAutoRefinePoints setter maintains.
        /// </summary>
        public bool IsAutoRefineIndividual => SelectedProfile?.IsARIndividualNumberEnabled ?? false;

        public bool IsAutoRefineEnabled
        {
            get => SelectedProfile?.IsAREnabled ?? false;
            set { if (SelectedProfile is not null) { SelectedProfile.IsAREnabled = value; RaiseOptionsDerived(); } }
        }

        /// <summary>
        /// Capability flags read from the current descriptor; RaiseSelectionDerived re-announces
        /// them on provider change.
        /// </summary>
        public bool CapAutoRefine => CurrentDescriptor.Capabilities.AutoRefine;
        public bool CapApplication => CurrentDescriptor.Capabilities.Application;
        public bool CapShapingPoints
        {
            get
            {
                var c = CurrentDescriptor.Capabilities;
                // Shaping points require the capability; if the provider also demands an optimized
                // format, only the two BaseCamp optimized formats qualify.
                if (!c.ShapingPoints) return false;
                return !c.ShapingPointsNeedsOptimizedFormat
                       || SelectedFormat is ExportRouteFormat.BaseCampOptimizedRoute or ExportRouteFormat.BaseCampOptimizedRouteAutoRefine;
            }
        }
        /// <summary>
        /// Memory-card option only applies when exporting to a device.
        /// </summary>
        public bool CapMemoryCard => CurrentDescriptor.Capabilities.GarminMemoryCard
                                     && SelectedTarget == ExportRouteTarget.Device;
        public bool CapIgnoreHighways
        {
            get
            {
                var c = CurrentDescriptor.Capabilities;
                // Uses the same optimized-format flag as shaping points, but only the AutoRefine
                // variant of the BaseCamp optimized format passes.
                if (!c.RefineIgnoreHighways) return false;
                return !c.ShapingPointsNeedsOptimizedFormat
                       || SelectedFormat == ExportRouteFormat.BaseCampOptimizedRouteAutoRefine;
            }
        }
        public bool CapOpenInPortal => CurrentDescriptor.Capabilities.OpenInPortal;
        /// <summary>
        /// These flag an Undefined target or format so the view can point out an incomplete
        /// profile.
        /// </summary>
        public bool HasNoTarget => SelectedTarget == ExportRouteTarget.Undefined;
        public bool HasNoFormat => SelectedFormat == ExportRouteFormat.Undefined;

        public LabeledInt? SelectedAutoSplitMinDistance
        {
            // Stored distance is cast to int and matched; with no match the 100 km entry is shown,
            // e.g. a stored 120 displays 100 but the profile keeps 120 until the user picks a
            // value.
            get => AutoSplitMinDistanceOptions.FirstOrDefault(o => o.Value == (int)(SelectedProfile?.AutoSplitMinDistance ?? 0))
                   ?? AutoSplitMinDistanceOptions.FirstOrDefault(o => o.Value == 100);
            set { if (SelectedProfile is not null && value is not null) SelectedProfile.AutoSplitMinDistance = value.Value; }
        }

        public LabeledInt? SelectedAutoshaping
        {
            get
            {
                // Upper-casing lets "auto" match; an unknown key gives index -1, which falls back
                // to entry 1, AUTO.
                var key = (_shapingRead?.Invoke() ?? "AUTO").ToUpperInvariant();
                int idx = System.Array.IndexOf(ShapingKeys, key);
                return AutoshapingOptions[idx < 0 ? 1 : idx];
            }
            set
            {
                if (value is null) return;
                // Clamping to 0..2 keeps the index inside ShapingKeys.
                _shapingWrite?.Invoke(ShapingKeys[Math.Clamp(value.Value, 0, 2)]);
                OnPropertyChanged(nameof(SelectedAutoshaping));
            }
        }

        /// <summary>
        /// Connects the shaping option to storage outside the profile; the notification makes the
        /// view read the new source at once.
        /// </summary>
        public void BindAutoshaping(Func<string> read, Action<string> write)
        {
            _shapingRead = read;
            _shapingWrite = write;
            OnPropertyChanged(nameof(SelectedAutoshaping));
        }

        public LabeledInt? SelectedTrackAutoSplitOption
        {
            get => TrackAutoSplitOptions.FirstOrDefault(o => o.Value == (SelectedProfile?.TrackAutoSplitOption ?? 0));
            set { if (SelectedProfile is not null && value is not null) SelectedProfile.TrackAutoSplitOption = value.Value; }
        }

        // Anwendungspfad als einfacher Text.
        public string ApplicationPath
        {
            // Only a JSON string under "Application" counts; a missing key, another value kind or
            // a null Extra yields an empty string.
            get => SelectedProfile?.Extra?.TryGetValue("Application", out var v) == true
                   && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
            set
            {
                if (SelectedProfile is null) return;
                SelectedProfile.Extra ??= new Dictionary<string, JsonElement>();
                // Serializing then parsing turns the text into a String JsonElement; Clone makes
                // it independent of the parsed document, and null is stored as "".
                SelectedProfile.Extra["Application"] =
                    JsonDocument.Parse(JsonSerializer.Serialize(value ?? "")).RootElement.Clone();
                OnPropertyChanged(nameof(ApplicationPath));
            }
        }

        /// <summary>
        /// Refreshes everything that depends on format, target, or refine and split settings
        /// without touching the provider-level flags.
        /// </summary>
        private void RaiseOptionsDerived()
        {
            OnPropertyChanged(nameof(IsMaxViaPointsVisible));
            OnPropertyChanged(nameof(IsAutoRefineEnabled));
            OnPropertyChanged(nameof(IsAutoRefineIndividual));
            OnPropertyChanged(nameof(SelectedAutoRefinePoints));
            OnPropertyChanged(nameof(SelectedRoutingPointsMaximum));
            OnPropertyChanged(nameof(SelectedTrackAutoSplitOption));
            OnPropertyChanged(nameof(SelectedAutoSplitMinDistance));
            OnPropertyChanged(nameof(ApplicationPath));
            OnPropertyChanged(nameof(CapShapingPoints));
            OnPropertyChanged(nameof(CapMemoryCard));
            OnPropertyChanged(nameof(CapIgnoreHighways));
            OnPropertyChanged(nameof(HasNoTarget));
            OnPropertyChanged(nameof(HasNoFormat));
        }
        // Bindings in der View
        public bool CapPrefix => CurrentDescriptor.Capabilities.Prefix;
        public bool CapOpenAfter => CurrentDescriptor.Capabilities.OpenAfterExport;
        public bool CapAutoReduce => CurrentDescriptor.Capabilities.AutoReduce;
        public bool CapAutoSplit => CurrentDescriptor.Capabilities.AutoSplit;
        public bool CapTrackAutoSplit => CurrentDescriptor.Capabilities.TrackAutoSplit;
        public bool CapEmbedTrack => CurrentDescriptor.Capabilities.EmbedTrack;
        public bool CapEmbedPOIs => CurrentDescriptor.Capabilities.EmbedPOIs;
        public bool CapAppendPOIName => CurrentDescriptor.Capabilities.AppendPOIName;
        /// <summary>
        /// Refreshes provider-level flags and lists, then ends with RaiseOptionsDerived because
        /// option visibility depends on the provider too.
        /// </summary>
        private void RaiseSelectionDerived()
        {
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(SelectedProviderDescriptor));
            OnPropertyChanged(nameof(CurrentDescriptor));
            OnPropertyChanged(nameof(AvailableTargets));
            OnPropertyChanged(nameof(AvailableFormats));
            OnPropertyChanged(nameof(SelectedTarget));
            OnPropertyChanged(nameof(SelectedFormat));
            OnPropertyChanged(nameof(CapPrefix));
            OnPropertyChanged(nameof(CapOpenAfter));
            OnPropertyChanged(nameof(CapAutoReduce));
            OnPropertyChanged(nameof(CapAutoSplit));
            OnPropertyChanged(nameof(CapTrackAutoSplit));
            OnPropertyChanged(nameof(CapEmbedTrack));
            OnPropertyChanged(nameof(CapEmbedPOIs));
            OnPropertyChanged(nameof(CapAppendPOIName));
            OnPropertyChanged(nameof(CapAutoRefine));
            OnPropertyChanged(nameof(CapApplication));
            OnPropertyChanged(nameof(CapOpenInPortal));
            OnPropertyChanged(nameof(IsCurrentEnabled));
            RaiseOptionsDerived();
        }

        /// <summary>
        /// Rebuilds the list from the store, e.g. after a factory reset, and selects the first
        /// profile or null.
        /// </summary>
        private void Reload()
        {
            Profiles.Clear();
            foreach (var p in _store.Profiles) Profiles.Add(p);
            SelectedProfile = Profiles.FirstOrDefault();
        }

        /// <summary>
        /// Neue Exportvorlage mit Standardwerten:
        /// Provider vorbelegt, Ziel/Format gültig.
        /// </summary>
        public void AddWithProvider(
            string name,
            ExportRouteProviderType provider,
            string? culture = null)
        {
            // Target and format are taken from the first entries of the descriptor so a new
            // profile starts valid for its provider.
            var descriptor = ExportProviderRegistry.Get(provider);
            var profile = new ExportProfile
            {
                GUID = Guid.NewGuid().ToString(),
                IsEnabled = true,
                IsValid = true,
                DisplayName = string.IsNullOrWhiteSpace(name) ? Loc.Instance["Exp_NewProfileDefaultName"] : name.Trim(),
                Culture = string.IsNullOrWhiteSpace(culture) ? _culture : culture,
                ProviderType = provider,
                ExportRouteTarget = descriptor.Targets.FirstOrDefault(),
                ExportRouteFormat = descriptor.Formats.FirstOrDefault(),
                ExportFilenamePrefix = "TD_",
            };
            // Added to the view list and the store, then selected so the editor shows it.
            Profiles.Add(profile);
            _store.Add(profile);
            SelectedProfile = profile;
        }

        [RelayCommand]
        private void Copy()
        {
            if (SelectedProfile is null) return;
            // JSON round trip gives an independent copy of all serialized properties; the new GUID
            // keeps it distinct from the source.
            var clone = Clone(SelectedProfile);
            clone.GUID = Guid.NewGuid().ToString();
            // The localized copy suffix is appended to the existing name.
            clone.DisplayName += Loc.Instance["Exp_CopySuffix"];
            Profiles.Add(clone);
            _store.Add(clone);
            SelectedProfile = clone;
        }

        [RelayCommand]
        private void Delete()
        {
            // After removal the first remaining profile is selected, or none if the list is now
            // empty.
            if (SelectedProfile is null) return;
            var profile = SelectedProfile;
            Profiles.Remove(profile);
            _store.Remove(profile);
            SelectedProfile = Profiles.FirstOrDefault();
        }

        /// <summary>
        /// Sichert die Profildatei vor dem Zurücksetzen auf Werkseinstellungen.
        /// </summary>
        public static string? SichereProfildatei(ExportProfileStore store)
        {
            // Copies the store's file under the label "Export"; the copy path, or null, is
            // returned and logged only when present.
            var sicherung = DorsaTia.App.Services.Garage.WerkseinstellungenSicherung
                .KopiereDatei(store.FilePath, "Export");
            if (sicherung is not null)
                DorsaTia.App.Services.DebugLog.Write(
                    "Exportvorlagen: Sicherung vor Werkseinstellungen in " + sicherung);
            return sicherung;
        }

        [RelayCommand]
        private void RestoreFactory()
        {
            // The backup result is not checked, so the reset proceeds even if no copy was made.
            SichereProfildatei(_store);
            _store.RestoreFactoryDefaults();
            // Factory defaults replace the store contents, so the view list is rebuilt from it.
            Reload();
        }

        public bool IsCurrentEnabled => SelectedProfile?.IsEnabled ?? false;

        [RelayCommand]
        private void EnableSettings() => SetEnabled(true);

        [RelayCommand]
        private void DisableSettings() => SetEnabled(false);

        private void SetEnabled(bool value)
        {
            // Skips when nothing is selected or the flag already has the requested value.
            if (SelectedProfile is null || SelectedProfile.IsEnabled == value) return;
            SelectedProfile.IsEnabled = value;
            // After announcing a change to Profiles, the item at the same index is assigned back
            // to SelectedProfile.
            int index = Profiles.IndexOf(SelectedProfile);
            OnPropertyChanged(nameof(Profiles));
            if (index >= 0) SelectedProfile = Profiles[index];
            OnPropertyChanged(nameof(IsCurrentEnabled));
        }

        [RelayCommand]
        private void ToggleEnabled()
        {
            // Flips the flag whatever its current value.
            if (SelectedProfile is null) return;
            SelectedProfile.IsEnabled = !SelectedProfile.IsEnabled;
            int index = Profiles.IndexOf(SelectedProfile);
            OnPropertyChanged(nameof(Profiles));
            if (index >= 0) SelectedProfile = Profiles[index];
        }

        /// <summary>
        /// Persists through the store; edits live in the shared profile objects until then.
        /// </summary>
        public void Save() => _store.Save();

        // === Bildergalerie ===

        public bool HasSelection => SelectedProfile is not null;
        /// <summary>
        /// Raised by ReloadGallery, because the collection's own change events do not update this
        /// property.
        /// </summary>
        public bool HasGalleryImages => GalleryImages.Count > 0;

        /// <summary>
        /// Derived properties are raised before the gallery is rebuilt for the new profile.
        /// </summary>
        partial void OnSelectedProfileChanged(ExportProfile? value)
        {
            RaiseSelectionDerived();
            ReloadGallery();
        }

        private void ReloadGallery()
        {
            GalleryImages.Clear();
            if (SelectedProfile?.ImageFilenames is not null)
                foreach (var fn in SelectedProfile.ImageFilenames)
                {
                    // Files that fail to load are skipped, so gallery positions can differ from
                    // positions in ImageFilenames.
                    var bmp = ExportImageLoader.LoadOne(fn);
                    if (bmp is not null) GalleryImages.Add(new GalleryImage(fn, bmp));
                }
            // First image is selected, or -1 when none loaded.
            SelectedGalleryIndex = GalleryImages.Count > 0 ? 0 : -1;
            OnPropertyChanged(nameof(HasGalleryImages));
        }

        /// <summary>Vom View nach Dateiauswahl aufgerufen.</summary>
        public void AddImagePath(string path)
        {
            // Ignores blank paths and calls without a selection; the file list is created on first
            // use.
            if (SelectedProfile is null || string.IsNullOrWhiteSpace(path)) return;
            SelectedProfile.ImageFilenames ??= new List<string>();
            SelectedProfile.ImageFilenames.Add(path);
            ReloadGallery();
            // Selects the last loaded image, normally the new one unless it failed to load.
            SelectedGalleryIndex = GalleryImages.Count - 1;
        }

        [RelayCommand]
        private void RemovePicture()
        {
            if (SelectedProfile?.ImageFilenames is null) return;
            // Index must point into the loaded gallery, not into ImageFilenames.
            if (SelectedGalleryIndex < 0 || SelectedGalleryIndex >= GalleryImages.Count) return;
            var name = GalleryImages[SelectedGalleryIndex].Filename;
            // Removal goes by file name because gallery indexes may not match list indexes; with
            // duplicates List.Remove drops only the first.
            SelectedProfile.ImageFilenames.Remove(name);
            ReloadGallery();
        }

        [RelayCommand]
        private void RemoveAllPictures()
        {
            // Clearing is skipped when there is no selection or no list, but the gallery is
            // rebuilt in any case.
            SelectedProfile?.ImageFilenames?.Clear();
            ReloadGallery();
        }

        /// <summary>Leerer Name oder leere Kultur werden nicht gesetzt.</summary>
        public void ApplyNameAndProvider(string name, ExportRouteProviderType provider, string? culture = null)
        {
            // Blank name or culture leave the current values; the provider always goes through
            // SelectedProviderDescriptor so target and format are repaired.
            if (SelectedProfile is null) return;
            if (!string.IsNullOrWhiteSpace(name)) SelectedProfile.DisplayName = name.Trim();
            if (!string.IsNullOrWhiteSpace(culture)) SelectedProfile.Culture = culture;
            SelectedProviderDescriptor = ExportProviderRegistry.Get(provider);
            OnPropertyChanged(nameof(Profiles));
        }

        /// <summary>
        /// Deep copy through System.Text.Json; only properties that serializer handles are carried
        /// over.
        /// </summary>
        private static ExportProfile Clone(ExportProfile source)
            => System.Text.Json.JsonSerializer.Deserialize<ExportProfile>(
                System.Text.Json.JsonSerializer.Serialize(source))!;
    }
}
