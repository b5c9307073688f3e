namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The direction an image row is swiped (RowChangedEventArgs.Direction).
    /// </summary>
    public enum ImageSwipeDirectionEnum
    {
        Down,
        Up
    }
}
