namespace DorsaTia.Core.Video;

/// <summary>
/// Ein einzelnes Bild des Zeitstrahls mit den Cockpit-Werten, die es anzeigt.
/// </summary>
/// <param name="Segment">Der Abschnitt, zu dem das Bild auf der Zeitachse gehoert.</param>
/// <param name="BisIndex">Inklusiver 0-basierter Punktindex, bis zu dem der Track reicht.</param>
public sealed record VideoBild(
    int Segment,
    int BisIndex,
    CockpitWerte Cockpit);
