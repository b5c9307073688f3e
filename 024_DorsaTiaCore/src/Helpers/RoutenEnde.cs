namespace DorsaTia.Core.Helpers
{
    /// <summary>
    /// Seite einer Route.
    /// </summary>
    public enum RoutenEnde
    {
        /// <summary>
        /// Start is 0 and so the default side.
        /// </summary>
        Start,
        Ende,
    }
}
