/*
 * Aus (0) first, then Klein through SehrGross, rising to 5.
 */
namespace DorsaTia.Core.Video;

public enum CockpitBreite
{
    Aus,
    Klein,
    Mittel,
    Standard,
    Gross,
    SehrGross
}
