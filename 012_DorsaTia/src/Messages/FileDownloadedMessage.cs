/*
 * Notice that a file was downloaded, giving the URL it came from, the file name and its MIME type,
 * all fixed at construction.
 */
namespace DorsaTia.Messages
{
    public class FileDownloadedMessage
    {
        #region Public Constructors

        public FileDownloadedMessage(string downloadSourceUrl, string filename, string mimeType)
        {
            DownloadSourceUrl = downloadSourceUrl;
            Filename = filename;
            MimeType = mimeType;
        }

        #endregion Public Constructors

        #region Public Properties

        public string DownloadSourceUrl { get; }

        public string Filename { get; }

        public string MimeType { get; }

        #endregion Public Properties
    }
}
