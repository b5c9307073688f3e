namespace DorsaTia.MapTileSystem
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// One queued tile download: source URI, target file, progress state and the zoom level read
    /// from the file path.
    /// </summary>
    public class TileDownloadItem
    {
        /// <summary>
        /// The status enum
        /// </summary>
        public enum StatusEnum
        {
            /// <summary>
            /// The created status
            /// </summary>
            Created,

            /// <summary>
            /// The active status
            /// </summary>
            Active,

            /// <summary>
            /// The finised status
            /// </summary>
            FinishedSuccessFully,

            /// <summary>
            /// The finished and failed status
            /// </summary>
            FinishedWithErrors,
        }

        /// <summary>
        /// Gets or sets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri { get; set; }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <value>
        /// The filename.
        /// </value>
        public string Filename { get; internal set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public StatusEnum Status { get; set; }

        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public string Error { get; internal set; }

        /// <summary>
        /// Gets the zoom level.
        /// </summary>
        /// <value>
        /// The zoom level.
        /// </value>
        public double ZoomLevel { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TileDownloadItem"/> class.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="filename">The filename.</param>
        public TileDownloadItem(Uri uri, string filename)
        {
            try
            {
                Status = StatusEnum.Created;
                Uri = uri;
                Filename = filename;
                // Zero means no zoom level was found; the queue skips its zoom-based pruning for
                // such items.
                ZoomLevel = 0;

                // Reads the first \number\number\number run of the path; the first number is the
                // zoom level, e.g. cache\14\8800\5372.png gives 14.
                var rgx = new Regex(@"\\(\d+)\\(\d+)\\(\d+)");
                if (rgx.IsMatch(filename))
                {
                    var match = rgx.Match(filename).Value;
                    if (!string.IsNullOrEmpty(match))
                    {
                        var firstString = match.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                        if (!string.IsNullOrEmpty(firstString))
                        {
                            // A number too large for int throws and is only traced, leaving
                            // ZoomLevel at 0.
                            ZoomLevel = int.Parse(firstString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("TileDownloadItem() failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Error stays null until a download fails, so it is only shown then.
            if (Error == null)
            {
                return string.Format("Status: {0} Filename: {1}", Status, Filename);
            }

            return string.Format("Status: {0} Filename: {1} Error: {2}", Status, Filename, Error);
        }
    }
}
