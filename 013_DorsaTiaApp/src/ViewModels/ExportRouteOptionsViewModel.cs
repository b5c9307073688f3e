/*
 * Backs an export dialog. It keeps a master list of export profiles and filters it into the bound
 * Profiles collection. It tracks the chosen profile and target device and derives flags such as
 * whether export or cloud upload is allowed. Setting SelectedProfile raises change notices for
 * every profile-dependent property and reloads the preview images, and toggling IsFilterActive
 * reruns ApplyFilter. The free-edition check is a delegate called on every read, and the devices
 * come from outside through SetDevices.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.Core.Export;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public partial class ExportRouteOptionsViewModel : ViewModelBase
{
    /// <summary>
    /// This is the master list from which ApplyFilter always rebuilds Profiles. Reload replaces its
    /// contents in place, so the reference stays the same.
    /// </summary>
    private readonly List<ExportProfile> _allProfiles;

    public ObservableCollection<ExportProfile> Profiles { get; } = new();
    public ObservableCollection<DetectedDevice> Devices { get; } = new();

    [ObservableProperty] private ExportProfile? _selectedProfile;
    [ObservableProperty] private DetectedDevice? _selectedDevice;
    [ObservableProperty] private bool _isFilterActive = true;

    public string Description => SelectedProfile?.Description ?? "";

    public bool IsDeviceListVisible =>
        SelectedProfile?.ExportRouteTarget == ExportRouteTarget.Device;

    // --- Vorschaubilder ---
    private readonly List<Bitmap> _images = new();
    /// <summary>
    /// This index is reset to 0 by LoadImages and kept in range by the modulo wrapping in NextImage
    /// and PrevImage.
    /// </summary>
    private int _imageIndex;

    [ObservableProperty] private Bitmap? _currentImage;

    /// <summary>
    /// The counter is one-based, so index 0 of 3 images shows "1 / 3".
    /// </summary>
    public string ImageCounter =>
        _images.Count > 0 ? $"{_imageIndex + 1} / {_images.Count}" : "";
    public bool HasMultipleImages => _images.Count > 1;
    public bool HasImage => CurrentImage != null;

    /// <summary>
    /// OnSelectedProfileChanged calls this, so each profile switch drops the previous images and
    /// starts again at the first one.
    /// </summary>
    private void LoadImages()
    {
        _images.Clear();
        _images.AddRange(ExportImageLoader.Load(SelectedProfile));
        _imageIndex = 0;
        UpdateCurrentImage();
    }

    private void UpdateCurrentImage()
    {
        CurrentImage = _images.Count > 0 ? _images[_imageIndex] : null;
        // These three properties are computed, so the view only sees new values when they are
        // raised explicitly after the list or the index changes.
        OnPropertyChanged(nameof(ImageCounter));
        OnPropertyChanged(nameof(HasMultipleImages));
        OnPropertyChanged(nameof(HasImage));
    }

    [RelayCommand]
    private void NextImage()
    {
        if (_images.Count == 0) return;
        // The index wraps forward, so with 3 images it goes from 2 back to 0.
        _imageIndex = (_imageIndex + 1) % _images.Count;
        UpdateCurrentImage();
    }

    [RelayCommand]
    private void PrevImage()
    {
        if (_images.Count == 0) return;
        // Adding Count before the modulo keeps the result non-negative: with 3 images, index 0
        // becomes (0 - 1 + 3) % 3 = 2.
        _imageIndex = (_imageIndex - 1 + _images.Count) % _images.Count;
        UpdateCurrentImage();
    }

    public ExportRouteOptionsViewModel(IEnumerable<ExportProfile> profiles, Func<bool>? istFreeEdition = null)
    {
        _allProfiles = profiles.ToList();
        // The default delegate reads the static flag anew on each call instead of capturing its
        // current value.
        _istFreeEdition = istFreeEdition ?? (() => MainWindowViewModel.IsFreeEdition);
        // The delegate is assigned before this call because selecting the first profile here runs
        // OnSelectedProfileChanged, which raises notifications for getters that call it and also
        // loads that profile's images.
        ApplyFilter();
    }

    private readonly Func<bool> _istFreeEdition;

    public bool IsExportHintVisible => !IsFreeEditionHintVisible;

    public bool IsExportAllowed
    {
        get
        {
            // The checks run in order: a profile must be selected, usable in the current edition
            // and have a defined target. A Device target also needs a chosen device, and any other
            // target passes.
            var p = SelectedProfile;
            if (p == null) return false;
            if (_istFreeEdition() && !p.IsSupportedInFreeEdition) return false;
            if (p.ExportRouteTarget == ExportRouteTarget.Undefined) return false;
            if (p.ExportRouteTarget == ExportRouteTarget.Device)
                return SelectedDevice != null;
            return true;
        }
    }

    /// <summary>
    /// Hinweis auf die Vollversion, wenn das gewählte Profil in der freien
    /// Version nicht unterstützt wird
    /// (<see cref="ExportProfile.IsSupportedInFreeEdition"/>).
    /// </summary>
    public bool IsFreeEditionHintVisible
    {
        get
        {
            // Outside the free edition the hint never shows, which makes IsExportHintVisible true.
            if (!_istFreeEdition()) return false;
            var p = SelectedProfile;
            return p != null && !p.IsSupportedInFreeEdition;
        }
    }

    /// <summary>
    /// Ob "In Cloud hochladen" angeboten wird.
    /// </summary>
    public bool IsCloudUploadAllowed =>
        !_istFreeEdition() &&
        !AzureMapsRoadNameResolver.IsOfflineModeActive &&
        ExportCloudRegeln.UnterstuetztCloudExport(SelectedProfile);

    /// <summary>
    /// Clearing SelectedProfile forces ApplyFilter to pick the first visible entry even if the old
    /// object is still listed. The language flags depend only on _allProfiles, so they are raised
    /// here rather than on selection changes.
    /// </summary>
    public void Reload(IEnumerable<ExportProfile> profiles)
    {
        _allProfiles.Clear();
        _allProfiles.AddRange(profiles);
        SelectedProfile = null;
        ApplyFilter();
        OnPropertyChanged(nameof(CanDeleteOtherLanguages));
        OnPropertyChanged(nameof(CanTranslate));
    }

    // --- Sprachen-Unterstützung ---

    private static bool IstAktuelleSprache(ExportProfile p)
        => string.Equals(p.Culture, Loc.Instance.Culture.Name, StringComparison.OrdinalIgnoreCase);

    /// <summary>Ob es fremdsprachige Profile gibt, die gelöscht werden können.</summary>
    public bool CanDeleteOtherLanguages
    {
        get
        {
            // Each profile's Culture is compared with the current UI culture name, ignoring case.
            // Deletion needs both groups to exist, e.g. "de" and "en" profiles while the UI runs
            // in "de".
            var anderen = _allProfiles.Any(p => !IstAktuelleSprache(p));
            var aktuelle = _allProfiles.Any(IstAktuelleSprache);
            return anderen && aktuelle;
        }
    }

    /// <summary>Ob die aktuelle Sprache übersetzt werden kann.</summary>
    public bool CanTranslate
    {
        get
        {
            // Translation is offered only when other-language profiles exist and none matches the
            // current culture.
            var fremde = _allProfiles.Any(p => !IstAktuelleSprache(p));
            var aktuelle = _allProfiles.Any(IstAktuelleSprache);
            return fremde && !aktuelle;
        }
    }

    private void ApplyFilter()
    {
        // DorsaTiaMobile profiles are hidden unless TdmHandoffService.IstVerfuegbar is true, and
        // an active filter also drops profiles that are not enabled.
        var filtered = _allProfiles
            .Where(p => p.ProviderType != ExportRouteProviderType.DorsaTiaMobile || DorsaTia.App.Services.TdmHandoffService.IstVerfuegbar)
            .Where(p => !IsFilterActive || p.IsEnabled).ToList();
        // If the filters leave nothing, the whole list is shown, so Profiles is empty only when
        // _allProfiles is.
        if (filtered.Count == 0) filtered = _allProfiles.ToList();

        Profiles.Clear();
        foreach (var p in filtered)
            Profiles.Add(p);

        // The current selection is kept if it survived filtering; otherwise the first entry is
        // chosen, or null for an empty list.
        if (SelectedProfile == null || !Profiles.Contains(SelectedProfile))
            SelectedProfile = Profiles.FirstOrDefault();
    }

    [RelayCommand]
    private void PrevProfile()
    {
        // There is no wrapping: at the first entry, or with no selection (index -1), nothing
        // changes.
        int idx = SelectedProfile == null ? -1 : Profiles.IndexOf(SelectedProfile);
        if (idx > 0)
            SelectedProfile = Profiles[idx - 1];
    }

    [RelayCommand]
    private void NextProfile()
    {
        int idx = SelectedProfile == null ? -1 : Profiles.IndexOf(SelectedProfile);
        // This stops at the last entry and does nothing without a selection.
        if (idx >= 0 && idx < Profiles.Count - 1)
            SelectedProfile = Profiles[idx + 1];
    }

    public void SetDevices(IEnumerable<DetectedDevice> devices)
    {
        Devices.Clear();
        foreach (var d in devices) Devices.Add(d);
        // The first device is preselected; an empty list leaves null, which blocks export for
        // Device targets.
        SelectedDevice = Devices.FirstOrDefault();
    }

    public void UpdateSelectedDeviceGpxFolder(string? folder)
    {
        if (SelectedDevice == null) return;
        // The with expression makes a modified copy, so the list slot and the selection are both
        // pointed at the new instance to keep them in step.
        var updated = SelectedDevice with { GpxFolder = folder };
        var idx = Devices.IndexOf(SelectedDevice);
        if (idx >= 0) Devices[idx] = updated;
        SelectedDevice = updated;
    }

    partial void OnSelectedProfileChanged(ExportProfile? value)
    {
        OnPropertyChanged(nameof(Description));
        OnPropertyChanged(nameof(IsDeviceListVisible));
        OnPropertyChanged(nameof(IsFreeEditionHintVisible));
        OnPropertyChanged(nameof(IsExportHintVisible));
        OnPropertyChanged(nameof(IsExportAllowed));
        OnPropertyChanged(nameof(IsCloudUploadAllowed));
        // Images are reloaded after the flag notifications.
        LoadImages();
    }

    partial void OnSelectedDeviceChanged(DetectedDevice? value)
        => OnPropertyChanged(nameof(IsExportAllowed));

    /// <summary>
    /// Any toggle rebuilds Profiles and may change the selection.
    /// </summary>
    partial void OnIsFilterActiveChanged(bool value) => ApplyFilter();
}
