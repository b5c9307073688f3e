namespace DorsaTia.Helpers
{
    /// <summary>
    /// Keeps the files (and other arguments) the program was asked to open, from the command line
    /// or dropped on the main window, until the main view model opens them.
    /// </summary>
    public static class StartupHelper
    {
        public static List<string> StartupArguments { get; } = new List<string>();

        /// <summary>
        /// Replaces the pending arguments with the given ones; empty entries are skipped.
        /// </summary>
        public static void Open(string[] args)
        {
            StartupArguments.Clear();
            if (args != null)
            {
                StartupArguments.AddRange(args.Where(a => !string.IsNullOrWhiteSpace(a)));
            }
        }
    }
}
