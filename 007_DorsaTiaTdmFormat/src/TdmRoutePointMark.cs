namespace DorsaTia.TdmFormat
{
    /// <summary>
    /// How a route point is marked within the ordered point list.
    /// </summary>
    public enum TdmRoutePointMark
    {
        /// <summary>
        /// 0 is the default, so an unset mark reads as None.
        /// </summary>
        None = 0,
        Via = 1,
        Shaping = 2
    }
}
