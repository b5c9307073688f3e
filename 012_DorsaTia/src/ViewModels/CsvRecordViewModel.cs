/*
 * Turns one delimited text record into a list of column strings and exposes the first twelve as
 * bindable properties. The constructor runs ParseRecord, copies its items into the lazily created
 * Columns list, then sets ColumnCount and HasColumns. ParseRecord rejects records with fewer than
 * two decimal numbers and moves the coordinates of a leading POINT text to the front. It then
 * splits the record character by character, honouring double quotes and dropping characters
 * outside the allowed set. The Column01 to Column12 setters write back only into columns that
 * already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorsaTia.ViewModels
{
    public class CsvRecordViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on the first read of Columns, so the getter never returns null.
        /// </summary>
        private List<string> columns;
        private int columnCount;
        private bool hasColumns;

        /// <summary>
        /// Characters kept in an item besides letters, digits, carriage return and line feed; any
        /// other character is dropped, and that includes a comma delimiter, since the comma is not
        /// listed.
        /// </summary>
        public List<char> ValidCharacters { get; } = new List<char> { '.', ' ', '#', '@', '€', '?', '=', '!', 'ß', '\\', '/', '$', '%', '&', '(', ')', '[', ']', '{', '}', ':', '-', '_', '+', '*', '<', '>' };

        public CsvRecordViewModel(string csvRecord, char delimiter)
        {
            List<string> items = ParseRecord(csvRecord, delimiter);

            // ParseRecord returns null for an empty record or one with too few decimal numbers;
            // Columns then stays empty, ColumnCount stays 0 and HasColumns stays false.
            if (items != null && items.Any())
            {
                foreach (string s in items)
                {
                    this.Columns.Add(s);
                }

                this.ColumnCount = this.Columns?.Count ?? 0;
                this.HasColumns = this.ColumnCount > 0;
            }
        }

        public List<string> Columns
        {
            get
            {
                if (this.columns == null)
                {
                    this.columns = new List<string>();
                }

                return this.columns;
            }
        }
        /// <summary>
        /// Set in the constructor only; the column setters change values but never this count.
        /// </summary>
        public int ColumnCount { get => this.columnCount; set => SetProperty(ref this.columnCount, value); }
        public bool HasColumns { get => this.hasColumns; set => SetProperty(ref this.hasColumns, value); }

        /// <summary>
        /// Parse one CSV-record into a list
        /// </summary>
        public List<string> ParseRecord(string record, char delimiter)
        {
            if (string.IsNullOrEmpty(record))
            {
                return null;
            }

            // Only numbers with a fractional part count, because the group after the digits is not
            // optional: "a,1.5,2" gives one match and returns null, while "a,1.5,2.0" gives two
            // and is parsed.
            if (RegexDouble.Matches(record).Count < 2)
            {
                return null;
            }

            List<string> items = new List<string>();
            bool isBetweenString = false;
            string item = null;

            // Check first for valid POINT string
            if (RegexPoint.IsMatch(record))
            {
                // With ',' as delimiter, "\"POINT (7.1 50.2)\",Name,3.5" matches including both
                // quotes, removal leaves ",Name,3.5", and the prefix gives "7.1,50.2,Name,3.5",
                // which the loop splits into four columns.
                string s_point = RegexPoint.Match(record).Value;
                System.Text.RegularExpressions.MatchCollection mc_double = RegexDouble.Matches(s_point);

                // If the POINT text holds two decimal numbers, every occurrence of it is removed.
                // The first two numbers are then put in front as their own columns, e.g.
                // POINT (7.1 50.2) becomes "7.1,50.2" followed by the rest of the record.
                if (mc_double.Count >= 2)
                {
                    record = record.Replace(s_point, "");
                    record = $"{mc_double[0]}{delimiter}{mc_double[1]}{record}";
                }
            }

            char[] recordChars = record.ToCharArray();
            int countOfCharsInRecord = recordChars.Count();
            // charNo counts from 1, so it equals countOfCharsInRecord at the last character, which
            // flushes the final item even without a trailing delimiter.
            int charNo = 0;

            foreach (char c in recordChars)
            {
                charNo++;

                if (c == '"' && !isBetweenString)
                {
                    // Quotes only toggle this state and are never added to an item, so a delimiter
                    // between quotes does not end the item.
                    isBetweenString = true;
                }
                else if (c == '"' && isBetweenString)
                {
                    isBetweenString = false;
                }
                else if (Char.IsLetter(c) || Char.IsDigit(c) || this.ValidCharacters.Contains(c) || (c == '\r' || c == '\n'))
                {
                    // Char.IsLetter and Char.IsDigit accept any Unicode letter or digit, so
                    // umlauts are kept, while a tab is skipped even inside quotes.
                    item += c.ToString();
                }

                // End of an item or of the record
                if ((!isBetweenString && delimiter.Equals(c)) || charNo == countOfCharsInRecord)
                {
                    // Empty items are kept, so every value stays in its own column.
                    items.Add(item?.Trim() ?? string.Empty);

                    // Because the final flush shares this check with the delimiter test, "a,b,"
                    // yields two items rather than a trailing empty one, while "a,,b" yields three
                    // with an empty middle item.
                    item = null;
                }
            }

            return items;
        }

        public string Column01
        {
            get
            {
                // ElementAtOrDefault gives null past the end, so a three-item record shows null in
                // Column04 to Column12.
                return this.Columns.ElementAtOrDefault(0);
            }
            set
            {
                SetColumnValue(0, value);
                // Raised even when SetColumnValue ignored the value because the column does not
                // exist.
                OnPropertyChanged("Column01");
            }
        }
        public string Column02
        {
            get
            {
                return this.Columns.ElementAtOrDefault(1);
            }
            set
            {
                SetColumnValue(1, value);
                OnPropertyChanged("Column02");
            }
        }
        public string Column03
        {
            get
            {
                return this.Columns.ElementAtOrDefault(2);
            }
            set
            {
                SetColumnValue(2, value);
                OnPropertyChanged("Column03");
            }
        }
        public string Column04
        {
            get
            {
                return this.Columns.ElementAtOrDefault(3);
            }
            set
            {
                SetColumnValue(3, value);
                OnPropertyChanged("Column04");
            }
        }
        public string Column05
        {
            get
            {
                return this.Columns.ElementAtOrDefault(4);
            }
            set
            {
                SetColumnValue(4, value);
                OnPropertyChanged("Column05");
            }
        }
        public string Column06
        {
            get
            {
                return this.Columns.ElementAtOrDefault(5);
            }
            set
            {
                SetColumnValue(5, value);
                OnPropertyChanged("Column06");
            }
        }
        public string Column07
        {
            get
            {
                return this.Columns.ElementAtOrDefault(6);
            }
            set
            {
                SetColumnValue(6, value);
                OnPropertyChanged("Column07");
            }
        }
        public string Column08
        {
            get
            {
                return this.Columns.ElementAtOrDefault(7);
            }
            set
            {
                SetColumnValue(7, value);
                OnPropertyChanged("Column08");
            }
        }
        public string Column09
        {
            get
            {
                return this.Columns.ElementAtOrDefault(8);
            }
            set
            {
                SetColumnValue(8, value);
                OnPropertyChanged("Column09");
            }
        }
        public string Column10
        {
            get
            {
                return this.Columns.ElementAtOrDefault(9);
            }
            set
            {
                SetColumnValue(9, value);
                OnPropertyChanged("Column10");
            }
        }
        public string Column11
        {
            get
            {
                return this.Columns.ElementAtOrDefault(10);
            }
            set
            {
                SetColumnValue(10, value);
                OnPropertyChanged("Column11");
            }
        }
        public string Column12
        {
            get
            {
                return this.Columns.ElementAtOrDefault(11);
            }
            set
            {
                SetColumnValue(11, value);
                OnPropertyChanged("Column12");
            }
        }

        private void SetColumnValue(int columnId, string text)
        {
            // Replaces an existing entry but never grows the list; parsed items are never null, so
            // every index below Count passes this check.
            if (this.Columns.ElementAtOrDefault(columnId) != null)
            {
                this.Columns[columnId] = text;
            }
        }
        private static Regex RegexDouble { get; } = new Regex(@"-?\d+(?:\.\d+)");
        /// <summary>
        /// Anchored at the start of the record. The class includes the minus sign, so a POINT with
        /// negative coordinates is matched too.
        /// </summary>
        private static Regex RegexPoint { get; } = new Regex(@"^\""*POINT\ \([-0-9. ]*\)\""");
    }
}
