namespace DorsaTia.Core.Video;

/// <summary>
/// Der verdrahtete Video-Ablauf: der Animationsplan, die Bilder-Liste und die
/// Kennzahlen, die die Dekoration des Videos braucht.
/// </summary>
/// <param name="Bilder">Die Werte-Liste des Ablaufs, ein Eintrag je Bild.</param>
/// <param name="GesamtKm">Strecken-Summe in Kilometern.</param>
public sealed record VideoAblauf(
    DorsaTia.Core.Helpers.Animationsschritte.Animationsplan Plan,
    IReadOnlyList<VideoBild> Bilder,
    double GesamtKm,
    int TempoMax,
    int HoeheMax);
