using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using static DorsaTia.App.Services.SharedOfflineData;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// The picker dialog. Two visual phases on the same window: <see cref="SharedOfflineState.Selecting"/>
/// (intro, the candidate table, the Yes/No buttons) and the running/finished phase that reuses the
/// region wizard's progress style (progress bar + status line under the table, result line at the
/// bottom).
/// </summary>
public partial class SharedOfflineViewModel : ViewModelBase
{
    private readonly Action<Candidate> _decline;
    private readonly Func<Candidate, IProgress<LinkProgress>, CancellationToken, Task<AdoptionResult>> _adopt;
    private CancellationTokenSource? _cts;

    public ObservableCollection<SharedOfflineRowViewModel> Rows { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectionText))]
    [NotifyCanExecuteChangedFor(nameof(YesCommand), nameof(NoCommand))]
    private SharedOfflineRowViewModel? _selected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSelecting), nameof(IsRunning), nameof(IsFinished),
        nameof(IsTableEnabled), nameof(IsRestartVisible), nameof(IsCloseVisible),
        nameof(IsSelectionTextVisible), nameof(IsResultVisible), nameof(ResultColor))]
    private SharedOfflineState _state;

    [ObservableProperty] private int _progressPercent;
    [ObservableProperty] private string _progressText = "";
    [ObservableProperty] private string _resultText = "";

    /// <summary>Outcome of the adoption, for the window to close with.</summary>
    public AdoptionResult? Result { get; private set; }
    /// <summary>True when the user picked "Restart now" on a folder switch — the window asks DorsaTia to restart.</summary>
    public bool RestartRequested { get; private set; }

    public string IntroText => string.Format(Loc.Instance["SharedOffline_Intro"], "DorsaTia");
    public string ColNewText => string.Format(Loc.Instance["SharedOffline_ColNew"], "TD");

    public SharedOfflineViewModel(
        IReadOnlyList<Candidate> candidates,
        OwnOfflineLocation own,
        bool caseInsensitivePaths,
        Func<string, string> regionName,
        Action<Candidate> decline,
        Func<Candidate, IProgress<LinkProgress>, CancellationToken, Task<AdoptionResult>> adopt)
    {
        _decline = decline;
        _adopt = adopt;
        foreach (var c in candidates)
        {
            var row = new SharedOfflineRowViewModel(c, KindOf(c, own, caseInsensitivePaths), regionName);
            // The per-row selector is the actual list-selection mechanism; the row's own radio
            // and the table's native highlight just mirror it (kept exclusive by hand).
            row.PropertyChanged += (_, e) =>
            {
                // Only a row turning selected triggers Select; the deselection Select itself
                // performs raises false and is ignored, which keeps this from recursing.
                if (e.PropertyName == nameof(SharedOfflineRowViewModel.IsSelected) && row.IsSelected)
                    Select(row);
            };
            Rows.Add(row);
        }
        // A negative index means nothing is preselected, leaving Yes/No disabled until the user
        // picks a row.
        var pre = PreselectIndex(candidates);
        if (pre >= 0)
            Select(Rows[pre]);
    }

    // ----- derived state -----

    public bool IsSelecting => State == SharedOfflineState.Selecting;
    public bool IsRunning => State == SharedOfflineState.Running;
    public bool IsFinished => State is SharedOfflineState.Done or SharedOfflineState.Cancelled or SharedOfflineState.Failed;
    public bool IsTableEnabled => IsSelecting;
    public bool IsSelectionTextVisible => IsSelecting;
    public bool IsResultVisible => IsFinished;
    public bool IsRestartVisible => State == SharedOfflineState.Done && (Result?.SwitchedFolder ?? false);
    // The folder-switch result offers "Restart now" in the Cancel button's place (the wizard's
    // shape: the restart is an explicit, discoverable action, not a silent close).
    public bool IsCloseVisible => IsFinished && !IsRestartVisible;
    /// <summary>
    /// Red for failure, orange for the other finished states; a new brush is built on each read.
    /// </summary>
    public IBrush ResultColor => new SolidColorBrush(Color.Parse(State == SharedOfflineState.Failed ? "#FF6060" : "#FFA500"));

    /// <summary>One-line description of the chosen row, in the selection panel (the wizard's SelectedRowText shape).</summary>
    public string SelectionText => Selected is { } s ? string.Format(
        Loc.Instance["SharedOffline_Selection"],
        s.Candidate.DisplayName,
        OfflineMapsViewModel.FormatSize(s.Candidate.TotalBytes),
        "DorsaTia",
        OfflineMapsViewModel.FormatSize(ExtraSpaceBytes(s.Candidate, s.Kind))) : "";

    private void Select(SharedOfflineRowViewModel row)
    {
        // Selection is made exclusive here by hand, since each row holds its own IsSelected.
        foreach (var other in Rows.Where(r => !ReferenceEquals(r, row) && r.IsSelected))
            other.IsSelected = false;
        // Guarded so re-selecting an already selected row doesn't raise another change and
        // re-enter Select through the handler.
        if (!row.IsSelected)
            row.IsSelected = true;
        Selected = row;
    }

    /// <summary>Code-behind entry for a list-row press — the selector is the selection mechanism (a press anywhere on the row selects it).</summary>
    public void SelectRow(SharedOfflineRowViewModel row)
    {
        // Row presses are ignored once the run starts, so the selection shown stays the one being
        // adopted.
        if (IsSelecting)
            Select(row);
    }

    private bool HasSelection() => Selected != null && IsSelecting;

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task YesAsync()
    {
        var row = Selected;
        if (row == null)
            return;
        // Leaving Selecting disables Yes/No through HasSelection and locks the table, so a second
        // adoption can't start while this one runs.
        State = SharedOfflineState.Running;
        row.IsProgressVisible = true;
        _cts = new CancellationTokenSource();
        var copying = row.Kind == AdoptionKind.Copy;
        var progress = new Progress<LinkProgress>(p =>
        {
            // Byte progress wins when a total is known, clamped to 0–100 so an overshooting count
            // can't exceed the bar; otherwise file counts are used, and with neither the bar stays
            // at 0. Example: 3,000 of 12,000 bytes gives 25.
            var pct = p.TotalBytes > 0
                ? (int)Math.Clamp(100L * p.DoneBytes / p.TotalBytes, 0, 100)
                : p.TotalFiles > 0 ? 100 * p.DoneFiles / p.TotalFiles : 0;
            row.ProgressPercent = pct;
            ProgressPercent = pct;
            // Copying reports sizes, linking reports file counts; the kind is captured once
            // because the row's kind is fixed for the run.
            ProgressText = copying
                ? string.Format(Loc.Instance["SharedOffline_Copying"], OfflineMapsViewModel.FormatSize(p.DoneBytes), OfflineMapsViewModel.FormatSize(p.TotalBytes), pct)
                : string.Format(Loc.Instance["SharedOffline_Linking"], p.DoneFiles.ToString("N0", CultureInfo.CurrentCulture), p.TotalFiles.ToString("N0", CultureInfo.CurrentCulture), pct);
        });
        try
        {
            Result = await _adopt(row.Candidate, progress, _cts.Token);
        }
        catch (Exception ex)
        {
            // A throw from the adopt delegate becomes a failed result carrying the message, so the
            // dialog always reaches a finished state instead of staying in Running.
            Result = new AdoptionResult(0, 0, 0, ex.Message, false, false, row.Candidate.OfflineRoot);
        }
        finally
        {
            // Disposed and cleared before the result is read, so a later Cancel or X press finds
            // no source and closes instead of cancelling.
            _cts.Dispose();
            _cts = null;
        }
        var r = Result;
        if (r.Cancelled)
        {
            ResultText = Loc.Instance["SharedOffline_Cancelled"];
            State = SharedOfflineState.Cancelled;
        }
        else if (r.Error != null)
        {
            ResultText = string.Format(Loc.Instance["SharedOffline_Failed"], r.Error);
            State = SharedOfflineState.Failed;
        }
        else
        {
            // The last progress report may stop short of 100, so success forces the bar full.
            row.ProgressPercent = 100;
            ProgressPercent = 100;
            ResultText = r.SwitchedFolder
                ? string.Format(Loc.Instance["SharedOffline_DoneRestart"], "DorsaTia", r.TargetFolder)
                : string.Format(Loc.Instance["SharedOffline_Done"], "DorsaTia", r.TargetFolder);
            State = SharedOfflineState.Done;
        }
        // IsRestartVisible depends on Result as well as State; when State is already notified
        // before Result is final this re-raise keeps the Restart/Close buttons in step.
        OnPropertyChanged(nameof(IsRestartVisible));
        OnPropertyChanged(nameof(IsCloseVisible));
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void No()
    {
        // Declining records the selected candidate before closing; with no selection the command
        // can't execute anyway.
        if (Selected != null)
            _decline(Selected.Candidate);
        CloseRequested?.Invoke();
    }

    /// <summary>Cancel while copying, Close at the other buttons — the wizard's exact rule.</summary>
    [RelayCommand]
    private void Cancel()
    {
        // While running, Cancel only signals the token; the dialog stays open and closes through
        // the finished state.
        if (IsRunning)
            _cts?.Cancel();
        else
            CloseRequested?.Invoke();
    }

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke();

    /// <summary>Folder-switch result's "Restart now": flag the restart for the window's caller and close (the wizard's StartupRestartRequested shape).</summary>
    [RelayCommand]
    private void RestartNow()
    {
        RestartRequested = true;
        CloseRequested?.Invoke();
    }

    /// <summary>
    /// The window's X button. False keeps the dialog open (it cancels the running copy, which
    /// then leaves through the normal finished transition); true lets the window close.
    /// </summary>
    public bool HandleCloseButton()
    {
        if (IsRunning)
        {
            // Returns false so the window stays open until the cancelled run reports back.
            _cts?.Cancel();
            return false;
        }
        return true;
    }

    /// <summary>The window closes itself when this fires (button commands, X button via the caller).</summary>
    public event Action? CloseRequested;
}
