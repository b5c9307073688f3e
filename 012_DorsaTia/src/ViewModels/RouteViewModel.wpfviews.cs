namespace DorsaTia.ViewModels
{
    public partial class RouteViewModel
    {
        /// <summary>
        /// A route is drawn on the map while it is selected (the selected route is the current
        /// one), so it counts as visible then.
        /// </summary>
        public bool IsVisible => IsSelected;
    }
}
