namespace DorsaTia.Core.Maps.Styles;

/// <summary>Wie eine Stil-Ebene Feature-Geometrien verarbeitet.</summary>
public enum OfflineStyleKind
{
    /// <summary>
    /// The kind decides how a style layer turns feature geometry into drawn output.
    /// </summary>
    Background,
    Fill,
    Road,
    Line,
    Label,
    Bridge,
    Tunnel
}

/// <summary>Gruppe, der eine Stil-Ebene zugeordnet ist.</summary>
public enum OfflineStyleGroup
{
    /// <summary>
    /// Groups set the drawing order: areas, then roads, then lines, then labels on top.
    /// </summary>
    Areas,
    Roads,
    Lines,
    Labels
}
