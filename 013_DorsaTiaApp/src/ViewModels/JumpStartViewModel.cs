/*
 * Keeps the list of jump-start tutorial videos taken from a supplied source function and chooses
 * which one is selected. Reload refills Tutorials from the source, keeps the earlier selection by
 * file name unless it is the first load, and otherwise asks ChooseInitial. ChooseInitial tries the
 * UI culture first, then an en-GB title starting with "01", then the first file. HasTutorials and
 * HasNoTutorials depend on the collection count, so Reload raises their change notifications by
 * hand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;

namespace DorsaTia.App.ViewModels;

public sealed partial class JumpStartViewModel : ObservableObject
{
    public const string DefaultCulture = "en-GB";

    private readonly Func<IReadOnlyList<JumpStartVideoViewModel>> _source;

    [ObservableProperty]
    private JumpStartVideoViewModel? _selectedTutorial;

    public JumpStartViewModel() : this(JumpStartDownloadViewModel.LocalTutorials)
    {
    }

    public JumpStartViewModel(Func<IReadOnlyList<JumpStartVideoViewModel>> source)
    {
        _source = source;
        Reload(initial: true);
    }

    public ObservableCollection<JumpStartVideoViewModel> Tutorials { get; } = new();

    public bool HasTutorials => Tutorials.Count > 0;
    public bool HasNoTutorials => Tutorials.Count == 0;

    public void Reload(bool initial = false)
    {
        // The selection is remembered by FileName, not by reference, so it survives even when the
        // source returns new video objects.
        string? keep = SelectedTutorial?.FileName;

        Tutorials.Clear();
        foreach (JumpStartVideoViewModel video in _source())
            Tutorials.Add(video);

        // On the first load the name match is skipped, so the culture-based choice always applies.
        JumpStartVideoViewModel? chosen = initial
            ? null
            : Tutorials.FirstOrDefault(t => t.FileName == keep);

        if (chosen is null)
        {
            string? best = ChooseInitial(
                Tutorials.Select(t => t.FileName).ToList(),
                Loc.Instance.Culture.Name);
            // First cannot fail here because best was taken from these same file names.
            chosen = best is null
                ? null
                : Tutorials.First(t => t.FileName == best);
        }

        SelectedTutorial = chosen;
        OnPropertyChanged(nameof(HasTutorials));
        OnPropertyChanged(nameof(HasNoTutorials));
    }

    public static string? ChooseInitial(IReadOnlyList<string> fileNames, string uiCulture)
    {
        if (fileNames.Count == 0)
            return null;

        // Example: files a (en-GB, title "01…") and b (de) with UI culture "fr-FR": neither
        // matches fr, so a is chosen by the second rule.
        return fileNames.FirstOrDefault(f => CultureMatches(f, uiCulture))
            ?? fileNames.FirstOrDefault(f =>
                JumpStartTutorials.GetTitle(f).StartsWith("01", StringComparison.Ordinal)
                && CultureMatches(f, DefaultCulture))
            ?? fileNames[0];
    }

    internal static bool CultureMatches(string file, string culture)
    {
        string tag = JumpStartTutorials.GetCulture(file);
        // Files without a culture tag never match, so they can only be picked as the plain
        // first-file fallback.
        if (string.IsNullOrEmpty(tag))
            return false;

        if (tag.Equals(culture, StringComparison.OrdinalIgnoreCase))
            return true;

        // A neutral tag on either side (e.g. "de" vs "de-AT") falls back to the two letter language;
        // two regional tags must match exactly.
        return (!tag.Contains('-') || !culture.Contains('-'))
            && tag.Length >= 2 && culture.Length >= 2
            && tag[..2].Equals(culture[..2], StringComparison.OrdinalIgnoreCase);
    }

    [RelayCommand]
    private void ShowOnlineHelp()
        => StartPageActionRunner.OpenUrl(StartPageViewModel.OnlineHelpUrl);
}
