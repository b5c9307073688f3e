/*
 * A single shared instance gathers distinct hashtag strings into one list, drawn from the tracks
 * and routes loaded in the main view model and from the database's tracks, routes and POIs. Open
 * stores the view model, sets the static open flag and calls Refresh, which clears the list, adds
 * tags from loaded items first and then from database rows. Close empties and drops the list and
 * releases the view model. Every read path checks the open flag, so nothing is collected before
 * Open or after Close.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Manages the cache for hashtags
    /// </summary>
    public class HashTagCacheManager
    {
        #region fields
        /// <summary>
        /// Cached hashtags
        /// </summary>
        List<string> hashTags;

        /// <summary>
        /// Created on the first read of Current and then reused; the private constructor leaves
        /// that getter as the only way to obtain an instance.
        /// </summary>
        static HashTagCacheManager current;

        /// <summary>
        /// Set by Open and cleared by Close; the refresh methods dereference it without a null
        /// check, so they depend on being called only while open.
        /// </summary>
        MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Indicates whether the manager is open
        /// </summary>
        public static bool IsOpen { get; private set; }

        #endregion

        #region properties
        /// <summary>
        /// All available hashtags
        /// </summary>
        public List<string> HashTags 
        {
            // After Close sets the backing list to null, the next read creates a fresh empty list,
            // so callers never receive null.
            get
            {
                if (hashTags is null)
                {
                    hashTags = new List<string>();
                }

                return hashTags;
            }
        }

        /// <summary>
        /// Gets the current Hashtag cache manager instance (singleton)
        /// </summary>
        public static HashTagCacheManager Current
        {
            get 
            {
                if (current is null)
                {
                    current = new HashTagCacheManager();
                }

                return current;
            }
        }
        #endregion

        #region construction/destruction

        private HashTagCacheManager()
        {
        }

        /// <summary>
        /// Open the hash tag manager
        /// </summary>
        /// <param name="mainViewModel"></param>
        public void Open(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;

            // Reopening discards earlier tags; Refresh clears the list again, so the result is the
            // same either way.
            if (IsOpen)
            {
                HashTags.Clear();
            }

            // IsOpen is set before the refresh, which checks it, so every open fills the cache.
            IsOpen = true;

            Refresh();
        }

        /// <summary>
        /// Closes the hash tag manager
        /// </summary>
        public void Close()
        {
            // Clearing before dropping the reference also empties any list a caller obtained
            // earlier from HashTags.
            HashTags.Clear();
            hashTags = null;
            MainViewModel = null;

            IsOpen = false;
        }
        #endregion

        #region methods

        /// <summary>
        /// Refresh hash tags from db and loaded tracks, routes nad POIs
        /// </summary>
        public void Refresh()
        {
            // When closed this does nothing, leaving the list as it was.
            if (IsOpen)
            {
                HashTags.Clear();

                RefreshActiveItems();

                ReadHashTagsFromDatabase();
            }
        }

        /// <summary>
        /// Adds database tags on top of the current list without clearing it; tags already present
        /// are skipped.
        /// </summary>
        void RefreshDataBaseItems()
        {
            if (IsOpen)
            {
                ReadHashTagsFromDatabase();
            }
        }

        void RefreshActiveItems()
        {
            if (IsOpen)
            {
                // Each track contributes its whole raw tag string; Distinct removes identical
                // strings, so two tracks with the same string are parsed once.
                var currentHashTags = MainViewModel.Tracks.Select(t => t.HashTags).Distinct().OrderBy(t => t).ToList();

                if (currentHashTags.Any())
                {
                    foreach (var ht in currentHashTags)
                    {
                        var tags = ht.ParseHashTags();

                        if (tags != null && tags.Any())
                        {
                            foreach (var tag in tags)
                            {
                                // Only tags that pass IsValidHashTag are added from loaded items,
                                // and the Contains check keeps each tag once, in order of first
                                // appearance.
                                if (tag.IsValidHashTag())
                                {
                                    if (!HashTags.Contains(tag))
                                    {
                                        HashTags.Add(tag);
                                    }
                                }
                            }
                        }
                    }
                }

                // Routes are handled exactly like tracks; POIs are read only from the database.
                var currentRouteHashTags = MainViewModel.Routes.Select(t => t.HashTags).Distinct().OrderBy(t => t).ToList();

                if (currentRouteHashTags.Any())
                {
                    foreach (var routeHashTags in currentRouteHashTags)
                    {
                        var routeTags = routeHashTags.ParseHashTags();

                        if (routeTags != null && routeTags.Any())
                        {
                            foreach (var tag in routeTags)
                            {
                                if (tag.IsValidHashTag())
                                {
                                    if (!HashTags.Contains(tag))
                                    {
                                        HashTags.Add(tag);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        void ReadHashTagsFromDatabase()
        {
            // Empty tables are skipped; within a table, rows whose tag string is null or empty are
            // filtered out before Distinct.
            if (MainViewModel.DB.Tracks.Any())
            {
                var tracksHashTagRows = MainViewModel.DB.Tracks.Where(t => !string.IsNullOrEmpty(t.HashTags)).Select(t => t.HashTags).Distinct().ToList();

                ParseHashTags(tracksHashTagRows);
            }

            if (MainViewModel.DB.Routes.Any())
            {
                var routesHashTagRows = MainViewModel.DB.Routes.Where(t => !string.IsNullOrEmpty(t.HashTags)).Select(t => t.HashTags).Distinct().ToList();

                ParseHashTags(routesHashTagRows);
            }

            if (MainViewModel.DB.POIs.Any())
            {
                var poisHastTagRows = MainViewModel.DB.POIs.Where(t => !string.IsNullOrEmpty(t.HashTags)).Select(t => t.HashTags).Distinct().ToList();

                ParseHashTags(poisHastTagRows);
            }
        }

        /// <summary>
        /// A null or empty row list adds nothing. Tags parsed here skip the validity check used for
        /// loaded items, and duplicates are rejected by a linear Contains scan, so each insert
        /// costs more as the list grows.
        /// </summary>
        void ParseHashTags(List<string> hashTagRows)
        {
            if (hashTagRows != null && hashTagRows.Any())
            {
                foreach (var hashTagRow in hashTagRows)
                {
                    var hashTagList = hashTagRow.ParseHashTags();

                    if (hashTagList != null && hashTagList.Any())
                    {
                        foreach (var hashTag in hashTagList)
                        {
                            if (!HashTags.Contains(hashTag))
                            {
                                HashTags.Add(hashTag);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
