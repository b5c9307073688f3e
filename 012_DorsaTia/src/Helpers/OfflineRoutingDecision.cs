namespace DorsaTia.Helpers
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
