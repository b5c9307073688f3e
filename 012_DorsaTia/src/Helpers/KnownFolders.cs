namespace DorsaTia.Helpers
{
    public enum KnownFolder
    {
        Documents,
        Pictures,
        Videos
    }

    /// <summary>
    /// Paths of the user's shell folders.
    /// </summary>
    public static class KnownFolders
    {
        /// <summary>
        /// Documents, and any value outside the enum, fall back to the user's documents folder.
        /// </summary>
        public static string GetPath(KnownFolder knownFolder)
        {
            switch (knownFolder)
            {
                case KnownFolder.Pictures:
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                case KnownFolder.Videos:
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                default:
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
        }
    }
}
