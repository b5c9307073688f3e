using DorsaTia.App.Localization;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// A selectable number of forecast days with its display label
/// </summary>
public sealed record WeatherDaysOption(int Days, string Label)
{
    /// <summary>
    /// Combo boxes without a template show this label for each option.
    /// </summary>
    public override string ToString() => Label;
}
