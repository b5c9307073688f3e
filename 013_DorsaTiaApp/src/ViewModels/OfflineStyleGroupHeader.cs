namespace DorsaTia.App.ViewModels;

using DorsaTia.Core.Maps.Styles;

/// <summary>
///     Markiert eine Sektion (Gruppen-Überschrift) innerhalb der Elementliste. Die Liste
///     enthält sowohl Elemente als auch Header; dies ist der Header-Anteil.
/// </summary>
public sealed class OfflineStyleGroupHeader
{
    /// <summary>
    /// Immutable header row; lists that mix headers and elements tell them apart by type.
    /// </summary>
    public OfflineStyleGroupHeader(OfflineStyleGroup group, string name)
    {
        this.Group = group;
        this.Name = name;
    }

    public OfflineStyleGroup Group { get; }

    public string Name { get; }
}
