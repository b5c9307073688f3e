/*
 * Holds a boolean outcome paired with a string, with no logic.
 */
namespace DorsaTia.Helpers
{
    public class UriHelperResult
    {
        public bool Result { get; set; }
        /// <summary>
        /// Stays null unless assigned, whatever Result holds.
        /// </summary>
        public string Url { get; set; }
    }
}
