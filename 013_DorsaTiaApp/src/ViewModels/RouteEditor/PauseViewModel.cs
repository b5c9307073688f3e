/*
 * Holds the pause length of one route point and maps it onto a fixed cycle of minute values, each
 * paired with a colour. Setting DurationInMinutes raises Color, DisplayText and HasPause, and the
 * static helpers let callers get colours, the next cycle step or pause presence without an
 * instance.
 */
using Avalonia.Media;
using DorsaTia.App.Localization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels.RouteEditor;
public partial class PauseViewModel : ViewModelBase
{
    /// <summary>
    /// The array order sets the cycle used by GetNextPauseDuration, and the first entry's colour
    /// also serves as the fallback.
    /// </summary>
    public static readonly (int Minutes, string Color)[] PauseItems =
    {
        (0, "#A0A0A0"),
        (5, "#0077FF"),
        (10, "#00D0FF"),
        (15, "#48FF00"),
        (30, "#FFFF00"),
        (45, "#FF9900"),
        (60, "#EE00FF"),
        (120, "#FF4D00")
    };

    [ObservableProperty]
    private int? _durationInMinutes;

    public Color Color => GetPauseColor(DurationInMinutes);

    public static Color GetPauseColor(int? durationInMinutes)
    {
        // Null counts as 0, and a value missing from the table, e.g. 20, falls through to the same
        // colour string as the 0 entry.
        int value = durationInMinutes ?? 0;

        foreach (var pause in PauseItems)
        {
            if (pause.Minutes == value)
                return Color.Parse(pause.Color);
        }

        return Color.Parse("#A0A0A0");
    }

    partial void OnDurationInMinutesChanged(int? value)
    {
        OnPropertyChanged(nameof(Color));
        OnPropertyChanged(nameof(DisplayText));
        OnPropertyChanged(nameof(HasPause));
    }

    public PauseViewModel(int? durationInMinutes)
    {
        _durationInMinutes = durationInMinutes;
    }

    public static bool HatPause(int? durationInMinutes)
    {
        // Only positive values count, so null, 0 or negative minutes mean no pause.
        return durationInMinutes.HasValue &&
               durationInMinutes.Value > 0;
    }

    public static Color GetPauseGlyphColor(int? durationInMinutes)
    {
        // Without a pause the glyph uses this fixed colour rather than the 0 entry's colour.
        if (!HatPause(durationInMinutes))
            return Color.FromRgb(250, 250, 250);

        return GetPauseColor(durationInMinutes);
    }

    public static int GetNextPauseDuration(int? durationInMinutes)
    {
        int currentValue = durationInMinutes ?? 0;

        for (int i = 0; i < PauseItems.Length; i++)
        {
            if (PauseItems[i].Minutes == currentValue)
            {
                // This steps to the next entry and wraps around: 30 gives 45, 120 gives 0, and
                // null (read as 0) gives 5.
                return PauseItems[(i + 1) % PauseItems.Length].Minutes;
            }
        }

        // A duration missing from the table, e.g. 20, restarts the cycle at 0.
        return PauseItems[0].Minutes;
    }

    /// <summary>
    /// Unlike HasPause, a stored 0 still shows text, "0" followed by the localized minutes word;
    /// only null gives an empty string.
    /// </summary>
    public string DisplayText =>
        DurationInMinutes.HasValue
            ? $"{DurationInMinutes.Value} {Loc.Instance["Ed_Minutes"]}"
            : string.Empty;

    public bool HasPause => HatPause(DurationInMinutes);
}
