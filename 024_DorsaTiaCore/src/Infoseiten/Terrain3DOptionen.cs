namespace DorsaTia.Core.Infoseiten;

/// <summary>
/// Schalter der 3D-Geländekarte.
/// </summary>
public sealed record Terrain3DOptionen(bool Labels, bool Buildings,
    bool Fog, bool Water, bool Lightning)
{
    /// <summary>
    /// Alle Schalter aus.
    /// </summary>
    public static Terrain3DOptionen Vorgabe
        => new Terrain3DOptionen(false, false, false, false, false);
}
