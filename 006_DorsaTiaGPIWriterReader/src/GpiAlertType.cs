/*
 * Lists three alert kinds, valued zero to two in declaration order.
 */
namespace DorsaTia.GPIWriterReader
{
    public enum GpiAlertType
    {
        Proximity,
        AlongRoad,
        TourGuide
    }

}
