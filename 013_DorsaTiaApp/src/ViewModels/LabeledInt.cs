namespace DorsaTia.App.ViewModels;

/// <summary>
/// A pair of a value and its display text for value selectors in the details page.
/// </summary>
/// <param name="Value">The option value the selector writes back.</param>
/// <param name="Label">The localized display text of the option.</param>
public sealed record LabeledInt(int Value, string Label)
{
    /// <inheritdoc />
    public override string ToString() => Label;
}
