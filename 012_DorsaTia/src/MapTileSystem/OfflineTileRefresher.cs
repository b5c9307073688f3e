/*
 * Reaches into private fields of a MapTileLayer by reflection so the control asks again for tiles
 * it gave up on. DropMissingTiles walks from the layer to its tile source and image cache, removes
 * cache entries that hold no image, clears each WillNeverBeAvailable flag in the layer's tile
 * pyramid, then invokes the cache's NewTilesAvailable delegate. Per-key attempt counts cap repeats
 * while nothing is rendering, and the first failed lookup disables the class for the rest of the
 * process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.MapTileSystem
{
    // Zwingt das Steuerelement, fehlende Kacheln einer Offlinekarte erneut anzufragen:
    // Eintraege ohne Bild aus dem Kachelspeicher verwerfen und die Marke WillNeverBeAvailable zuruecksetzen.
    public static class OfflineTileRefresher
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Wie oft derselbe Eintrag neu angefragt wird, solange nicht gerendert wird.
        private const int MaxAttemptsPerTile = 3;

        /// <summary>
        /// Attempts per cache key, stored under the key's ToString text; it is locked on itself and
        /// cleared by Reset or when it passes 20000 keys.
        /// </summary>
        private static readonly Dictionary<string, int> attempts = new Dictionary<string, int>(StringComparer.Ordinal);
        private static bool hasReportedFailure;
        /// <summary>
        /// Set by Fail and never cleared, so after one failure every later DropMissingTiles call
        /// returns false at once.
        /// </summary>
        private static bool isUnavailable;

        // Liefert wahr, wenn der Eingriff auf dieser Laufzeit gelang. Nutzt geschuetzte Felder des
        // Steuerelements; sind sie anders belegt, bleibt der Aufruf wirkungslos.
        public static bool DropMissingTiles(MapTileLayer layer, bool renderingActive)
        {
            if (layer == null || isUnavailable) return false;

            try
            {
                object source = GetField(layer, "rasterTileSource");
                // A layer without a tile source has nothing cached yet, which still counts as
                // success.
                if (source == null) return true;

                object cache = GetField(source, "rasterTileImageCache");
                if (cache == null) return Fail("rasterTileImageCache");

                IDictionary values = GetField(cache, "rasterTileCacheValues") as IDictionary;
                if (values == null) return Fail("rasterTileCacheValues");

                int removed = RemoveEntriesWithoutImage(values, renderingActive);
                int reopened = ClearWillNeverBeAvailable(layer);
                // Runs last, after both clean-ups, so its subscribers see the emptied cache and
                // the reset flags.
                RaiseNewTilesAvailable(cache);

                if (removed > 0 || reopened > 0)
                    Trace.WriteLine($"OfflineTileRefresher: {removed} Negativeintraege verworfen, " +
                        $"{reopened} Kachelmarken zurueckgesetzt.", "Info");
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex.Message);
            }
        }

        public static void Reset()
        {
            // Lets the next batch retry each tile up to MaxAttemptsPerTile times again.
            lock (attempts) { attempts.Clear(); }
        }

        // Schluessel erst sammeln, dann entfernen, weil die Auflistung waehrend des Durchlaufs nicht
        // veraendert werden darf. Solange gerendert wird, gilt der Deckel MaxAttemptsPerTile nicht.
        private static int RemoveEntriesWithoutImage(IDictionary values, bool renderingActive)
        {
            List<object> keys = new List<object>();
            foreach (DictionaryEntry entry in values)
            {
                object value = entry.Value;
                // A null entry, or one whose Image property is null, counts as a negative entry.
                if (value == null || GetProperty(value, "Image") == null)
                {
                    if (renderingActive || ShouldRetry(entry.Key)) keys.Add(entry.Key);
                }
            }

            foreach (object key in keys) values.Remove(key);
            return keys.Count;
        }

        private static bool ShouldRetry(object key)
        {
            // A null key shares the empty-string counter.
            string id = key == null ? string.Empty : key.ToString();
            lock (attempts)
            {
                int used;
                attempts.TryGetValue(id, out used);
                // Example: with the cap of 3, counts 0, 1 and 2 allow a retry and become 1, 2 and
                // 3; the fourth call for the same key returns false. Clearing the whole map once
                // it passes 20000 keys restarts every count at zero.
                if (used >= MaxAttemptsPerTile) return false;

                attempts[id] = used + 1;
                if (attempts.Count > 20000) attempts.Clear();
                return true;
            }
        }

        // Setzt die Marke WillNeverBeAvailable aller Kacheln der Ebene zurueck.
        private static int ClearWillNeverBeAvailable(MapTileLayer layer)
        {
            object renderable = GetField(layer, "_TilePyramidRenderable");
            if (renderable == null) return 0;

            object pyramid = GetField(renderable, "tilePyramid");
            if (pyramid == null) return 0;

            IDictionary tiles = GetField(pyramid, "tiles") as IDictionary;
            if (tiles == null) return 0;

            int cleared = 0;
            // Tiles are collected first, so the dictionary is not being enumerated while their
            // properties are set.
            List<object> all = new List<object>();
            foreach (DictionaryEntry entry in tiles)
            {
                if (entry.Value != null) all.Add(entry.Value);
            }

            foreach (object tile in all)
            {
                PropertyInfo property = tile.GetType().GetProperty("WillNeverBeAvailable",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property == null || !property.CanWrite) continue;

                object current = property.GetValue(tile, null);
                // Only flags that read as true are written and counted; non-bool values are
                // skipped.
                if (current is bool && (bool)current)
                {
                    property.SetValue(tile, false, null);
                    cleared++;
                }
            }
            return cleared;
        }

        private static void RaiseNewTilesAvailable(object cache)
        {
            // Reads the delegate stored under the event's name and calls it with the cache as
            // sender; null means there are no subscribers or no such field.
            EventHandler handler = GetField(cache, "NewTilesAvailable") as EventHandler;
            if (handler != null) handler(cache, EventArgs.Empty);
        }

        private static object GetField(object instance, string name)
        {
            // Walks base types because private fields declared in a base class are not found
            // through the derived type.
            for (Type type = instance.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Any);
                if (field != null) return field.GetValue(instance);
            }
            // Returns null both when the field is missing and when it holds null; callers treat
            // the two alike.
            return null;
        }

        private static object GetProperty(object instance, string name)
        {
            PropertyInfo property = instance.GetType().GetProperty(name, Any);
            return property == null ? null : property.GetValue(instance, null);
        }

        /// <summary>
        /// Disables the class, warns once per process and returns false, so callers can return its
        /// result directly.
        /// </summary>
        private static bool Fail(string detail)
        {
            isUnavailable = true;
            if (!hasReportedFailure)
            {
                hasReportedFailure = true;
                Trace.WriteLine("OfflineTileRefresher: Zugriff auf den Kachelspeicher des Steuerelements fehlgeschlagen (" +
                    detail + "). Die Karte frischt dann wie frueher auf.", "Warning");
            }
            return false;
        }
    }
}
