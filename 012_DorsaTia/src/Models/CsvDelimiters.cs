/*
 * Maps each offered CSV delimiter character to the label shown for it, as one lazily created
 * dictionary shared by all callers.
 */
namespace DorsaTia.Models
{
    using System.Collections.Generic;
    using DorsaTia.Properties;

    public class CsvDelimiters : Dictionary<char, string>
    {
        #region Singleton
        private static CsvDelimiters? items;
        public static CsvDelimiters Items => items ??= new CsvDelimiters();
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvDelimiters"/> class.
        /// </summary>
        private CsvDelimiters()
        {
            // Each label is the localized name followed by the character itself padded with
            // spaces, so ';' shows as that name plus " ; ".
            this.Add(';', Resources.ComboBoxItem_CSVDelimiterSemicolon + " ; ");
            this.Add(',', Resources.ComboBoxItem_CSVDelimiterCommma + " , ");
            this.Add('|', Resources.ComboBoxItem_CSVDelimiterPipe + " | ");
        }

        #endregion
    }
}
