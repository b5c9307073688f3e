/*
 * Lists two sound formats: Wav has value zero and Mp3 one.
 */
namespace DorsaTia.GPIWriterReader
{
    public enum GpiSoundFormat
    {
        Wav, Mp3
    }

}
