/*
 * Edits a working clone of a regional offer and writes its fields back to the original only when
 * the save command runs. Each property change on the clone re-evaluates whether saving is allowed,
 * and choosing a culture copies its ISO code into the clone. The view learns the outcome through
 * CloseRequested, with true on save and false on cancel, and handles URL previews through
 * OpenUrlRequested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DorsaTia.App.Models;
using DorsaTia.App.Services.RegionalOffers;

namespace DorsaTia.App.ViewModels;

public partial class RegionalOfferEditViewModel : ObservableObject
{
    /// <summary>
    /// Starts as the supported culture whose ISO code matches the offer's, or null if none matches.
    /// </summary>
    private UiCulture _culture;

    public RegionalOffer OriginalOffer { get; }
    public RegionalOffer ModifiedOffer { get; }

    /// <summary>
    /// 選擇語系
    /// </summary>
    public UiCulture Culture
    {
        get => _culture;
        set
        {
            if (!SetProperty(ref _culture, value))
            {
                return;
            }

            // A null culture leaves the clone's ISOCode unchanged.
            if (value != null)
            {
                ModifiedOffer.ISOCode = value.ISOCode;
            }
        }
    }

    /// <summary>
    /// 所有可用 Cultures
    /// </summary>
    public List<UiCulture> Cultures { get; } = UiCulture.SupportedCultures.OrderBy(c => c.DisplayName).ToList();

    /// <summary>
    /// 關閉事件委派
    /// </summary>
    public Action<bool>? CloseRequested
    {
        get; set;
    }
    public Action<string>? OpenUrlRequested
    {
        get; set;
    }

    public RegionalOfferEditViewModel(RegionalOffer offer)
    {
        OriginalOffer = offer;
        // Edits go to this clone, so cancelling leaves OriginalOffer untouched.
        ModifiedOffer = offer.Clone();

        _culture = Cultures.FirstOrDefault(c => c.ISOCode == ModifiedOffer.ISOCode)!;

        // Any change to the clone re-runs CanCloseDialog, so the save command stays enabled only
        // while RegionalOfferLogic.CanSaveEditedOffer accepts the clone.
        ModifiedOffer.PropertyChanged += (_, _) => CloseDialogCommand.NotifyCanExecuteChanged();
    }

    public void UpdateBounds(RegionalOfferLocation northWest, RegionalOfferLocation southEast)
    {
        ModifiedOffer.NorthWest = northWest;
        ModifiedOffer.SouthEast = southEast;
    }

    [RelayCommand(CanExecute = nameof(CanCloseDialog))]
    private void CloseDialog()
    {
        // UI → OriginalOffer 套用
        OriginalOffer.ISOCode = ModifiedOffer.ISOCode;
        OriginalOffer.Name = ModifiedOffer.Name;
        OriginalOffer.Description = ModifiedOffer.Description;
        OriginalOffer.Url = ModifiedOffer.Url;
        // Null bounds stay null, and set bounds pass through Rounded(6) before they reach the
        // original.
        OriginalOffer.NorthWest = ModifiedOffer.NorthWest?.Rounded(6);
        OriginalOffer.SouthEast = ModifiedOffer.SouthEast?.Rounded(6);

        CloseRequested?.Invoke(true);
    }

    private bool CanCloseDialog() => RegionalOfferLogic.CanSaveEditedOffer(ModifiedOffer);

    [RelayCommand]
    private void CancelDialog() => CloseRequested?.Invoke(false);

    [RelayCommand]
    private void PreviewUrl()
    {
        // Blank or whitespace-only URLs are not passed to the view.
        if (!string.IsNullOrWhiteSpace(ModifiedOffer.Url))
        {
            OpenUrlRequested?.Invoke(ModifiedOffer.Url);
        }
    }
}
