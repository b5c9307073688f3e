namespace DorsaTia
{
    /// <summary>
    /// Width of the cockpit panel.
    /// </summary>
    public enum CockpitWidthEnum
    {
        Off,
        Small,
        Standard,
        Medium,
        Large,
        Superwide
    }
}
