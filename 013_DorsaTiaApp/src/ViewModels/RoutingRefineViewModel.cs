using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.Core.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// ViewModel of the refine-route dialog: the number-of-points rule, the
/// point budget of the individual rule, and the effective budget the menu
/// action passes on to the planner.
/// </summary>
public partial class RoutingRefineViewModel : ViewModelBase
{
    private readonly ISettingsService _settings;

    /// <summary>Gets the selectable number-of-points rules.</summary>
    public ObservableCollection<RoutingRefineOption> RoutePointNumbers { get; } = [];

    /// <summary>Gets or sets the selected rule.</summary>
    [ObservableProperty]
    private RoutingRefineOption _selectedOption;

    /// <summary>Gets or sets the individual point budget, 3 to 256.</summary>
    [ObservableProperty]
    private int _individualNumber;

    /// <summary>Gets or sets the action the dialog wires to close its window.</summary>
    public Action<bool>? CloseRequested { get; set; }

    /// <summary>Gets whether the user asked to restore the standard markers.</summary>
    public bool IsResetRequested { get; private set; }

    /// <summary>Gets whether a reset applies at all — false for a route without a profile, whose markers never touch the ledger.</summary>
    public bool CanReset { get; }

    /// <summary>Gets a value indicating whether the individual budget is selected.</summary>
    public bool IsIndividualNumberEnabled => SelectedOption?.Key == 0;

    /// <summary>
    /// Gets the point budget that applies: the selected rule's own budget,
    /// or the individual one — never less than three, the minimum a leg can
    /// be split into.
    /// </summary>
    public int EffectiveNumberOfRoutePoints =>
        SelectedOption?.Key > 0 ? SelectedOption.Key : Math.Clamp(IndividualNumber, 3, 256);

    /// <summary>
    /// Initializes a new instance of <see cref="RoutingRefineViewModel"/>
    /// with the rules the shaping flag allows, the persisted selection, and
    /// the persisted individual budget.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <param name="shapingEnabled">The shaping flag the dialog was opened with.</param>
    /// <param name="canReset">Whether the dialog opens for a route with a profile — only then may a reset delete markers.</param>
    public RoutingRefineViewModel(ISettingsService settings, bool shapingEnabled, bool canReset)
    {
        _settings = settings;
        CanReset = canReset;

        foreach (var o in Services.Routing.RouteRefiner.BuildOptions(shapingEnabled))
        {
            RoutePointNumbers.Add(
                new RoutingRefineOption(o.Key, Localization.Loc.Instance[o.TextKey]));
        }

        // A stored key that no longer appears among the built options, for example after the
        // shaping flag changes, falls back to the first option.
        var stored = settings.Get<int>("RefineRouteMaxNumber", 29);
        // The backing field is set directly, so the change handler does not run and nothing is
        // saved while the dialog opens.
        _selectedOption = RoutePointNumbers.FirstOrDefault(o => o.Key == stored)
                          ?? RoutePointNumbers[0];

        _individualNumber = settings.Get<int>("RefinementIndividualNumber", 3);
    }

    partial void OnSelectedOptionChanged(RoutingRefineOption value)
    {
        // The settings are saved at once on each change, so a choice persists even when the dialog
        // is cancelled. Key 0 means the individual budget.
        _settings.Set("RefineRouteMaxNumber", value?.Key ?? 0);
        _settings.Save();
        OnPropertyChanged(nameof(IsIndividualNumberEnabled));
    }

    partial void OnIndividualNumberChanged(int value)
    {
        // The stored value is clamped to 3–256, while the property itself keeps the raw value;
        // EffectiveNumberOfRoutePoints clamps it again.
        _settings.Set("RefinementIndividualNumber", Math.Clamp(value, 3, 256));
        _settings.Save();
    }

    [RelayCommand]
    private void Ok() => CloseRequested?.Invoke(true);

    [RelayCommand]
    private void Reset()
    {
        // The flag is set before closing, so the caller sees it once the window closes with false.
        IsResetRequested = true;
        CloseRequested?.Invoke(false);
    }

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(false);
}

/// <summary>One selectable line of the number-of-route-points rule.</summary>
public sealed record RoutingRefineOption(int Key, string Text);
