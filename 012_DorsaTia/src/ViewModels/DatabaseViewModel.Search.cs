/*
 * Searches and filters the database view. The start and clear buttons dispatch on SelectedCategory
 * to a filter that builds a raw SQL SELECT from the search text and the sort settings. The filter
 * runs that SELECT through DB.<table>.SqlQuery, reloads the bound collection and writes the row
 * count into SearchResultDisplayText. For POIs, the search text becomes SQL conditions through
 * ParsePOISearchParametersCore and ParseParameter: key-operator-value terms turn into column
 * comparisons, and anything else is matched as free text against several text columns. The
 * rectangle filters select by start or end coordinates; for POIs they rerun the text search and
 * narrow its result in memory. The preview methods only post messenger messages for the map to
 * draw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using CommandHandler = DorsaTia.Commands.CommandHandler;

namespace DorsaTia.ViewModels
{
    public partial class DatabaseViewModel
    {
        /// <summary>
        /// Re-reads the list of the current category and resets the map, as the refresh button does.
        /// </summary>
        internal void RefreshView()
        {
            // Other classes call this internal entry point; the refresh work itself is done by
            // RefreshViewCore.
            RefreshViewCore();
        }

        /// <summary>
        /// The search box's start button: runs the search text against the current category.
        /// </summary>
        public ICommand StartSearchCommand => startSearchCommand ?? (startSearchCommand = new CommandHandler(() => ExecuteStartSearchCommand(), () => true));

        /// <summary>
        /// The search box's clear button: empties the search text and lists the category again.
        /// </summary>
        public ICommand ClearSearchCommand => clearSearchCommand ?? (clearSearchCommand = new CommandHandler(() => { SearchParameters = string.Empty; ExecuteStartSearchCommand(); }, () => true));

        /// <summary>
        /// Runs the search text against the list of the current category.
        /// </summary>
        private void ExecuteStartSearchCommand()
        {
            try
            {
                // Only these three categories are handled; any other SelectedCategory leaves the
                // list and the result text unchanged.
                switch (SelectedCategory)
                {
                    case DatabaseCategoryEnum.Tracks:
                        FilterTracks();
                        break;

                    case DatabaseCategoryEnum.Routes:
                        FilterRoutes();
                        break;

                    case DatabaseCategoryEnum.POIs:
                        FilterPOIs();
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DatabaseViewModel.ExecuteStartSearchCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Same query building as FilterTracks, applied to the Routes table.
        /// </summary>
        private void FilterRoutes()
        {
            try
            {
                // With the All sort order and a blank search, the whole table is loaded through
                // LINQ with no SQL built; the return still passes through the finally, so the
                // count is written.
                if (DatabaseSortOrder.DatabaseSortOrderEnum == DatabaseSortOrderEnum.All && string.IsNullOrWhiteSpace(SearchParameters))
                {
                    Routes.Reload(DB.Routes.ToList());
                    return;
                }

                // Cleared first, so a query that throws or returns no rows leaves an empty list
                // and the finally reports 0.
                Routes.Clear();

                StringBuilder query;
                // SQL Server limits rows with TOP inside the SELECT, while SQLite gets LIMIT
                // appended at the end; int.MaxValue means no limit. With MaxItems 50 this gives
                // "SELECT TOP 50 * FROM Routes" on SQL Server and "... LIMIT 50" on SQLite.
                if (DatabaseSortOrder.MaxItems == int.MaxValue || SqliteDatabaseHelper.UseSqlite)
                {
                    query = new StringBuilder("SELECT * FROM Routes");
                }
                else
                {
                    query = new StringBuilder(string.Format("SELECT TOP {0} * FROM Routes", DatabaseSortOrder.MaxItems));
                }

                // The returned list already holds its own joining pieces, so the items are
                // appended back to back; null or empty means no WHERE clause.
                List<string> conditions = ParseRouteSearchParameters();
                if (conditions != null && conditions.Count > 0)
                {
                    query.Append(" WHERE ");
                    foreach (string condition in conditions)
                    {
                        query.Append(condition ?? "");
                    }
                }

                // Only a descending ID order is written; otherwise no ORDER BY is added.
                if (DatabaseSortOrder.IsDescending)
                {
                    query.Append(" ORDER BY ID DESC ");
                }

                // Appended last because SQLite requires LIMIT after WHERE and ORDER BY.
                if (SqliteDatabaseHelper.UseSqlite && DatabaseSortOrder.MaxItems != int.MaxValue)
                {
                    query.Append(string.Format(" LIMIT {0}", DatabaseSortOrder.MaxItems));
                }

                List<Route> routes = DB.Routes.SqlQuery(query.ToString()).ToList();
                // An empty result leaves the collection as cleared above.
                if (routes != null && routes.Count > 0)
                {
                    Routes.Reload(routes);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("DatabaseViewModel.FilterRoutes failed: {0}", ex), "Error");
            }
            finally
            {
                // Runs on every path, including the early return and after a caught exception; 12
                // rows give "12" followed by the routes label.
                SearchResultDisplayText = string.Format("{0} {1}", Routes?.Count, Resources.Text_Routes);
            }
        }

        /// <summary>
        /// Same query building as FilterTracks, applied to the POIs table with the POI search grammar
        /// (quoted values, " | " and " &amp; " between parts).
        /// </summary>
        private void FilterPOIs()
        {
            try
            {
                if (DatabaseSortOrder.DatabaseSortOrderEnum == DatabaseSortOrderEnum.All && string.IsNullOrWhiteSpace(SearchParameters))
                {
                    POIs.Reload(DB.POIs.ToList());
                    return;
                }

                POIs.Clear();

                StringBuilder query;
                if (DatabaseSortOrder.MaxItems == int.MaxValue || SqliteDatabaseHelper.UseSqlite)
                {
                    query = new StringBuilder("SELECT * FROM POIs");
                }
                else
                {
                    query = new StringBuilder(string.Format("SELECT TOP {0} * FROM POIs", DatabaseSortOrder.MaxItems));
                }

                // The whole search text is passed in, and the returned pieces are appended after
                // WHERE exactly as for routes.
                List<string> conditions = ParsePOISearchParameters(SearchParameters);
                if (conditions != null && conditions.Count > 0)
                {
                    query.Append(" WHERE ");
                    foreach (string condition in conditions)
                    {
                        query.Append(condition ?? "");
                    }
                }

                if (DatabaseSortOrder.IsDescending)
                {
                    query.Append(" ORDER BY ID DESC ");
                }

                if (SqliteDatabaseHelper.UseSqlite && DatabaseSortOrder.MaxItems != int.MaxValue)
                {
                    query.Append(string.Format(" LIMIT {0}", DatabaseSortOrder.MaxItems));
                }

                List<POI> pois = DB.POIs.SqlQuery(query.ToString()).ToList();
                if (pois != null && pois.Count > 0)
                {
                    // Reloaded only on a non-empty result; FilterPOIsByBoundingRectangle then
                    // filters this collection.
                    POIs.Reload(pois);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("DatabaseViewModel.FilterPOIs failed: {0}", ex), "Error");
            }
            finally
            {
                SearchResultDisplayText = string.Format("{0} {1}", POIs?.Count, Resources.Text_POIs);
            }
        }

        /// <summary>
        /// Tracks whose start or end point lies inside the rectangle.
        /// </summary>
        private void FilterTracksByBoundingRectangle(LocationRect rect)
        {
            try
            {
                // Cleared before the null check, so a null rectangle yields an empty list and a
                // count of 0.
                Tracks.Clear();

                if (rect != null)
                {
                    // The bounds are copied into plain doubles, so the query expression captures
                    // numbers rather than reading the rectangle.
                    double north = rect.North, south = rect.South, west = rect.West, east = rect.East;
                    // && binds tighter than ||, so this means start inside OR end inside. With
                    // north 48, south 47, west 11 and east 12, a track starting at 47.5/11.5
                    // matches wherever it ends; a missing start point does not block a match on
                    // the end point.
                    List<Track> tracks = DB.Tracks.Where(t =>
                        t.StartLatitude.HasValue && t.StartLongitude.HasValue &&
                        t.StartLatitude.Value <= north && t.StartLatitude.Value >= south &&
                        t.StartLongitude.Value >= west && t.StartLongitude.Value <= east ||
                        t.EndLatitude.HasValue && t.EndLongitude.HasValue &&
                        t.EndLatitude.Value <= north && t.EndLatitude.Value >= south &&
                        t.EndLongitude.Value >= west && t.EndLongitude.Value <= east).ToList();

                    if (tracks != null && tracks.Count > 0)
                    {
                        Tracks.Reload(tracks);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("FilterTracksByBoundingRectangle failed: {0}", ex), "Error");
            }

            // Outside the try, so the count is written even after a failure.
            SearchResultDisplayText = string.Format("{0} {1}", Tracks?.Count, Resources.Text_Tracks);
        }

        /// <summary>
        /// Routes whose start or end point lies inside the rectangle.
        /// </summary>
        private void FilterRoutesByBoundingRectangle(LocationRect rect)
        {
            try
            {
                Routes.Clear();

                if (rect != null)
                {
                    double north = rect.North, south = rect.South, west = rect.West, east = rect.East;
                    // The same start-or-end test as for tracks, applied to the Routes table.
                    List<Route> routes = DB.Routes.Where(t =>
                        t.StartLatitude.HasValue && t.StartLongitude.HasValue &&
                        t.StartLatitude.Value <= north && t.StartLatitude.Value >= south &&
                        t.StartLongitude.Value >= west && t.StartLongitude.Value <= east ||
                        t.EndLatitude.HasValue && t.EndLongitude.HasValue &&
                        t.EndLatitude.Value <= north && t.EndLatitude.Value >= south &&
                        t.EndLongitude.Value >= west && t.EndLongitude.Value <= east).ToList();

                    if (routes != null && routes.Count > 0)
                    {
                        Routes.Reload(routes);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("FilterRoutesByBoundingRectangle failed: {0}", ex), "Error");
            }

            SearchResultDisplayText = string.Format("{0} {1}", Routes?.Count, Resources.Text_Routes);
        }

        /// <summary>
        /// The POIs of the current search that lie inside the rectangle. The search text is kept, so
        /// the rectangle narrows the current result.
        /// </summary>
        private void FilterPOIsByBoundingRectangle(LocationRect rect)
        {
            // Reruns the text search first, so the rectangle narrows that result; the count text
            // it writes is overwritten at the end.
            FilterPOIs();

            try
            {
                if (rect != null)
                {
                    // This filter runs in memory over the loaded collection, not in SQL, and POIs
                    // without both coordinates are dropped.
                    List<POI> pois = POIs.Where(p => p.Latitude.HasValue && p.Longitude.HasValue &&
                        p.Latitude.Value <= rect.North && p.Latitude.Value >= rect.South &&
                        p.Longitude.Value >= rect.West && p.Longitude.Value <= rect.East).ToList();

                    // Clearing is safe only because ToList above has already copied the matches
                    // out of POIs.
                    POIs.Clear();
                    if (pois.Count > 0)
                    {
                        POIs.Reload(pois);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("FilterPOIsByBoundingRectangle failed: {0}", ex), "Error");
            }

            SearchResultDisplayText = string.Format("{0} {1}", POIs?.Count, Resources.Text_POIs);
        }

        /// <summary>
        /// Shows the tracks on the map as a preview (no editor is opened).
        /// </summary>
        private void PreviewViewTracks(List<Track> tracks)
        {
            // Sent through the default MvvmLight messenger; whichever recipient registered for
            // this message type draws the tracks.
            Messenger.Default.Send(new PreViewTracksFromDatabaseMessage(tracks));
        }

        /// <summary>
        /// Shows the routes on the map as a preview.
        /// </summary>
        private void PreViewRoutes(List<Route> routes)
        {
            Messenger.Default.Send(new PreViewRoutesFromDatabaseMessage(routes));
        }

        /// <summary>
        /// Shows the POIs on the map as preview pins.
        /// </summary>
        private void PreViewPOIs(List<POI> pois)
        {
            Messenger.Default.Send(new ViewPOIsFromDatabaseMessage(pois));
        }

        /// <summary>
        /// One part of a POI search (no " | " or " &amp; " in it): key="quoted value" pairs, then
        /// "quoted free text", then the words; the conditions are joined with AND.
        /// </summary>
        private List<string> ParsePOISearchParametersCore(string searchParameters)
        {
            // A blank search returns null, which the caller treats as no WHERE clause.
            if (string.IsNullOrWhiteSpace(searchParameters))
            {
                return null;
            }

            var terms = new List<string>();
            string rest = searchParameters;

            // Keyed quoted pairs are extracted first and replaced by a space, so the free-text
            // pattern below cannot take their values again. It also keeps their inner spaces from
            // being split into words. The key and its '=' are kept from the match, and the value
            // comes from group 1.
            foreach (Match match in FulltextSearchParamsRegex.Matches(rest))
            {
                // name="two words" becomes the term name=two words
                terms.Add(match.Value.Substring(0, match.Value.IndexOf('=') + 1) + match.Groups[1].Value);
            }
            rest = FulltextSearchParamsRegex.Replace(rest, " ");

            var freeTexts = new List<string>();
            // Quoted strings left over are kept whole as free-text phrases.
            foreach (Match match in QuotedSearchParamsRegex.Matches(rest))
            {
                freeTexts.Add(match.Groups[1].Value);
            }
            rest = QuotedSearchParamsRegex.Replace(rest, " ");

            // What remains is split on spaces into single-word terms, each either a
            // key-operator-value term or a plain word.
            terms.AddRange(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

            // ParseParameter takes the first entry whose prefix matches, ignoring case, and each
            // prefix includes its operator, so "rating>3" and "rating=3" pick different entries.
            // An int? type is unwrapped to int and rounded, so "rating>3.6" becomes " Rating > 4
            // ".
            var criteria = new List<SearchCriteria>
            {
                new SearchCriteria("Name", "name=", "LIKE", typeof(string)),
                new SearchCriteria("Address", "address=", "LIKE", typeof(string)),
                new SearchCriteria("Description", "description=", "LIKE", typeof(string)),
                new SearchCriteria("Comment", "comment=", "LIKE", typeof(string)),
                new SearchCriteria("Phone", "phone=", "LIKE", typeof(string)),
                new SearchCriteria("Source", "source=", "LIKE", typeof(string)),
                new SearchCriteria("WebSite", "website=", "LIKE", typeof(string)),
                new SearchCriteria("HashTags", "hashtags=", "LIKE", typeof(string)),
                new SearchCriteria("Rating", "rating>", ">", typeof(int?)),
                new SearchCriteria("Rating", "rating=", "=", typeof(int?)),
                new SearchCriteria("Rating", "rating<", "<", typeof(int?)),
                new SearchCriteria("Elevation", "elevation>", ">", typeof(double?)),
                new SearchCriteria("Elevation", "elevation=", "=", typeof(double?)),
                new SearchCriteria("Elevation", "elevation<", "<", typeof(double?)),
                new SearchCriteria("Id", "id=", "=", typeof(int))
            };

            var conditions = new List<string>();
            foreach (string term in terms)
            {
                string condition;
                // Type and category are matched by name through a subquery on their lookup tables,
                // with the value's single quotes doubled; 5 and 9 are the lengths of the two
                // prefixes.
                if (term.StartsWith("type=", StringComparison.OrdinalIgnoreCase))
                {
                    condition = " POITypeId IN (SELECT Id FROM POITypes WHERE Name LIKE '%" + term.Substring(5).Replace("'", "''") + "%') ";
                }
                else if (term.StartsWith("category=", StringComparison.OrdinalIgnoreCase))
                {
                    condition = " POICategoryId IN (SELECT Id FROM POICategories WHERE Name LIKE '%" + term.Substring(9).Replace("'", "''") + "%') ";
                }
                else
                {
                    condition = ParseParameter(term, criteria);
                }

                // A term with no condition, such as a plain word or "rating>abc", is searched as
                // free text instead.
                if (condition == null)
                {
                    freeTexts.Add(term);
                }
                else
                {
                    conditions.Add(condition);
                }
            }

            // Each free text must occur in at least one of four columns, and several free texts
            // must all match; "alps hut" gives two OR groups joined by AND.
            foreach (string freeText in freeTexts.Where(t => !string.IsNullOrEmpty(t)))
            {
                string escaped = freeText.Replace("'", "''");
                conditions.Add(" (Name LIKE '%" + escaped + "%' OR Description LIKE '%" + escaped + "%' OR Address LIKE '%" + escaped + "%' OR HashTags LIKE '%" + escaped + "%') ");
            }

            // The conditions of one part all have to match.
            var result = new List<string>();
            // " AND " goes only between conditions; no terms at all yield an empty list rather
            // than null.
            for (int i = 0; i < conditions.Count; i++)
            {
                if (i > 0)
                {
                    result.Add(" AND ");
                }
                result.Add(conditions[i]);
            }

            return result;
        }

        /// <summary>
        /// Turns one search term of the form key+operator+value (e.g. "distance>100", "name=alps")
        /// into an SQL condition on the criterion's column. Returns null when no criterion matches
        /// or the value does not parse as the criterion's type; the caller then searches the term as
        /// free text. Numbers and dates are written back in invariant form, text has its single
        /// quotes doubled.
        /// </summary>
        private string ParseParameter(string term, List<SearchCriteria> criteria)
        {
            if (string.IsNullOrEmpty(term) || criteria == null)
            {
                return null;
            }

            // The first match in list order wins, so a longer prefix sharing a start with an
            // earlier one would never be reached.
            SearchCriteria criterion = criteria.FirstOrDefault(c => term.StartsWith(c.Parameter, StringComparison.OrdinalIgnoreCase));
            if (criterion == null)
            {
                return null;
            }

            // A key with nothing after its operator, such as "rating=", returns null and is then
            // searched as free text.
            string value = term.Substring(criterion.Parameter.Length).Trim();
            if (value.Length == 0)
            {
                return null;
            }

            // Nullable types are unwrapped, so int? and double? take the same paths as int and
            // double.
            Type type = Nullable.GetUnderlyingType(criterion.Type) ?? criterion.Type;

            if (type == typeof(string))
            {
                return $" {criterion.Name} LIKE '%{value.Replace("'", "''")}%' ";
            }

            if (type == typeof(DateTime))
            {
                // The current culture is tried first, then the invariant culture; if both fail,
                // the term becomes free text.
                if (!DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date)
                    && !DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    return null;
                }

                // SQLite keeps dates as ISO text; SQL Server reads yyyyMMdd in every language setting.
                string format = SqliteDatabaseHelper.UseSqlite ? "yyyy-MM-dd" : "yyyyMMdd";
                string day = date.Date.ToString(format, CultureInfo.InvariantCulture);
                string nextDay = date.Date.AddDays(1).ToString(format, CultureInfo.InvariantCulture);

                // For a day D, ">" means from the start of D+1, "<" means before the start of D,
                // and any other operator spans D itself.
                switch (criterion.Operator)
                {
                    case ">":
                        return $" {criterion.Name} >= '{nextDay}' ";
                    case "<":
                        return $" {criterion.Name} < '{day}' ";
                    default:
                        // A date column holds a time as well, so "=" matches the whole day.
                        return $" ({criterion.Name} >= '{day}' AND {criterion.Name} < '{nextDay}') ";
                }
            }

            // Commas become dots before an invariant parse, so "1,5" and "1.5" both read as 1.5.
            if (!double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return null;
            }

            if (type == typeof(int))
            {
                // Math.Round defaults to rounding halves to even, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                number = Math.Round(number);
            }

            // Invariant formatting always writes a dot separator, so "elevation<1200,5" becomes "
            // Elevation < 1200.5 " under any UI culture.
            return $" {criterion.Name} {criterion.Operator} {number.ToString(CultureInfo.InvariantCulture)} ";
        }
    }
}
