/*
 * Backs a dialog that lists regional offers from RegionalOffersService and lets the user open,
 * clone, create, edit and delete them; only custom offers can be edited or deleted. RegionalOffers
 * is the displayed list, and RefreshOffers rebuilds it from the service offers, minus those
 * deleted in this session, plus CustomRegionalOffers. CustomRegionalOffers collects custom offers
 * together with confirmed new or cloned ones, and it is the list that CloseDialog saves. Callbacks
 * assigned by the view handle editing, map bounds, licence key, offline state and URL opening.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Input;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DorsaTia.App.Models;
using DorsaTia.App.Services;
using DorsaTia.App.Services.RegionalOffers;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

public partial class RegionalOffersViewModel : ObservableObject
{
    private readonly RegionalOffersService _service;
    private readonly ISettingsService _settings;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CloneSelectedOfferCommand))]
    private RegionalOffer? _selectedOffer;

    public ObservableCollection<RegionalOffer> RegionalOffers { get; } = new();
    public ObservableCollection<RegionalOffer> CustomRegionalOffers { get; } = new();

    /// <summary>
    /// Holds offers removed in this session, and RefreshOffers filters them out of the service list
    /// so they stay hidden; nothing ever removes entries from this set.
    /// </summary>
    private readonly HashSet<RegionalOffer> _deletedOffers = new();

    private bool _isShowCustomOffersOnlyEnabled;
    public bool IsShowCustomOffersOnlyEnabled
    {
        get => _isShowCustomOffersOnlyEnabled;
        set
        {
            if (SetProperty(ref _isShowCustomOffersOnlyEnabled, value))
            {
                // Only a real change is persisted and triggers a rebuild of the list.
                _settings?.Set<bool>("IsShowCustomOffersOnlyEnabled", value);
                RefreshOffers();
            }
        }
    }

    /// <summary>
    /// 呼叫方必須實作，將 dialog 傳給編輯 VM
    /// </summary>
    public Func<RegionalOffer, Task<bool>>? EditOfferRequested
    {
        get; set;
    }
    public Action<string>? OpenUrlRequested
    {
        get; set;
    }

    public Action? CloseRequested
    {
        get; set;
    }

    public Func<(RegionalOfferLocation NorthWest, RegionalOfferLocation SouthEast)?>? MapBounds
    {
        get; set;
    }

    public Func<string?>? LicenseKey
    {
        get; set;
    }

    public Func<bool>? IsOffline
    {
        get; set;
    }

    public RegionalOffersViewModel(RegionalOffersService service, ISettingsService settings)
    {
        _service = service;
        _settings = settings;
        // Writing the field directly skips the setter, so loading neither writes the value back
        // nor refreshes twice; a null settings service gives false.
        _isShowCustomOffersOnlyEnabled = settings?.Get<bool>("IsShowCustomOffersOnlyEnabled", false) ?? false;

        RefreshOffers();
    }

    private void RefreshOffers()
    {
        // Only RegionalOffers is cleared, so CustomRegionalOffers keeps unsaved additions between
        // refreshes, and the Contains checks prevent duplicates.
        RegionalOffers.Clear();

        var offers = _service.Offers;
        if (IsShowCustomOffersOnlyEnabled)
        {
            // In custom-only mode, service offers without IsCustom are skipped; for example, a
            // service list of two regular offers and one custom offer shows only the custom one,
            // plus any unsaved custom offers.
            foreach (var offer in offers.Where(o => o.IsCustom && !_deletedOffers.Contains(o)))
            {
                if (!RegionalOffers.Contains(offer))
                {
                    RegionalOffers.Add(offer);
                }

                if (!CustomRegionalOffers.Contains(offer))
                {
                    CustomRegionalOffers.Add(offer);
                }
            }

            // 再補入使用者暫時建立但尚未儲存的規劃
            foreach (var offer in CustomRegionalOffers)
            {
                if (!RegionalOffers.Contains(offer))
                {
                    RegionalOffers.Add(offer);
                }
            }
        }
        else
        {
            foreach (var offer in offers.Where(o => !_deletedOffers.Contains(o)))
            {
                if (!RegionalOffers.Contains(offer))
                {
                    RegionalOffers.Add(offer);
                }

                if (offer.IsCustom && !CustomRegionalOffers.Contains(offer))
                {
                    CustomRegionalOffers.Add(offer);
                }
            }

            // 再補入使用者暫時建立但尚未儲存的規劃
            foreach (var offer in CustomRegionalOffers)
            {
                if (!RegionalOffers.Contains(offer))
                {
                    RegionalOffers.Add(offer);
                }
            }
        }
    }

    [RelayCommand]
    private void ShowOnlineHelp()
    {
        // Culture de-DE gets the German help page, and every other culture gets the default one.
        var url = UiCulture.CurrentCulture.ISOCode == "de-DE" ? "https://www.routeplanner.example/regionen" : "https://www.routeplanner.example/regions";
        OpenUrlRequested?.Invoke(url);
    }

    [RelayCommand]
    private async Task EditOffer(RegionalOffer? offer)
    {
        // Only custom offers can be edited; the editor's result is not used here, so no refresh
        // follows.
        if (offer == null || !offer.IsCustom || EditOfferRequested == null)
        {
            return;
        }

        await EditOfferRequested.Invoke(offer);
    }

    [RelayCommand]
    private void DisplayOffer(RegionalOffer? offer)
    {
        if (string.IsNullOrWhiteSpace(offer?.Url))
        {
            return;
        }

        OpenUrlRequested?.Invoke(offer.Url);

        // ClickTracking only if NOT in custom mode
        if (!offer.IsCustom)
        {
            // Clicks are reported only for non-custom offers; the licence key may be null, and
            // offline defaults to false when no callback is set.
            RegionalOffersService.ReportAdClick(offer.Url, LicenseKey?.Invoke(), UiCulture.CurrentCulture.ISOCode, IsOffline?.Invoke() ?? false);
        }
    }

    [RelayCommand]
    private void DeleteOffer(RegionalOffer? offer)
    {
        if (offer == null || !offer.IsCustom)
        {
            return;
        }

        // Removing the offer from CustomRegionalOffers keeps it out of the saved list, and
        // recording it in _deletedOffers stops later refreshes from adding it back from the
        // service.
        RegionalOffers.Remove(offer);
        CustomRegionalOffers.Remove(offer);
        _deletedOffers.Add(offer);
    }

    /// <summary>
    /// 複製所選的規劃
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCloneSelectedOffer))]
    private async Task CloneSelectedOffer()
    {
        if (SelectedOffer == null || EditOfferRequested == null)
        {
            return;
        }

        var copy = SelectedOffer.Clone();
        // The copy is marked custom and joins CustomRegionalOffers only if the editor returns
        // true; cancelling discards it.
        if (await EditOfferRequested.Invoke(copy))
        {
            copy.IsCustom = true;
            CustomRegionalOffers.Add(copy);
        }

        RefreshOffers();
    }

    private bool CanCloneSelectedOffer() => SelectedOffer != null;

    [RelayCommand]
    private async Task CreateNewOffer()
    {
        if (EditOfferRequested == null)
        {
            return;
        }

        // Without a MapBounds callback, or when the callback returns null, the new offer starts
        // with null corners.
        var mapBounds = MapBounds?.Invoke();

        var newOffer = new RegionalOffer
        {
            ISOCode = UiCulture.CurrentCulture.ISOCode,
            Name = "",
            Description = "",
            Url = "https://",
            NorthWest = mapBounds?.NorthWest,
            SouthEast = mapBounds?.SouthEast
        };

        if (await EditOfferRequested.Invoke(newOffer))
        {
            newOffer.IsCustom = true;

            // 加入客製化集合
            CustomRegionalOffers.Add(newOffer);
        }

        RefreshOffers();
    }

    [RelayCommand]
    private void CloseDialog()
    {
        try
        {
            // If saving throws, the error is logged and rethrown, so CloseRequested is not
            // invoked.
            _service.SaveCustomOffers(CustomRegionalOffers.ToList());
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[RegionalOffers] Speichern fehlgeschlagen: {ex}");
            throw;
        }

        CloseRequested?.Invoke();
    }

    /// <summary>
    /// Closes without saving CustomRegionalOffers.
    /// </summary>
    [RelayCommand]
    private void CancelDialog() => CloseRequested?.Invoke();
}
