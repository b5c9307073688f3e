/*
 * Edits hashtag strings and applies those edits across stored tracks, routes and POIs.
 * RenameHashtag and DeleteHashtags parse a tag string with ParseHashTags, change the resulting
 * list and join it back with GetHashTagsString. The two database methods load every record whose
 * tags are not null and use a case-insensitive substring test to pick candidates. They pass each
 * candidate through the matching string method and save once at the end; failures there are only
 * traced.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DorsaTia.DataModel;
using DorsaTia.Extensions;

namespace DorsaTia.Helpers
{
    public class HashtagHelper
    {
        /// <summary>
        /// Renames the hashtag.
        /// </summary>
        /// <param name="hashtags">The hashtags.</param>
        /// <param name="oldHashTag">The old hash tag.</param>
        /// <param name="newHashtag">The new hashtag.</param>
        /// <returns></returns>
        public static string RenameHashtag(string hashtags, string oldHashTag, string newHashtag)
        {
            // The input comes back unchanged when any argument is null or empty, or when the old
            // and new names are identical.
            if (string.IsNullOrEmpty(hashtags) || string.IsNullOrEmpty(oldHashTag) || string.IsNullOrEmpty(newHashtag) || oldHashTag == newHashtag)
                return hashtags;

            // Only the replacement gets a leading "#"; oldHashTag is compared exactly as given, so
            // it must match the parsed form.
            if (!newHashtag.StartsWith("#"))
                newHashtag = "#" + newHashtag;

            var currentHashTags = hashtags.ParseHashTags();
            var newHashTags = new System.Collections.Generic.List<string>();
            if (currentHashTags != null && currentHashTags.Any())
            {
                foreach (var currentHashTag in currentHashTags)
                {
                    // The comparison is case-sensitive, and repeats of other tags are dropped.
                    // Worked: if parsing yields #hike, #alps, #hike and "#alps" is renamed to
                    // "summit", the list becomes #hike, #summit.
                    if (currentHashTag == oldHashTag)
                        newHashTags.Add(newHashtag);
                    else if (!newHashTags.Contains(currentHashTag))
                        newHashTags.Add(currentHashTag);
                }
            }
            return newHashTags.GetHashTagsString();
        }

        /// <summary>
        /// Deletes the hashtags.
        /// </summary>
        /// <param name="hashtags">The hashtags.</param>
        /// <param name="hashtagsToDelete">The hashtags to delete.</param>
        /// <returns></returns>
        public static string DeleteHashtags(string hashtags, string hashtagsToDelete)
        {
            if (string.IsNullOrEmpty(hashtags) || string.IsNullOrEmpty(hashtagsToDelete))
                return hashtags;

            var currentHashTags = hashtags.ParseHashTags();
            var deleteTags = hashtagsToDelete.ParseHashTags();
            // Only tags present in the parsed current list are removed; any other tags in
            // hashtagsToDelete are ignored.
            if (deleteTags != null && deleteTags.Any())
            {
                foreach (var deleteTag in deleteTags)
                {
                    if (currentHashTags.Contains(deleteTag))
                        currentHashTags.Remove(deleteTag);
                }
            }
            return currentHashTags.GetHashTagsString();
        }

        /// <summary>
        /// Renames the hashtag in database.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="oldHashTag">The old hash tag.</param>
        /// <param name="newHashTag">The new hash tag.</param>
        internal static void RenameHashtagInDatabase(GpxDataModel db, string oldHashTag, string newHashTag)
        {
            try
            {
                var tracks = db.Tracks.Where(t => t.HashTags != null).ToList();
                foreach (var track in tracks)
                {
                    // The substring test is only a pre-filter: a record whose tags merely contain
                    // the text passes here, and the exact comparison in RenameHashtag decides what
                    // changes.
                    if (track.HashTags.ToLowerInvariant().Contains(oldHashTag.ToLowerInvariant()))
                        track.HashTags = HashtagHelper.RenameHashtag(track.HashTags, oldHashTag, newHashTag);
                };

                var routes = db.Routes.Where(r => r.HashTags != null).ToList();
                foreach (var route in routes)
                {
                    if (route.HashTags.ToLowerInvariant().Contains(oldHashTag.ToLowerInvariant()))
                        route.HashTags = HashtagHelper.RenameHashtag(route.HashTags, oldHashTag, newHashTag);
                };

                var pois = db.POIs.Where(p => p.HashTags != null).ToList();
                foreach (var poi in pois)
                {
                    if (poi.HashTags.ToLowerInvariant().Contains(oldHashTag.ToLowerInvariant()))
                        poi.HashTags = HashtagHelper.RenameHashtag(poi.HashTags, oldHashTag, newHashTag);
                };

                // One save covers tracks, routes and POIs. If anything above throws, the save is
                // skipped and the exception is only traced, so the caller is not told.
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("HashtagHelper.RenameHashtagInDatabase failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Deletes the hashtag in database.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="hashTag">The hash tag.</param>
        internal static void DeleteHashtagInDatabase(GpxDataModel db, string hashTag)
        {
            try
            {
                var tracks = db.Tracks.Where(t => t.HashTags != null).ToList();
                foreach (var track in tracks)
                {
                    // This uses the same substring pre-filter as the rename; DeleteHashtags
                    // removes only exact parsed tags.
                    if (track.HashTags.ToLowerInvariant().Contains(hashTag.ToLowerInvariant()))
                        track.HashTags = HashtagHelper.DeleteHashtags(track.HashTags, hashTag);
                };

                var routes = db.Routes.Where(r => r.HashTags != null).ToList();
                foreach (var route in routes)
                {
                    if (route.HashTags.ToLowerInvariant().Contains(hashTag.ToLowerInvariant()))
                        route.HashTags = HashtagHelper.DeleteHashtags(route.HashTags, hashTag);
                };

                var pois = db.POIs.Where(p => p.HashTags != null).ToList();
                foreach (var poi in pois)
                {
                    if (poi.HashTags.ToLowerInvariant().Contains(hashTag.ToLowerInvariant()))
                        poi.HashTags = HashtagHelper.DeleteHashtags(poi.HashTags, hashTag);
                };

                // As in the rename, there is a single save at the end, which is skipped if an
                // earlier step throws.
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("HashtagHelper.DeleteHashtagInDatabase failed: {0}", ex), "Error");
            }
        }
    }
}
