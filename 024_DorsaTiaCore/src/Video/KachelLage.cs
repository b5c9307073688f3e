/*
 * Warten (0) is the default; values run to Zeitueberschreitung (4).
 */
namespace DorsaTia.Core.Video;

public enum KachelLage
{
    Warten,

    Fertig,

    Neuladen,

    Ladefehler,

    Zeitueberschreitung
}
