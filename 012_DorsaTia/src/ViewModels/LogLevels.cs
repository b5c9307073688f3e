namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Trace categories as strings, for Trace.WriteLine(message, category).
    /// </summary>
    public static class LogLevels
    {
        public const string Error = "Error";

        public const string Warning = "Warning";
    }
}
