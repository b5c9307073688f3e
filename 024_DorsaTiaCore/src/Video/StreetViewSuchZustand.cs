namespace DorsaTia.Core.Video;

/// <summary>Folge eines Suchschritts.</summary>
public enum StreetViewSuchZustand
{
    /// <summary>Kein Suchschritt im Gang.</summary>
    Frei,

    /// <summary>
    /// Each value after Frei blocks a new search step.
    /// </summary>
    Laeuft,

    Gesperrt,

    NurPro
}
