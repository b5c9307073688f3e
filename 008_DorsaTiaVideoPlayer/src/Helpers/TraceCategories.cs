namespace DorsaTia.VideoPlayer.Helpers
{
    /// <summary>
    /// Category names passed to Trace.WriteLine; "Error" is the category the other parts write literally.
    /// </summary>
    public static class TraceCategories
    {
        public const string Error = "Error";
    }
}
