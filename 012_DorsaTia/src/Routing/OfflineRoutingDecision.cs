namespace DorsaTia.Routing
{
    /// <summary>
    /// What to do when no online routing is possible.
    /// </summary>
    public enum OfflineRoutingDecision
    {
        Calculate,
        CrowFlies
    }
}
