namespace DorsaTia.ViewModels
{
    public partial class TrackViewModel
    {
        /// <summary>
        /// A track is drawn on the map while it is selected (CurrentTrack is built from the selected
        /// tracks), so it counts as visible then.
        /// </summary>
        public bool IsVisible => IsSelected;
    }
}
