/*
 * Names the kinds of ground surface.
 */
namespace DorsaTia.Controls.Models
{
    public enum SurfaceEnum
    {
        /// <summary>
        /// Unknown comes first, so it has value 0 and is the enum's default.
        /// </summary>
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
}
