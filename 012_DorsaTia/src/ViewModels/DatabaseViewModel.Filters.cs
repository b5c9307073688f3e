/*
 * Keeps the database panel's filtered lists of tracks, routes and POIs in step with the view
 * model's properties. It also turns the user's search text into SQL for the track list.
 * OnPropertyChanged is the hub: changes to visibility, category, sort order, collections or
 * selections lead to the matching Filter method, a preview, or a refreshed display text, and only
 * then is the base notification raised. FilterTracks takes its WHERE clause from
 * ParseTrackSearchParameters, which returns condition fragments that already carry their " AND "
 * separators. ParsePOISearchParameters builds a similar list that can hold " OR " joins. The
 * location filters match tracks or routes whose start or end point rounds to the same whole degree
 * as a map point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public partial class DatabaseViewModel : ViewModelBase, IWindowPersistance
    {
        /// <summary>
        /// Each branch checks propertyName and can re-enter this method through nested
        /// OnPropertyChanged calls. base.OnPropertyChanged runs last, so bound listeners are
        /// notified only after the lists and display texts for this change have been rebuilt.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Selecting a favorite filter copies its text into the active search. The inequality
            // check skips the assignment when the search already holds that text.
            if (propertyName == nameof(DatabaseFilterFavorite) && SearchParameters != DatabaseFilterFavorite)
            {
                SearchParameters = DatabaseFilterFavorite;
            }

            // The panel counts as shown when it is either visible or undocked.
            if (propertyName == nameof(IsVisible) || propertyName == nameof(IsUndocked))
            {
                // Re-raising SelectedCategory re-enters this method and refilters the current
                // category. Becoming visible therefore always shows fresh results.
                if (IsVisible || IsUndocked)
                {
                    OnPropertyChanged(nameof(SelectedCategory));
                }
                else if (HasSelectedTracks || HasSelectedRoutes)
                {
                    // Sent only when the panel is fully hidden and some tracks or routes are still
                    // selected. The message carries false.
                    Messenger.Default.Send(new InitializeMapMessage(false));
                }

                // Both button states depend on IsVisible and IsUndocked, so they are re-announced
                // whenever either of those changes.
                OnPropertyChanged(nameof(IsCloseButtonEnabled));
                OnPropertyChanged(nameof(IsUndockButtonEnabled));
            }

            if (propertyName == nameof(SelectedCategory))
            {
                // Both texts are cleared before filtering, so no count from the previous category
                // stays on screen. FilterTracks then sets a fresh result count in its finally
                // block.
                SearchResultDisplayText = null;
                SelectedItemsDisplayText = null;

                if (SelectedCategory == DatabaseCategoryEnum.Tracks)
                {
                    FilterTracks();
                }

                if (SelectedCategory == DatabaseCategoryEnum.Routes)
                {
                    FilterRoutes();
                }

                if (SelectedCategory == DatabaseCategoryEnum.POIs)
                {
                    FilterPOIs();
                }
            }

            // A replaced collection is refiltered only while the panel is shown, which spares the
            // database query while it is hidden.
            if (propertyName == nameof(Tracks))
            {
                if (IsVisible || IsUndocked)
                {
                    FilterTracks();
                }
            }

            if (propertyName == nameof(Routes))
            {
                if (IsVisible || IsUndocked)
                {
                    FilterRoutes();
                }
            }

            if (propertyName == nameof(POIs))
            {
                if (IsVisible || IsUndocked)
                {
                    FilterPOIs();
                }
            }

            if (propertyName == nameof(SelectedTracks))
            {
                // With no selection there is nothing to preview, but the selected count below is
                // still updated and shows 0.
                if (SelectedTracks.Count > 0)
                {
                    // Only the two most recently selected tracks are previewed. With five
                    // selected, the fourth and fifth are passed on. OfType drops any entries that
                    // are not Track.
                    PreviewViewTracks(Enumerable.TakeLast(SelectedTracks.OfType<Track>(), 2).ToList());
                }

                // For example, three selected tracks give "3 " followed by the localized
                // items-selected text. The routes and POIs branches below follow the same pattern.
                SelectedItemsDisplayText = string.Format("{0} {1}", SelectedTracks.Count, Resources.Text_ItemsSelected);
            }

            if (propertyName == nameof(SelectedRoutes))
            {
                if (SelectedRoutes.Count > 0)
                {
                    PreViewRoutes(Enumerable.TakeLast(SelectedRoutes.OfType<Route>(), 2).ToList());
                }

                SelectedItemsDisplayText = string.Format("{0} {1}", SelectedRoutes.Count, Resources.Text_ItemsSelected);
            }

            if (propertyName == nameof(SelectedPOIs))
            {
                if (SelectedPOIs.Count > 0)
                {
                    PreViewPOIs(Enumerable.TakeLast(SelectedPOIs.OfType<POI>(), 2).ToList());
                }

                SelectedItemsDisplayText = string.Format("{0} {1}", SelectedPOIs.Count, Resources.Text_ItemsSelected);
            }

            // A new sort order or item limit changes the SQL that is built, so the current
            // category is queried again.
            if (propertyName == nameof(DatabaseSortOrder))
            {
                if (SelectedCategory == DatabaseCategoryEnum.Tracks)
                {
                    FilterTracks();
                }

                if (SelectedCategory == DatabaseCategoryEnum.Routes)
                {
                    FilterRoutes();
                }

                if (SelectedCategory == DatabaseCategoryEnum.POIs)
                {
                    FilterPOIs();
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Fills Tracks either with every track or with the rows returned by a hand-built SQL
        /// query. All three paths through the method end by writing the count to
        /// SearchResultDisplayText.
        /// </summary>
        private void FilterTracks()
        {
            try
            {
                // Fast path: with sort order All and a blank search, no query is built and every
                // track is loaded.
                if (DatabaseSortOrder.DatabaseSortOrderEnum == DatabaseSortOrderEnum.All && string.IsNullOrWhiteSpace(SearchParameters))
                {
                    Tracks.Reload(DB.Tracks.ToList());
                    return;
                }

                // The list is cleared before querying, so a query with no rows or a thrown
                // exception leaves it empty.
                Tracks.Clear();

                StringBuilder query;
                // int.MaxValue means no row limit. Outside SQLite the limit goes into a TOP
                // clause. For SQLite it is added as LIMIT at the end instead, because that clause
                // must follow ORDER BY.
                if (DatabaseSortOrder.MaxItems == int.MaxValue || SqliteDatabaseHelper.UseSqlite)
                {
                    query = new StringBuilder("SELECT * FROM Tracks");
                }
                else
                {
                    // For example, MaxItems 50 gives "SELECT TOP 50 * FROM Tracks".
                    query = new StringBuilder(string.Format("SELECT TOP {0} * FROM Tracks", DatabaseSortOrder.MaxItems));
                }

                List<string> conditions = ParseTrackSearchParameters();
                // A null list (empty search) or an empty list (search of only spaces) adds no
                // WHERE clause. The fragments already contain their separators, so they are simply
                // concatenated.
                if (conditions != null && conditions.Count > 0)
                {
                    query.Append(" WHERE ");
                    foreach (string condition in conditions)
                    {
                        query.Append(condition ?? "");
                    }
                }

                // Without IsDescending no ORDER BY is added, and rows come back in whatever order
                // the database returns them.
                if (DatabaseSortOrder.IsDescending)
                {
                    query.Append(" ORDER BY ID DESC ");
                }

                // For example, on SQLite with MaxItems 50 and descending order, the query ends
                // "ORDER BY ID DESC  LIMIT 50".
                if (SqliteDatabaseHelper.UseSqlite && DatabaseSortOrder.MaxItems != int.MaxValue)
                {
                    query.Append(string.Format(" LIMIT {0}", DatabaseSortOrder.MaxItems));
                }

                // The query text runs directly against the Tracks set, and the rows replace the
                // list only when at least one is returned.
                List<Track> tracks = DB.Tracks.SqlQuery(query.ToString()).ToList();
                if (tracks != null && tracks.Count > 0)
                {
                    Tracks.Reload(tracks);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged to Trace under the Error category and not rethrown, so a
                // bad search simply leaves an empty list.
                Trace.WriteLine(string.Format("DatabaseViewModel.FilterTracks failed: {0}", ex), "Error");
            }
            finally
            {
                // Runs on every path, including the early return and the catch. A null Tracks
                // formats as an empty count.
                SearchResultDisplayText = string.Format("{0} {1}", Tracks?.Count, Resources.Text_Tracks);
            }
        }

        /// <summary>
        /// Keeps tracks whose start or end point lies in the same whole-degree cell as the
        /// location. Since &amp;&amp; binds tighter than ||, the test is (start latitude and start
        /// longitude match) or (end latitude and end longitude match).
        /// </summary>
        private void FilterTracksByLocation(Location location)
        {
            try
            {
                Tracks.Clear();

                // Math.Round with 0 digits rounds to the nearest integer, with midpoints going to
                // the even neighbor. For example, location 48.4/9.6 becomes 48/10, and a track
                // starting at 47.6/10.2 also becomes 48/10 and matches. Points with a null
                // coordinate never match on that end.
                List<Track> tracks = DB.Tracks.Where(t =>
                    t.StartLatitude.HasValue && Math.Round(t.StartLatitude.Value, 0) == Math.Round(location.Latitude, 0) &&
                    t.StartLongitude.HasValue && Math.Round(t.StartLongitude.Value, 0) == Math.Round(location.Longitude, 0) ||
                    t.EndLatitude.HasValue && Math.Round(t.EndLatitude.Value, 0) == Math.Round(location.Latitude, 0) &&
                    t.EndLongitude.HasValue && Math.Round(t.EndLongitude.Value, 0) == Math.Round(location.Longitude, 0)).ToList();

                if (tracks != null && tracks.Count > 0)
                {
                    Tracks.Reload(tracks);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("FilterTracksByLocation failed: {0}", ex), "Error");
            }

            // Placed after the try/catch, which swallows every exception, so the count is written
            // even when the query fails.
            SearchResultDisplayText = string.Format("{0} {1}", Tracks?.Count, Resources.Text_Tracks);
        }

        /// <summary>
        /// Same whole-degree start-or-end test as FilterTracksByLocation, applied to routes. It
        /// updates the route count text.
        /// </summary>
        private void FilterRoutesByLocation(Location location)
        {
            try
            {
                Routes.Clear();

                List<Route> routes = DB.Routes.Where(t =>
                    t.StartLatitude.HasValue && Math.Round(t.StartLatitude.Value, 0) == Math.Round(location.Latitude, 0) &&
                    t.StartLongitude.HasValue && Math.Round(t.StartLongitude.Value, 0) == Math.Round(location.Longitude, 0) ||
                    t.EndLatitude.HasValue && Math.Round(t.EndLatitude.Value, 0) == Math.Round(location.Latitude, 0) &&
                    t.EndLongitude.HasValue && Math.Round(t.EndLongitude.Value, 0) == Math.Round(location.Longitude, 0)).ToList();

                if (routes != null && routes.Count > 0)
                {
                    Routes.Reload(routes);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("FilterRoutesByLocation failed: {0}", ex), "Error");
            }

            SearchResultDisplayText = string.Format("{0} {1}", Routes?.Count, Resources.Text_Routes);
        }

        /// <summary>
        /// Returns null for empty search text, which makes FilterTracks skip the WHERE clause.
        /// Otherwise it returns one fragment per term, with " AND " fragments between them.
        /// </summary>
        private List<string> ParseTrackSearchParameters()
        {
            if (string.IsNullOrEmpty(SearchParameters))
            {
                return null;
            }

            var conditions = new List<string>();
            // The whole search is lowercased before splitting on spaces. This is why every keyword
            // in the criteria table is written in lowercase. Repeated spaces yield no empty terms.
            List<string> terms = SearchParameters.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Each entry gives a column name, a lowercase keyword with its comparison sign, an
            // operator and a value type. ParseParameter checks each term against this table.
            var criteria = new List<SearchCriteria>
            {
                new SearchCriteria("Name", "name=", "LIKE", typeof(string)),
                new SearchCriteria("Description", "description=", "LIKE", typeof(string)),
                new SearchCriteria("Start", "start>", ">", typeof(DateTime?)),
                new SearchCriteria("Start", "start=", "=", typeof(DateTime?)),
                new SearchCriteria("Start", "start<", "<", typeof(DateTime?)),
                new SearchCriteria("End", "end>", ">", typeof(DateTime?)),
                new SearchCriteria("End", "end=", "=", typeof(DateTime?)),
                new SearchCriteria("End", "end<", "<", typeof(DateTime?)),
                new SearchCriteria("Distance", "distance>", ">", typeof(double?)),
                new SearchCriteria("Distance", "distance=", "=", typeof(double?)),
                new SearchCriteria("Distance", "distance<", "<", typeof(double?)),
                new SearchCriteria("TopSpeed", "vmax>", ">", typeof(double?)),
                new SearchCriteria("TopSpeed", "vmax=", "=", typeof(double?)),
                new SearchCriteria("TopSpeed", "vmax<", "<", typeof(double?)),
                new SearchCriteria("AverageSpeed", "vavg>", ">", typeof(double?)),
                new SearchCriteria("AverageSpeed", "vavg=", "=", typeof(double?)),
                new SearchCriteria("AverageSpeed", "vavg<", "<", typeof(double?)),
                new SearchCriteria("ElevationMax", "elevation>", ">", typeof(double?)),
                new SearchCriteria("ElevationMax", "elevation=", "=", typeof(double?)),
                new SearchCriteria("ElevationMax", "elevation<", "<", typeof(double?)),
                new SearchCriteria("ElevationDeltaTotal", "total>", ">", typeof(double?)),
                new SearchCriteria("ElevationDeltaTotal", "total=", "=", typeof(double?)),
                new SearchCriteria("ElevationDeltaTotal", "total<", "<", typeof(double?)),
                new SearchCriteria("ElevationDeltaDown", "down>", ">", typeof(double?)),
                new SearchCriteria("ElevationDeltaDown", "down=", "=", typeof(double?)),
                new SearchCriteria("ElevationDeltaDown", "down<", "<", typeof(double?)),
                new SearchCriteria("ElevationDeltaUp", "up>", ">", typeof(double?)),
                new SearchCriteria("ElevationDeltaUp", "up=", "=", typeof(double?)),
                new SearchCriteria("ElevationDeltaUp", "up<", "<", typeof(double?)),
                new SearchCriteria("Curves", "curves>", ">", typeof(double?)),
                new SearchCriteria("Curves", "curves=", "=", typeof(double?)),
                new SearchCriteria("Curves", "curves<", "<", typeof(double?)),
                new SearchCriteria("Curviness", "curviness>", ">", typeof(double?)),
                new SearchCriteria("Curviness", "curviness=", "=", typeof(double?)),
                new SearchCriteria("Curviness", "curviness<", "<", typeof(double?)),
                new SearchCriteria("PointCount", "points>", ">", typeof(int?)),
                new SearchCriteria("PointCount", "points=", "=", typeof(int?)),
                new SearchCriteria("PointCount", "points<", "<", typeof(int?)),
                new SearchCriteria("DurationHours", "duration>", ">", typeof(double?)),
                new SearchCriteria("DurationHours", "duration=", "=", typeof(double?)),
                new SearchCriteria("DurationHours", "duration<", "<", typeof(double?)),
                new SearchCriteria("Rating", "rating>", ">", typeof(int?)),
                new SearchCriteria("Rating", "rating=", "=", typeof(int?)),
                new SearchCriteria("Rating", "rating<", "<", typeof(int?)),
                new SearchCriteria("DifficultyDisplayText", "difficulty=", "like", typeof(string)),
                new SearchCriteria("Difficulty", "diff>", ">", typeof(int?)),
                new SearchCriteria("Difficulty", "diff=", "=", typeof(int?)),
                new SearchCriteria("Difficulty", "diff<", "<", typeof(int?)),
                new SearchCriteria("HashTags", "hashtags=", "LIKE", typeof(string)),
                new SearchCriteria("Id", "id=", "=", typeof(int))
            };

            foreach (string term in terms)
            {
                // A term that ParseParameter does not turn into a condition falls through to the
                // free-text search below.
                string condition = ParseParameter(term, criteria);
                if (condition != null)
                {
                    conditions.Add(condition);
                }
                else if (!string.IsNullOrEmpty(term))
                {
                    // Single quotes are doubled so the term stays inside the SQL string literal.
                    // For example, o'neil becomes o''neil. The term is then matched as a substring
                    // of Name, Description or HashTags.
                    string escaped = term.Replace("'", "''");
                    conditions.Add(" (Name LIKE '%" + escaped + "%' OR Description LIKE '%" + escaped + "%' OR HashTags LIKE '%" + escaped + "%') ");
                }

                // Adds a separator after every term except the last. For example, "alps
                // distance>100" gives the free-text fragment, " AND ", then the distance
                // condition.
                if (!terms.IsLast(term))
                {
                    conditions.Add(" AND ");
                }
            }

            return conditions;
        }

        /// <summary>
        /// Builds route conditions in the same way as ParseTrackSearchParameters: lowercase, split
        /// on spaces, look up each term in the criteria table or fall back to free text, and join
        /// the terms with " AND ".
        /// </summary>
        private List<string> ParseRouteSearchParameters()
        {
            if (string.IsNullOrEmpty(SearchParameters))
            {
                return null;
            }

            var conditions = new List<string>();
            List<string> terms = SearchParameters.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            var criteria = new List<SearchCriteria>
            {
                new SearchCriteria("Name", "name=", "LIKE", typeof(string)),
                new SearchCriteria("Description", "description=", "LIKE", typeof(string)),
                new SearchCriteria("Start", "start>", ">", typeof(DateTime?)),
                new SearchCriteria("Start", "start=", "=", typeof(DateTime?)),
                new SearchCriteria("Start", "start<", "<", typeof(DateTime?)),
                new SearchCriteria("End", "end>", ">", typeof(DateTime?)),
                new SearchCriteria("End", "end=", "=", typeof(DateTime?)),
                new SearchCriteria("End", "end<", "<", typeof(DateTime?)),
                new SearchCriteria("Distance", "distance>", ">", typeof(double?)),
                new SearchCriteria("Distance", "distance=", "=", typeof(double?)),
                new SearchCriteria("Distance", "distance<", "<", typeof(double?)),
                new SearchCriteria("DurationHours", "duration>", ">", typeof(double?)),
                new SearchCriteria("DurationHours", "duration=", "=", typeof(double?)),
                new SearchCriteria("DurationHours", "duration<", "<", typeof(double?)),
                new SearchCriteria("Rating", "rating>", ">", typeof(int?)),
                new SearchCriteria("Rating", "rating=", "=", typeof(int?)),
                new SearchCriteria("Rating", "rating<", "<", typeof(int?)),
                new SearchCriteria("Distance", "distance>", ">", typeof(double?)),
                new SearchCriteria("Distance", "distance=", "=", typeof(double?)),
                new SearchCriteria("Distance", "distance<", "<", typeof(double?)),
                new SearchCriteria("TopSpeed", "vmax>", ">", typeof(double?)),
                new SearchCriteria("TopSpeed", "vmax=", "=", typeof(double?)),
                new SearchCriteria("TopSpeed", "vmax<", "<", typeof(double?)),
                new SearchCriteria("AverageSpeed", "vavg>", ">", typeof(double?)),
                new SearchCriteria("AverageSpeed", "vavg=", "=", typeof(double?)),
                new SearchCriteria("AverageSpeed", "vavg<", "<", typeof(double?)),
                new SearchCriteria("ElevationMax", "elevation>", ">", typeof(double?)),
                new SearchCriteria("ElevationMax", "elevation=", "=", typeof(double?)),
                new SearchCriteria("ElevationMax", "elevation<", "<", typeof(double?)),
                new SearchCriteria("ElevationDeltaTotal", "total>", ">", typeof(double?)),
                new SearchCriteria("ElevationDeltaTotal", "total=", "=", typeof(double?)),
                new SearchCriteria("ElevationDeltaTotal", "total<", "<", typeof(double?)),
                new SearchCriteria("ElevationDeltaDown", "down>", ">", typeof(double?)),
                new SearchCriteria("ElevationDeltaDown", "down=", "=", typeof(double?)),
                new SearchCriteria("ElevationDeltaDown", "down<", "<", typeof(double?)),
                new SearchCriteria("ElevationDeltaUp", "up>", ">", typeof(double?)),
                new SearchCriteria("ElevationDeltaUp", "up=", "=", typeof(double?)),
                new SearchCriteria("ElevationDeltaUp", "up<", "<", typeof(double?)),
                new SearchCriteria("Curves", "curves>", ">", typeof(double?)),
                new SearchCriteria("Curves", "curves=", "=", typeof(double?)),
                new SearchCriteria("Curves", "curves<", "<", typeof(double?)),
                new SearchCriteria("Curviness", "curviness>", ">", typeof(double?)),
                new SearchCriteria("Curviness", "curviness=", "=", typeof(double?)),
                new SearchCriteria("Curviness", "curviness<", "<", typeof(double?)),
                new SearchCriteria("PointCount", "points>", ">", typeof(int?)),
                new SearchCriteria("PointCount", "points=", "=", typeof(int?)),
                new SearchCriteria("PointCount", "points<", "<", typeof(int?)),
                new SearchCriteria("DurationHours", "duration>", ">", typeof(double?)),
                new SearchCriteria("DurationHours", "duration=", "=", typeof(double?)),
                new SearchCriteria("DurationHours", "duration<", "<", typeof(double?)),
                new SearchCriteria("Rating", "rating>", ">", typeof(int?)),
                new SearchCriteria("Rating", "rating=", "=", typeof(int?)),
                new SearchCriteria("Rating", "rating<", "<", typeof(int?)),
                new SearchCriteria("DifficultyDisplayText", "difficulty=", "like", typeof(string)),
                new SearchCriteria("Difficulty", "diff>", ">", typeof(int?)),
                new SearchCriteria("Difficulty", "diff=", "=", typeof(int?)),
                new SearchCriteria("Difficulty", "diff<", "<", typeof(int?)),
                new SearchCriteria("HashTags", "hashtags=", "LIKE", typeof(string)),
                new SearchCriteria("Id", "id=", "=", typeof(int))
            };

            foreach (string term in terms)
            {
                string condition = ParseParameter(term, criteria);
                if (condition != null)
                {
                    conditions.Add(condition);
                }
                else if (!string.IsNullOrEmpty(term))
                {
                    // Quotes are doubled here too, so the free-text term cannot end the SQL string
                    // literal early.
                    string escaped = term.Replace("'", "''");
                    conditions.Add(" (Name LIKE '%" + escaped + "%' OR Description LIKE '%" + escaped + "%' OR HashTags LIKE '%" + escaped + "%') ");
                }

                if (!terms.IsLast(term))
                {
                    conditions.Add(" AND ");
                }
            }

            return conditions;
        }

        /// <summary>
        /// Unlike the track and route parsers, this one reads its text from a parameter and does
        /// not lowercase it. It supports " | " (OR) and " &amp; " (AND) between sub-queries.
        /// </summary>
        private List<string> ParsePOISearchParameters(string searchParameters)
        {
            if (string.IsNullOrEmpty(searchParameters))
            {
                return null;
            }

            var conditions = new List<string>();
            // The operators are recognized only when written with a space on each side. Text like
            // "a|b" alone is parsed as a single query.
            bool hasOr = searchParameters.Contains(" | ");
            bool hasAnd = searchParameters.Contains(" & ");

            if (hasOr || hasAnd)
            {
                // Once an operator is found, the split uses the bare '|' and '&' characters. Each
                // trimmed part is then parsed separately.
                List<string> parts = searchParameters.Split(new[] { '|', '&' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (parts != null && parts.Any())
                {
                    foreach (string part in parts.Select(p => p.Trim()).ToList())
                    {
                        List<string> partConditions = ParsePOISearchParametersCore(part);
                        if (partConditions != null && partConditions.Any())
                        {
                            conditions.AddRange(partConditions);
                        }

                        // The join after each part is read from the original text. In "cafe |
                        // bar", "cafe" is followed by " | ", so the result is cafe's conditions, "
                        // OR ", then bar's conditions. The last part is followed by nothing and
                        // gets no separator.
                        if (IsOrQuery(part, searchParameters))
                        {
                            conditions.Add(" OR ");
                        }

                        if (IsAndQuery(part, searchParameters))
                        {
                            conditions.Add(" AND ");
                        }
                    }
                }
            }
            else
            {
                // Text with no operators is handed to ParsePOISearchParametersCore unchanged.
                return ParsePOISearchParametersCore(searchParameters);
            }

            return conditions;
        }

        /// <summary>
        /// True when the trimmed part appears in the full search text directly followed by " | ".
        /// </summary>
        private bool IsOrQuery(string query, string searchTerm)
        {
            return searchTerm.Contains(query.Trim() + " | ");
        }

        /// <summary>
        /// True when the trimmed part appears in the full search text directly followed by " &amp;
        /// ".
        /// </summary>
        private bool IsAndQuery(string query, string searchTerm)
        {
            return searchTerm.Contains(query.Trim() + " & ");
        }
    }
}
