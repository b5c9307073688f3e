using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// One feature line in the setup wizard (tick box + name + size + description).
/// </summary>
public partial class OfflineSetupItemViewModel : ObservableObject
{
    public OfflineSetupItemViewModel(OfflineSetupItem item, bool selected)
    {
        Item = item;
        _isSelected = selected;
    }

    public OfflineSetupItem Item { get; }

    /// <summary>Feature headline (for a region map the region name wrapped in a localized
    /// template). Separate from <see cref="Description"/>.</summary>
    public string Name => Item.Kind == OfflineSetupItemKind.Region
        ? string.Format(Loc.Instance["Setup_RegionMap"], Item.DisplayName)
        : Item.DisplayName;

    /// <summary>What the feature gives you.</summary>
    public string Description => Loc.Instance[OfflineSetupPlanner.DescriptionKey(Item.Kind)];

    /// <summary>
    /// Items with no known size, 0 or below, show no size text instead of "~0".
    /// </summary>
    public string SizeText => Item.SizeBytes <= 0 ? "" : "~" + OfflineMapsViewModel.FormatSize(Item.SizeBytes);

    [ObservableProperty] private bool _isSelected;

    [ObservableProperty] private int _progressPercent;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatus))]
    private string _statusText = "";

    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private bool _isDone;
    [ObservableProperty] private bool _isFailed;

    public bool HasStatus => !string.IsNullOrEmpty(StatusText);
}

/// <summary>The pure button/visibility rules of the wizard — kept apart so they can be tested
/// without a view model or a window.</summary>
public static class OfflineSetupStateRules
{
    /// <summary>
    /// Ticking is allowed in every state except Running and Finished.
    /// </summary>
    public static bool CheckboxesEnabled(OfflineSetupState s) => s is OfflineSetupState.Selection
        or OfflineSetupState.Cancelled or OfflineSetupState.FinishedWithErrors;

    /// <summary>The "do not start again at the next start" box is shown whenever the tick boxes
    /// are enabled.</summary>
    public static bool NeverAskVisible(OfflineSetupState s) => CheckboxesEnabled(s);

    /// <summary>The middle button: "Later" before anything runs or after a cancel, "Cancel the
    /// download" while it runs, "Close" after a run with failures, and none once everything
    /// finished.</summary>
    public static string? MiddleButtonKey(OfflineSetupState s) => s switch
    {
        OfflineSetupState.Selection => "Setup_Later",
        OfflineSetupState.Cancelled => "Setup_Later",
        OfflineSetupState.Running => "Setup_CancelDownload",
        OfflineSetupState.FinishedWithErrors => "Common_Close",
        _ => null
    };

    /// <summary>The primary is "Install" while choosing, "Close" once everything finished,
    /// "Resume" once a run was cut short and "Retry" after a run with failures.</summary>
    public static string? PrimaryButtonKey(OfflineSetupState s) => s switch
    {
        OfflineSetupState.Selection => "Setup_Install",
        OfflineSetupState.Cancelled => "Setup_Resume",
        OfflineSetupState.Finished => "Common_Close",
        OfflineSetupState.FinishedWithErrors => "Setup_Retry",
        _ => null
    };

    /// <summary>The state a run ends in.</summary>
    public static OfflineSetupState AfterRun(bool cancelled, bool anyFailed) =>
        cancelled ? OfflineSetupState.Cancelled
        : anyFailed ? OfflineSetupState.FinishedWithErrors
        : OfflineSetupState.Finished;
}

/// <summary>
/// The first-run setup wizard: offer every feature that could be installed right now, let the
/// user untick what they don't want (it is remembered, see <see cref="OfflineSetupService"/>) and
/// install the rest with one click.
/// </summary>
public partial class OfflineSetupViewModel : ViewModelBase
{
    private readonly OfflineSetupService _service;
    private System.Threading.CancellationTokenSource? _cts;

    public OfflineSetupViewModel(OfflineSetupService service, IReadOnlyList<OfflineSetupItem> plan)
    {
        _service = service;
        var declined = service.DeclinedKeys;
        foreach (var item in plan)
            Items.Add(new OfflineSetupItemViewModel(item, selected: !declined.Contains(item.Key)));

        _neverAskAgain = service.NeverAskAgain;
        UpdateTotals();
        // Subscribed after the initial UpdateTotals. Every later tick or untick recomputes the
        // total and the primary button's enabled state.
        foreach (var row in Items)
            row.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(OfflineSetupItemViewModel.IsSelected)) UpdateTotals();
            };
    }

    public ObservableCollection<OfflineSetupItemViewModel> Items { get; } = new();

    public event Action? CloseRequested;

    public event Action? OpenManagerRequested;

    public string IntroText => string.Format(Loc.Instance["Setup_Intro"], "DorsaTia");

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRunning), nameof(AreCheckboxesEnabled), nameof(IsNeverAskVisible),
        nameof(MiddleButtonText), nameof(IsMiddleButtonVisible), nameof(PrimaryButtonText), nameof(IsPrimaryButtonVisible))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryCommand), nameof(MiddleCommand))]
    private OfflineSetupState _state = OfflineSetupState.Selection;

    public bool IsRunning => State == OfflineSetupState.Running;

    /// <summary>The tick boxes and the never-ask box are choices — they make no sense once there
    /// is nothing left to choose.</summary>
    public bool AreCheckboxesEnabled => OfflineSetupStateRules.CheckboxesEnabled(State);

    public bool IsNeverAskVisible => OfflineSetupStateRules.NeverAskVisible(State);

    /// <summary>See <see cref="OfflineSetupStateRules.MiddleButtonKey"/>.</summary>
    public bool IsMiddleButtonVisible => OfflineSetupStateRules.MiddleButtonKey(State) != null;

    public string MiddleButtonText => Text(OfflineSetupStateRules.MiddleButtonKey(State));

    public bool IsPrimaryButtonVisible => OfflineSetupStateRules.PrimaryButtonKey(State) != null;
    public string PrimaryButtonText => Text(OfflineSetupStateRules.PrimaryButtonKey(State));

    private static string Text(string? key) => key != null ? Loc.Instance[key] : "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOverallStatus))]
    private string _overallStatus = "";

    public bool HasOverallStatus => !string.IsNullOrEmpty(OverallStatus);

    [ObservableProperty]
    private bool _neverAskAgain;

    /// <summary>Whether the primary may go: never while running, always once finished, otherwise
    /// only while something not yet installed is ticked.</summary>
    private bool CanPrimary() => State switch
    {
        OfflineSetupState.Running => false,
        OfflineSetupState.Finished => true,
        _ => Items.Any(i => i.IsSelected && !i.IsDone)
    };

    [ObservableProperty]
    private string _totalText = "";

    public bool HasSelection => Items.Any(i => i.IsSelected);

    private void UpdateTotals()
    {
        // The total covers ticked rows, including ones already installed. Rows with size 0 add
        // nothing.
        var total = Items.Where(i => i.IsSelected).Sum(i => i.Item.SizeBytes);
        TotalText = string.Format(Loc.Instance["Setup_TotalSize"], "~" + OfflineMapsViewModel.FormatSize(total));
        OnPropertyChanged(nameof(HasSelection));
        PrimaryCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanPrimary))]
    private async Task PrimaryAsync()
    {
        // In Finished the primary is "Close", so the same command closes instead of running.
        if (State == OfflineSetupState.Finished)
        {
            Close();
            return;
        }
        await RunAsync();
    }

    private bool CanMiddle() => IsMiddleButtonVisible;

    [RelayCommand(CanExecute = nameof(CanMiddle))]
    private void Middle()
    {
        if (State == OfflineSetupState.Running)
        {
            // Cancels the running install; RunAsync then ends the run as Cancelled.
            _cts?.Cancel();
            return;
        }
        if (State == OfflineSetupState.FinishedWithErrors)
        {
            // The run is over and the unticked items have been remembered as declined already —
            // there is nothing left to cancel.
            Close();
            return;
        }
        Later();
    }

    [RelayCommand]
    private void OpenManager() => OpenManagerRequested?.Invoke();

    /// <summary>Close without installing: everything unticked and not installed is remembered
    /// as declined.</summary>
    private void Later()
    {
        _service.RememberDeclined(Items.Where(i => !i.IsSelected && !i.IsDone).Select(i => i.Item.Key));
        Close();
    }

    private void Close()
    {
        _service.NeverAskAgain = NeverAskAgain;
        CloseRequested?.Invoke();
    }

    private async Task RunAsync()
    {
        // Already installed rows are skipped even if ticked, so Resume never repeats finished
        // work. With nothing left it returns without changing State.
        var chosen = Items.Where(i => i.IsSelected && !i.IsDone).ToList();
        if (chosen.Count == 0) return;

        // Leave the non-chosen ones marked as declined right away.
        _service.RememberDeclined(Items.Where(i => !i.IsSelected && !i.IsDone).Select(i => i.Item.Key));

        // Resetting first clears the failure marks from a previous run, so a retried item can end
        // as done or cancelled instead of staying failed.
        foreach (var row in chosen)
        {
            row.IsFailed = false;
            row.ProgressPercent = 0;
            row.StatusText = Loc.Instance["Setup_Waiting"];
        }

        State = OfflineSetupState.Running;
        _cts = new System.Threading.CancellationTokenSource();
        var progress = new Progress<OfflineSetupService.SetupProgress>(p =>
        {
            // Progress reports arrive through the captured synchronization context. The row is
            // matched by key, and a report for a key not in the list is dropped.
            var row = Items.FirstOrDefault(i => i.Item.Key == p.Item.Key);
            if (row == null) return;
            row.IsRunning = true;
            // A negative percent, e.g. an unknown size reported as -1, is shown as 0.
            row.ProgressPercent = Math.Max(0, p.Percent);
            row.StatusText = p.TotalBytes > 0
                ? string.Format(Loc.Instance["Setup_ItemProgress"],
                    OfflineMapsViewModel.FormatSize(p.DoneBytes),
                    OfflineMapsViewModel.FormatSize(p.TotalBytes),
                    Math.Max(0, p.Percent))
                : Loc.Instance["Setup_Running"];
        });

        var cancelled = false;
        try
        {
            var index = 0;
            foreach (var row in chosen)
            {
                if (_cts.IsCancellationRequested) { cancelled = true; break; }
                index++;
                OverallStatus = string.Format(Loc.Instance["Setup_Overall"], index, chosen.Count, row.Name);
                row.IsRunning = true;
                row.StatusText = Loc.Instance["Setup_Running"];

                // Each item is installed on its own call so its outcome can be told apart. A row
                // counts as done only if it appears in the returned list. The token is shared, so
                // one cancel stops the current item and the loop ends at the next check.
                var installed = await _service.RunAsync(new[] { row.Item }, progress, _cts.Token);
                row.IsRunning = false;
                row.IsDone = installed.Count > 0;
                if (row.IsDone)
                {
                    row.ProgressPercent = 100;
                    row.StatusText = Loc.Instance["Setup_Installed"];
                }
                else if (_cts.IsCancellationRequested)
                {
                    cancelled = true;
                    row.StatusText = Loc.Instance["Setup_Cancelled"];
                }
                else
                {
                    row.IsFailed = true;
                    row.StatusText = Loc.Instance["Setup_Failed"];
                }
            }

            // Items the loop never reached still read "Waiting"; relabel them as cancelled. Failed
            // rows keep their failure text.
            if (cancelled)
                foreach (var row in chosen.Where(r => !r.IsDone && !r.IsFailed))
                    row.StatusText = Loc.Instance["Setup_Cancelled"];
        }
        finally
        {
            // The source is disposed and nulled even if the service throws. Cancel calls made
            // after the run then hit null and do nothing.
            _cts?.Dispose();
            _cts = null;
        }

        var anyFailed = chosen.Any(r => r.IsFailed);
        // Cancellation wins over failures. A cancelled run with some failed items still offers
        // Resume, not Retry.
        State = OfflineSetupStateRules.AfterRun(cancelled, anyFailed);
        // After a run with failures only the failed rows stay ticked, so Retry reinstalls just
        // those. Done rows are untouched anyway because every pick filters out IsDone.
        if (State == OfflineSetupState.FinishedWithErrors)
            foreach (var row in Items)
                row.IsSelected = row.IsFailed;
        OverallStatus = State switch
        {
            OfflineSetupState.Cancelled => Loc.Instance["Setup_CancelledOverall"],
            OfflineSetupState.Finished => Loc.Instance["Setup_Finished"],
            _ => OverallStatus
        };
        // CanPrimary depends on the final selection and on IsDone, which changed without a State
        // change in the Finished-to-Finished case.
        PrimaryCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The close button, the title-bar X and Escape all route here. A running download
    /// is asked to cancel; an idle wizard remembers the user's current choice.</summary>
    /// <remarks>True means the window may close now. False means hold off — the running
    /// download has been asked to cancel.</remarks>
    public bool HandleCloseButton()
    {
        // While running, closing is refused. The loop ends the run as Cancelled and the user must
        // close again.
        if (IsRunning)
        {
            _cts?.Cancel();
            return false;
        }

        // Everything unticked that was not installed is remembered as declined.
        _service.RememberDeclined(Items.Where(i => !i.IsSelected && !i.IsDone).Select(i => i.Item.Key));
        _service.NeverAskAgain = NeverAskAgain;
        return true;
    }

    /// <summary>
    /// Only cancels and saves the never-ask flag. Nothing is remembered as declined here, unlike
    /// Later and HandleCloseButton.
    /// </summary>
    public void CancelPending()
    {
        _cts?.Cancel();
        _service.NeverAskAgain = NeverAskAgain;
    }

}
