using System.Collections.ObjectModel;
using System.Diagnostics;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.App.Services.Routing;
using DorsaTia.Valhalla;

namespace DorsaTia.App.ViewModels;

/// <summary>Checkbox item for Valhalla <c>avoid</c> preferences.</summary>
public partial class AvoidItemViewModel : ObservableObject
{
    public AvoidItemViewModel(
        AvoidDef def,
        bool isChecked,
        RoutingAvoidsViewModel? owner = null)
    {
        // The owner is null when the item is built on its own, and then checking it resolves no
        // conflicts and refreshes nothing.
        _owner = owner;
        Value = def.Value;
        Label = Loc.Instance[def.LabelKey];
        Image = RoutingProfileImages.Avoid(def.Icon);
        ToolTip = def.ToolTipKey is null
            ? null
            : Loc.Instance[def.ToolTipKey];
        // Set through the field so the initial state does not run the change handler and conflict
        // checks.
        _isChecked = isChecked;
    }

    /// <summary>Gets the Valhalla <c>avoid</c> value.</summary>
    public string Value { get; }

    /// <summary>Gets the caption.</summary>
    public string Label { get; }

    /// <summary>Gets the red D1 image.</summary>
    public Bitmap? Image { get; }

    /// <summary>Gets the optional multi-line hover tip.</summary>
    public string? ToolTip { get; }

    /// <summary>Gets or sets whether the avoid is selected.</summary>
    [ObservableProperty] private bool _isChecked;

    /// <summary>Gets or sets whether the row is enabled.</summary>
    [ObservableProperty] private bool _isEnabled = true;

    private readonly RoutingAvoidsViewModel? _owner;

    /// <summary>
    /// Conflicts are checked only when an item turns on; turning one off never switches others.
    /// Unchecked conflicting items re-enter this handler with false and only refresh.
    /// </summary>
    partial void OnIsCheckedChanged(bool value)
    {
        if (value)
        { _owner?.ValidatePreferenceConflicts(this); }

        _owner?.Refresh();
    }
}

/// <summary>Whitelisted avoid preference view-model.</summary>
public partial class RoutingAvoidsViewModel : ViewModelBase
{
    private bool _suppressConflictMessages;

    /// <summary>Gets the checkbox items.</summary>
    public ObservableCollection<AvoidItemViewModel> Items { get; } = [];

    /// <summary>Gets whether any item is checked (red D1 chip trigger).</summary>
    public bool HasValues => Items.Any(i => i.IsChecked);

    /// <summary>Gets the images of the checked items.</summary>
    public ObservableCollection<Bitmap> CheckedIcons { get; } = [];

    /// <summary>Gets or sets whether the block is enabled as a whole.</summary>
    [ObservableProperty] private bool _isEnabled = true;

    /// <summary>Gets or sets a callback used to show automatic conflict resolutions.</summary>
    public Action<string>? ConflictNotifier { get; set; }
    /// <summary>Gets the most recent conflict message for targeted tests and diagnostics.</summary>
    public string? LastConflictMessage { get; private set; }

    /// <summary>Loads saved values into the checkboxes.</summary>
    /// <param name="type">The active routing type.</param>
    /// <param name="mode">The active travel mode.</param>
    /// <param name="csv">Comma-separated avoid values.</param>
    public void Load(RoutingTypeEnum type, TravelModeEnum mode, string? csv)
    {
        // Null or empty input gives an empty set, so every box loads unchecked; saved values are
        // normalized first, so a conflicting saved pair cannot load both checked.
        var set = (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Matching ignores case, so saved values load whatever their casing.
        var normalizedSet = ValhallaPreferenceRules.Normalize(set)
                                .ToHashSet(StringComparer.OrdinalIgnoreCase)
                                ;
        Items.Clear();
        foreach (var def in Core.Routing.RoutingProfileCatalog.Avoids(type, mode))
            Items.Add(new AvoidItemViewModel(def, normalizedSet.Contains(def.Value), this));
        // A type and mode with no avoids disables the whole block and its rows.
        IsEnabled = Items.Count > 0;
        foreach (var item in Items)
        {
            item.IsEnabled = IsEnabled;
        }
        Refresh();
    }

    /// <summary>Serialises the checked values to CSV.</summary>
    public string ToCsv()
        => ValhallaPreferenceRules
               .NormalizeCsv(string.Join(",",
                                         Items.Where(a => a.IsChecked)
                                              .Select(a => a.Value)
                                        )
                            ) ?? string.Empty;

    internal void ValidatePreferenceConflicts(AvoidItemViewModel activated)
    {
        // Guards against a stale call when a prior conflict resolution has already unchecked the
        // activated item.
        if (activated is not { IsChecked: true })
            return;

        // The activated item is excluded so the rules compare it only against the other
        // selections.
        var activeValues = Items.Where(i => i.IsChecked && !ReferenceEquals(i, activated))
                                .Select(i => i.Value)
                                ;
        foreach (var disable in ValhallaPreferenceRules.ResolveActivation(activeValues, activated.Value))
        {
            // A value that is not listed or already off needs no change and produces no message.
            var conflicting = Items.FirstOrDefault(i => i.Value == disable && i.IsChecked);
            if (conflicting is null)
                continue;
            conflicting.IsChecked = false;
            if (_suppressConflictMessages)
                continue;
            var message = string.Format(Loc.Instance["RoutingPreferences_ConflictMessage"],
                                        activated.Label,
                                        conflicting.Label
                                       )
                                ;
            LastConflictMessage = message;
            // A failing notifier is logged and ignored so the remaining conflicts are still
            // resolved.
            try { ConflictNotifier?.Invoke(message); }
            catch (Exception ex)
            {
                Trace.WriteLine($"RoutingAvoidsViewModel conflict notifier failed: {ex.Message}", TraceLevel.Warning.ToString());
            }
        }
    }

    /// <summary>Rebuilds <see cref="CheckedIcons"/> and raises <see cref="HasValues"/>.</summary>
    public void Refresh()
    {
        CheckedIcons.Clear();
        foreach (var item in Items)
        {
            if (item.IsChecked && item.Image is not null)
            { CheckedIcons.Add(item.Image); }
        }

        OnPropertyChanged(nameof(HasValues));
    }

    /// <summary>
    /// Unchecking every item but no single keeper: the normalized set decides which values survive,
    /// so conflicting values stay off and the conflict prompts are silenced during the bulk change.
    /// </summary>
    [RelayCommand]
    private void SelectAllAvoids()
    {
        var normalized = ValhallaPreferenceRules.Normalize(Items.Select(i => i.Value));
        // The earlier flag value is restored in finally, so a nested call or a throwing handler
        // never leaves messages switched off.
        var previousSuppression = _suppressConflictMessages;
        _suppressConflictMessages = true;
        try
        {
            foreach (var item in Items)
            { item.IsChecked = normalized.Contains(item.Value); }
        }
        finally
        {
            _suppressConflictMessages = previousSuppression;
        }
        // Each item's change already triggered Refresh; this final call makes the icons and
        // HasValues reflect the finished set.
        Refresh();
    }

    [RelayCommand]
    private void ClearAllAvoids()
    {
        // Each uncheck refreshes through the item handler, so no final refresh is needed.
        foreach (var item in Items)
            item.IsChecked = false;
    }
}
