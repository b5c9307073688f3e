namespace DorsaTia.Core.Video;

/// <summary>
/// Einstellungen der Videoausgabe: Bildrate, Standbildsekunden am Anfang und Ende sowie Bitraten in MBit/s.
/// </summary>
public sealed record VideoEinstellungen(
    int Bildrate = 30,
    int StandbildAnfangSekunden = 0,
    int StandbildEndeSekunden = 0,
    int BitrateMBit = 20,
    int MaxBitrateMBit = 20,
    int PufferMBit = 10);
