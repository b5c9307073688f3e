/*
 * Lists six sound choices, valued zero to five in declaration order.
 */
namespace DorsaTia.GPIWriterReader
{
    public enum GpiSound
    {
        Beep,
        Tone,
        TripleBeep,
        Silence,
        Plung,
        DoublePlung
    }

}
