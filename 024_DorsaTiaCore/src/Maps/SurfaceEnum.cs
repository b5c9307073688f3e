/*
 * Ground surface kinds, numbered by declaration order; Unknown is first, so an unset field of this
 * enum reads as Unknown (0).
 */
namespace DorsaTia.Core.Maps;

/// <summary>
/// Eine Bodenart, alle 21.
/// </summary>
public enum SurfaceEnum
{
    Unknown,
    Asphalt,
    Paved,
    Unpaved,
    Gravel,
    Ground,
    Dirt,
    Sand,
    Rock,
    Pebblestone,
    Grass,
    Mud,
    Wood,
    Metal,
    Cobblestone,
    Sett,
    PavingStones,
    Compacted,
    FineGravel,
    Ice,
    Snow
}
