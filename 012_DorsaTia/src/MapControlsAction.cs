namespace DorsaTia
{
    /// <summary>
    /// The actions of the map control buttons.
    /// </summary>
    public enum MapControlsAction
    {
        In,
        Out,
        Home,
        Rotate,
        HeadingNorth,
        HeadingNorthLocked,
        HeadingNorthUnLocked,
        CenterTrackOrRoute,
        ChangeMapMode
    }
}
