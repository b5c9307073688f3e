/*
 * Bundles a value with its label key, icon and optional tooltip key as immutable data.
 */
namespace DorsaTia.Core.Routing
{       
    /// <summary>
    /// Records compare by value across all four members, and ToolTipKey stays null unless it is
    /// passed.
    /// </summary>
    public sealed record AvoidDef(
        string Value,
        string LabelKey,   // ressource key
        string Icon,
        string ToolTipKey = null);
}
