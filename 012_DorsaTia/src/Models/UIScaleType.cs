namespace DorsaTia.Models
{
    /// <summary>
    /// Direction of a user interface scale step.
    /// </summary>
    public enum UIScaleType
    {
        Enlarge,
        Shrink,
        Reduce
    }
}
