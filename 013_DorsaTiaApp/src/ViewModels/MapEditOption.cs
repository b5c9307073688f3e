/*
 * Pairs a value of any type with the text it shows as.
 */
namespace DorsaTia.App.ViewModels;

// ── Supporting types ──────────────────────────────────────────────────────────

public sealed record MapEditOption<T>(T Value, string Text)
{
    /// <summary>
    /// Overrides the record's default member listing, so string conversion yields just Text.
    /// </summary>
    public override string ToString() => Text;
}
