namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Trace categories; their names are written as the category of Trace.WriteLine.
    /// </summary>
    public enum LogCategory
    {
        Error,
        Warning
    }
}
