/*
 * Turns raw CSV lines into record view models and then into POIs, using a per-column list of
 * formats that is saved to settings. ParseCSVRecords first runs PreParseRecords, which folds lines
 * without the delimiter into the record before them. It then joins each line with the next one
 * when that next line holds fewer than two numbers, and keeps only records that have columns. The
 * twelve ColumnNNFormat properties are views onto positions 0 to 11 of ColumnFormats. Changing one
 * of them, or the delimiter, writes and saves settings through OnPropertyChanged, and a delimiter
 * change also reparses the stored raw lines. GetPOI maps each field to the first column that holds
 * its format and validates the coordinates before building a PoiViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public class CsvColumnSelectorViewModel : ViewModelBase
    {

        /// <summary>
        /// Holds the raw lines from the last non-empty ParseCSVRecords call, so the same input can
        /// be parsed again with a new delimiter.
        /// </summary>
        private List<string> RecordsInternal { get; set; } = new List<string>();

        public CsvColumnSelectorViewModel()
        {
            // Assigning through the property also saves the setting. No reparse happens because
            // RecordsInternal is still empty at this point.
            CurrentDelimiter = Properties.Settings.Default.PoiCsvFormatDelimiter;
            // The order of these Add calls fixes positions 0 to 11, which Column01Format to
            // Column12Format read. SetColumnFormat only replaces existing entries, so the list
            // must be filled here before the column setters have any effect.
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat01);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat02);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat03);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat04);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat05);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat06);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat07);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat08);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat09);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat10);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat11);
            ColumnFormats.Add((POIColumnFormatEnum)Properties.Settings.Default.PoiCsvColumnFormat12);
        }
        /// <summary>
        /// Clearing RecordsInternal too stops a later delimiter change from bringing back the old
        /// lines.
        /// </summary>
        public void Clear()
        {
            RecordsInternal.Clear();
            CsvRecords.Clear();
        }
        public void ParseCSVRecords(string[] records)
        {
            // Null or empty input returns early and leaves the previous records and raw lines in
            // place.
            if (records == null || !records.Any())
            {
                return;
            }

            List<string> preParsedRecords = PreParseRecords(records);

            // The original lines are kept so that a delimiter change can reparse them without
            // reading the file again.
            RecordsInternal.Clear();
            RecordsInternal.AddRange(records);
            CsvRecords.Clear();

            // An exception stops the loop, keeps the records added so far, and is only traced.
            try
            {
                foreach (var record in preParsedRecords)
                {
                    // A line is joined to the one after it when the next line holds fewer than two
                    // numbers, with or without a fraction, so a row with whole-number coordinates
                    // is not taken for a continuation. The next line is still parsed again as a
                    // record of its own. For example, if the next line is "Museum", it has no
                    // numbers and is appended to the current line.
                    var nextRecord = preParsedRecords.GetNext(record);

                    var recordToUse = record;
                    if (nextRecord != null && RegexNumber.Matches(nextRecord).Count < 2)
                    {
                        // The two lines are concatenated with no separator, so "Park;" followed by
                        // "Museum" becomes "Park;Museum".
                        recordToUse = recordToUse + nextRecord;
                    }

                    // Records whose HasColumns is false are dropped and never reach CsvRecords.
                    var csvRecordViewModel = new CsvRecordViewModel(recordToUse, CurrentDelimiter);
                    if (csvRecordViewModel.HasColumns)
                    {
                        CsvRecords.Add(csvRecordViewModel);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CsvColumnSelectorViewModel.ParseCSVRecords failed: {ex}", "Error");
            }
        }
        /// <summary>
        /// Lines that lack the delimiter are treated as continuations of a multi-line field. Each
        /// line with the delimiter starts a new record. For example, "a;b", "street" and "c;d"
        /// become two records: "a;b" and "street" on separate lines, then "c;d". If every line
        /// has the delimiter, the input is returned unchanged as a list.
        /// </summary>
        private List<string> PreParseRecords(string[] records)
        {
            try
            {
                // If every line contains the delimiter, the merging below is skipped and the input
                // is returned as a new list.
                var hasStringWithoutDelimeter = records.Any(r => !r.Contains(CurrentDelimiter));
                if (hasStringWithoutDelimeter)
                {
                    var preParsedRecords = new List<string>();
                    string newString = null;
                    // Stays false until the first delimited line is seen. Undelimited lines before
                    // that line build up in newString, but they are overwritten at the first
                    // delimited line and lost, so "title", "a;b" yields only "a;b". If no line has
                    // the delimiter, the result is an empty list.
                    bool firstPassThrough = false;
                    foreach (var readLine in records)
                    {
                        if (readLine.Contains(CurrentDelimiter))
                        {
                            // The record collected so far ends where the next delimited line
                            // starts.
                            if (firstPassThrough)
                            {
                                preParsedRecords.Add(newString);
                            }
                            newString = readLine;
                            firstPassThrough = true;
                        }
                        else
                        {
                            // "[newline]" marks where the lines were joined and is turned into
                            // CRLF later, so any literal "[newline]" text in the input is turned
                            // into CRLF as well.
                            newString = $"{newString}[newline]{readLine}";
                        }
                    }

                    // The last record has no following line to close it.
                    if (firstPassThrough)
                    {
                        preParsedRecords.Add(newString);
                    }

                    if (!preParsedRecords.IsNullOrEmpty())
                    {
                        //Make sure it has line breaks
                        return ListExtensions.ReplaceText(preParsedRecords, "[newline]", "\r\n");
                    }

                    return preParsedRecords;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CsvColumnSelectorViewModel.PreParseRecords failed: {ex}", "Error");
            }

            // This is reached when every line has the delimiter or when merging threw, so the
            // caller then works on the unmerged lines.
            return records == null ? null : records.ToList();
        }

        /// <summary>
        /// True when at least one column is mapped to Type; HasPOICategory below does the same for
        /// Category.
        /// </summary>
        public bool HasPOIType => ColumnFormats.Any(f => f == POIColumnFormatEnum.Type);
        public bool HasPOICategory => ColumnFormats.Any(f => f == POIColumnFormatEnum.Category);

        private ObservableCollection<CsvRecordViewModel> csvRecords;
        /// <summary>
        /// Created lazily, and the same instance is kept afterwards, so bindings see later Clear
        /// and Add calls.
        /// </summary>
        public ObservableCollection<CsvRecordViewModel> CsvRecords => csvRecords ?? (csvRecords = new ObservableCollection<CsvRecordViewModel>());

        public Dictionary<POIColumnFormatEnum, string> Formats => POIColumnFormats.Items;
        public CsvDelimiters Delimiters => CsvDelimiters.Items;

        private char currentDelimiter;
        public char CurrentDelimiter
        {
            get => currentDelimiter;
            set
            {
                // The settings lines below do not depend on SetProperty's result, so the delimiter
                // is written and saved on every assignment, even when the value is unchanged.
                SetProperty(ref currentDelimiter, value);

                Properties.Settings.Default.PoiCsvFormatDelimiter = value;
                Properties.Settings.Default.Save();
            }
        }

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // ToArray makes a copy before ParseCSVRecords clears RecordsInternal and refills it
            // from that copy, so the raw lines survive the reparse.
            if (propertyName == nameof(CurrentDelimiter) && RecordsInternal.Any())
            {
                ParseCSVRecords(RecordsInternal.ToArray());
            }

            // The column setters call OnPropertyChanged directly, so each assignment saves the
            // format as its int value to the matching setting, even when the value has not
            // changed.
            if (propertyName == nameof(Column01Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat01 = (int)Column01Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column02Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat02 = (int)Column02Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column03Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat03 = (int)Column03Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column04Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat04 = (int)Column04Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column05Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat05 = (int)Column05Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column06Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat06 = (int)Column06Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column07Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat07 = (int)Column07Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column08Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat08 = (int)Column08Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column09Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat09 = (int)Column09Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column10Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat10 = (int)Column10Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column11Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat11 = (int)Column11Format;
                Properties.Settings.Default.Save();
            }
            if (propertyName == nameof(Column12Format))
            {
                Properties.Settings.Default.PoiCsvColumnFormat12 = (int)Column12Format;
                Properties.Settings.Default.Save();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// ElementAtOrDefault returns the enum's default value if the list is shorter than the
        /// requested position. Column01 is position 0, and so on up to Column12 at position 11.
        /// </summary>
        public POIColumnFormatEnum Column01Format
        {
            get => ColumnFormats.ElementAtOrDefault(0);
            set
            {
                SetColumnFormat(0, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column02Format
        {
            get => ColumnFormats.ElementAtOrDefault(1);
            set
            {
                SetColumnFormat(1, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column03Format
        {
            get => ColumnFormats.ElementAtOrDefault(2);
            set
            {
                SetColumnFormat(2, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column04Format
        {
            get => ColumnFormats.ElementAtOrDefault(3);
            set
            {
                SetColumnFormat(3, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column05Format
        {
            get => ColumnFormats.ElementAtOrDefault(4);
            set
            {
                SetColumnFormat(4, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column06Format
        {
            get => ColumnFormats.ElementAtOrDefault(5);
            set
            {
                SetColumnFormat(5, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column07Format
        {
            get => ColumnFormats.ElementAtOrDefault(6);
            set
            {
                SetColumnFormat(6, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column08Format
        {
            get => ColumnFormats.ElementAtOrDefault(7);
            set
            {
                SetColumnFormat(7, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column09Format
        {
            get => ColumnFormats.ElementAtOrDefault(8);
            set
            {
                SetColumnFormat(8, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column10Format
        {
            get => ColumnFormats.ElementAtOrDefault(9);
            set
            {
                SetColumnFormat(9, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column11Format
        {
            get => ColumnFormats.ElementAtOrDefault(10);
            set
            {
                SetColumnFormat(10, value);
                OnPropertyChanged();
            }
        }
        public POIColumnFormatEnum Column12Format
        {
            get => ColumnFormats.ElementAtOrDefault(11);
            set
            {
                SetColumnFormat(11, value);
                OnPropertyChanged();
            }
        }

        private List<POIColumnFormatEnum> columnFormats;
        public List<POIColumnFormatEnum> ColumnFormats => columnFormats ?? (columnFormats = new List<POIColumnFormatEnum>());
        /// <summary>
        /// A columnId at or beyond the end of the list is ignored without an error.
        /// </summary>
        private void SetColumnFormat(int columnId, POIColumnFormatEnum format)
        {
            if (columnId < ColumnFormats.Count())
            {
                ColumnFormats[columnId] = format;
            }
        }

        /// <summary>
        /// Returns null for a record without columns, a missing latitude, longitude or name, a
        /// coordinate that fails validation, or any exception.
        /// </summary>
        public PoiViewModel GetPOI(CsvRecordViewModel csvRecord, bool createMissingTypeAndCategory)
        {
            try
            {
                if (!csvRecord.HasColumns)
                {
                    return null;
                }

                // IndexOf returns -1 for a format no column uses, and ElementAtOrDefault(-1) gives
                // null, so unmapped fields come out null. If two columns share a format, only the
                // first of them is read.
                var latitudeIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Latitude);
                var longitudeIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Longitude);
                var nameIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Name);
                var addressIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Address);
                var descriptionIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Description);
                var elevationIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Elevation);
                var phoneIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Phone);
                var poiTypeIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Type);
                var poiCategoryIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Category);
                var commentIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Comment);
                var websiteIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Hyperlink);

                var columns = csvRecord.Columns;

                var latitude = columns.ElementAtOrDefault(latitudeIndex);
                var longitude = columns.ElementAtOrDefault(longitudeIndex);
                var elevation = columns.ElementAtOrDefault(elevationIndex);
                var name = columns.ElementAtOrDefault(nameIndex);
                var address = columns.ElementAtOrDefault(addressIndex);
                var description = columns.ElementAtOrDefault(descriptionIndex);
                var phone = columns.ElementAtOrDefault(phoneIndex);
                var poiType = columns.ElementAtOrDefault(poiTypeIndex);
                var poiCategory = columns.ElementAtOrDefault(poiCategoryIndex);
                var comment = columns.ElementAtOrDefault(commentIndex);
                var website = columns.ElementAtOrDefault(websiteIndex);

                // Latitude, longitude and name are required. Every other field may be null or
                // empty.
                if (string.IsNullOrEmpty(latitude) || string.IsNullOrEmpty(longitude) || string.IsNullOrEmpty(name))
                {
                    return null;
                }

                //Validate the user put the lat\long in the correct columns
                PoiViewModel poi = new PoiViewModel();
                if (!string.IsNullOrEmpty(latitude) && !string.IsNullOrEmpty(longitude))
                {
                    // RegexDouble needs a fractional part and is not anchored. "47.5" passes but
                    // "47" does not, so whole-number coordinates reject the record. A value such
                    // as "x47.5" matches but makes double.Parse throw, which the outer catch turns
                    // into null.
                    if (RegexDouble.IsMatch(latitude) && RegexDouble.IsMatch(longitude))
                    {
                        // InvariantCulture makes '.' the decimal separator whatever the current UI
                        // culture is.
                        var latitudeDouble = double.Parse(latitude, CultureInfo.InvariantCulture);
                        var longitudeDouble = double.Parse(longitude, CultureInfo.InvariantCulture);
                        poi.Location = new Microsoft.Maps.MapControl.WPF.Location(latitudeDouble, longitudeDouble);
                    }
                    else
                    {
                        return null;
                    }
                }

                try
                {
                    // An elevation that fails to parse is skipped without rejecting the POI, and
                    // Elevation keeps its default.
                    if (!string.IsNullOrEmpty(elevation) && elevation.IsDouble())
                    {
                        poi.Elevation = double.Parse(elevation, CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception) { }

                poi.Name = name;
                poi.Address = address;
                poi.Description = description;
                poi.Phone = phone;

                // When this is false, POIType and POICategory are not assigned here at all.
                if (createMissingTypeAndCategory)
                {
                    poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(poiType, isTemporaryTypeEnabled: true);
                    // If no type is returned for the column value, the type last selected in
                    // POITypeManager is used. The category below falls back the same way.
                    if (poi.POIType == null)
                    {
                        poi.POIType = POITypeManager.Current.LastSelectedType;
                    }

                    poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(poiCategory, isTemporaryCategoryEnabled: true);
                    if (poi.POICategory == null)
                    {
                        poi.POICategory = POICategoryManager.Current.LastSelectedCategory;
                    }
                }

                poi.Comment = comment;
                poi.WebSite = website;

                return poi;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CsvColumnSelectorViewModel.GetPOI failed: {ex}", "Errorr");
            }

            return null;
        }

        private ICommand resetCsvColumnSelectorCommand;
        public ICommand ResetCsvColumnSelectorCommand
        {
            get
            {
                // Can always execute.
                return resetCsvColumnSelectorCommand ?? (resetCsvColumnSelectorCommand = new CommandHandler(() => ExecuteResetCsvColumnSelectorCommand(), () => { return true; }));
            }
        }

        private void ExecuteResetCsvColumnSelectorCommand()
        {
            // Each assignment goes through OnPropertyChanged, so the reset is saved to settings
            // once per column, twelve saves in all.
            Column01Format = POIColumnFormatEnum.Undefined;
            Column02Format = POIColumnFormatEnum.Undefined;
            Column03Format = POIColumnFormatEnum.Undefined;
            Column04Format = POIColumnFormatEnum.Undefined;
            Column05Format = POIColumnFormatEnum.Undefined;
            Column06Format = POIColumnFormatEnum.Undefined;
            Column07Format = POIColumnFormatEnum.Undefined;
            Column08Format = POIColumnFormatEnum.Undefined;
            Column09Format = POIColumnFormatEnum.Undefined;
            Column10Format = POIColumnFormatEnum.Undefined;
            Column11Format = POIColumnFormatEnum.Undefined;
            Column12Format = POIColumnFormatEnum.Undefined;
        }

        /// <summary>
        /// Returns null when no column is mapped to Type or when the record has fewer columns than
        /// that position. GetPoiCategory works the same way for Category.
        /// </summary>
        public string GetPoiType(CsvRecordViewModel csvRecord)
        {
            var poiTypeIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Type);
            return csvRecord.Columns.ElementAtOrDefault(poiTypeIndex);
        }

        public string GetPoiCategory(CsvRecordViewModel csvRecord)
        {
            var poiCategoryIndex = ColumnFormats.IndexOf(POIColumnFormatEnum.Category);
            return csvRecord.Columns.ElementAtOrDefault(poiCategoryIndex);
        }

        /// <summary>
        /// Matches an optionally signed number with a required fraction anywhere in the string, for
        /// example "-12.5" but not "12".
        /// </summary>
        private static System.Text.RegularExpressions.Regex RegexDouble { get; } = new System.Text.RegularExpressions.Regex(@"-?\d+(?:\.\d+)");

        /// <summary>
        /// This matches a number with or without a fraction, such as "-12.5" or "47", anywhere
        /// within the string.
        /// </summary>
        private static System.Text.RegularExpressions.Regex RegexNumber { get; } = new System.Text.RegularExpressions.Regex(@"-?\d+(?:\.\d+)?");
    }
}
